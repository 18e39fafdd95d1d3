// Stand-in for MAUI's Android layer (the net10.0-android parts of Microsoft.Maui.Core, .Controls
// and .Essentials), which is not served on this machine: the application and activity base
// classes, the handlers that give the window, the page and the WebView their platform views, and
// the Essentials services that Android supplies. Everything else is the real MAUI package.
using System.Reflection;
using Android.Runtime;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using NorlaRio.Stubs;

namespace Microsoft.Maui.ApplicationModel
{
    public static class Platform
    {
        public static Android.App.Activity CurrentActivity { get; internal set; }
    }
}

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership)
        {
        }

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>Hands MAUI the phone's UI thread and services, then builds the app.</summary>
        public override void OnCreate()
        {
            DispatcherProvider.SetCurrent(new MainThreadDispatcher());
            // Hands Connectivity, Launcher and Share the phone's own implementations through their
            // non-public setters, so they never reach Android's services.
            Hand(typeof(Connectivity), "SetCurrent", Phone.Current.Network);
            var apps = new PhoneApps();
            Hand(typeof(Launcher), "SetDefault", apps);
            Hand(typeof(Share), "SetDefault", apps);
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }

        private static void Hand(Type essential, string setter, object implementation) =>
            essential.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { implementation });
    }

    public class MauiAppCompatActivity : Android.App.Activity
    {
        internal Controls.Window MauiWindow { get; private set; }

        /// <summary>Creates the app's window and connects it, its page and the page's WebViews to handlers.</summary>
        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ApplicationModel.Platform.CurrentActivity = this;
            var context = new MauiContext(new WindowServices(IPlatformApplication.Current.Services));
            MauiWindow = (Controls.Window)IPlatformApplication.Current.Application.CreateWindow(new ActivationState(context));
            Connect(MauiWindow, new StandInWindowHandler(), context);
            Connect(MauiWindow.Page, new StandInPageHandler(), context);
            // Handlers are connected only here, to the window, its page and the WebViews present
            // at creation. Elements added later get no handler, unlike MAUI, which connects them
            // as they join the tree.
            foreach (var webView in MauiWindow.Page.GetVisualTreeDescendants().OfType<Controls.WebView>())
            {
                Connect(webView, new StandInWebViewHandler(), context);
            }
        }

        public override void OnBackPressed()
        {
            if (!((IWindow)MauiWindow).BackButtonClicked())
            {
                base.OnBackPressed();
            }
        }

        protected override void OnDestroy()
        {
            ((IWindow)MauiWindow).Destroying();
            base.OnDestroy();
        }

        private static void Connect(Controls.Element element, IElementHandler handler, IMauiContext context)
        {
            handler.SetMauiContext(context);
            element.Handler = handler;
        }
    }

    internal class StandInWindowHandler : WindowHandler
    {
        protected override object CreatePlatformElement() => ApplicationModel.Platform.CurrentActivity;
    }

    internal class StandInPageHandler : PageHandler
    {
        protected override object CreatePlatformView() => new Android.Views.View(ApplicationModel.Platform.CurrentActivity);
    }

    /// <summary>The WebView's platform view is the phone's Android.Webkit.WebView.</summary>
    internal class StandInWebViewHandler : WebViewHandler, IWebViewDelegate
    {
        private static readonly PropertyMapper<IWebView, IWebViewHandler> StandInMapper = new(Mapper)
        {
            [nameof(IWebView.Source)] = (handler, view) => view.Source?.Load((IWebViewDelegate)handler),
        };

        private static readonly CommandMapper<IWebView, IWebViewHandler> StandInCommands = new(CommandMapper)
        {
            [nameof(IWebView.GoBack)] = (handler, view, arg) => Web(handler).GoBack(),
            [nameof(IWebView.Reload)] = (handler, view, arg) => Web(handler).Reload(),
            [nameof(IWebView.EvaluateJavaScriptAsync)] = (handler, view, arg) =>
            {
                // The script is not run for a result: the request completes with null at once,
                // where MAUI returns what the script evaluated to.
                var request = (EvaluateJavaScriptAsyncRequest)arg;
                Web(handler).EvaluateJavascript(request.Script, null);
                request.SetResult(null);
            },
        };

        public StandInWebViewHandler() : base(StandInMapper, StandInCommands)
        {
        }

        protected override object CreatePlatformView()
        {
            var webView = new Android.Webkit.WebView(ApplicationModel.Platform.CurrentActivity);
            webView.SetWebViewClient(new MauiWebViewClient(VirtualView));
            return webView;
        }

        protected override void DisconnectHandler(object platformView)
        {
            var webView = (Android.Webkit.WebView)platformView;
            webView.SetWebViewClient(null);
            webView.SetWebChromeClient(null);
            Phone.Current.Print("webview: disconnected");
            base.DisconnectHandler(platformView);
        }

        void IWebViewDelegate.LoadUrl(string url) => Web(this).LoadUrl(url);

        /// <summary>
        /// Loading an HTML string throws here, where MAUI's Android WebView loads it with the base
        /// URL.
        /// </summary>
        void IWebViewDelegate.LoadHtml(string html, string baseUrl) => throw new NotSupportedException();

        private static Android.Webkit.WebView Web(IWebViewHandler handler) => (Android.Webkit.WebView)handler.PlatformView;
    }

    /// <summary>Raises the MAUI WebView's Navigating before a load and Navigated when it ends.</summary>
    internal class MauiWebViewClient : Android.Webkit.WebViewClient
    {
        private readonly IWebView _view;
        private WebNavigationResult _result = WebNavigationResult.Success;

        public MauiWebViewClient(IWebView view) => _view = view;

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request) =>
            _view.Navigating(WebNavigationEvent.NewPage, request.Url.ToString());

        public override void OnReceivedError(Android.Webkit.WebView view, Android.Webkit.IWebResourceRequest request) =>
            _result = WebNavigationResult.Failure;

        public override void OnPageFinished(Android.Webkit.WebView view, string url)
        {
            _view.CanGoBack = view.CanGoBack();
            _view.Navigated(WebNavigationEvent.NewPage, url, _result);
            _result = WebNavigationResult.Success;
        }
    }

    /// <summary>The app's services, with the phone's alert dialogs for the window.</summary>
    internal class WindowServices : IServiceProvider
    {
        private static readonly Type AlertSubscription = typeof(Controls.Page).Assembly.GetType("Microsoft.Maui.Controls.Platform.IAlertManagerSubscription");
        private readonly IServiceProvider _services;
        private readonly object _alerts = DispatchProxy.Create(AlertSubscription, typeof(AlertDialogs));

        public WindowServices(IServiceProvider services) => _services = services;

        public object GetService(Type serviceType) =>
            serviceType == AlertSubscription ? _alerts : _services.GetService(serviceType);
    }

    /// <summary>Shows a page's alert; the person taps its button.</summary>
    public class AlertDialogs : DispatchProxy
    {
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            // Answers at once as if Accept were tapped, or Cancel when there is no Accept, without
            // waiting for a person as MAUI's dialog does.
            if (args[1] is AlertArguments alert)
            {
                Phone.Current.Print($"alert: {alert.Title} | {alert.Message} | {alert.Accept ?? alert.Cancel}");
                alert.SetResult(alert.Accept != null);
            }
            return null;
        }
    }

    /// <summary>The phone's one UI thread: work from elsewhere waits for its main loop.</summary>
    internal class MainThreadDispatcher : IDispatcherProvider, IDispatcher
    {
        public bool IsDispatchRequired => !Phone.Current.OnMainThread;

        public IDispatcher GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            Phone.Current.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            Task.Delay(delay).ContinueWith(_ => Phone.Current.Post(action));
            return true;
        }

        /// <summary>
        /// Timers are not supported here, where MAUI returns a working dispatcher timer.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }

    /// <summary>The phone's other apps: they say what they were asked to open or share.</summary>
    internal class PhoneApps : ILauncher, IShare
    {
        /// <summary>
        /// Reports every URI as openable, where Android checks for an app that handles it.
        /// </summary>
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri) => Open(uri.OriginalString);

        public Task<bool> OpenAsync(OpenFileRequest request) => throw new NotSupportedException();

        public Task<bool> TryOpenAsync(Uri uri) => Open(uri.OriginalString);

        public Task RequestAsync(ShareTextRequest request)
        {
            Phone.Current.Print($"share sheet: title={request.Title} | text={request.Text} | url={request.Uri}");
            return Task.CompletedTask;
        }

        public Task RequestAsync(ShareFileRequest request) => throw new NotSupportedException();

        public Task RequestAsync(ShareMultipleFilesRequest request) => throw new NotSupportedException();

        private static Task<bool> Open(string address)
        {
            Phone.Current.Print($"opened in another app: {address}");
            return Task.FromResult(true);
        }
    }
}
