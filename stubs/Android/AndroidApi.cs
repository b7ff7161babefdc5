// Stand-in for Android / Xamarin.Android (not the real thing): the few Java.Lang, Android.App,
// Android.Content, Android.OS, Android.Views, Android.Widget, Android.Net and Android.Locations
// members the app calls, driven by Android.Host.AndroidDevice and by TODOXAML_* environment variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using Android.Host;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty in this stub, so disposing releases nothing; in Xamarin.Android, Dispose also
        /// releases the object's Java peer handle.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }
    }
}

namespace Android.Content
{
    using Android.Content.Res;
    using Android.Locations;
    using Android.Net;

    public class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";

        public Resources Resources { get; } = new Resources();

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new ConnectivityManager();
                case LocationService: return new LocationManager();
                default: return null;
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        internal readonly Dictionary<string, string> Extras = new Dictionary<string, string>();
        internal Type ActivityType;

        public Intent() { }

        public Intent(Context packageContext, Type type) { ActivityType = type; }

        public string GetStringExtra(string name) => name != null && Extras.TryGetValue(name, out var v) ? v : null;

        public Intent PutExtra(string name, string value)
        {
            Extras[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }

    public enum LaunchMode { Standard = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}

namespace Android.Content.Res
{
    using Android.Util;

    public class Resources : Java.Lang.Object
    {
        public DisplayMetrics DisplayMetrics { get; } = DisplayMetrics.FromEnvironment();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; internal set; }
        public int HeightPixels { get; internal set; }
        public float Density { get; internal set; }
        public float Xdpi { get; internal set; }
        public float Ydpi { get; internal set; }

        // TODOXAML_SCREEN = "widthPx,heightPx,density" (default 720,1280,2).
        internal static DisplayMetrics FromEnvironment()
        {
            var m = new DisplayMetrics { WidthPixels = 720, HeightPixels = 1280, Density = 2 };
            var parts = (Environment.GetEnvironmentVariable("TODOXAML_SCREEN") ?? "").Split(',');
            if (parts.Length == 3
                && int.TryParse(parts[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var w)
                && int.TryParse(parts[1].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var h)
                && float.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) && d > 0)
            {
                m.WidthPixels = w;
                m.HeightPixels = h;
                m.Density = d;
            }
            // Here Xdpi and Ydpi are always 160 times Density, e.g. 320 for the default density of
            // 2; a real device reports its measured physical densities, which need not follow
            // Density.
            m.Xdpi = m.Ydpi = 160 * m.Density;
            return m;
        }
    }
}

namespace Android.App
{
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;

    public enum Result { Ok = -1, Canceled = 0 }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public LaunchMode LaunchMode { get; set; }
    }

    // The host (AndroidDevice) calls the lifecycle methods; starting, finishing and recreating are
    // queued on its UI thread, as Android does.
    public class Activity : Context
    {
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Resumed, Finishing, Destroyed;

        public Intent Intent { get; set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnRestart() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnBackPressed() => Finish();

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidDevice.Require().StartActivity(this, intent, requestCode);

        public void StartActivity(Intent intent) => AndroidDevice.Require().StartActivity(this, intent, -1);

        public void Recreate() => AndroidDevice.Require().Recreate(this);

        public void Finish() => AndroidDevice.Require().Finish(this);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        internal void DoCreate(Bundle b) => OnCreate(b);
        internal void DoStart() => OnStart();
        internal void DoResume() { Resumed = true; OnResume(); }
        internal void DoPause() { if (!Resumed) return; Resumed = false; OnPause(); }
        internal void DoStop() => OnStop();
        internal void DoDestroy() { Destroyed = true; OnDestroy(); }
        internal void DoNewIntent(Intent i) => OnNewIntent(i);
        internal void DoActivityResult(int code, Result result, Intent data) => OnActivityResult(code, result, data);
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        // Ends the run: the host stops its UI loop and marks itself killed (the test process goes on).
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
                AndroidDevice.Current?.Kill();
        }
    }

    public static class Build
    {
        /// <summary>
        /// A fixed string in this stub; on Android it is the device's model name.
        /// </summary>
        public static string Model => "Android Stand-In";
    }
}

namespace Android.Runtime
{
    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception e) { Exception = e; }

        public Exception Exception { get; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception e) => UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(e));
    }
}

namespace Android.Views
{
    using Android.Content;

    public class View : Java.Lang.Object
    {
        IOnClickListener listener;

        public View(Context context) { }

        public event EventHandler Click;

        internal bool HasClickHandlers => listener != null || Click != null;

        public void SetOnClickListener(IOnClickListener l) => listener = l;

        public virtual bool PerformClick()
        {
            if (listener != null)
                listener.OnClick(this);
            else if (Click != null)
                Click(this, EventArgs.Empty);
            else
                return false;
            return true;
        }

        public interface IOnClickListener
        {
            void OnClick(View v);
        }
    }
}

namespace Android.Widget
{
    using Android.Content;

    public class ImageView : Android.Views.View
    {
        public ImageView(Context context) : base(context) { }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => text;
    }

    // TODOXAML_NETWORK=off -> no active network.
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo =>
            string.Equals(Environment.GetEnvironmentVariable("TODOXAML_NETWORK"), "off", StringComparison.OrdinalIgnoreCase) ? null : new NetworkInfo();
    }

    public class NetworkInfo : Java.Lang.Object
    {
        public bool IsConnected => true;
    }
}

namespace Android.Locations
{
    using System.Globalization;

    public class Location : Java.Lang.Object
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
    }

    // TODOXAML_LOCATION = "lat,lng" (invariant culture); unset -> no known location.
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";

        public Location GetLastKnownLocation(string provider)
        {
            var parts = (Environment.GetEnvironmentVariable("TODOXAML_LOCATION") ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                return new Location { Latitude = lat, Longitude = lng };
            return null;
        }
    }
}
