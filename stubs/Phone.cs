// The stand-in phone. Android cannot run on this machine, so this program does what Android does
// at launch (creates MainApplication and MainActivity and runs their OnCreate), runs the app's one
// UI thread as a main loop, and takes a person's actions as typed lines, one a line, printing what
// the app does and, after each action, what the screen shows.
using System.Collections.Concurrent;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Webkit;

namespace NorlaRio.Stubs
{
    public class Phone
    {
        private const string Actions = "open URL | fail URL | offline | online | retry | back | leave | "
            + "files [multiple] [TYPE...] | pick URI... | cancel | fullscreen | exit-fullscreen | window URL";

        private readonly ConcurrentQueue<Action> _mainLoop = new();
        private readonly int _mainThread = Environment.CurrentManagedThreadId;
        private readonly TextWriter _out;
        private MainActivity _activity;
        private MainPage _page;
        private Android.Webkit.WebView _webView;
        private int? _chooserRequest;

        private Phone(TextWriter output, bool networkUp)
        {
            _out = output;
            Network = new PhoneNetwork(networkUp);
        }

        public static Phone Current { get; private set; }

        public PhoneNetwork Network { get; }

        public bool OnMainThread => Environment.CurrentManagedThreadId == _mainThread;

        /// <summary>dotnet run [--offline]; then one action a line.</summary>
        public static void Main(string[] args)
        {
            var phone = Launch(Console.Out, networkUp: !args.Contains("--offline"));
            phone.Print("actions: " + Actions);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                phone.Do(line);
            }
        }

        /// <summary>Starts the app as Android does and lets its first work run.</summary>
        public static Phone Launch(TextWriter output, bool networkUp)
        {
            var phone = Current = new Phone(output, networkUp);
            // A fresh cookie manager is made on each launch, unlike Android's, which keeps its
            // cookies across launches.
            CookieManager.Instance = new CookieManager();
            phone.Print($"phone: network {(networkUp ? "up" : "down")}, launching NorlaRio");
            // Only the application and one MainActivity are made, and only OnCreate runs, where
            // Android also runs OnStart and OnResume before the activity is shown.
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            phone._activity = new MainActivity();
            phone._activity.PerformCreate();
            phone._page = (MainPage)phone._activity.MauiWindow.Page;
            phone._webView = (Android.Webkit.WebView)phone._page.FindByName<Microsoft.Maui.Controls.WebView>("MyWebView").Handler.PlatformView;
            phone.PrintStart();
            phone.Settle();
            return phone;
        }

        public void Print(string line) => _out.WriteLine(line);

        /// <summary>Queues work for the UI thread's main loop.</summary>
        public void Post(Action action) => _mainLoop.Enqueue(action);

        /// <summary>Does one typed action, lets the app's work run, and prints the screen.</summary>
        public void Do(string line)
        {
            var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return;
            Print("> " + line.Trim());
            string argument = words.Length > 1 ? words[1] : null;
            bool wasOpen = !_activity.IsFinishing;
            switch (words[0])
            {
                case "offline":
                case "online":
                    Network.Switch(words[0] == "online");
                    break;
                case var _ when _activity.IsFinishing:
                    Print("phone: NorlaRio is closed");
                    return;
                case "open" when argument != null:
                case "fail" when argument != null:
                    _webView.Open(argument, fails: words[0] == "fail");
                    break;
                case "retry":
                    var layout = _page.FindByName<VerticalStackLayout>("NoInternetLayout");
                    if (layout.IsVisible) layout.Children.OfType<Button>().Single().SendClicked();
                    else Print("phone: no Retry button on the screen");
                    break;
                case "back":
                    _activity.OnBackPressed();
                    break;
                case "leave":
                    _activity.Finish();
                    break;
                case "files":
                    var multiple = words.Contains("multiple");
                    var types = words.Skip(1).Where(word => word != "multiple").ToArray();
                    var chooserParams = new WebChromeClient.FileChooserParams(types, multiple ? ChromeFileChooserMode.OpenMultiple : ChromeFileChooserMode.Open);
                    if (ChromeClient()?.OnShowFileChooser(_webView, new PageCallback(this), chooserParams) == false)
                        Print("page: the file request was not taken");
                    break;
                case "pick" when argument != null:
                case "cancel":
                    Choose(words[0] == "cancel" ? Array.Empty<string>() : words.Skip(1).ToArray());
                    break;
                case "fullscreen":
                    ChromeClient()?.OnShowCustomView(new Android.Views.View(_activity), new PageCallback(this));
                    break;
                case "exit-fullscreen":
                    ChromeClient()?.OnHideCustomView();
                    break;
                case "window" when argument != null:
                    var message = new Android.OS.Message
                    {
                        Obj = new Android.Webkit.WebView.WebViewTransport(),
                        Callback = sent => ((Android.Webkit.WebView.WebViewTransport)sent.Obj).WebView?.LoadUrl(argument),
                    };
                    if (ChromeClient()?.OnCreateWindow(_webView, false, true, message) == false)
                        Print("page: the new window was not opened");
                    break;
                default:
                    Print("phone: unknown action; actions: " + Actions);
                    return;
            }
            if (wasOpen && _activity.IsFinishing) Print("phone: NorlaRio closed");
            Settle();
        }

