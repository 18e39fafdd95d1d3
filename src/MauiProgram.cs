/*
 * Builds the MAUI application with App as its root and registers two OpenSans font files under the
 * aliases that styles refer to.
 */
using Microsoft.Extensions.Logging;

namespace NorlaRio
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .ConfigureFonts(fonts =>
                {
                    // The second argument is the alias that a FontFamily setting uses.
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            return builder.Build();
        }
    }
}
