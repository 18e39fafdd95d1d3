/*
 * Checks how the app routes the page's navigations and loads. Social-site and "external:" links,
 * and geo, tel and sms schemes, are cancelled in the WebView and opened in another app. A "share:"
 * link carries URL-escaped JSON to the share sheet. Every finished load runs four scripts and
 * flushes cookies. Failed loads, retries, offline links, the back button, the network coming back
 * and leaving the app each leave a set screen and load state.
 */
using Xunit;

namespace NorlaRio.Tests
{
    public class PageTests
    {
        [Fact]
        public void SocialSiteAndSliderLinks_AreCancelledAndOpenedInAnotherApp()
        {
            var phone = new PhoneSession();
            var printed = phone.Do("open https://www.instagram.com/p/1");

            Assert.Contains("opened in another app: https://www.instagram.com/p/1", printed);
            Assert.Contains("webview: https://www.instagram.com/p/1 not loaded", printed);
            // The "external:" prefix is dropped for the other app, while the WebView is told the
            // whole link was not loaded.
            var slider = phone.Do("open external:https://shop.example/item");
            Assert.Contains("opened in another app: https://shop.example/item", slider);
            Assert.Contains("webview: external:https://shop.example/item not loaded", slider);
        }

        [Fact]
        public void GeoTelAndSmsLinks_AreHandedToLauncher_SmstoAsSms()
        {
            var phone = new PhoneSession();

            Assert.Contains("opened in another app: geo:35.7,51.4", phone.Do("open geo:35.7,51.4"));
            var malformed = phone.Do("open geo://35.7,51.4");
            Assert.Contains("alert: خطا | ", malformed);
            Assert.StartsWith("screen: web page https://home.example", PhoneSession.Screens(malformed)[^1]);
            Assert.Contains("opened in another app: tel:+98912", phone.Do("open tel:+98912"));
            // smsto:0912 is handed on as sms:0912 with the same number.
            var sms = phone.Do("open smsto:0912");
            Assert.Contains("opened in another app: sms:0912", sms);
            Assert.Contains("webview: smsto:0912 not loaded", sms);
        }

        [Fact]
        public void ShareLink_OpensShareSheet_MalformedJsonShowsAlertAndPageStays()
        {
            var phone = new PhoneSession();
            var json = Uri.EscapeDataString("{\"title\":\"T\",\"text\":\"hi\",\"url\":\"https://a.example\"}");

            Assert.Contains("share sheet: title=T | text=hi | url=https://a.example", phone.Do("open share:" + json));
            // %7B decodes to "{", so the payload is unfinished JSON. The check expects the alert
            // with its title and button text.
            var malformed = phone.Do("open share:%7Bbroken");
            Assert.Contains("alert: خطا | ", malformed);
            Assert.Contains(" | باشه", malformed);
            Assert.StartsWith("screen: web page https://home.example", PhoneSession.Screens(malformed)[^1]);
        }

        [Fact]
        public void EveryLoad_RunsFourPageScriptsAndFlushesCookies_OnlyFirstLoadShowsSpinner()
        {
            var phone = new PhoneSession();
            var link = phone.Do("open https://site.example/a");

            // The start-up output and the link's output are checked the same way.
            foreach (var load in new[] { phone.Started, link })
            {
                // Only text after the first " loaded" is searched, so just the work done once the
                // load finished counts.
                var finished = load.Substring(load.IndexOf(" loaded"));
                // Splitting on "script run: " gives one more piece than there are runs, so five
                // pieces means four scripts.
                Assert.Equal(4, finished.Split("script run: ").Length - 1);
                Assert.Contains("scrollIntoView", finished);
                Assert.Contains("topSuggestionsSlider-link", finished);
                Assert.Contains("user-select: none", finished);
                // The copy listener is printed with its quotes escaped by a backslash.
                Assert.Contains("addEventListener(\\'copy\\'", finished);
                Assert.Contains("cookies flushed", finished);
            }
            // The link's first screen line already has the spinner off, so only the first load
            // shows it.
            Assert.StartsWith("screen: web page https://site.example/a | spinner off", PhoneSession.Screens(link)[0]);
        }

