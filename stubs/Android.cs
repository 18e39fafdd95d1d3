// Stand-in for the Android API (Mono.Android) that the app's files call. The Android workload is
// not served on this machine, so these classes replace it with the members that the app uses, and
// keep the state that the app sets so that the stand-in phone (Phone.cs) can show it.
using NorlaRio.Stubs;

namespace Java.Lang
{
    public class Object
    {
        /// <summary>The items of a Java array handed to Java as one object.</summary>
        public Object[] Items { get; private set; }

        public static implicit operator Object(Object[] items) => items == null ? null : new Object { Items = items };
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public class GeneratedEnumAttribute : Attribute
    {
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }
}

namespace Android.Util
{
    public static class Log
    {
        /// <summary>
        /// Writes to standard error with an "E/tag: " prefix, where Android writes to its system
        /// log (logcat).
        /// </summary>
        public static void Error(string tag, string message) => Console.Error.WriteLine($"E/{tag}: {message}");
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(int Argb)
    {
        /// <summary>
        /// Reads only hex digits after an optional '#'. So "#RRGGBB" keeps alpha 0 here, where
        /// Android sets it to FF, and a color name such as "red" throws FormatException instead of
        /// being parsed.
        /// </summary>
        public static Color ParseColor(string colorString) => new(Convert.ToInt32(colorString.TrimStart('#'), 16));

        public override string ToString() => $"#{Argb & 0xFFFFFF:X6}";
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _uriString;

        private Uri(string uriString) => _uriString = uriString;

        public static Uri Parse(string uriString) => new(uriString);

        public override string ToString() => _uriString;
    }
}

namespace Android.OS
{
    public class Bundle
    {
    }

    public enum BuildVersionCodes
    {
        Lollipop = 21,
        M = 23,
        UpsideDownCake = 34,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// Always reports API 34, whatever device would run the app.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Message
    {
        public Java.Lang.Object Obj { get; set; }

        /// <summary>What the message's target does when it arrives.</summary>
        public Action<Message> Callback { get; set; }

        /// <summary>
        /// Calls Callback at once on the calling thread, where Android queues the message on its
        /// target Handler and handles it later on that Handler's thread.
        /// </summary>
        public void SendToTarget() => Callback?.Invoke(this);
    }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraMimeTypes = "android.intent.extra.MIME_TYPES";
        public const string ExtraAllowMultiple = "android.intent.extra.ALLOW_MULTIPLE";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        public Intent(string action = null) => Action = action;

        public string Action { get; }
        public string Type { get; private set; }
        public List<string> Categories { get; } = new();
        public Dictionary<string, object> Extras { get; } = new();
        public Android.Net.Uri Data { get; set; }
        public ClipData ClipData { get; set; }

        public void AddCategory(string category) => Categories.Add(category);

        public void PutExtra(string name, string[] value) => Extras[name] = value;

        public void PutExtra(string name, bool value) => Extras[name] = value;

        public void SetType(string type) => Type = type;

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.Extras[ExtraIntent] = target;
            chooser.Extras[ExtraTitle] = title;
            return chooser;
        }
    }

    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items = new();

        public int ItemCount => _items.Count;

        public void AddItem(Item item) => _items.Add(item);

        public Item GetItemAt(int index) => _items[index];

        public class Item : Java.Lang.Object
        {
            public Item(Android.Net.Uri uri) => Uri = uri;

            public Android.Net.Uri Uri { get; }
        }
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        Density = 0x1000,
    }

    public enum LaunchMode
    {
        SingleTop = 1,
    }
}

namespace Android.Views
{
    public enum SoftInput
    {
        AdjustResize = 0x10,
    }

    public enum StatusBarVisibility
    {
    }

    [Flags]
    public enum SystemUiFlags
    {
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        ImmersiveSticky = 0x1000,
        LightStatusBar = 0x2000,
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context) => Context = context;

        public Android.Content.Context Context { get; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
    }

    public class ViewGroup : View
    {
        public ViewGroup(Android.Content.Context context) : base(context)
        {
        }

        public List<View> Children { get; } = new();

        public void AddView(View child) => Children.Add(child);

        public void RemoveView(View view) => Children.Remove(view);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;

            /// <summary>
            /// Ignores width and height, which Android keeps on the params object.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }
    }

    public class Window
    {
        public Window(Android.Content.Context context) => DecorView = new Android.Widget.FrameLayout(context);

        public SoftInput SoftInputMode { get; private set; }
        public Android.Graphics.Color StatusBarColor { get; private set; }
        public View DecorView { get; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;

        public void SetStatusBarColor(Android.Graphics.Color color) => StatusBarColor = color;
    }
}

namespace Android.Widget
{
    public class FrameLayout : Android.Views.ViewGroup
    {
        public FrameLayout(Android.Content.Context context) : base(context)
        {
        }

        public new class LayoutParams : Android.Views.ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
    }

    public enum Result
    {
        Canceled = 0,
        Ok = -1,
    }

    public class Application : Android.Content.Context
    {
        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Android.Content.Context
    {
        public Activity() => Window = new Android.Views.Window(this);

        public Android.Views.Window Window { get; }
        public bool IsFinishing { get; private set; }

        public void StartActivityForResult(Android.Content.Intent intent, int requestCode) => Phone.Current.StartActivityForResult(intent, requestCode);

        /// <summary>
        /// Calls OnDestroy at once, where Android finishes the activity later through its
        /// lifecycle, after OnPause and OnStop.
        /// </summary>
        public void Finish()
        {
            IsFinishing = true;
            OnDestroy();
        }

        /// <summary>
        /// Finishes the activity, unlike Android 12 and later, where back on a root launcher
        /// activity moves its task to the back without finishing it.
        /// </summary>
        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data)
        {
        }

