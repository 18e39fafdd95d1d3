/*
 * Starts the MAUI app as the Android launcher activity. On creation it sets how the window reacts
 * to the soft keyboard and styles the status bar. It also hands activity results back to
 * MyWebChromeClient so that a file chooser opened from web content can finish.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace NorlaRio
{
    /// <summary>
    /// The listed configuration changes are handled without recreating the activity, so rotation or
    /// resizing keeps the same instance and its web content. SingleTop reuses an instance that is
    /// already on top of the stack.
    /// </summary>
    [Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : MauiAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // AdjustResize باعث می‌شود وقتی کیبورد باز می‌شود محتوا به بالا برود
            Window.SetSoftInputMode(SoftInput.AdjustResize);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop) // Android 5.0+
            {
                // رنگ وضعیت‌بار
                Window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#FFA90D"));

                // The light-status-bar flag exists only from API 23, so it is set only on those
                // versions.
                if (Build.VERSION.SdkInt >= BuildVersionCodes.M) // Android 6.0+
                {
                    // آیکن‌های تیره در وضعیت‌بار (LightStatusBars)
                    int flags = (int)Window.DecorView.SystemUiVisibility;
                    // OR adds just the light-status-bar bit and keeps any visibility flags that
                    // are already set.
                    flags |= (int)SystemUiFlags.LightStatusBar;
                    Window.DecorView.SystemUiVisibility = (StatusBarVisibility)flags;
                }
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Request code 0 is the code OnShowFileChooser passes to StartActivityForResult, so
            // only file-picker results are forwarded.
            if (requestCode == 0)
            {
                MyWebChromeClient.OnActivityResult(requestCode, resultCode, data);
            }
        }
    }
}
