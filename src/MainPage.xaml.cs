/*
 * Hosts the app's single web view, sets up the native Android view for cookies, JavaScript and
 * storage, and keeps the page in step with network state. The constructor hooks native setup to
 * HandlerChanged, loads the last requested address if the device has internet or shows the offline
 * layout if not, then subscribes to connectivity changes. WebView_Navigating records each
 * requested address, cancels navigation while offline, and hands the listed hosts and the
 * external:, geo:, share:, tel: and sms:/smsto: schemes to other apps. Any other address loads in
 * place. WebView_Navigated hides the loader and, on success, injects page scripts. The retry
 * button and the connectivity handler reload the page through the shared fields _lastRequestedUrl,
 * _showLoader and _internetPreviouslyAvailable.
 */
using Android.Webkit;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Networking;
using System.Text.Json;

namespace NorlaRio
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Address used by retry and reconnect. WebView_Navigating overwrites it with every
        /// non-null URL before its checks, including URLs it then cancels or hands to another app.
        /// </summary>
        private string _lastRequestedUrl = "https://home.example";
        /// <summary>
        /// Last network state seen by Connectivity_ConnectivityChanged. It starts true, so a reload
        /// happens only after a change from no internet to internet.
        /// </summary>
        private bool _internetPreviouslyAvailable = true;
        private bool _isFirstLoad = true;
        /// <summary>
        /// While true, the loading indicator is shown for navigations. WebView_Navigated clears it,
        /// so later in-page navigations run without the indicator until retry or reconnect sets it
        /// again.
        /// </summary>
        private bool _showLoader = true;

        public MainPage()
        {
            InitializeComponent();
            
            // The native Android WebView is reached through the handler's PlatformView, so cookie
            // and settings setup runs when the handler changes. Any exception is swallowed, which
            // leaves only the settings applied before the failure.
            MyWebView.HandlerChanged += (s, e) =>
            {
                try
                {
                    if (MyWebView.Handler?.PlatformView is Android.Webkit.WebView webView)
                    {
                        // فعال کردن کوکی‌ها
                        var cookieManager = Android.Webkit.CookieManager.Instance;
                        cookieManager.SetAcceptCookie(true);
                        // Third-party cookies are accepted for this WebView instance, so embedded
                        // content from other hosts can keep its cookies.
                        cookieManager.SetAcceptThirdPartyCookies(webView, true);

                        // تنظیمات WebSettings
                        var settings = webView.Settings;
                        settings.JavaScriptEnabled = true;
                        // Media may start playing without a tap from the user.
                        settings.MediaPlaybackRequiresUserGesture = false;
                        settings.DomStorageEnabled = true;
                        settings.DatabaseEnabled = true;
                        settings.CacheMode = CacheModes.Default;
                        
                        // تنظیمات برای صفحه
                        try
                        {
                            // This call has its own try block, so if it throws, the chrome client
                            // and the cookie flush below still run.
                            settings.SetAppCacheEnabled(true);
                        }
                        catch (Exception)
                        {
                            // اگر این ویژگی در دسترس نبود نادیده بگیرید
                        }

                        // WebChromeClient برای مدیریت ویژگی‌های پیشرفته
                        webView.SetWebChromeClient(new MyWebChromeClient());

                        // همگام‌سازی کوکی‌ها
                        cookieManager.Flush();
                    }
                }
                catch (Exception)
                {
                    // ignore
                }
            };

            // بررسی اینترنت هنگام ورود
            CheckInternetAndLoadWeb();

            // گوش دادن به تغییر وضعیت اینترنت
            Connectivity.Current.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        /// <summary>
        /// Loads _lastRequestedUrl only when NetworkAccess is Internet. A blank value falls back to
        /// a second address. Any other access level, such as constrained or local, shows the
        /// offline layout. Called from the constructor and, after reconnection, from the
        /// connectivity handler.
        /// </summary>
        private void CheckInternetAndLoadWeb()
        {
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                ShowWebView();
                _showLoader = true;
                if (string.IsNullOrWhiteSpace(_lastRequestedUrl))
                {
                    _lastRequestedUrl = "https://fallback.example";
                }
                MyWebView.Source = _lastRequestedUrl;
                _isFirstLoad = false;
            }
            else
            {
                ShowNoInternetMessage();
                _isFirstLoad = true;
            }
        }

        private void ShowWebView()
        {
            // UI changes are queued to the main thread because callers include the connectivity
            // event, which may be raised on another thread.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MyWebView.IsVisible = true;
                NoInternetLayout.IsVisible = false;
                LoadingIndicator.IsVisible = _showLoader;
                LoadingIndicator.IsRunning = _showLoader;
            });
        }

        private void ShowNoInternetMessage()
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                MyWebView.IsVisible = false;
                NoInternetLayout.IsVisible = true;
                LoadingIndicator.IsVisible = false;
                LoadingIndicator.IsRunning = false;
            });
        }

        /// <summary>
        /// Runs before each navigation the web view starts. The checks run in order, and the first
        /// match cancels the navigation and returns, so an address is handled by one branch only.
        /// Handlers that open other apps show an alert if the launch throws. The method is async
        /// void, so every branch sets e.Cancel before its first await, while the raising code can
        /// still read it.
        /// </summary>
        private async void WebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _lastRequestedUrl = e.Url ?? _lastRequestedUrl;

            // بررسی اینترنت در زمان ناوبری
            if (Connectivity.Current.NetworkAccess != NetworkAccess.Internet)
            {
                // _lastRequestedUrl already holds this cancelled address, so a later retry or
                // reconnect will request it. Meanwhile the view goes back one page, or reloads
                // when it has no history.
                e.Cancel = true;
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (MyWebView.CanGoBack)
                    {
                        MyWebView.GoBack();
                        return;
                    }

                    MyWebView.Reload();
                });
                return;
            }

            // بررسی لینک‌های خاص برای باز کردن در مرورگر خارجی
            var host = Uri.TryCreate(e.Url, UriKind.Absolute, out var linkUri) ? linkUri.Host : "";
            // Hosts are matched by substring, so a subdomain of a listed host also matches. A URL
            // that cannot be parsed gets an empty host and falls through to the scheme checks.
            if (host.Contains("instagram.com") ||
                host.Contains("t.me") ||
                host.Contains("youtube.com"))
            {
                e.Cancel = true;
                try
                {
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", "امکان باز کردن لینک وجود ندارد: " + ex.Message, "باشه");
                }
                return;
            }

            // Slider links arrive as "external:" followed by the link's address, which is opened
            // in another app, as the social links above are.
            if (!string.IsNullOrEmpty(e.Url) && e.Url.StartsWith("external:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                try
                {
                    await Launcher.OpenAsync(new Uri(e.Url.Substring("external:".Length)));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", "امکان باز کردن لینک وجود ندارد: " + ex.Message, "باشه");
                }
                return;
            }

            // بررسی پروتکل‌های خاص
            if (!string.IsNullOrEmpty(e.Url) && e.Url.StartsWith("geo:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                try
                {
                    await Launcher.OpenAsync(new Uri(e.Url));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", "امکان باز کردن لینک وجود ندارد: " + ex.Message, "باشه");
                }
                return;
            }

            if (!string.IsNullOrEmpty(e.Url) && e.Url.StartsWith("share:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                try
                {
                    // The text after share: is URL-decoded and then parsed as JSON. For example,
                    // share:%7B%22title%22%3A%22Hi%22%7D decodes to {"title":"Hi"} and gives Title
                    // "Hi". Parse errors and failed shares both go to the alert with the exception
                    // message.
                    var shareData = JsonSerializer.Deserialize<ShareData>(
                        Uri.UnescapeDataString(e.Url.Replace("share:", "")));

                    await Share.RequestAsync(new ShareTextRequest
                    {
                        Title = shareData.title,
                        Text = shareData.text,
                        Uri = shareData.url
                    });
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", ex.Message, "باشه");
                }
                return;
            }

            if (!string.IsNullOrEmpty(e.Url) && e.Url.StartsWith("tel:", StringComparison.OrdinalIgnoreCase))
            {
                e.Cancel = true;
                try
                {
                    var phoneNumber = e.Url.Replace("tel:", "");
                    await Launcher.OpenAsync(new Uri($"tel:{phoneNumber}"));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", "امکان برقراری تماس وجود ندارد: " + ex.Message, "باشه");
                }
                return;
            }

            if (!string.IsNullOrEmpty(e.Url) &&
                (e.Url.StartsWith("sms:", StringComparison.OrdinalIgnoreCase) ||
                e.Url.StartsWith("smsto:", StringComparison.OrdinalIgnoreCase)))
            {
                e.Cancel = true;
                try
                {
                    // Both prefixes are stripped and the result is always launched with sms:, so
                    // smsto:123 opens sms:123.
                    var smsNumber = e.Url.Replace("sms:", "").Replace("smsto:", "");
                    await Launcher.OpenAsync(new Uri($"sms:{smsNumber}"));
                }
                catch (Exception ex)
                {
                    await DisplayAlert("خطا", "امکان ارسال پیامک وجود ندارد: " + ex.Message, "باشه");
                }
                return;
            }

            // مدیریت نمایش نشانگر بارگذاری
            if (_showLoader)
            {
                // Only navigations that pass every check above reach here and load in the web
                // view, so the indicator appears just for them.
                LoadingIndicator.IsVisible = true;
                LoadingIndicator.IsRunning = true;
            }
        }

        /// <summary>
        /// Runs when a load finishes. If _showLoader is set, the indicator is stopped and the flag
        /// is cleared. A failed result switches to the offline layout and skips script injection.
        /// On success, four scripts are started in turn without awaiting their completion, and
        /// cookies are flushed after them.
        /// </summary>
        private void WebView_Navigated(object sender, WebNavigatedEventArgs e)

        {
            // توقف نمایش نشانگر بارگذاری
            if (_showLoader)
            {
                LoadingIndicator.IsRunning = false;
                LoadingIndicator.IsVisible = false;
                _showLoader = false;
            }

            if (e.Result != WebNavigationResult.Success)
            {
                ShowNoInternetMessage();
                return;
            }

            try
            {
                // حل مشکل کیبورد در حالت فول اسکرین
                var keyboardFixScript = @"
                    (function() {
                        document.querySelectorAll('input, textarea').forEach(input => {
                            input.addEventListener('focus', function() {
                                setTimeout(() => {
                                    this.scrollIntoView({ behavior: 'smooth', block: 'center' });
                                }, 300);
                            });
                        });
                    })();";

                // The keyboard script adds focus listeners only to fields that exist when it runs,
                // so fields the page adds later are not scrolled. A focused field is scrolled to
                // the vertical centre 300 ms after it gains focus.
                MyWebView.EvaluateJavaScriptAsync(keyboardFixScript);

                // مدیریت خاص لینک‌های اسلایدر
                var sliderLinkFixScript = @"
                    (function() {
                        document.querySelectorAll('.topSuggestionsSlider-link').forEach(function(link) {
                            link.addEventListener('click', function(e) {
                                e.preventDefault();
                                window.location.href = 'external:' + this.href;
                            });
                        });
                    })();";

                // Slider links are rewritten to an "external:" URL. That URL reaches
                // WebView_Navigating, which cancels it and opens the link in another app.
                MyWebView.EvaluateJavaScriptAsync(sliderLinkFixScript);

                // Turns off text selection and the long-press callout everywhere except inputs and
                // textareas, and cancels the context menu except on those fields.
                var preventSelectionScript = @"
(function() {

    // غیرفعال کردن انتخاب متن
    const style = document.createElement('style');
    style.innerHTML = `
        * {
            -webkit-user-select: none !important;
            user-select: none !important;
            -webkit-touch-callout: none !important;
        }

        input, textarea {
            -webkit-user-select: text !important;
            user-select: text !important;
            -webkit-touch-callout: default !important;
        }
    `;
    document.head.appendChild(style);

    // جلوگیری از منوی کپی
    document.addEventListener('contextmenu', function(e) {
        if (!(e.target.tagName === 'INPUT' || e.target.tagName === 'TEXTAREA')) {
            e.preventDefault();
        }
    });

})();
";

                MyWebView.EvaluateJavaScriptAsync(preventSelectionScript);

                // Copy is blocked unless its target is an input or textarea. Cut is blocked
                // everywhere, including form fields.
                var preventCopyScript = @"
(function() {

    document.addEventListener('copy', function(e) {
        if (!(e.target.tagName === 'INPUT' || e.target.tagName === 'TEXTAREA')) {
            e.preventDefault();
        }
    });

    document.addEventListener('cut', function(e) {
        e.preventDefault();
    });

})();
";

                MyWebView.EvaluateJavaScriptAsync(preventCopyScript);

            }
            catch (Exception)
            {
                // ignore JS errors
            }

            // همگام‌سازی مجدد کوکی‌ها
            try { Android.Webkit.CookieManager.Instance.Flush(); } catch { }
        }

        /// <summary>
        /// Sets _showLoader so the next load shows the indicator. With internet, it loads the home
        /// address when the view has no source or no remembered URL. Otherwise it reloads the
        /// current page and assigns _lastRequestedUrl only if Reload throws. Without internet, the
        /// offline layout stays.
        /// </summary>
        private async void RetryButton_Clicked(object sender, EventArgs e)
        {
            _showLoader = true;
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                ShowWebView();
                if (MyWebView.Source == null || string.IsNullOrEmpty(_lastRequestedUrl))
                {
                    MyWebView.Source = "https://home.example";
                }
                else
                {
                    try
                    {
                        MyWebView.Reload();
                    }
                    catch
                    {
                        MyWebView.Source = _lastRequestedUrl;
                    }
                }
            }
            else
            {
                ShowNoInternetMessage();
            }
        }

        // بازگشت با دکمه بک اندرویدی
        protected override bool OnBackButtonPressed()
        {
            try
            {
                // Back moves through web history while any remains. After that, the base handling
                // applies.
                if (MyWebView.CanGoBack)
                {
                    MyWebView.GoBack();
                    return true;
                }
            }
            catch { }
            return base.OnBackButtonPressed();
        }

        // ارسال مجدد درخواست در صورت قطع و وصل مجدد اینترنت
        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Only a change from no internet to internet triggers a reload. Events that report
            // internet while the flag is already true do nothing, and a change to offline only
            // records the new state.
            bool internetAvailable = e.NetworkAccess == NetworkAccess.Internet;

            // The flag is read and updated on the main thread, which keeps it in order with the UI
            // handlers that run there.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (internetAvailable && !_internetPreviouslyAvailable && !string.IsNullOrEmpty(_lastRequestedUrl))
                {
                    _showLoader = true;
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        CheckInternetAndLoadWeb();
                    });
                }
                _internetPreviouslyAvailable = internetAvailable;
            });
        }

        // پاکسازی منابع هنگام خروج از صفحه
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Undoes the subscription made in the constructor, so the page stops reacting to
            // network changes while it is not shown.
            Connectivity.Current.ConnectivityChanged -= Connectivity_ConnectivityChanged;

            try { Android.Webkit.CookieManager.Instance.Flush(); } catch { }

            // If a new handler is attached later, HandlerChanged fires again and the cookie and
            // settings setup runs afresh.
            try { MyWebView.Handler?.DisconnectHandler(); } catch { }

            MyWebView.Source = null;
        }

        /// <summary>
        /// Shape of the JSON carried by share: links. The lowercase property names must match the
        /// JSON keys exactly, because deserialization is case-sensitive by default.
        /// </summary>
        public class ShareData
        {
            public string title { get; set; }
            public string text { get; set; }
            public string url { get; set; }
        }
    }
}