        // What Android itself calls on the activity.
        internal void PerformCreate() => OnCreate(null);

        internal void PerformActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Webkit
{
    public enum CacheModes
    {
        Default = -1,
    }

    public enum ChromeFileChooserMode
    {
        Open = 0,
        OpenMultiple = 1,
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
        public bool MediaPlaybackRequiresUserGesture { get; set; } = true;
        public bool DomStorageEnabled { get; set; }
        public bool DatabaseEnabled { get; set; }
        public CacheModes CacheMode { get; set; }

        /// <summary>Gone from Android 13 on, which the stand-in phone runs: it does nothing.</summary>
        public void SetAppCacheEnabled(bool flag)
        {
        }
    }

    public class CookieManager
    {
        public static CookieManager Instance { get; internal set; } = new();

        public bool AcceptCookie { get; private set; }
        public HashSet<WebView> ThirdPartyCookiesAccepted { get; } = new();

        public void SetAcceptCookie(bool accept) => AcceptCookie = accept;

        public void SetAcceptThirdPartyCookies(WebView webview, bool accept)
        {
            if (accept) ThirdPartyCookiesAccepted.Add(webview); else ThirdPartyCookiesAccepted.Remove(webview);
        }

        /// <summary>
        /// Only prints a line, where Android writes the cookies to persistent storage.
        /// </summary>
        public void Flush() => Phone.Current.Print("cookies flushed");
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request)
        {
        }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnShowFileChooser(WebView webView, IValueCallback filePathCallback, FileChooserParams fileChooserParams) => false;

        public virtual void OnShowCustomView(Android.Views.View view, ICustomViewCallback callback)
        {
        }

        public virtual void OnHideCustomView()
        {
        }

        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message resultMsg) => false;

        public interface ICustomViewCallback
        {
            void OnCustomViewHidden();
        }

        public class FileChooserParams : Java.Lang.Object
        {
            private readonly string[] _acceptTypes;

            public FileChooserParams(string[] acceptTypes, ChromeFileChooserMode mode)
            {
                _acceptTypes = acceptTypes;
                Mode = mode;
            }

            public ChromeFileChooserMode Mode { get; }

            public string[] GetAcceptTypes() => _acceptTypes;
        }
    }

    /// <summary>
    /// A page load is started at once and finishes when the phone's main loop next runs, as on
    /// Android. The phone does not render pages: it prints what is loaded and what is run.
    /// </summary>
    public class WebView : Android.Views.View
    {
        private readonly List<string> _history = new();
        private int _current = -1;
        private int _loads;

        public WebView(Android.Content.Context context) : base(context)
        {
        }

        public WebSettings Settings { get; } = new();
        public WebChromeClient WebChromeClient { get; private set; }
        public WebViewClient WebViewClient { get; private set; }
        public string Url => _current >= 0 ? _history[_current] : null;

        public void SetWebChromeClient(WebChromeClient client) => WebChromeClient = client;

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void LoadUrl(string url) => Open(url, fails: false);

        /// <summary>A tapped link or a load; <paramref name="fails"/> makes it fail as a broken page would.</summary>
        public void Open(string url, bool fails)
        {
            // ShouldOverrideUrlLoading is asked here for LoadUrl too, unlike Android, which does
            // not call it for loads the app starts with LoadUrl.
            if (WebViewClient?.ShouldOverrideUrlLoading(this, new ResourceRequest(url)) == true)
            {
                Phone.Current.Print($"webview: {url} not loaded");
                return;
            }
            _history.RemoveRange(_current + 1, _history.Count - _current - 1);
            _history.Add(url);
            _current++;
            Load(fails);
        }

        public bool CanGoBack() => _current > 0;

        public void GoBack()
        {
            if (!CanGoBack()) return;
            _current--;
            Load(fails: false);
        }

        public void Reload()
        {
            if (Url != null) Load(fails: false);
        }

        /// <summary>
        /// Does not run the script. It prints the script with literal \n sequences and runs of
        /// whitespace turned into single spaces, and passes null to the callback, where Android
        /// passes the result as a JSON string.
        /// </summary>
        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            Phone.Current.Print("script run: " + string.Join(" ", script.Replace("\\n", " ").Split((char[])null, StringSplitOptions.RemoveEmptyEntries)));
            resultCallback?.OnReceiveValue(null);
        }

        private void Load(bool fails)
        {
            string url = Url;
            int load = ++_loads;
            Phone.Current.Print($"webview: loading {url}");
            Phone.Current.Post(() =>
            {
                // A newer load stops this one.
                if (load != _loads) return;
                var request = new ResourceRequest(url);
                if (fails || !Phone.Current.Network.IsUp)
                {
                    Phone.Current.Print($"webview: {url} failed");
                    WebViewClient?.OnReceivedError(this, request);
                }
                else
                {
                    Phone.Current.Print($"webview: {url} loaded");
                }
                WebViewClient?.OnPageFinished(this, url);
            });
        }

        private sealed record ResourceRequest(string Address) : IWebResourceRequest
        {
            public Android.Net.Uri Url => Android.Net.Uri.Parse(Address);
        }

        public class WebViewTransport : Java.Lang.Object
        {
            public WebView WebView { get; set; }
        }
    }
}

namespace _Microsoft.Android.Resource.Designer
{
    /// <summary>The Android build generates the app's resource ids here; the app uses none.</summary>
    public class ResourceConstant
    {
    }
}
