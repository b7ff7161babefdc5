// Stand-in for Xamarin.Forms.Platform.Android's Platform (not the real thing): the INavigation behind
// Application.NavigationProxy for one FormsApplicationActivity. It keeps the modal stack and sends
// Appearing/Disappearing as pages show and hide, after the work that changed them (as Android's layout does).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Android.Host
{
    sealed class FormsPlatform : INavigation
    {
        readonly AndroidDevice device;
        readonly List<Page> shown = new List<Page>();
        readonly HashSet<Page> hooked = new HashSet<Page>();
        readonly List<Action> waiters = new List<Action>();
        bool posted;

        internal readonly FormsApplicationActivity Activity;
        internal readonly Application App;
        internal readonly List<Page> Modals = new List<Page>();
        internal Page Root;
        internal bool Dead;

        public FormsPlatform(FormsApplicationActivity activity, Application app)
        {
            device = AndroidDevice.Require();
            Activity = activity;
            App = app;
            app.PropertyChanged += OnAppChanged;
            if (app.MainPage != null)
                SetRoot(app.MainPage);
        }

        internal Page Top => Modals.Count > 0 ? Modals[Modals.Count - 1] : Root;

        void OnAppChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) && !Dead && App.MainPage != null)
                SetRoot(App.MainPage);
        }

        void SetRoot(Page page)
        {
            if (Root == page)
                return;
            Root = page;
            Modals.Clear();
            App.NavigationProxy.Inner = this;
            Schedule();
        }

        internal bool SendBackButtonPressed() => Top?.SendBackButtonPressed() ?? false;

        // Queues one pass that brings Appearing/Disappearing up to date; the task ends after it.
        internal Task<bool> Schedule()
        {
            if (Dead)
                return Task.FromResult(true);
            var tcs = new TaskCompletionSource<bool>();
            waiters.Add(() => tcs.TrySetResult(true));
            if (!posted)
            {
                posted = true;
                device.Post(Reconcile);
            }
            return tcs.Task;
        }

        void Reconcile()
        {
            posted = false;
            var done = waiters.ToArray();
            waiters.Clear();
            try
            {
                if (Dead)
                    return;
                var want = Shown();
                for (int i = shown.Count - 1; i >= 0; i--)
                {
                    if (i < shown.Count && !want.Contains(shown[i]))
                    {
                        var page = shown[i];
                        shown.RemoveAt(i);
                        page.SendDisappearing();
                    }
                }
                var fresh = want.Where(p => !shown.Contains(p)).ToList();
                // As Android renders every tab of a TabbedPage, all children get renderers (only the current one appears).
                foreach (var page in fresh.SelectMany(p => p is TabbedPage t ? new[] { p }.Concat(t.Children) : new[] { p }))
                {
                    Hook(page);
                    page.IsPlatformEnabled = true;
                    device.Render(page, Activity);
                }
                foreach (var page in fresh)
                {
                    if (Dead || shown.Contains(page) || !Shown().Contains(page))
                        continue;
                    shown.Add(page);
                    page.SendAppearing();
                }
            }
            finally
            {
                foreach (var w in done)
                    w();
            }
        }

        // The pages on screen, containers first: the top modal (or the main page) and what it shows.
        List<Page> Shown()
        {
            var list = new List<Page>();
            Add(Top, list);
            return list;
        }

        static void Add(Page page, List<Page> list)
        {
            if (page == null || list.Contains(page))
                return;
            list.Add(page);
            if (page is FlyoutPage flyout)
            {
                Add(flyout.Flyout, list);
                Add(flyout.Detail, list);
            }
            else if (page is IPageContainer<Page> container)
                Add(container.CurrentPage, list);
        }

        void Hook(Page page)
        {
            if (!(page is IPageContainer<Page>) && !(page is FlyoutPage) || !hooked.Add(page))
                return;
            page.PropertyChanged += OnContainerChanged;
            if (page is INavigationPageController nav)
            {
                nav.PushRequested += OnNavigationRequested;
                nav.PopRequested += OnNavigationRequested;
                nav.PopToRootRequested += OnNavigationRequested;
            }
        }

        void OnContainerChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "Flyout" || e.PropertyName == "Master")
                Schedule();
        }

        // NavigationPage awaits this task, so its push/pop ends after the pages have appeared.
        void OnNavigationRequested(object sender, NavigationRequestedEventArgs e) => e.Task = Schedule();

        // The pages on screen disappear; events are unhooked.
        internal void Destroy()
        {
            if (Dead)
                return;
            for (int i = shown.Count - 1; i >= 0 && i < shown.Count; i--)
                shown[i].SendDisappearing();
            Dead = true;
            shown.Clear();
            App.PropertyChanged -= OnAppChanged;
            foreach (var page in hooked)
            {
                page.PropertyChanged -= OnContainerChanged;
                if (page is INavigationPageController nav)
                {
                    nav.PushRequested -= OnNavigationRequested;
                    nav.PopRequested -= OnNavigationRequested;
                    nav.PopToRootRequested -= OnNavigationRequested;
                }
            }
            hooked.Clear();
            if (App.NavigationProxy?.Inner == this)
                App.NavigationProxy.Inner = null;
            foreach (var w in waiters.ToArray())
                w();
            waiters.Clear();
        }

        static InvalidOperationException Unsupported(string what) =>
            new InvalidOperationException(what + " is not supported globally on Android, please use a NavigationPage.");

        public IReadOnlyList<Page> ModalStack => Modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();
        public void InsertPageBefore(Page page, Page before) => throw Unsupported("InsertPageBefore");
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => throw Unsupported("PopAsync");
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => throw Unsupported("PopToRootAsync");
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => throw Unsupported("PushAsync");
        public void RemovePage(Page page) => throw Unsupported("RemovePage");
        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task PushModalAsync(Page modal, bool animated)
        {
            Modals.Add(modal);
            return Schedule();
        }

        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because the modal stack is empty.");
            var page = Modals[Modals.Count - 1];
            Modals.RemoveAt(Modals.Count - 1);
            return Schedule().ContinueWith(_ => page, TaskContinuationOptions.ExecuteSynchronously);
        }
    }
}