        [Fact]
        public void FailedLoad_ShowsNoInternetScreen_RetryOnlineReloadsWithSpinner()
        {
            var phone = new PhoneSession();

            Assert.StartsWith("screen: no-internet screen with Retry", PhoneSession.Screens(phone.Do("fail https://site.example/b"))[^1]);
            // Retrying while online reloads the failed URL, not the home page.
            var retry = phone.Do("retry");
            Assert.Contains("webview: loading https://site.example/b", retry);
            Assert.StartsWith("screen: web page https://site.example/b | spinner on", PhoneSession.Screens(retry)[0]);
            // The spinner is on while the retry load runs and off after it ends.
            Assert.StartsWith("screen: web page https://site.example/b | spinner off", PhoneSession.Screens(retry)[^1]);
        }

        [Fact]
        public void Retry_OfflineKeepsScreen_OnlineWithNothingLoadedLoadsHomePage()
        {
            var phone = new PhoneSession(networkUp: false);

            // Retrying offline loads nothing and keeps the no-internet screen.
            var offline = phone.Do("retry");
            Assert.DoesNotContain("webview: loading", offline);
            Assert.StartsWith("screen: no-internet screen with Retry", PhoneSession.Screens(offline)[^1]);
            phone.Do("online");
            // Nothing was ever loaded, so a retry once online falls back to the home page.
            Assert.Contains("webview: loading https://home.example", phone.Do("retry"));
        }

        [Fact]
        public void LinkWhileOffline_IsCancelled_WebViewGoesBackOrReloads()
        {
            var withHistory = new PhoneSession();
            withHistory.Do("open https://site.example/a");
            withHistory.Do("open https://site.example/b");
            withHistory.Do("offline");
            // History is home, a, b. An offline link to c is cancelled and the WebView goes back
            // one step, to a.
            var back = withHistory.Do("open https://site.example/c");
            Assert.Contains("webview: https://site.example/c not loaded", back);
            Assert.Contains("webview: loading https://site.example/a", back);

            var noHistory = new PhoneSession();
            noHistory.Do("offline");
            // With only the home page in history, the offline link reloads home instead.
            Assert.Contains("webview: loading https://home.example", noHistory.Do("open https://site.example/c"));
        }

        [Fact]
        public void BackButton_GoesBackInHistory_WithNoneClosesTheApp()
        {
            var phone = new PhoneSession();
            phone.Do("open https://site.example/a");

            Assert.Contains("webview: loading https://home.example", phone.Do("back"));
            // Back with no earlier page closes the app rather than doing nothing.
            Assert.Contains("phone: NorlaRio closed", phone.Do("back"));
        }

        [Fact]
        public void NetworkBack_LoadsTheRequestedPageOnce_AndShowsIt()
        {
            var phone = new PhoneSession();
            phone.Do("open https://site.example/a");
            phone.Do("offline");

            Assert.Contains("webview: loading https://site.example/a", phone.Do("online"));
            // A second "online" without going offline again loads nothing.
            Assert.DoesNotContain("webview:", phone.Do("online"));

            var failed = new PhoneSession();
            failed.Do("open https://site.example/a");
            failed.Do("offline");
            failed.Do("open https://site.example/c");
            var online = failed.Do("online");
            // The link cancelled while offline is the one loaded when the network returns, rather
            // than the current page a.
            Assert.Contains("webview: loading https://site.example/c", online);
            Assert.StartsWith("screen: web page https://site.example/c | spinner off", PhoneSession.Screens(online)[^1]);
        }

        [Fact]
        public void Leaving_StopsListening_FlushesCookies_DisconnectsWebViewAndClearsSource()
        {
            var phone = new PhoneSession();

            var leaving = phone.Do("leave");
            Assert.Contains("cookies flushed", leaving);
            Assert.Contains("webview: disconnected", leaving);
            Assert.EndsWith("source none", PhoneSession.Screens(leaving)[^1]);
            // After leaving, no app is listening for the network, so going offline reaches none.
            Assert.Contains("phone: network down, 0 app(s) listening", phone.Do("offline"));
        }
    }
}
