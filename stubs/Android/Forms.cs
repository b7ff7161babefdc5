// Stand-in for Xamarin.Forms.Platform.Android (not the real thing): Forms.Init, the export attributes,
// the platform services, FormsApplicationActivity and the renderer bases the app subclasses. Pages are
// shown by Android.Host.FormsPlatform, and alerts and taps come from Android.Host.AndroidDevice.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Host;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static global::Android.Content.Context Context { get; private set; }

        public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
        {
            Context = activity;
            Device.PlatformServices = new HostPlatformServices();
            Device.Info = new HostDeviceInfo(activity.Resources.DisplayMetrics);
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(new HostTicker());
            DependencyService.Register<ISystemResourcesProvider, HostSystemResources>();
            Xamarin.Forms.Internals.Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target) { }

        public ExportRendererAttribute(Type handler, Type target, Type[] supportedVisuals) : base(handler, target, supportedVisuals) { }
    }

    sealed class HostPlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => AndroidDevice.Current?.IsInvokeRequired ?? false;
        public OSAppTheme RequestedTheme => OSAppTheme.Light;
        public string RuntimePlatform => Device.Android;
        public Ticker CreateTicker() => new HostTicker();
        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
        public string GetHash(string input) => GetMD5Hash(input);
        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
        public Color GetNamedColor(string name) => Color.Default;
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => Task.FromResult<Stream>(null);
        public IIsolatedStorageFile GetUserStoreForApplication() => null;
        public void OpenUriAction(Uri uri) => AndroidDevice.Print("OPEN URI: " + uri);
        public void StartTimer(TimeSpan interval, Func<bool> callback) => AndroidDevice.Require().StartTimer(interval, callback);
        public void QuitApplication() { }
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

        public void BeginInvokeOnMainThread(Action action)
        {
            if (AndroidDevice.Current is AndroidDevice device)
                device.Post(action);
            else
                ThreadPool.QueueUserWorkItem(_ => action());
        }

        // Android's sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22, NamedSize.Body => 16,
            NamedSize.Caption => 12, NamedSize.Header => 96, NamedSize.Subtitle => 16, NamedSize.Title => 24, _ => 14
        };
    }

    // As with Android's animator duration scale 0: animations finish at once.
    sealed class HostTicker : Ticker
    {
        public override bool SystemEnabled => false;

        protected override void EnableTimer() { }

        protected override void DisableTimer() { }
    }

    sealed class HostDeviceInfo : DeviceInfo
    {
        public HostDeviceInfo(global::Android.Util.DisplayMetrics m)
        {
            PixelScreenSize = new Size(m.WidthPixels, m.HeightPixels);
            ScaledScreenSize = new Size(m.WidthPixels / m.Density, m.HeightPixels / m.Density);
            ScalingFactor = m.Density;
            CurrentOrientation = m.HeightPixels >= m.WidthPixels ? DeviceOrientation.Portrait : DeviceOrientation.Landscape;
        }

        public override Size PixelScreenSize { get; }
        public override Size ScaledScreenSize { get; }
        public override double ScalingFactor { get; }
    }

    sealed class HostSystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}

namespace Xamarin.Forms.Platform.Android
{
    using global::Android.Content;
    using AView = global::Android.Views.View;

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    interface IHostRenderer
    {
        AView NativeControl { get; }
        void Attach(Context context, VisualElement element);
    }

    // The host creates one renderer per element whose registered handler derives from this.
    public class ViewRenderer<TElement, TControl> : IHostRenderer where TElement : VisualElement where TControl : AView
    {
        public Context Context { get; private set; }
        public TElement Element { get; private set; }
        public TControl Control { get; private set; }

        AView IHostRenderer.NativeControl => Control;

        void IHostRenderer.Attach(Context context, VisualElement element)
        {
            Context = context;
            Element = (TElement)element;
            Control = CreateControl(context);
            OnElementChanged(new ElementChangedEventArgs<TElement>(null, Element));
        }

        internal virtual TControl CreateControl(Context context) => null;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
    }

    public class ButtonRenderer : ViewRenderer<Button, AView>
    {
        internal override AView CreateControl(Context context) => new AView(context);
    }

    public class ImageRenderer : ViewRenderer<Image, global::Android.Widget.ImageView>
    {
        internal override global::Android.Widget.ImageView CreateControl(Context context) => new global::Android.Widget.ImageView(context);
    }

    public class PageRenderer : ViewRenderer<Page, AView>
    {
    }

    public class FormsApplicationActivity : global::Android.App.Activity
    {
        internal FormsPlatform Platform;
        Application application;
        bool started;

        public void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.SetCurrentApplication(application);
            Platform?.Destroy();
            Platform = new FormsPlatform(this, application);
        }

        public void SetPage(Page page)
        {
            if (application == null)
                LoadApplication(new Application());
            application.MainPage = page;
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!started)
            {
                started = true;
                application?.SendStart();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();
            application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            Platform?.Destroy();
            base.OnDestroy();
        }

        // The top page handles back first (a modal page pops itself, a NavigationPage pops its top page);
        // otherwise the activity finishes.
        public override void OnBackPressed()
        {
            if (Platform != null && Platform.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }
    }
}