        /// <summary>What Android does when the app starts an activity for a result: here the file chooser.</summary>
        internal void StartActivityForResult(Intent intent, int requestCode)
        {
            // Handles only a chooser intent whose target sits under ExtraIntent, as the app builds
            // it. Unlike Android, no activity starts, and the result waits for a typed pick or
            // cancel.
            var target = (Intent)intent.Extras[Intent.ExtraIntent];
            var extraTypes = target.Extras.TryGetValue(Intent.ExtraMimeTypes, out var types) ? string.Join(",", (string[])types) : "none";
            Print($"phone: file chooser \"{intent.Extras[Intent.ExtraTitle]}\" for request {requestCode}: {target.Action}, "
                + $"{string.Join(",", target.Categories)}, type {target.Type}, extra types {extraTypes}, "
                + $"several {On(target.Extras.ContainsKey(Intent.ExtraAllowMultiple))}");
            _chooserRequest = requestCode;
        }

        /// <summary>The person picks files in the chooser, or cancels it with none.</summary>
        private void Choose(string[] uris)
        {
            if (_chooserRequest is not int requestCode)
            {
                Print("phone: no file chooser is open");
                return;
            }
            _chooserRequest = null;
            Intent data = null;
            if (uris.Length == 1)
            {
                data = new Intent { Data = Android.Net.Uri.Parse(uris[0]) };
            }
            else if (uris.Length > 1)
            {
                data = new Intent { ClipData = new ClipData() };
                foreach (var uri in uris) data.ClipData.AddItem(new ClipData.Item(Android.Net.Uri.Parse(uri)));
            }
            _activity.PerformActivityResult(requestCode, data == null ? Result.Canceled : Result.Ok, data);
        }

        private WebChromeClient ChromeClient()
        {
            if (_webView.WebChromeClient == null) Print("phone: the WebView has no chrome client");
            return _webView.WebChromeClient;
        }

        /// <summary>Prints the screen, and again after the UI thread's queued work, such as loads, has run.</summary>
        private void Settle()
        {
            // Queued work runs only here, after each typed action, unlike Android's main looper,
            // which runs it as soon as the thread is free. Work that a delayed dispatch posts
            // after this returns waits for the next action.
            PrintScreen();
            if (_mainLoop.IsEmpty) return;
            while (_mainLoop.TryDequeue(out var action))
            {
                action();
            }
            PrintScreen();
        }

        private void PrintStart()
        {
            var window = _activity.Window;
            bool darkIcons = ((SystemUiFlags)window.DecorView.SystemUiVisibility).HasFlag(SystemUiFlags.LightStatusBar);
            Print($"MainActivity: soft input {window.SoftInputMode}, status bar {window.StatusBarColor}{(darkIcons ? " with dark icons" : "")}");
            var settings = _webView.Settings;
            var cookies = CookieManager.Instance;
            Print($"webview settings: JavaScript {On(settings.JavaScriptEnabled)}, DOM storage {On(settings.DomStorageEnabled)}, "
                + $"database {On(settings.DatabaseEnabled)}, media without a gesture {On(!settings.MediaPlaybackRequiresUserGesture)}, "
                + $"cache {settings.CacheMode}, cookies {On(cookies.AcceptCookie)}, third-party cookies {On(cookies.ThirdPartyCookiesAccepted.Contains(_webView))}, "
                + $"chrome client {_webView.WebChromeClient?.GetType().Name ?? "none"}");
        }

        private void PrintScreen()
        {
            var decor = (ViewGroup)_activity.Window.DecorView;
            var webView = _page.FindByName<Microsoft.Maui.Controls.WebView>("MyWebView");
            var spinner = _page.FindByName<ActivityIndicator>("LoadingIndicator");
            string layer = decor.Children.Count > 0 ? "full-screen video"
                : _page.FindByName<VerticalStackLayout>("NoInternetLayout").IsVisible ? "no-internet screen with Retry"
                : webView.IsVisible ? $"web page {_webView.Url ?? "(blank)"}" : "blank";
            var flags = (SystemUiFlags)decor.SystemUiVisibility;
            string statusBar = flags.HasFlag(SystemUiFlags.Fullscreen) ? "hidden"
                : _activity.Window.StatusBarColor + (flags.HasFlag(SystemUiFlags.LightStatusBar) ? " dark icons" : " light icons");
            Print($"screen: {layer} | spinner {On(spinner.IsVisible && spinner.IsRunning)} | status bar {statusBar}"
                + $"{(flags.HasFlag(SystemUiFlags.HideNavigation) ? " | navigation bar hidden" : "")}"
                + $" | back {(webView.CanGoBack ? "goes back" : "closes")} | source {(webView.Source as UrlWebViewSource)?.Url ?? "none"}");
        }

        private static string On(bool value) => value ? "on" : "off";

        /// <summary>The page's side of a file request and of a full-screen video.</summary>
        private sealed class PageCallback : Java.Lang.Object, IValueCallback, WebChromeClient.ICustomViewCallback
        {
            private readonly Phone _phone;

            public PageCallback(Phone phone) => _phone = phone;

            public void OnReceiveValue(Java.Lang.Object value) =>
                _phone.Print("page received files: " + (value?.Items == null ? "none" : string.Join(", ", value.Items)));

            public void OnCustomViewHidden() => _phone.Print("page: video is back inline");
        }
    }

    /// <summary>The phone's network, which the person switches; Essentials' Connectivity reads it.</summary>
    public class PhoneNetwork : IConnectivity
    {
        public PhoneNetwork(bool up) => IsUp = up;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        public bool IsUp { get; private set; }

        public NetworkAccess NetworkAccess => IsUp ? NetworkAccess.Internet : NetworkAccess.None;

        public IEnumerable<ConnectionProfile> ConnectionProfiles => IsUp ? new[] { ConnectionProfile.WiFi } : Array.Empty<ConnectionProfile>();

        internal void Switch(bool up)
        {
            IsUp = up;
            Phone.Current.Print($"phone: network {(up ? "up" : "down")}, {ConnectivityChanged?.GetInvocationList().Length ?? 0} app(s) listening");
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles));
        }
    }
}
