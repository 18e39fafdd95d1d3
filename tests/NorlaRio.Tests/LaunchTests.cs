/*
 * Checks what launching alone prints. It covers the window's soft-input mode and status bar, the
 * WebView settings and chrome client, and the home page request with the spinner. With the network
 * down, the no-internet screen shows instead and nothing is loaded.
 */
using Xunit;

namespace NorlaRio.Tests
{
    public class LaunchTests
    {
        [Fact]
        public void Launch_SetsWindowAndWebViewAndRequestsHomePageWithSpinner()
        {
            var started = new PhoneSession().Started;

            Assert.Contains("MainActivity: soft input AdjustResize, status bar #FFA90D with dark icons", started);
            Assert.Contains("webview settings: JavaScript on, DOM storage on, database on, media without a gesture on, cache Default, "
                + "cookies on, third-party cookies on, chrome client MyWebChromeClient", started);
            Assert.Contains("webview: loading https://home.example", started);
            // Screens(...)[0] is the first screen line, printed while the home page load runs.
            Assert.StartsWith("screen: web page https://home.example | spinner on", PhoneSession.Screens(started)[0]);
        }

        [Fact]
        public void Launch_WithNetworkDown_ShowsNoInternetScreenAndLoadsNothing()
        {
            var started = new PhoneSession(networkUp: false).Started;

            Assert.DoesNotContain("webview: loading", started);
            // The last screen line is the state after start-up ends, with the spinner off.
            Assert.StartsWith("screen: no-internet screen with Retry | spinner off", PhoneSession.Screens(started)[^1]);
        }
    }
}
