/*
 * Drives the app through PhoneSession, sending text actions and checking the printed output for
 * the page-facing chrome behaviour. The file chooser is built from the page's request and hands
 * the picked files, or none, back to the page. Full-screen video hides both system bars and
 * returns inline. A new-window request opens its URL in another app.
 */
using Xunit;

namespace NorlaRio.Tests
{
    public class ChromeClientTests
    {
        [Fact]
        public void FileUpload_StartsChooserFromPageRequest_AndHandsBackPickedFiles()
        {
            var phone = new PhoneSession();

            Assert.Contains("for request 0: android.intent.action.GET_CONTENT, android.intent.category.OPENABLE, type */*, "
                + "extra types image/png,video/mp4, several on", phone.Do("files multiple image/png video/mp4"));
            Assert.Contains("page received files: content://media/1, content://media/2", phone.Do("pick content://media/1 content://media/2"));
            // A single type becomes the chooser's own type, so there are no extra types.
            Assert.Contains("type image/png, extra types none, several off", phone.Do("files image/png"));
            Assert.Contains("page received files: content://media/3", phone.Do("pick content://media/3"));
            phone.Do("files");
            // Cancelling hands the page an empty result, printed as "none".
            Assert.Contains("page received files: none", phone.Do("cancel"));
        }

        [Fact]
        public void FullScreenVideo_ShowsOnceHidingBars_AndGoesBackInline()
        {
            var phone = new PhoneSession();

            var shown = phone.Do("fullscreen");
            // Screens(...)[^1] is the last screen line, the state after the action's loads end.
            Assert.StartsWith("screen: full-screen video | spinner off | status bar hidden | navigation bar hidden", PhoneSession.Screens(shown)[^1]);
            // A second request while one video is full screen only sends the video back inline.
            Assert.Contains("page: video is back inline", phone.Do("fullscreen"));
            var hidden = phone.Do("exit-fullscreen");
            Assert.Contains("page: video is back inline", hidden);
            // Leaving full screen restores the page's status bar colour and dark icons.
            Assert.StartsWith("screen: web page https://home.example | spinner off | status bar #FFA90D dark icons | back", PhoneSession.Screens(hidden)[^1]);
        }

        [Fact]
        public void NewWindow_OpensItsUrlInAnotherApp()
        {
            var printed = new PhoneSession().Do("window https://new.example/w");

            Assert.Contains("opened in another app: https://new.example/w", printed);
            Assert.DoesNotContain("webview: loading https://new.example/w", printed);
        }
    }
}
