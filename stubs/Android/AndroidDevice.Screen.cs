// Stand-in for what an Android screen shows and what a finger does (not the real thing): the renderers the
// app registered, the text of the top page, and the driver's taps, typing, picking, search and scrolling.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AIntent = Android.Content.Intent;

namespace Android.Host
{
    public sealed partial class AndroidDevice
    {
        static readonly object Seen = new object();
        readonly Dictionary<System.Type, System.Type> handlerTypes = new Dictionary<System.Type, System.Type>();
        ConditionalWeakTable<Element, IHostRenderer> renderers = new ConditionalWeakTable<Element, IHostRenderer>();
        ConditionalWeakTable<Cell, object> appeared = new ConditionalWeakTable<Cell, object>();

        // One thing on screen: Line is printed (null inside a list row), Text is what Tap matches, Name what
        // Type and Pick match (Kind "input" or "picker").
        sealed class Item
        {
            public string Kind, Text, Show, Line, Name;
            public object Target, Owner;
            public bool Chrome;
            public Cell Cell;
            public ListView List;
            public TableView Table;
            public int Row = -1, Section = -1;
        }

        static Item Line(string line) => new Item { Line = line };

        // ---- driver ----

        // Prints the top page as text lines and returns them.
        public string Screen()
        {
            string text = looper == null || looper.Stopped ? (Killed ? "(process killed)" : "(not running)")
                : Invoke(() => string.Join(Environment.NewLine, Collect().Where(i => i.Line != null).Select(i => i.Line)));
            Print(text);
            return text;
        }

        // Taps the nth tappable element showing the text (exact matches first, then ones containing it).
        public bool Tap(string text, int nth = 1) => Act(() =>
        {
            var items = Collect();
            var exact = items.Where(i => Same(i.Text, text));
            var part = items.Where(i => Has(i.Text, text));
            var found = exact.Where(i => !i.Chrome).Concat(exact.Where(i => i.Chrome)).Concat(part.Where(i => !i.Chrome))
                .Concat(part.Where(i => i.Chrome)).Distinct().Where(i => Resolve(i) != null).Skip(nth - 1).FirstOrDefault();
            if (found == null)
                Print("TAP: \"" + text + "\" not found");
            else
                Resolve(found)();
            return found != null;
        });

        // Types into the Entry/Editor/SearchBar with that placeholder (or label beside it), or sets the DatePicker
        // with that label (text "yyyy-MM-dd"); the longest matching placeholder wins.
        public bool Type(string placeholder, string text) => Act(() =>
        {
            var inputs = Collect().Where(i => i.Kind == "input" && i.Name.Length > 0).ToList();
            var item = inputs.FirstOrDefault(i => Same(i.Name, placeholder))
                ?? inputs.Where(i => Has(i.Name, placeholder) || Has(placeholder, i.Name)).OrderByDescending(i => i.Name.Length).FirstOrDefault();
            return SetInput(item, placeholder, text);
        });

