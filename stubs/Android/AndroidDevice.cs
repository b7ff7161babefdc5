// Stand-in for the Android system around a Xamarin.Android app (not the real thing): one UI thread with its
// SynchronizationContext, the activity stack and its lifecycle, alerts, and a driver for tests and the
// AndroidHost console (Start, Screen, Tap, Type, Pick, Search, Scroll, Back, Intent, WaitIdle, Stop).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AIntent = Android.Content.Intent;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Android.Host
{
    public sealed partial class AndroidDevice
    {
        static AndroidDevice current;
        Looper looper;
        readonly List<Activity> activities = new List<Activity>();
        readonly Dictionary<Activity, (Activity caller, int code)> callers = new Dictionary<Activity, (Activity, int)>();
        readonly HashSet<Timer> timers = new HashSet<Timer>();
        int pendingTimers;
        long timerBaseline, asyncBaseline;

        public static AndroidDevice Current => current;

        // Where alerts, shares, opened URIs, unhandled exceptions and screens are printed.
        public TextWriter Output { get; set; } = Console.Out;

        // "title / message [button]" of each alert (and action sheet) shown, in order.
        public List<string> Alerts { get; } = new List<string>();

        // Exceptions that escaped work on the UI thread (also raised through AndroidEnvironment.UnhandledExceptionRaiser).
        public List<Exception> Errors { get; } = new List<Exception>();

        // Android.OS.Process.KillProcess was called: the UI loop has stopped.
        public bool Killed { get; private set; }

        // Killed, stopped, or the last activity has finished.
        public bool Ended => looper == null || looper.Stopped || activities.Count == 0;

        public int IdleQuietMs { get; set; } = 300;
        public int IdleGraceMs { get; set; } = 1500;
        public int IdleTimeoutMs { get; set; } = 20000;
        public int MaxRows { get; set; } = 50;

        internal static AndroidDevice Require() => current ?? throw new InvalidOperationException("No Android.Host.AndroidDevice is running.");

        internal bool IsInvokeRequired => looper != null && Thread.CurrentThread != looper.Thread;

        Activity Top => activities.Count > 0 ? activities[activities.Count - 1] : null;

        // Starts a fresh UI thread and launches the activity (default: the [Activity(MainLauncher = true)] type).
        public void Start(System.Type activity = null)
        {
            Stop();
            current?.Stop();
            var type = activity ?? FindMainLauncher() ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] type found.");
            current = this;
            Killed = false;
            Alerts.Clear();
            Errors.Clear();
            handlerTypes.Clear();
            renderers = new ConditionalWeakTable<Element, IHostRenderer>();
            appeared = new ConditionalWeakTable<Cell, object>();
            pendingTimers = 0;
            looper = new Looper(this);
            (timerBaseline, asyncBaseline) = (Timer.ActiveCount, 0);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
            Act(() =>
            {
                BeforeLaunch?.Invoke();
                return Launch(type, new AIntent(null, type), null, -1) != null;
            });
        }

        // Runs on the new UI thread before the activity is created (tests reset the app's state here).
        public Action BeforeLaunch { get; set; }

        // Ends the UI thread: the pages on screen disappear and the activities are disposed (no more lifecycle calls).
        public void Stop()
        {
            var lp = looper;
            if (lp != null)
            {
                Invoke(() =>
                {
                    foreach (var a in activities.ToArray())
                    {
                        Safe(() => (a as FormsApplicationActivity)?.Platform?.Destroy());
                        Safe(a.Dispose);
                    }
                    return true;
                });
                lp.Quit();
                if (Thread.CurrentThread != lp.Thread)
                    lp.Thread.Join(2000);
            }
            lock (timers)
            {
                timers.ToList().ForEach(t => t.Dispose());
                timers.Clear();
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            activities.Clear();
            callers.Clear();
            looper = null;
            if (current == this)
                current = null;
        }

        // Runs code of a test on the UI thread (e.g. to change the app's state), then waits for idle.
        public void Run(Action action) => Act(() => { action(); return true; });

        // Reads something on the UI thread.
        public T Get<T>(Func<T> read) => Invoke(read);

        // Looks in the loaded assemblies, then in those beside the program.
        static System.Type FindMainLauncher()
        {
            System.Type Find() => AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(Types)
                .FirstOrDefault(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true);
            if (Find() is System.Type found)
                return found;
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetName().Name));
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                var name = Path.GetFileNameWithoutExtension(file);
                if (!loaded.Contains(name) && !new[] { "System", "Microsoft", "xunit", "Xamarin", "Newtonsoft", "testhost", "netstandard" }.Any(name.StartsWith))
                    try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch { }
            }
            return Find();
        }

        static IEnumerable<System.Type> Types(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch { return System.Type.EmptyTypes; }
        }

        // ---- UI thread ----

        internal void Post(Action action) => looper?.Post(action);

        // Runs f on the UI thread and waits for it (at most IdleTimeoutMs); exceptions are reported as unhandled.
        internal T Invoke<T>(Func<T> f)
        {
            var lp = looper;
            if (lp == null || lp.Stopped)
                return default;
            if (Thread.CurrentThread == lp.Thread)
                return f();
            T result = default;
            var done = new ManualResetEventSlim();
            lp.Post(() =>
            {
                try { result = f(); }
                finally { done.Set(); }
            });
            var clock = Stopwatch.StartNew();
            while (!done.Wait(50))
            {
                if (lp.Stopped)
                    return default;
                if (clock.ElapsedMilliseconds > IdleTimeoutMs)
                {
                    Print("ANR: the UI thread is not responding");
                    return default;
                }
            }
            return result;
        }

        // A driver action: runs on the UI thread, then lets the UI thread finish what it started.
        bool Act(Func<bool> f)
        {
            if (looper == null || looper.Stopped)
                return false;
            bool result = Invoke(f);
            WaitIdle();
            return result;
        }

        void Safe(Action a)
        {
            try { a(); }
            catch (Exception e) { ReportUnhandled(e); }
        }

        internal void ReportUnhandled(Exception e)
        {
            lock (Errors)
                Errors.Add(e);
            var at = e.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            Print("UNHANDLED: " + e.GetType().FullName + ": " + e.Message + (at != null ? " (" + at + ")" : ""));
            try { AndroidEnvironment.Raise(e); }
            catch (Exception e2) { Print("UNHANDLED in UnhandledExceptionRaiser: " + e2.Message); }
        }

        internal static void Print(string line)
        {
            var w = current?.Output ?? Console.Out;
            lock (w)
                w.WriteLine(line);
        }

        internal void Kill()
        {
            if (looper == null || looper.Stopped)
                return;
            Killed = true;
            Print("PROCESS KILLED");
            looper.Quit();
        }

        // Device.StartTimer: the callback runs on the UI thread after each interval while it returns true.
        internal void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Interlocked.Increment(ref pendingTimers);
            var lp = looper;
            Timer timer = null;
            timer = new Timer(_ =>
            {
                lock (timers)
                    timers.Remove(timer);
                timer.Dispose();
                lp.Post(() =>
                {
                    Interlocked.Decrement(ref pendingTimers);
                    if (callback() && !lp.Stopped)
                        StartTimer(interval, callback);
                });
            });
            lock (timers)
                timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // Waits until the UI thread has had no work for IdleQuietMs and no Device.StartTimer timer is pending, nor
        // (until IdleGraceMs of quiet) any async void method or timer started since the last idle point; then
        // lays the screen out once more (realizing list rows) and waits again if that started anything.
        // Gives up after IdleTimeoutMs.
        public void WaitIdle()
        {
            var lp = looper;
            var clock = Stopwatch.StartNew();
            while (lp != null && !lp.Stopped && clock.ElapsedMilliseconds < IdleTimeoutMs)
            {
                Thread.Sleep(10);
                double quiet = lp.QuietMs;
                bool busy = lp.Context.AsyncOps > asyncBaseline || Timer.ActiveCount > timerBaseline;
                if (quiet < IdleQuietMs || Volatile.Read(ref pendingTimers) > 0 || busy && quiet < IdleGraceMs)
                    continue;
                long posted = lp.Posted, timersBefore = Timer.ActiveCount, opsBefore = lp.Context.AsyncOps;
                Invoke(() => Collect());
                if (lp.Posted == posted + 1 && Timer.ActiveCount <= timersBefore && lp.Context.AsyncOps <= opsBefore)
                    break;
            }
            (timerBaseline, asyncBaseline) = (Timer.ActiveCount, lp?.Context.AsyncOps ?? 0);
        }

        // ---- activities ----

        Activity Launch(System.Type type, AIntent intent, Bundle state, int index)
        {
            var a = (Activity)Activator.CreateInstance(type);
            a.Intent = intent;
            activities.Insert(index < 0 ? activities.Count : index, a);
            Safe(() => a.DoCreate(state));
            if (!looper.Stopped && !a.Finishing)
                Safe(a.DoStart);
            if (!looper.Stopped && !a.Finishing && a == Top)
                Safe(a.DoResume);
            return a;
        }

        internal void StartActivity(Activity caller, AIntent intent, int requestCode) => Post(() =>
        {
            var type = intent?.ActivityType;
            var top = Top;
            if (type == null)
                Print("START ACTIVITY: no activity handles this intent");
            else if (top?.GetType() == type && type.GetCustomAttribute<ActivityAttribute>(false)?.LaunchMode == LaunchMode.SingleTop)
                DeliverNewIntent(top, intent);
            else
            {
                if (top != null)
                    Safe(top.DoPause);
                callers[Launch(type, intent, null, -1)] = (caller, requestCode);
            }
        });

        // OnPause, OnStop, OnDestroy; then the caller's OnActivityResult and OnResume.
        internal void Finish(Activity a) => Post(() =>
        {
            if (a.Finishing || a.Destroyed || !activities.Contains(a))
                return;
            a.Finishing = true;
            bool wasTop = a == Top;
            var link = Destroy(a);
            if (link.caller != null && link.code >= 0 && activities.Contains(link.caller))
                Safe(() => link.caller.DoActivityResult(link.code, a.ResultCode, a.ResultData));
            if (wasTop && Top != null && !Top.Resumed && !looper.Stopped)
                Safe(Top.DoResume);
        });

        // OnPause, OnStop, OnDestroy; then a new instance of the same type in its place.
        internal void Recreate(Activity a) => Post(() =>
        {
            if (a.Finishing || a.Destroyed || !activities.Contains(a))
                return;
            int index = activities.IndexOf(a);
            var link = Destroy(a);
            var fresh = Launch(a.GetType(), a.Intent, new Bundle(), index);
            if (link.caller != null)
                callers[fresh] = link;
        });

        (Activity caller, int code) Destroy(Activity a)
        {
            Safe(a.DoPause);
            Safe(a.DoStop);
            Safe(a.DoDestroy);
            (a as FormsApplicationActivity)?.Platform?.Destroy();
            activities.Remove(a);
            Safe(a.Dispose);
            callers.Remove(a, out var link);
            return link;
        }

        // A singleTop activity on top gets a new intent between OnPause and OnResume.
        void DeliverNewIntent(Activity a, AIntent intent)
        {
            Safe(a.DoPause);
            Safe(() => a.DoNewIntent(intent));
            if (!looper.Stopped)
                Safe(a.DoResume);
        }

        // ---- alerts: printed and answered with the accept button (an action sheet with its first button) ----

        void OnAlert(Page page, AlertArguments args)
        {
            Shown("ALERT: ", args.Title + " / " + args.Message + " [" + (args.Accept ?? args.Cancel) + "]");
            Post(() => args.SetResult(args.Accept != null));
        }

        void Shown(string prefix, string text)
        {
            lock (Alerts)
                Alerts.Add(text);
            Print(prefix + text);
        }

        // ---- the UI thread's loop ----

        sealed class Looper
        {
            readonly object gate = new object();
            readonly Queue<Action> queue = new Queue<Action>();
            readonly AndroidDevice device;
            bool running;
            long lastActivity = Stopwatch.GetTimestamp();
            internal readonly Thread Thread;
            internal readonly HostSynchronizationContext Context;
            internal long Posted;
            internal volatile bool Stopped;

            public Looper(AndroidDevice device)
            {
                this.device = device;
                Context = new HostSynchronizationContext(this);
                Thread = new Thread(Run) { IsBackground = true, Name = "Android UI thread" };
                Thread.Start();
            }

            public void Post(Action action)
            {
                lock (gate)
                {
                    if (Stopped)
                        return;
                    queue.Enqueue(action);
                    Posted++;
                    lastActivity = Stopwatch.GetTimestamp();
                    Monitor.PulseAll(gate);
                }
            }

            public void Quit()
            {
                lock (gate)
                {
                    Stopped = true;
                    queue.Clear();
                    Monitor.PulseAll(gate);
                }
            }

            // How long the UI thread has had nothing to do (0 while it has work).
            public double QuietMs
            {
                get
                {
                    lock (gate)
                        return queue.Count > 0 || running ? 0 : Stopwatch.GetElapsedTime(lastActivity).TotalMilliseconds;
                }
            }

            void Run()
            {
                SynchronizationContext.SetSynchronizationContext(Context);
                while (true)
                {
                    Action action;
                    lock (gate)
                    {
                        while (queue.Count == 0 && !Stopped)
                            Monitor.Wait(gate);
                        if (Stopped)
                            return;
                        action = queue.Dequeue();
                        running = true;
                    }
                    try { action(); }
                    catch (Exception e) { device.ReportUnhandled(e); }
                    lock (gate)
                        (running, lastActivity) = (false, Stopwatch.GetTimestamp());
                }
            }
        }

        // The UI thread's context: awaits come back to the UI thread, and async void methods are counted. Work
        // posted after the run stopped is dropped (the process is gone), except tasks queued through a
        // TaskScheduler the app captured in a static field (TaskScheduler.FromCurrentSynchronizationContext):
        // those go to the UI thread of the device running now.
        sealed class HostSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;
            int asyncOps;

            public HostSynchronizationContext(Looper looper) { this.looper = looper; }

            public int AsyncOps => Volatile.Read(ref asyncOps);

            public override void Post(SendOrPostCallback d, object state)
            {
                if (!looper.Stopped)
                    looper.Post(() => d(state));
                else if (state is Task && d.Method.DeclaringType?.FullName?.StartsWith("System.Threading.Tasks.SynchronizationContextTaskScheduler") == true)
                    current?.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == looper.Thread)
                    d(state);
                else
                    current?.Invoke(() => { d(state); return true; });
            }

            public override SynchronizationContext CreateCopy() => this;

            public override void OperationStarted() => Interlocked.Increment(ref asyncOps);

            public override void OperationCompleted() => Interlocked.Decrement(ref asyncOps);
        }
    }
}
