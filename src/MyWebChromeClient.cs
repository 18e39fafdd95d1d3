/*
 * Handles a WebView's requests to pick files, show full-screen content and open new windows on
 * Android. OnShowFileChooser stores the page's callback in a static field and launches a system
 * picker with request code 0. MainActivity.OnActivityResult then passes the outcome to the static
 * OnActivityResult, which delivers any chosen URIs and clears the field. The custom-view methods
 * place a full-screen view over the window's decor view and restore the earlier system UI flags
 * when it is hidden. Windows that a page opens get a client that sends their navigations to an
 * external app.
 */
using Android.Webkit;
using Android.Content;
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Util;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Android.Views;
using Android.Widget;

namespace NorlaRio
{
    public class MyWebChromeClient : WebChromeClient
    {
        /// <summary>
        /// It is static because the result comes back through the activity, which holds no
        /// reference to this client. Only one request can be pending, and a new chooser request
        /// overwrites it.
        /// </summary>
        private static IValueCallback _filePathCallback;
        private Android.Views.View _customView;
        private ICustomViewCallback _customViewCallback;
        private FrameLayout _fullscreenContainer;
        private StatusBarVisibility _systemUiVisibility;

        public override bool OnShowFileChooser(Android.Webkit.WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams)
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if (activity == null)
                return false;

            try
            {
                // The callback is stored before the picker starts so that OnActivityResult can
                // answer it later.
                _filePathCallback = filePathCallback;

                // ساخت اینتنت انتخاب فایل
                Intent intent = new Intent(Intent.ActionGetContent);
                // CategoryOpenable restricts the picker to content that can be opened as a stream.
                intent.AddCategory(Intent.CategoryOpenable);

                // تنظیم نوع فایل‌های قابل انتخاب
                var acceptTypes = fileChooserParams?.GetAcceptTypes();
                // Any type is accepted when the page gives no accept types or only blank ones.
                string mimeType = "*/*";

                if (acceptTypes != null && acceptTypes.Length > 0)
                {
                    // بررسی و حذف مقادیر نال یا خالی
                    var validTypes = acceptTypes.Where(t => !string.IsNullOrWhiteSpace(t)).ToArray();

                    if (validTypes.Length == 1)
                    {
                        mimeType = validTypes[0];
                    }
                    else if (validTypes.Length > 1)
                    {
                        // در صورت انتخاب چند نوع فایل، از پشتیبانی MIME_TYPES استفاده می‌کنیم
                        mimeType = "*/*";
                        intent.PutExtra(Intent.ExtraMimeTypes, validTypes);
                    }
                }

                intent.SetType(mimeType);

                // فعال‌سازی انتخاب چند فایل در صورت نیاز
                if (fileChooserParams.Mode == ChromeFileChooserMode.OpenMultiple)
                {
                    // With multiple selection the picker returns its items in ClipData, which
                    // OnActivityResult reads first.
                    intent.PutExtra(Intent.ExtraAllowMultiple, true);
                }

                // ایجاد فرم انتخاب فایل
                Intent chooserIntent = Intent.CreateChooser(intent, "انتخاب فایل");
                activity.StartActivityForResult(chooserIntent, 0);

                // Returning true tells the WebView that the callback will be answered later.
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("WebChromeClient", ex.ToString());
                // The callback is answered and cleared so that no request is left pending, and
                // false reports that no chooser was shown.
                filePathCallback?.OnReceiveValue(null);
                _filePathCallback = null;
                return false;
            }
        }