        // The same with "PLACEHOLDER TEXT" in one string; the text keeps its trailing spaces, and one space
        // follows the placeholder's words even where the placeholder itself ends in a space.
        public bool Type(string placeholderAndText) => Act(() =>
        {
            var line = placeholderAndText.TrimStart();
            var item = Collect().Where(i => i.Kind == "input" && i.Name.Trim().Length > 0
                    && (Same(line, i.Name) || line.StartsWith(i.Name.TrimEnd() + " ", StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(i => i.Name.TrimEnd().Length).FirstOrDefault();
            return SetInput(item, line, item == null ? null : line.Substring(Math.Min(line.Length, item.Name.TrimEnd().Length + 1)));
        });

        // Selects an item of a Picker: Pick(item), Pick(title, item) or Pick("title item").
        public bool Pick(string pickerTitleOrItem, string item = null) => Act(() =>
        {
            var pickers = Collect().Where(i => i.Kind == "picker").ToList();
            string wanted = item ?? pickerTitleOrItem.Trim();
            var found = item != null ? pickers.FirstOrDefault(i => Same(i.Name, pickerTitleOrItem)) ?? pickers.FirstOrDefault(i => Has(i.Name, pickerTitleOrItem))
                : pickers.FirstOrDefault(i => ((Picker)i.Target).Items.Any(x => Same(x, wanted)));
            if (found == null && item == null)
            {
                found = pickers.Where(i => i.Name.Length > 0 && wanted.StartsWith(i.Name + " ", StringComparison.OrdinalIgnoreCase)).OrderByDescending(i => i.Name.Length).FirstOrDefault();
                wanted = found != null ? wanted.Substring(found.Name.Length + 1) : wanted;
                found = found ?? pickers.FirstOrDefault(i => ((Picker)i.Target).Items.Any(x => Has(x, wanted)));
            }
            var choices = ((Picker)found?.Target)?.Items.ToList() ?? new List<string>();
            int index = choices.FindIndex(x => Same(x, wanted));
            index = index >= 0 ? index : choices.FindIndex(x => Has(x, wanted));
            if (index < 0)
                Print("PICK: \"" + wanted + "\" not found");
            else
                ((Picker)found.Target).SelectedIndex = index;
            return index >= 0;
        });

        // Presses the search key on the visible SearchBar.
        public bool Search() => Act(() =>
        {
            var bar = Collect().Select(i => i.Target).OfType<SearchBar>().FirstOrDefault();
            if (bar == null)
                Print("SEARCH: no search bar");
            else
                ((ISearchBarController)bar).OnSearchButtonPressed();
            return bar != null;
        });

        // Scrolls the first visible list to its end: its last row appears (ListView.ItemAppearing).
        public bool Scroll() => Act(() =>
        {
            foreach (var lv in Collect().Select(i => i.Target).OfType<ListView>())
            {
                var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
                if (rows.Count == 0)
                    continue;
                // Only the last row is made to appear here. On an Android device, scrolling to the
                // end also brings every row in between into view, and each of those rows raises
                // its own Appearing.
                var cell = rows[rows.Count - 1];
                if (!Appear(cell))
                    ((IListViewController)lv).SendCellAppearing(cell);
                return true;
            }
            Print("SCROLL: no list");
            return false;
        });

        // The back key: OnBackPressed of the top activity.
        public bool Back() => Act(() =>
        {
            Top?.OnBackPressed();
            return Top != null;
        });

        // Delivers an intent with one string extra to the top activity (OnPause, OnNewIntent, OnResume).
        public bool Intent(string key, string value) => Act(() =>
        {
            if (Top != null)
                DeliverNewIntent(Top, new AIntent().PutExtra(key, value));
            return Top != null;
        });

        static bool Same(string a, string b) => string.Equals(a?.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

        static bool Has(string a, string b) => a != null && b != null && a.IndexOf(b.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

        // What a tap on the item does: a renderer's native click, a button, a switch, a tap gesture on it or a
        // parent, a switch cell, a list row, a table row, a tab or a toolbar item; null if nothing.
        Action Resolve(Item it)
        {
            if (it.Kind == "tab")
                return () => ((TabbedPage)it.Owner).CurrentPage = (Page)it.Target;
            if (it.Target is ToolbarItem tool)
                return ((IMenuItemController)tool).Activate;
            if (it.Target is VisualElement ve)
            {
                if (renderers.TryGetValue(ve, out var r) && r.NativeControl != null && r.NativeControl.HasClickHandlers)
                    return () => r.NativeControl.PerformClick();
                if (ve is IButtonController button)
                    return ve.IsEnabled ? button.SendClicked : (Action)null;
                // A disabled Switch is toggled here too, unlike on Android, where a disabled
                // switch ignores taps.
                if (ve is Switch sw)
                    return () => sw.IsToggled = !sw.IsToggled;
                for (Element p = ve; p is View v; p = p.Parent)
                {
                    var taps = v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                        return () => taps.ForEach(g => g.SendTapped(v));
                }
            }
            var cell = it.Cell;
            if (cell is SwitchCell sc)
                return () => sc.On = !sc.On;
            if (it.List != null)
                return () => ((IListViewController)it.List).NotifyRowTapped(it.Row, cell);
            if (it.Table != null)
                return () => ((ITableViewController)it.Table).Model.RowSelected(it.Section, it.Row);
            return null;
        }

        bool SetInput(Item item, string what, string text)
        {
            switch (item?.Target)
            {
                // The whole text is set at once, so TextChanged fires once rather than per
                // keystroke as when typing on a device. IsEnabled, IsReadOnly and MaxLength, which
                // the Android control enforces, are not checked here.
                case InputView v: v.Text = text; return true;
                case DatePicker d when DateTime.TryParseExact(text?.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date):
                    d.Date = date;
                    return true;
                case DatePicker _: Print("TYPE: \"" + text + "\" is not a yyyy-MM-dd date"); return false;
                default: Print("TYPE: no input \"" + what + "\""); return false;
            }
        }

        // ---- the screen ----

        // The top activity's top page as items; creates renderers and realizes list rows on the way.
        List<Item> Collect()
        {
            var top = Top;
            var platform = (top as FormsApplicationActivity)?.Platform;
            if (top == null || platform == null || platform.Dead || platform.Top == null)
                return new List<Item> { Line(top == null ? "(no activity)" : "== " + top.GetType().Name + " (activity) ==") };
            var chain = new List<Page>();
            for (var p = platform.Top; p != null && !chain.Contains(p);)
            {
                chain.Add(p);
                p = p is FlyoutPage f ? (f.IsPresented ? f.Flyout : f.Detail) : (p as IPageContainer<Page>)?.CurrentPage;
            }
            var page = chain[chain.Count - 1];
            var items = new List<Item> { Line("== " + Title(page) + " ==" + (platform.Modals.Count > 0 ? " (modal)" : "")) };
            foreach (var tp in chain.OfType<TabbedPage>())
            {
                items.Add(Line("tabs: " + string.Join(" | ", tp.Children.Select(c => c == tp.CurrentPage ? "[" + Title(c) + "]" : Title(c)))));
                items.AddRange(tp.Children.Select(c => new Item { Kind = "tab", Target = c, Owner = tp, Text = Title(c), Chrome = true }));
            }
            var tools = chain.SelectMany(p => p.ToolbarItems).ToList();
            if (tools.Count > 0)
                items.Add(Line("toolbar: " + string.Join(" | ", tools.Select(t => "[" + t.Text + "]"))));
            items.AddRange(tools.Select(t => new Item { Kind = "toolbar", Target = t, Text = t.Text, Chrome = true }));
            Walk(page, platform.Activity, items, true, true);
            return items;
        }

        static string Title(Page p) =>
            !string.IsNullOrEmpty(p.Title) ? p.Title : p is NavigationPage n && n.CurrentPage != null ? Title(n.CurrentPage) : p.GetType().Name;

        // Creates the page's renderers (not its list rows) before it appears.
        internal void Render(Page page, Context context) => Walk(page, context, null, true, false);

        void Walk(Element e, Context context, List<Item> items, bool visible, bool rows)
        {
            if (e is VisualElement ve)
            {
                CreateRenderer(ve, context);
                // Only IsVisible hides an element here. Views with no size, scrolled out of a
                // ScrollView or covered by others are still listed, though a device would not show
                // them.
                visible &= ve.IsVisible;
            }
            if (items != null && visible)
                Emit(e, items);
            if (e is ListView lv)
            {
                if (rows && visible)
                    Rows(lv, context, items);
            }
            else if (e is TableView tv)
            {
                if (rows && visible)
                    Table(tv, context, items);
            }
            else
                foreach (var child in ((IElementController)e).LogicalChildren.ToList())
                    if (child is VisualElement && !(child is Page))
                        Walk(child, context, items, visible, rows);
        }

        // Once per element whose registered renderer derives from a renderer base here.
        void CreateRenderer(VisualElement e, Context context)
        {
            if (renderers.TryGetValue(e, out _))
                return;
            var type = e.GetType();
            if (!handlerTypes.TryGetValue(type, out var handler))
            {
                try { handler = Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(type); }
                catch { handler = null; }
                // Renderers are made only for registered handler types that implement
                // IHostRenderer. Xamarin.Forms on Android creates a renderer for every visual
                // element, so most elements here have none.
                handlerTypes[type] = handler = handler != null && typeof(IHostRenderer).IsAssignableFrom(handler) ? handler : null;
            }
            if (handler == null)
                return;
            try
            {
                var renderer = (IHostRenderer)Activator.CreateInstance(handler);
                renderers.Add(e, renderer);
                renderer.Attach(context, e);
            }
            catch (Exception ex)
            {
                ReportUnhandled(ex);
            }
        }

        static void Add(List<Item> items, object target, string kind, string text, string show, string line = null, string name = null) =>
            items.Add(new Item { Kind = kind, Target = target, Text = text, Show = show, Line = line ?? show, Name = name });

        void Emit(Element e, List<Item> items)
        {
            switch (e)
            {
                case Label l when !string.IsNullOrWhiteSpace(l.FormattedText?.ToString() ?? l.Text):
                    Add(items, e, "label", l.FormattedText?.ToString() ?? l.Text, l.FormattedText?.ToString() ?? l.Text);
                    break;
                case Button b:
                    Add(items, e, "button", b.Text, "[" + b.Text + "]");
                    break;
                case SearchBar s:
                    Input(items, e, "search", s.Placeholder, s.Text, false);
                    break;
                case Entry en:
                    Input(items, e, "entry", string.IsNullOrEmpty(en.Placeholder) ? LabelNextTo(en) : en.Placeholder, en.Text, en.IsPassword);
                    break;
                case Editor ed:
                    Input(items, e, "editor", string.IsNullOrEmpty(ed.Placeholder) ? LabelNextTo(ed) : ed.Placeholder, ed.Text, false);
                    break;
                case Image im when SourceText(im.Source) != null:
                    Add(items, e, "image", SourceText(im.Source), SourceText(im.Source), "image " + SourceText(im.Source));
                    break;
                case Switch sw:
                    var on = sw.IsToggled ? "on" : "off";
                    Add(items, e, "switch", LabelNextTo(sw), LabelNextTo(sw) + " = " + on, "switch \"" + LabelNextTo(sw) + "\" = " + on);
                    break;
                case DatePicker dp:
                    var date = "date \"" + LabelNextTo(dp) + "\" = " + dp.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    Add(items, e, "input", LabelNextTo(dp), date, date, LabelNextTo(dp));
                    break;
                case Picker pk:
                    var title = string.IsNullOrEmpty(pk.Title) ? LabelNextTo(pk) : pk.Title;
                    var choices = "picker \"" + title + "\": " + string.Join(" | ", pk.Items.Select((x, i) => i == pk.SelectedIndex ? "[" + x + "]" : x));
                    Add(items, e, "picker", title, choices, choices, title);
                    break;
                case ActivityIndicator ai when ai.IsRunning:
                    Add(items, e, "busy", null, "(busy)");
                    break;
                case ProgressBar pb:
                    Add(items, e, "progress", null, "progress " + pb.Progress.ToString("0.##", CultureInfo.InvariantCulture));
                    break;
                case WebView wv:
                    Add(items, e, "web", null, "web " + ((wv.Source as UrlWebViewSource)?.Url ?? "[html]"));
                    break;
            }
        }

        static void Input(List<Item> items, Element e, string kind, string name, string text, bool password)
        {
            var line = kind + " \"" + name + "\" = \"" + (password ? new string('*', (text ?? "").Length) : text) + "\"";
            Add(items, e, "input", name, line, line, name ?? "");
        }

        static string SourceText(ImageSource source) =>
            source is FileImageSource f ? f.File : source is UriImageSource u ? u.Uri?.ToString() : source is StreamImageSource ? "[image]" : null;

        // The text of the Label beside the view in its layout (the nearest one before it, else after it).
        static string LabelNextTo(Element v)
        {
            var siblings = (v.Parent as IElementController)?.LogicalChildren.ToList() ?? new List<Element>();
            int i = siblings.IndexOf(v);
            var label = siblings.Take(Math.Max(i, 0)).Reverse().Concat(siblings.Skip(i + 1)).OfType<Label>().FirstOrDefault(l => !string.IsNullOrEmpty(l.Text));
            return label?.Text ?? "";
        }

        // The rows that fit on the screen, and so appear, before a scroll.
        public int VisibleRows { get; set; } = 8;

        // Cell.SendAppearing once per cell (it raises ListView.ItemAppearing too).
        bool Appear(Cell cell)
        {
            if (appeared.TryGetValue(cell, out _))
                return false;
            appeared.Add(cell, Seen);
            cell.SendAppearing();
            return true;
        }

        // Realizes the rows (up to MaxRows) as the list's adapter would: each cell's Parent is the ListView and
        // its BindingContext the item.
        void Rows(ListView lv, Context context, List<Item> items)
        {
            if (lv.HeaderElement is VisualElement header)
                Walk(header, context, items, true, true);
            var rows = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            items?.Add(new Item { Target = lv, Line = rows.Count == 0 ? "list: (empty)" : "list:" });
            // How many rows appear is the fixed VisibleRows count, not a number measured from row
            // heights and screen size as the Android adapter does. Rows past MaxRows are never
            // realized.
            for (int i = 0; i < rows.Count && i < MaxRows; i++)
            {
                var cell = rows[i];
                if (i < VisibleRows)
                    Appear(cell);
                var sub = items == null ? null : new List<Item>();
                WalkCell(cell, context, sub);
                if (sub == null)
                    continue;
                items.Add(new Item
                {
                    Kind = "row", Target = cell, Cell = cell, List = lv, Row = i,
                    Text = string.Join(" ", sub.Where(s => s.Text != null).Select(s => s.Text)),
                    Line = "  " + i + ": " + string.Join(" | ", sub.Where(s => s.Show != null).Select(s => s.Show))
                });
                foreach (var s in sub)
                {
                    (s.Line, s.List, s.Row, s.Cell) = (null, lv, i, cell);
                    items.Add(s);
                }
            }
            if (rows.Count > MaxRows)
                items?.Add(Line("  ... " + (rows.Count - MaxRows) + " more rows"));
            if (lv.FooterElement is VisualElement footer)
                Walk(footer, context, items, true, true);
        }

        void Table(TableView tv, Context context, List<Item> items)
        {
            int section = 0;
            foreach (var sec in tv.Root)
            {
                if (!string.IsNullOrEmpty(sec.Title))
                    items?.Add(Line("section: " + sec.Title));
                int row = 0;
                foreach (var cell in sec)
                {
                    // Every table cell appears at once, however many there are. On Android, a
                    // TableView's rows are realized only as they come on screen.
                    Appear(cell);
                    var sub = new List<Item>();
                    WalkCell(cell, context, sub);
                    foreach (var s in sub)
                        (s.Table, s.Section, s.Row, s.Cell) = (tv, section, row, cell);
                    items?.AddRange(sub);
                    row++;
                }
                section++;
            }
        }

        void WalkCell(Cell cell, Context context, List<Item> items)
        {
            switch (cell)
            {
                case TextCell tc:
                    var image = cell is ImageCell ic && SourceText(ic.ImageSource) != null ? SourceText(ic.ImageSource) + " " : "";
                    items?.Add(new Item { Kind = "cell", Target = cell, Text = tc.Text, Show = image + tc.Text + (string.IsNullOrEmpty(tc.Detail) ? "" : " - " + tc.Detail) });
                    break;
                case SwitchCell sc:
                    items?.Add(new Item { Kind = "cell", Target = cell, Text = sc.Text, Show = sc.Text + " = " + (sc.On ? "on" : "off") });
                    break;
                case ViewCell vc when vc.View != null:
                    Walk(vc.View, context, items, true, true);
                    return;
            }
            if (items?.Count > 0 && items[items.Count - 1].Target == cell)
                items[items.Count - 1].Line = items[items.Count - 1].Show;
        }
    }
}
