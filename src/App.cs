namespace NorlaRio
{
    public class App : Application
    {
        /// <summary>
        /// One window that shows MainPage on its own, so MainPage handles the back button itself.
        /// </summary>
        protected override Window CreateWindow(IActivationState activationState)
        {
            return new Window(new MainPage());
        }
    }
}