        public static void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data)
        {
            // A result with no pending callback is ignored, so a request that was already answered
            // is not answered twice.
            if (_filePathCallback == null)
                return;

            try
            {
                Android.Net.Uri[] results = null;
                // If the user cancels or no data comes back, results stays null and that null is
                // passed to the callback.
                if (resultCode == Android.App.Result.Ok && data != null)
                {
                    if (data.ClipData != null)
                    {
                        // انتخاب چند فایل
                        var clipData = data.ClipData;
                        List<Android.Net.Uri> uriList = new List<Android.Net.Uri>();
                        // Items without a URI are skipped. For example, three clip items with one
                        // missing URI give an array of two.
                        for (int i = 0; i < clipData.ItemCount; i++)
                        {
                            var uri = clipData.GetItemAt(i)?.Uri;
                            if (uri != null)
                                uriList.Add(uri);
                        }
                        results = uriList.ToArray();
                    }
                    else if (data.Data != null)
                    {
                        // انتخاب تنها یک فایل
                        results = new Android.Net.Uri[] { data.Data };
                    }
                }
                _filePathCallback?.OnReceiveValue(results);
                // The callback is cleared after it is answered, so a later result cannot reach it
                // again.
                _filePathCallback = null;
            }
            catch (Exception ex)
            {
                Log.Error("WebChromeClient", $"Error in OnActivityResult: {ex}");
                _filePathCallback?.OnReceiveValue(null);
                _filePathCallback = null;
            }
        }

        public override void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback)
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if (activity == null) return;

            // While a custom view is already shown, a second one is dismissed at once and the
            // first stays in place.
            if (_customView != null)
            {
                callback.OnCustomViewHidden();
                return;
            }

            _customView = view;
            _customViewCallback = callback;
            // A new container is created for each show, so that hiding can remove it from the
            // decor view as one unit.
            _fullscreenContainer = new FrameLayout(activity);
            view.LayoutParameters = new FrameLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                ViewGroup.LayoutParams.MatchParent
            );
            _fullscreenContainer.AddView(view);

            ((ViewGroup)activity.Window.DecorView).AddView(_fullscreenContainer);
            // Hides the status and navigation bars; ImmersiveSticky lets a swipe reveal them
            // briefly without leaving full screen. The flags in force before are kept so that
            // OnHideCustomView can restore them.
            _systemUiVisibility = activity.Window.DecorView.SystemUiVisibility;
            activity.Window.DecorView.SystemUiVisibility = (StatusBarVisibility)(SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky);
        }

        public override void OnHideCustomView()
        {
            var activity = Microsoft.Maui.ApplicationModel.Platform.CurrentActivity;
            if (activity == null) return;

            // This guard makes a repeated hide, or a hide without a show, do nothing.
            if (_customView == null)
                return;

            ((ViewGroup)activity.Window.DecorView).RemoveView(_fullscreenContainer);
            _fullscreenContainer = null;
            _customView = null;
            // This restores the flags saved in OnShowCustomView, which leaves full-screen mode.
            activity.Window.DecorView.SystemUiVisibility = _systemUiVisibility;
            // The WebView is told that the custom view has been hidden.
            _customViewCallback?.OnCustomViewHidden();
        }

        public override bool OnCreateWindow(Android.Webkit.WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg)
        {
            // The message carries a transport. Setting its WebView and sending the message hands
            // the new view to the WebView that asked for the window.
            Android.Webkit.WebView.WebViewTransport transport = (Android.Webkit.WebView.WebViewTransport)resultMsg.Obj;
            Android.Webkit.WebView newWebView = new Android.Webkit.WebView(view.Context);

            // Navigations in the new window go through ExternalWebViewClient instead of loading in
            // the app.
            newWebView.SetWebViewClient(new ExternalWebViewClient());

            transport.WebView = newWebView;
            resultMsg.SendToTarget();
            return true;
        }

        // کلاس WebViewClient سفارشی
        public class ExternalWebViewClient : WebViewClient
        {
            public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request)
            {
                // چنانچه URL درخواستی کامل باشد:
                var url = request?.Url?.ToString();
                if (!string.IsNullOrEmpty(url))
                {
                    // OpenAsync is not awaited and its task is discarded. Only an exception thrown
                    // synchronously reaches the empty catch, which then falls through so that the
                    // WebView loads the URL itself.
                    try
                    {
                        // استفاده از Launcher جهت باز کردن URL در مرورگر خارجی
                        _ = Launcher.OpenAsync(url);
                        // Returning true stops the WebView from loading the URL that was handed to
                        // the launcher.
                        return true;
                    }
                    catch { }
                }

                // An empty URL, or a launch that throws at once, leaves the navigation to the
                // WebView.
                return false;
            }
        }
    }
}
