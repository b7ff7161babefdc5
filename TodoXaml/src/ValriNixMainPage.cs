/*
 * Shows the offer list of a Xamarin.Forms tabbed app and keeps it in step with a mobile backend
 * and a local database. The constructor builds the layout in code and wires the handlers. Two
 * pickers filter by store chain and by category, the search bar matches words against the
 * item-in-offer index, a tap image switches between all offers and those with nReg above zero, and
 * a banner image opens a link or another tab. OnAppearing does a full load on the first counted
 * appearance (categories, chains, pickers, offer and item changes) and an incremental refresh on
 * later ones, then applies any pending banner selection through SearchText. All handlers share the
 * fields offers, OfferFound, StoreChainSelected, RealmSelected and tla, so the pickers and list
 * only react once OnAppearing has filled offers and Sc.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace TodoXaml
{
    public partial class ValriNixMainPage : ContentPage
    {
        /// <summary>
        /// Template used by OnAppearing, SearchText and F_SearchText; the constructor's handlers
        /// assign a separate local template of the same cell type, so either one can end up on the
        /// list.
        /// </summary>
        DataTemplate cell = new DataTemplate(typeof(CustomViewCell));
        Color fontcolor = Color.White;
        /// <summary>
        /// Set to the last row that raised ItemAppearing.
        /// </summary>
        public object lvitem;
        public string itSel = string.Empty;
        Picker StorePicker = new Picker { HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.FromRgb(231, 75, 60), Title = "Escoja un Comercio" };
        /// <summary>
        /// Index 0 holds "Todas las Categorias"; any other entry is a category name that is looked
        /// up in App.__Realms by its exact text.
        /// </summary>
        Picker RealmPicker = new Picker { HorizontalOptions = LayoutOptions.Center, BackgroundColor = Color.FromRgb(241, 196, 44), Title = "Escoja una Categoria" };
        StackLayout stack = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.FromRgb(231, 75, 60) };
        StackLayout stack2 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.StartAndExpand, BackgroundColor = Color.FromRgb(241, 196, 44) };
        StackLayout stack3 = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.EndAndExpand };
        /// <summary>
        /// RecycleElement reuses row views, and HasUnevenRows with RowHeight -1 lets each
        /// CustomViewCell size its own height.
        /// </summary>
        ListView lv = new ListView(ListViewCachingStrategy.RecycleElement) { BackgroundColor = Color.Transparent, IsPullToRefreshEnabled = false, HasUnevenRows = true, RowHeight = -1 };
        StackLayout mainStackLayOut = new StackLayout { Orientation = StackOrientation.Vertical, Padding = new Thickness(2, 5), Spacing = 2 };
        Image logo = new Image { };
        StackLayout stackTitle = new StackLayout { Padding = new Thickness(2), Orientation = StackOrientation.Vertical, Spacing = 2 };
        StackLayout stackBtn = new StackLayout { Padding = new Thickness(2), Orientation = StackOrientation.Horizontal };
        Image img = new Image();
        List<StoreChain> Sc;
        /// <summary>
        /// Offers not yet expired whose store is in App.storeRegionsFound, recomputed on each
        /// appearance; every list on this page is filtered from it. It stays null until the first
        /// load, which the picker handlers test for.
        /// </summary>
        public List<OfferApi> offers;
        public List<OfferLite> offersLite;
        List<Store> Store = new List<Store>();
        List<OfferApi> OfferApi;
        List<GetItemInOffer> Iio;
        StoreChain StoreChainSelected;
        /// <summary>
        /// Set by the category handler and, for a specific category, by the chain handler; the two
        /// search methods look the category up themselves instead.
        /// </summary>
        Realm RealmSelected;
        SearchBar searchBar = new SearchBar();
        Label lblSavings = new Label { HorizontalTextAlignment = TextAlignment.Center };
        /// <summary>
        /// The list most recently computed for display; the search methods clear it in place before
        /// a word search.
        /// </summary>
        List<OfferApi> OfferFound = new List<OfferApi>();
        /// <summary>
        /// Counts appearances that passed the region, data and connection checks: 1 runs the full
        /// load, higher values the incremental refresh. A failed chain download lowers it again so
        /// the full load is retried.
        /// </summary>
        int appearing;
        /// <summary>
        /// Display mode switched by the savings image: 0 shows all offers, with the unfiltered view
        /// paged 30 at a time; 1 shows only offers with nReg above zero, unpaged.
        /// </summary>
        int tla;
        /// <summary>
        /// Holds App.RealManager as it was when the page last left the screen.
        /// </summary>
        public string realmIdAnt = string.Empty;
        Image imgAhorros = new Image { };
        ActivityIndicator activity = new ActivityIndicator { Color = Color.White, IsEnabled = true };
        Image imgBanner = new Image { };
        Image backgroundImage = new Image { };
        Image closeImg = new Image { };
        AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        Label lblCat = new Label {  TextColor = Color.White };

        int OnAppTimes;
        double gpsMinDistanceFromStore;
        double gpsMinDistance;
        double gps_mintimenotification;
        string gps_on = string.Empty;
        string notif_title = string.Empty;
        string notif_message_long = string.Empty;
        string notif_message_short = string.Empty;
        string OnExecution = "N";

        /// <summary>
        /// Builds the whole page in code and attaches every event handler. It starts the
        /// notification fetch in the background but loads no offers, so the picker handlers return
        /// early until OnAppearing has filled offers.
        /// </summary>
        public ValriNixMainPage()
        {
            // Only iOS gives the tab that holds this page a title and an icon.
            if (Device.OS == TargetPlatform.iOS)
            {
                Title = "Especiales";
                Icon = "offers.png";
            }
            // Two rows of 40 units and two columns of equal width hold the two pickers and the
            // logo.
            Grid gridpickers = new Grid
            {
                RowDefinitions =
                  {
                        new RowDefinition { Height = new GridLength(40) },
                        new RowDefinition { Height = new GridLength(40) }
                  },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
                    },
                BackgroundColor = Color.FromRgb(46, 204, 112),
                RowSpacing = 0
            };
            // Local template captured by the picker, savings-image and paging handlers.
            var cellOffer = new DataTemplate(typeof(CustomViewCell));
            logo.Source = ImageSource.FromFile("Logo.png");

            // The spinner keeps running until the first full load in OnAppearing or its outer
            // catch hides it.
            activity.IsVisible = true;
            activity.IsRunning = true;
            activity.IsEnabled = true;

            lblSavings.TextColor = Color.Black;
            lblSavings.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            // The geolocator lives on App, so only the first page that finds it unset attaches the
            // error and position handlers; later instances leave them as they are.
            if (App.GeolocatorManager == null)
            {
                try
                {
                    App.GeolocatorManager = DependencyService.Get<IGeolocator>();
                    App.GeolocatorManager.PositionError += new EventHandler<PositionErrorEventArgs>(OnListeningError);
                    App.GeolocatorManager.PositionChanged += new EventHandler<PositionEventArgs>(OnPositionChanged);
                }
                catch (Exception)
                {
                    // The user sees an alert with empty text.
                    DisplayAlert(string.Empty, string.Empty, string.Empty);
                }
            }

            // Runs on the UI thread without blocking the constructor. Every notification returned
            // by the local manager is added to App.notifications (Scan, a ValriNixMainPage too,
            // reads the table after this page) and deleted from the backend table one at a time.
            Device.BeginInvokeOnMainThread(
                async () =>
                {
                    try
                    {
                        // The fetched notifications are added to App.notifications before any
                        // delete runs, so they stay there even when deleting them from the backend
                        // fails.
                        var notifications = await App.NotificationManager.GetTasksAsync();
                        App.notifications.AddRange(notifications);

                        // Each delete is awaited in turn; its own try lets one failed delete leave
                        // the remaining ones to run.
                        foreach (var nt in notifications)
                        {
                            try
                            {
                                await App.ClientManager.GetTable<Notification>().DeleteAsync(nt);
                            }
                            catch (MobileServiceInvalidOperationException error)
                            { };
                        }
                    }
                    catch (MobileServiceInvalidOperationException error)
                    { };
                }
            );
            // Rebuilds the chain picker for the chosen category and refreshes the list. It does
            // nothing while the picker has no items or before OnAppearing has filled offers.
            RealmPicker.SelectedIndexChanged += (sender, e) =>
            {
                if (RealmPicker.Items.Count() == 0)
                    return;
                if (offers == null)
                    return;
                var userAction = new UserAction();

                // FirstOrDefault by name; for "Todas las Categorias" the else branch below never
                // reads RealmSelected.
                RealmSelected = App.__Realms.Where(x => x.RealmName == RealmPicker.Items[RealmPicker.SelectedIndex].ToString()).FirstOrDefault();
                if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                {
                    // Ids of the chains with at least one offer in this category; the picker then
                    // lists only those chains, headed by the 'all' entry.
                    List<string> StoreChainDistinct = offers.Where(y => y.RealmId == RealmSelected.id).Select(x => x.StoreChainId).Distinct().ToList();
                    if (StoreChainDistinct.Count() > 0)
                    {
                        StorePicker.Items.Clear();
                        StorePicker.Items.Add("Todos los Comercios");
                        // Sorted by chain id, not by name, so the picker follows id order. Each id
                        // must be in Sc, since First throws on a missing one.
                        foreach (string stch in StoreChainDistinct.ToList().OrderBy(q => q))
                        {
                            string sc = Sc.Where(x => x.id == stch).First().StoreChainName;
                            StorePicker.Items.Add(sc);
                        }
                        StorePicker.SelectedIndex = 0;
                    }
                    else
                    {
                        // No offers in this category: the picker falls back to every chain in Sc,
                        // sorted by name.
                        StorePicker.Items.Clear();
                        foreach (var sc in Sc.OrderBy(x => x.StoreChainName).ToList())
                        {
                            StorePicker.Items.Add(sc.StoreChainName);
                        }
                        StorePicker.Items.Insert(0, "Todos los Comercios");
                        StorePicker.SelectedIndex = 0;
                    }

                    // A search text takes precedence: F_SearchText applies it together with the
                    // new category, and the list below is left to it.
                    if (searchBar.Text != null && searchBar.Text != string.Empty && searchBar.Text != " ")
                    {
                        userAction.ItemsFounded = F_SearchText();
                    }
                    else
                    {
                        lv.ItemsSource = null;
                        List<OfferApi> OaShow;
                        // tla 0 lists every matching offer; tla 1 keeps only those with nReg above
                        // zero.
                        if (tla == 0)
                        {
                            if (StoreChainSelected.StoreChainName == "Todos los Comercios")
                            {
                                OaShow = offers.Where(s => s.RealmId == RealmSelected.id).ToList();
                            }
                            else
                            {
                                OaShow = offers.Where(s => s.RealmId == RealmSelected.id && s.StoreChainId == StoreChainSelected.id).ToList();
                            }
                        }
                        else
                        {
                            if (StoreChainSelected.StoreChainName == "Todos los Comercios")
                            {
                                OaShow = offers.Where(s => s.RealmId == RealmSelected.id && s.nReg > 0).ToList();
                            }
                            else
                            {
                                OaShow = offers.Where(s => s.RealmId == RealmSelected.id && s.StoreChainId == StoreChainSelected.id && s.nReg > 0).ToList();
                            }
                        }

                        // An empty result leaves the list blank, since ItemsSource was set to null
                        // above.
                        if (OaShow.Count() > 0)
                        {

                            lblSavings.Text = String.Format("{0} Ofertas", OaShow.Count());
                            userAction.ItemsFounded = OaShow.Count();

                            lv.ItemsSource = OaShow;
                            lv.ItemTemplate = cellOffer;
                        }
                        else
                        {
                            lblSavings.Text = "0 Especiales";
                            userAction.ItemsFounded = 0;
                        }
                    }

                }
                else
                {
                    // For "Todas las Categorias" the chain picker is refilled with every chain by
                    // name, the 'all' entry first.
                    StorePicker.Items.Clear();
                    foreach (var sc in Sc.OrderBy(x => x.StoreChainName).ToList())
                    {
                        StorePicker.Items.Add(sc.StoreChainName);
                    }
                    StorePicker.Items.Insert(0, "Todos los Comercios");
                    StorePicker.SelectedIndex = 0;

                    if (searchBar.Text != string.Empty && searchBar.Text != null && searchBar.Text != " ")
                    {
                        userAction.ItemsFounded = F_SearchText();
                    }
                    else
                    {
                        if (tla == 0)
                        {
                            // The unfiltered view starts with the first 30 offers by title;
                            // ItemAppearing appends more as the last row scrolls in.
                            OfferFound = offers.OrderBy(x => x.OfferTitle).Take(30).ToList();
                        }
                        else
                        {
                            // In savings mode the whole list with nReg above zero is shown at
                            // once.
                            OfferFound = offers.Where(w => w.nReg > 0).OrderBy(x => x.OfferTitle).ToList();
                        }

                        if (OfferFound.Count() > 0)
                        {
                            if (StorePicker.Items[StorePicker.SelectedIndex].ToString() != "Todos los Comercios")
                            {
                                lblSavings.Text = String.Format("{0} Especiales de{1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                            }
                            else
                            {
                                // Shown count over total count: with 30 rows of 1234 offers, "N"
                                // formats 1234 as "1,234.00" under a culture with a dot as decimal
                                // separator, the ".00" is removed, and the label reads "30
                                // especiales de 1,234".
                                lblSavings.Text = String.Format("{0} especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                            }
                            userAction.ItemsFounded = OfferFound.Count();
                        }
                        else
                        {
                            userAction.ItemsFounded = 0;
                            lblSavings.Text = "0 Especiales";
                        }
                        lv.ItemsSource = OfferFound;
                        lv.ItemTemplate = cellOffer;
                    }
                }
                userAction.StrToSearch = searchBar.Text;
            };

            // Same flow as the category handler, but keeps the category and applies the chosen
            // chain. It also runs when the category handler or a banner changes this picker's
            // index.
            StorePicker.SelectedIndexChanged += (sender, e) =>
            {
                if (StorePicker.Items.Count() == 0)
                    return;
                if (offers == null)
                    return;
                var userAction = new UserAction();
                // Lookup by display name; the result is used right away, so every picker name is
                // expected to be in Sc.
                StoreChainSelected = Sc.Where(x => x.StoreChainName == StorePicker.Items[StorePicker.SelectedIndex].ToString()).FirstOrDefault();
                if (StoreChainSelected.StoreChainName != "Todos los Comercios")
                {
                    if (searchBar.Text != null && searchBar.Text != string.Empty && searchBar.Text != " ")
                    {
                        userAction.ItemsFounded = F_SearchText();
                    }
                    else
                    {
                        lv.ItemsSource = null;
                        // RealmSelected is refreshed here only for a specific category; for "Todas
                        // las Categorias" the filters below do not read it.
                        if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                        {
                            RealmSelected = App.__Realms.Where(x => x.RealmName == RealmPicker.Items[RealmPicker.SelectedIndex].ToString()).First();
                        }
                        List<OfferApi> OaShow;
                        // Four filters from the two modes and whether a category is picked; the
                        // chain id is always part of the filter in this branch.
                        if (tla == 0)
                        {
                            if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
                            {
                                OaShow = offers.Where(s => s.StoreChainId == StoreChainSelected.id).ToList();
                            }
                            else
                            {
                                OaShow = offers.Where(s => s.StoreChainId == StoreChainSelected.id && s.RealmId == RealmSelected.id).ToList();
                            }
                        }
                        else
                        {
                            if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
                            {
                                OaShow = offers.Where(s => s.StoreChainId == StoreChainSelected.id && s.nReg > 0).ToList();
                            }
                            else
                            {
                                OaShow = offers.Where(s => s.StoreChainId == StoreChainSelected.id && s.RealmId == RealmSelected.id && s.nReg > 0).ToList();
                            }
                        }

                        if (OaShow.Count() > 0)
                        {

                            lblSavings.Text = String.Format("{0} Ofertas", OaShow.Count());
                            userAction.ItemsFounded = OaShow.Count();

                            lv.ItemsSource = OaShow;
                            lv.ItemTemplate = cellOffer;
                        }
                        else
                        {
                            lblSavings.Text = "0 Especiales";
                            userAction.ItemsFounded = 0;
                        }
                    }
                }
                else
                {
                    if (searchBar.Text != string.Empty && searchBar.Text != null && searchBar.Text != " ")
                    {
                        userAction.ItemsFounded = F_SearchText();
                    }
                    else
                    {
                        // With the 'all' chain entry the unfiltered view is paged from the first
                        // 30 offers by title, as in the category handler.
                        if (tla == 0)
                        {
                            OfferFound = offers.OrderBy(x => x.OfferTitle).Take(30).ToList();
                        }
                        else
                        {
                            OfferFound = offers.Where(w => w.nReg > 0).OrderBy(x => x.OfferTitle).ToList();
                        }

                        if (OfferFound.Count() > 0)
                        {
                            if (StoreChainSelected.StoreChainName != "Todos los Comercios")
                            {
                                lblSavings.Text = String.Format("{0} Especiales de{1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                            }
                            else
                            {
                                lblSavings.Text = String.Format("{0} especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                            }
                            userAction.ItemsFounded = OfferFound.Count();
                        }
                        else
                        {
                            userAction.ItemsFounded = 0;
                            lblSavings.Text = "0 Especiales";
                        }
                        lv.ItemsSource = OfferFound;
                        lv.ItemTemplate = cellOffer;
                    }
                }
                userAction.StrToSearch = searchBar.Text;
            };

            // Searches with F_SearchText, then logs a SEARCH action with the hit count and text to
            // the UserAction table; a failed insert only shows a no-connection alert, and the
            // results stay on screen.
            searchBar.SearchButtonPressed += async (sender, e) =>
            {
                int itemsFounded = 0;
                if (searchBar.Text == null)
                {
                    return;
                }
                itemsFounded = F_SearchText();
                var userAction = new UserAction();
                userAction.ActionType = "SEARCH";
                userAction.UserId = App.UserIdManager;
                // Needs StoreChainSelected, which OnAppearing sets on its first load.
                userAction.StoreId = StoreChainSelected.id;
                userAction.Screen = "OFFER";
                userAction.ItemsFounded = itemsFounded;
                userAction.StrToSearch = searchBar.Text;
                try
                {
                    await App.ClientManager.GetTable<UserAction>().InsertAsync(userAction);
                }
                catch (Exception)
                {
                    await DisplayAlert("Especiales", "Sin conexion a internet", "Aceptar");
                };
            };

            // Live search while typing: SearchText acts only on an empty text or on one that ends
            // in a single space, so results refresh word by word.
            searchBar.TextChanged += (sender, e) =>
            {
                if (searchBar.Text == null)
                {
                    return;
                }

                SearchText();
            };
            stack.Children.Add(StorePicker);
            stack2.Children.Add(RealmPicker);
            stack3.Children.Add(logo);

            gridpickers.Children.Add(stack2);
            gridpickers.Children.Add(stack);
            gridpickers.Children.Add(stack3);
            // Category picker top-left, chain picker bottom-left, and the logo in the right column
            // spanning both rows.
            Grid.SetRow(stack2, 0); Grid.SetColumn(stack2, 0);
            Grid.SetRow(stack, 1); Grid.SetColumn(stack, 0);
            Grid.SetRow(stack3, 0); Grid.SetColumn(stack3, 1); Grid.SetRowSpan(stack3, 2);

            img.Source = ImageSource.FromFile("todasLasOfertas.png");
            img.HeightRequest = 71;
            img.WidthRequest = 162;
            img.BackgroundColor = Color.Transparent;

            lblSavings.HorizontalTextAlignment = TextAlignment.Center;
            lblSavings.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
            lblSavings.TextColor = fontcolor;
            stackTitle.Children.Add(searchBar);

            mainStackLayOut.Children.Add(stackTitle);
            mainStackLayOut.Children.Add(gridpickers);
            // Top padding of 20 on iOS and 0 on the other platforms; the same padding is set again
            // before Content is assigned.
            Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
            imgAhorros.Source = ImageSource.FromFile("todoslosahorros.png");

            stackBtn.Children.Add(imgAhorros);
            mainStackLayOut.Children.Add(stackBtn);
            mainStackLayOut.Children.Add(lblSavings);

            // ACTIVITY INDICATOR
            mainStackLayOut.Children.Add(activity);
            // ACTIVITY INDICATOR

            mainStackLayOut.Children.Add(lv);

            // When App.GWidht is 0 it becomes 139. The pickers get twice the width plus 40 (318
            // for 139), the savings image and the banner twice the width (278).
            if (App.GWidht == 0)
            {
                App.GWidht = 139;
            }
            imgBanner.WidthRequest = App.GWidht * 2;
            imgBanner.HeightRequest = 70;

            imgAhorros.WidthRequest = App.GWidht * 2;
            RealmPicker.WidthRequest = App.GWidht + App.GWidht + 40;
            StorePicker.WidthRequest = App.GWidht + App.GWidht + 40;

            #region TapGestureRecognizer
            // Tapping the savings image flips tla and reapplies the current chain and category
            // filter: from 0 it lists offers with nReg above zero, from 1 it returns to all
            // offers. Any exception in either branch shows a retry alert.
            var tG_imgAhorros = new TapGestureRecognizer();
            tG_imgAhorros.Tapped += async (sender, e) =>
            {
                try
                {
                    if (tla == 0)
                    {
                        imgAhorros.Source = ImageSource.FromFile("misahorros.png");
                        tla = 1;
                        List<OfferApi> OaShow;
                        // Four cases from the chain and category pickers; RealmSelected is read
                        // only where a category is picked.
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.nReg > 0 && a.StoreChainId == StoreChainSelected.id && a.RealmId == RealmSelected.id).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.nReg > 0 && a.StoreChainId == StoreChainSelected.id).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.nReg > 0 && a.RealmId == RealmSelected.id).ToList();
                        }
                        else
                        {
                            OaShow = offers.Where(a => a.nReg > 0).ToList();
                        }

                        // A zero count still assigns the empty list, so the ListView shows no
                        // rows.
                        if (OaShow.Count() > 0)
                        {
                            lblSavings.Text = String.Format("{0} Especiales", OaShow.Count());
                        }
                        else
                        {
                            lblSavings.Text = "0 Especiales";
                        }
                        lv.ItemsSource = OaShow;
                        lv.ItemTemplate = cellOffer;
                    }
                    else
                    {
                        imgAhorros.Source = ImageSource.FromFile("todoslosahorros.png");
                        tla = 0;
                        List<OfferApi> OaShow;
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.RealmId == RealmSelected.id).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.StoreChainId == StoreChainSelected.id).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() != "Todas las Categorias")
                        {
                            OaShow = offers.Where(a => a.RealmId == RealmSelected.id).ToList();
                        }
                        else
                        {
                            // Back in the unfiltered view the first 30 offers by title are listed,
                            // and ItemAppearing resumes paging from there.
                            OaShow = offers.OrderBy(x => x.OfferTitle).Take(30).ToList();
                        }

                        if (OaShow.Count() > 0)
                        {
                            if (StoreChainSelected.StoreChainName != "Todos los Comercios")
                            {
                                lblSavings.Text = String.Format("{0} Especiales", OaShow.Count());
                            }
                            else
                            {
                                // Here the label shows the total offer count, not the 30 rows
                                // listed.
                                lblSavings.Text = String.Format("{0} Especiales", offers.Count().ToString("N").Replace(".00", string.Empty));
                            }
                        }
                        else
                        {
                            lblSavings.Text = "0 Especiales";
                        }
                        lv.ItemsSource = OaShow;
                        lv.ItemTemplate = cellOffer;
                    }
                }
                catch (Exception)
                {
                    await DisplayAlert("Especiales", "Error al cargar especiales, reintente mas tarde", "Aceptar");
                };
            };

            // Focusing the bar writes a single space, which raises TextChanged when the text
            // changes; SearchText treats " " as no text and shows the default list for the current
            // filters.
            searchBar.Focused += (sender, e) => { searchBar.Text = " "; };
            // Pages the unfiltered view: only with all chains, all categories, tla 0 and no search
            // text. When the last row appears, the next 30 offers by title are appended. Example:
            // with 30 rows, the 30th appearing adds Skip(30).Take(30) for up to 60; once Skip
            // passes the end, newData is empty and nothing changes.
            lv.ItemAppearing += async (sender, e) =>
            {
                // Every list assigned to this ListView is a List<OfferApi>, so the cast holds.
                var offerApi = (OfferApi)e.Item;
                lvitem = e.Item;
                string strToSearch = string.Empty;
                if (searchBar.Text == null || searchBar.Text == " ")
                {
                    strToSearch = string.Empty;
                }
                else
                {
                    strToSearch = searchBar.Text;
                }

                if (StoreChainSelected.StoreChainName == "Todos los Comercios"
                    && RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias"
                    && tla == 0 && strToSearch == string.Empty && lv.ItemsSource != null)
                {
                    // A copy of the current rows; assigning a new list to ItemsSource makes the
                    // ListView show the appended rows.
                    List<OfferApi> cicloActual = ((IEnumerable<OfferApi>)lv.ItemsSource).ToList();
                    if (offerApi.id == cicloActual[cicloActual.Count - 1].id)
                    {
                        // Expects the shown rows to be the first N offers by title in that order,
                        // so skipping the current count continues where the list ends.
                        var newData = offers.OrderBy(x => x.OfferTitle).Skip(cicloActual.Count()).Take(30).ToList();
                        if (newData.Count > 0)
                        {
                            foreach (var oa in newData)
                            {
                                cicloActual.Add(oa);
                            }
                            lv.ItemsSource = cicloActual;
                            lv.ItemTemplate = cellOffer;
                        }
                    }
                }
            };

            lv.ItemSelected += (sender, e) =>
            {
                if (e.SelectedItem == null) return; // don't do anything if we just de-selected the row
                ((ListView)sender).SelectedItem = null; // de-select the row
            };

            #endregion

            imgAhorros.GestureRecognizers.Add(tG_imgAhorros);
            // The main stack gets 463/568 of the screen height (463 on a 568-unit screen), and the
            // 70-unit banner sits 127 units above the bottom on iOS or 133 on other platforms, y
            // 441 or 435 for a height of 568.
            if (Device.OS == TargetPlatform.iOS)
            {
                absoluteLayout.Children.Add(mainStackLayOut, new Rectangle(0, 0, App.ScreenSize.Width, App.ScreenSize.Height * 463 / 568));
                absoluteLayout.Children.Add(imgBanner, new Rectangle(0, App.ScreenSize.Height - 127, App.ScreenSize.Width, 70));
            }
            else
            {
                absoluteLayout.Children.Add(mainStackLayOut, new Rectangle(0, 0, App.ScreenSize.Width, App.ScreenSize.Height * 463 / 568));
                absoluteLayout.Children.Add(imgBanner, new Rectangle(0, App.ScreenSize.Height - 133, App.ScreenSize.Width, 70));
            }

            // Proportional bounds (AbsoluteLayoutFlags.All): the image is centred at 80% of the
            // layout size; it and closeImg start hidden.
            absoluteLayout.Children.Add(backgroundImage, new Rectangle(0.5, 0.5, 0.8, 0.8), AbsoluteLayoutFlags.All);

            // Font Size Activation
            IDisplay FS = DependencyService.Get<IDisplay>();


            absoluteLayout.Children.Add(backgroundImage, new Rectangle(0.5, 0.5, 0.8, 0.8), AbsoluteLayoutFlags.All);

            // The close image position depends on the display height reported by IDisplay on iOS;
            // any other height or platform uses 0.12, 0.12.
            if (Device.OS == TargetPlatform.iOS && FS.Height == 960)
            {
                absoluteLayout.Children.Add(closeImg, new Rectangle(0.18, 0.1, 0.05, 0.05), AbsoluteLayoutFlags.All);
            }
            else
            {
                absoluteLayout.Children.Add(closeImg, new Rectangle(0.12, 0.12, 0.05, 0.05), AbsoluteLayoutFlags.All);
            }

            backgroundImage.IsVisible = false;
            closeImg.IsVisible = false;

            // Banner tap. The image's ClassId holds the id of a banner in App.BannerManager; an
            // image that shows no known banner does nothing.
            var tGAImg = new TapGestureRecognizer();
            tGAImg.Tapped += async (sender, e) =>
            {
                var imgSender = (Image)sender;
                bool bannerClicked = false;
                // Takes the first banner whose id equals the tapped image's ClassId.
                var b = App.BannerManager.Where(x => x.id == imgSender.ClassId).FirstOrDefault();
                if (b == null)
                {
                    return;
                }

                // A missing or empty action counts as URL. iOS opens the link through
                // Device.OpenUri, Android pushes a modal WebPage, and other platforms do nothing;
                // the click is logged even when BannerUrl is empty.
                if (b.BannerAction == "URL" || b.BannerAction == null || b.BannerAction == string.Empty)
                {
                    bannerClicked = true;
                    if (b.BannerUrl != null && b.BannerUrl != string.Empty)
                    {
                        if (Device.OS == TargetPlatform.iOS)
                        { Device.OpenUri(new Uri(b.BannerUrl)); };
                        if (Device.OS == TargetPlatform.Android)
                        {
                            await Navigation.PushModalAsync(new WebPage(b.BannerUrl, b.BannerName));
                        }
                    }
                }
                else if (b.BannerAction == "SCREEN")
                {
                    // A SCREEN banner stores its search text and chain id on App, empty when
                    // unset, and switches to the third tab; OnAppearing applies these values and
                    // then empties them.
                    bannerClicked = true;
                    if (b.BannerSearchStr != null && b.BannerSearchStr != string.Empty)
                    {
                        App.BannerSearchStr = b.BannerSearchStr;
                    }
                    else
                    {
                        App.BannerSearchStr = string.Empty;
                    }
                    if (b.StoreChainId != null && b.StoreChainId != string.Empty)
                    {
                        App.BannerStoreChainId = b.StoreChainId;
                    }
                    else
                    {
                        App.BannerStoreChainId = string.Empty;
                    }
                    // Expects the parent to be a TabbedPage with at least three children.
                    var tabs = (TabbedPage)Parent;
                    tabs.CurrentPage = tabs.Children[2];
                }

                // Only URL and SCREEN banners are logged, as BANNER_CLICK with the banner id and
                // its chain; any other action leaves bannerClicked false and returns silently.
                if (bannerClicked)
                {
                    var userAction = new UserAction();
                    userAction.ActionType = "BANNER_CLICK";
                    userAction.UserId = App.UserIdManager;
                    userAction.StoreId = b.StoreChainId;
                    userAction.Screen = "INICIO";
                    userAction.ItemsFounded = 0;
                    userAction.StrToSearch = string.Empty;
                    userAction.BannerId = b.id;
                    try
                    {
                        await App.ClientManager.GetTable<UserAction>().InsertAsync(userAction);
                    }
                    catch (Exception error)
                    {
                        // A failed log insert shows the exception message; the navigation above
                        // has already happened.
                        await DisplayAlert("Especiales", error.Message, "Aceptar");
                    }
                }
            };
            imgBanner.GestureRecognizers.Add(tGAImg);
            // Padding is set a second time here with the same values.
            BackgroundColor = Color.FromRgb(46, 204, 112);
            Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
            Content = absoluteLayout;
        }
        /// <summary>
        /// Each time the page leaves the screen it records the active category in realmIdAnt and
        /// sets App.BannerCount to 2.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            realmIdAnt = App.RealManager;
            App.BannerCount = 2;
        }

        /// <summary>
        /// Lets other code run the lifecycle methods directly.
        /// </summary>
        public void callOnDisAppearing()
        {
            this.OnDisappearing();
        }
        /// <summary>
        /// OnAppearing is async void, so this returns at its first await and the caller cannot wait
        /// for the load to finish.
        /// </summary>
        public void callOnAppearing()
        {
            this.OnAppearing();
        }


        /// <summary>
        /// Loads or refreshes offers each time the page appears. It waits for startup data, then
        /// checks regions, loaded managers and connectivity, returning with an alert on any
        /// failure. Then it runs the full load once and an incremental refresh afterwards.
        /// Exceptions from the later steps end in catches that show alerts, so the page never
        /// crashes from here.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            if (App.strFirstRun == "Yes")
            {
                #region Loading Data
                do
                {
                    // On the first run the page polls every 500 ms until App.DataLoaded is set;
                    // there is no time limit, so the rest of OnAppearing waits for it.
                    await Task.Delay(500);
                }
                while (!App.DataLoaded);
                #endregion
            }

            // Without a region no offer can pass the StoreId filter, so the user is sent to the
            // first tab to pick one.
            if (App.storeRegionsFound.Count == 0)
            {
                await DisplayAlert("Selecciona Tu Region De Interés",
              "No pudimos usar tu localizacion para definir los especiales cercanos a ti, selecciona tu region de interes en el cuadro del centro",
              "Aceptar");
                App.myTabbedPage.CurrentPage = App.myTabbedPage.Children[0];
                return;
            }

            try
            {
                // The offer, item and item-in-offer lists are filled outside this page; until all
                // three exist, the page shows a wait message and returns without counting the
                // appearance.
                if (App.ItemApiManager == null || App.OfferApiManager == null || App.ItemInOfferApiManager == null)
                {
                    await DisplayAlert("Conexion", "Espere un momento a que se cargue la Información de la pantalla inicial", "Aceptar");
                    return;
                }

                App.IsConn = App.ConnServ.IsConnected();

                if (!App.IsConn)
                {
                    await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
                    return;
                }

                // Counted only after every check passes, so a rejected appearance does not use up
                // the first-load path.
                appearing++;
                img.BackgroundColor = Color.Transparent;
                if (appearing <= 1)
                {

                    if (appearing == 1)
                    {
                        // The first load always starts with all categories, which also sets the
                        // realmid sent to getsc and getitemaux.
                        App.RealManager = "Todas las Categorias";
                        if (App.Database.GetItems_L_Realm2().ToList().Count() == 0)
                        {
                            App.__Realms = await App.ClientManager.InvokeApiAsync<List<Realm>>
                                ("getrealm?rid=TODOS", HttpMethod.Get, null);
                            foreach (var realm in App.__Realms)
                            {
                                App.Database.SaveItemImageL_Realm2(new L_Realm2()
                                {
                                    EntityId = realm.id,
                                    RealmName = realm.RealmName,
                                    RValue = realm.RValue,
                                    GValue = realm.GValue,
                                    BValue = realm.BValue,
                                    orden = realm.orden,
                                    __updatedAt = realm.__updatedAt
                                });
                            }
                        }
                        else
                        {
                            List<L_Realm2> _Realms = new List<L_Realm2>();
                            _Realms = App.Database.GetItems_L_Realm2().ToList();
                            App.__Realms = new List<Realm>();
                            foreach (var real in _Realms)
                            {
                                App.__Realms.Add(new Realm()
                                {
                                    id = real.EntityId,
                                    RealmName = real.RealmName,
                                    RValue = real.RValue,
                                    GValue = real.GValue,
                                    BValue = real.BValue,
                                    orden = real.orden,
                                    __updatedAt = real.__updatedAt
                                });
                            }
                        }
                    }

                    // If this fails the first load is left to the next appearance.
                    try
                    {
                        // Both downloads sit in one try, so a failure in either lowers appearing
                        // and returns, and the next appearance reruns the full load.
                        Sc = await App.ClientManager.InvokeApiAsync<List<StoreChain>>
                             ($"getsc?scid=TODOS&offertype=O&realmid={App.RealManager}", HttpMethod.Get, null);
                        Store = await App.StoreManager.GetTasksAsync();
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("Especiales", "Sin conexion a internet", "Aceptar");
                        appearing--;
                        return;
                    };

                    // Starts on the 'all chains' entry, matching index 0 of the chain picker.
                    StoreChainSelected = Sc.Where(x => x.StoreChainName == "Todos los Comercios").FirstOrDefault();
                    foreach (var storeChain in Sc.OrderBy(x => x.StoreChainName).ToList())
                    {
                        StorePicker.Items.Add(storeChain.StoreChainName);
                    }
                    foreach (var realm in App.__Realms.OrderBy(x => x.RealmName).ToList())
                    {
                        RealmPicker.Items.Add(realm.RealmName);
                    }
                    // The 'all' entries go in at index 0 after the sorted names. Setting both
                    // indexes raises the picker handlers, which return early because offers is
                    // still null on this path.
                    RealmPicker.Items.Insert(0, "Todas las Categorias");
                    StorePicker.Items.Insert(0, "Todos los Comercios");
                    StorePicker.SelectedIndex = 0;
                    RealmPicker.SelectedIndex = 0;

                    // When the local offer table is empty, every offer in App.OfferApiManager is
                    // written to it once as an OfferLite.
                    if (App.Database.GetItemsOfferLite().ToList().Count == 0)
                    {
                        foreach (var oa in App.OfferApiManager)
                        {
                            var offerLite = App.OfferApi2OfferLite(oa);
                            App.Database.SaveItemOffer(offerLite);
                        }
                    }

                    // Marks whether offers were updated or items changed, so the item-in-offer
                    // index is rebuilt once at the end.
                    bool isChanged = false;

                    // Builds the upddate argument from the newest creation time. Adding the
                    // negated hour part of the offset moves the clock time to UTC; Remove(23) cuts
                    // the "o" text to "yyyy-MM-dd HH:mm:ss.fff" and drops the offset, and the date
                    // part is swapped for M/d/yyyy without leading zeros. Max throws on an empty
                    // list, which lands in the outer catch.
                    var last_date = App.OfferApiManager.Max(x => x.__createdAt);
                    last_date = last_date.AddHours(last_date.Offset.Hours * -1);
                    string last_date_str = last_date.ToString("o").Replace("T", " ");
                    last_date_str = last_date_str.Remove(23);

                    string np_time = last_date.Month.ToString() + "/" + last_date.Day.ToString() + "/" + last_date.Year.ToString();
                    string[] dateAndTime = last_date_str.Split(' ');
                    last_date_str = last_date_str.Replace(dateAndTime[0], np_time);
                    var offerApiList = await App.ClientManager.InvokeApiAsync<List<OfferApi>>
                        ($"getofferaux?offertype=O&userid={App.UserIdManager}&realmid=TODAS LAS CATEGORIAS&upddate={last_date_str}", HttpMethod.Get, null);
                    // Offers created after that time are saved locally and appended to
                    // App.OfferApiManager.
                    if (offerApiList.Count() > 0)
                    {
                        foreach (var oa in offerApiList)
                        {
                            OfferLite offerLite = App.OfferApi2OfferLite(oa);
                            App.Database.SaveItemOffer(offerLite);
                            App.OfferApiManager.Add(oa);
                        }
                    }

                    // The same time text from the newest update time; getofferaux2 returns the
                    // offers changed since then.
                    var last_date2 = App.OfferApiManager.Max(x => x.__updatedAt);
                    last_date2 = last_date2.AddHours(last_date2.Offset.Hours * -1);
                    string last_date_str2 = last_date2.ToString("o").Replace("T", " ");
                    last_date_str2 = last_date_str2.Remove(23);

                    string np_time2 = last_date2.Month.ToString() + "/" + last_date2.Day.ToString() + "/" + last_date2.Year.ToString();
                    string[] dateAndTime2 = last_date_str2.Split(' ');
                    last_date_str2 = last_date_str2.Replace(dateAndTime2[0], np_time2);
                    offerApiList = await App.ClientManager.InvokeApiAsync<List<OfferApi>>
                    ($"getofferaux2?offertype=O&userid={App.UserIdManager}&realmid=TODAS LAS CATEGORIAS&upddate={last_date_str2}", HttpMethod.Get, null);

                    if (offerApiList.Count() > 0)
                    {
                        isChanged = true;
                        foreach (var oa in offerApiList)
                        {
                            // A known id is replaced at its index in memory, and the new OfferLite
                            // takes the stored row's ID before it is saved; an unknown id is saved
                            // and appended. A known id needs a stored row, since theOffer is read
                            // without a null check.
                            var index = App.OfferApiManager.FindIndex(x => x.id == oa.id);
                            if (index > -1)
                            {
                                App.OfferApiManager.RemoveAt(index);
                                App.OfferApiManager.Insert(index, oa);

                                OfferLite offerLite = App.OfferApi2OfferLite(oa);
                                OfferLite theOffer = App.Database.GetItemOfferLite(oa.id);
                                offerLite.ID = theOffer.ID;
                                App.Database.SaveItemOffer(offerLite);
                            }
                            else
                            {
                                OfferLite offerLite = App.OfferApi2OfferLite(oa);
                                App.Database.SaveItemOffer(offerLite);
                                App.OfferApiManager.Add(oa);
                            }
                        }
                    }

                    // Items changed since the newest item update go to App.UpdateItemLite and then
                    // replace their older copies: RemoveAll drops every item whose id is in the
                    // response and AddRange appends the new ones, so replaced items move to the
                    // end.
                    var last_date3 = App.ItemApiManager.Max(x => x.__updatedAt);
                    last_date3 = last_date3.AddHours(last_date3.Offset.Hours * -1);
                    string last_date_str3 = last_date3.ToString("o").Replace("T", " ");
                    last_date_str3 = last_date_str3.Remove(23);
                    string np_time3 = last_date3.Month.ToString() + "/" + last_date3.Day.ToString() + "/" + last_date3.Year.ToString();
                    string[] dateAndTime3 = last_date_str3.Split(' ');
                    last_date_str3 = last_date_str3.Replace(dateAndTime3[0], np_time3);
                    var itApiList = await App.ClientManager.InvokeApiAsync<List<Item>>
                        ($"getitemaux?userid={App.UserIdManager}&realmid={App.RealManager}&upddate={last_date_str3}", HttpMethod.Get, null);

                    if (itApiList.Count() > 0)
                    {
                        App.UpdateItemLite(itApiList);
                        App.ItemApiManager.RemoveAll(x => itApiList.Select(y => y.id).Contains(x.id));
                        App.ItemApiManager.AddRange(itApiList);
                        isChanged = true;
                    }

                    // Runs only when offers were updated or items changed; offers that getofferaux
                    // only appended here do not set isChanged.
                    if (isChanged)
                    {
                        App.UpdateIIO();
                    }

                    App.AvgCharsInRow = 0;
                    App.DefaultHeight = 0;
                    App.ExtraLineHeight = 0;
                    // Row-sizing values come from App.__ParametrosApp; First needs each of the
                    // three ParamsTypeId entries to exist.
                    App.AvgCharsInRow = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "avgCharsInRows").First().NumberValue;
                    App.DefaultHeight = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "defaultHeight").First().NumberValue;
                    App.ExtraLineHeight = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "extraLineHeight").First().NumberValue;
                    try
                    {
                        var toDate = DateTime.Today;
                        if (App.RealManager == "Todas las Categorias")
                        {
                            // An offer stays listed through the day after its OfferUntil date:
                            // with OfferUntil on day D, any Today up to D+1 passes. Its StoreId
                            // must also be in App.storeRegionsFound.
                            offers = App.OfferApiManager.Where(x => DateTime.Today <= x.OfferUntil.Date.AddDays(1) && App.storeRegionsFound.ToArray().Contains(x.StoreId)).ToList();
                        }
                        else
                        {
                            offers = App.OfferApiManager.Where(x => x.RealmId == App.RealManager && (DateTime.Today <= x.OfferUntil.Date.AddDays(1) && App.storeRegionsFound.ToArray().Contains(x.StoreId))).ToList();
                        }
                        // Iio is the index that both search methods scan.
                        Iio = App.ItemInOfferApiManager;
                    }
                    catch (Exception error)
                    {
                        await DisplayAlert("ESPECIALES", error.Message, "ACEPTAR");
                    }

                    // With no pending banner values the default list is built: a chain other than
                    // the 'all' entry shows its offers, otherwise the first 30 by title are
                    // listed.
                    if (App.BannerSearchStr == string.Empty && App.BannerStoreChainId == string.Empty)
                    {
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios")
                        {
                            OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id).ToList();
                            this.lv.ItemsSource = OfferFound;
                            this.lv.ItemTemplate = cell;
                        }
                        else
                        {
                            OfferFound = offers.OrderBy(x => x.OfferTitle).Take(30).ToList();
                        }
                    }
                    else
                    {
                        // Banner chain: it is found by id in Sc and its position in the picker is
                        // counted by name; setting SelectedIndex runs the chain handler, which now
                        // filters because offers is set.
                        if (App.BannerStoreChainId != string.Empty)
                        {
                            StoreChainSelected = Sc.Where(x => x.id == App.BannerStoreChainId).First();
                            var chainIndex = 0;
                            foreach (var storeChainName in StorePicker.Items)
                            {
                                if (storeChainName == StoreChainSelected.StoreChainName)
                                {
                                    break;
                                }
                                chainIndex++;
                            };
                            StorePicker.SelectedIndex = chainIndex;
                        }
                        if (App.BannerSearchStr != string.Empty)
                        {
                            searchBar.Text = App.BannerSearchStr;
                        }
                        // SearchText applies the banner text with the current pickers; it only
                        // searches when the text ends in a single space, otherwise it returns and
                        // OfferFound keeps its value.
                        SearchText();
                        // Banner values are used once.
                        App.BannerStoreChainId = string.Empty;
                        App.BannerSearchStr = string.Empty;
                    }
                    // Both branches end here: the list is set from OfferFound in its current
                    // order, replacing what SearchText assigned.
                    lv.ItemsSource = OfferFound;
                    lv.ItemTemplate = cell;
                    searchBar.IsEnabled = true;
                    imgAhorros.IsVisible = true;
                    // The spinner is hidden only here and in the outer catch.
                    activity.IsVisible = false;
                    activity.IsRunning = false;
                    activity.IsEnabled = false;
                    CreateBanner();
                }
                else
                {
                    // Later appearances refresh chains, stores and categories, add new picker
                    // names, and merge offer and item changes; a failure anywhere in this block
                    // shows a database alert and keeps the list on screen.
                    bool isChanged = false;
                    try
                    {
                        #region APPEARAING > 1
                        #region Actualiza Sc
                        Sc = await App.ClientManager.InvokeApiAsync<List<StoreChain>>($"getsc?scid=TODOS&offertype=O&realmid={App.RealManager}", HttpMethod.Get, null);
                        Store = await App.StoreManager.GetTasksAsync();
                        // Category changes are merged before the pickers are filled.
                        await ActualizaRealm();

                        // This pass only adds names, at the end of each picker, and never removes
                        // or re-sorts them.
                        foreach (var realm in App.__Realms)
                        {
                            if (RealmPicker.Items.Where(x => x == realm.RealmName).Count() == 0)
                            {
                                RealmPicker.Items.Add(realm.RealmName);
                            }
                        }

                        foreach (var storeChain in Sc)
                        {
                            if (StorePicker.Items.Where(x => x == storeChain.StoreChainName).Count() == 0)
                            {
                                StorePicker.Items.Add(storeChain.StoreChainName);
                            }
                        }
                        #endregion
                        #region Actualiza Offer
                        // Same time text as in the first load, from the newest creation time; here
                        // newly created offers also set isChanged.
                        var last_date2 = App.OfferApiManager.Max(x => x.__createdAt);
                        last_date2 = last_date2.AddHours(last_date2.Offset.Hours * -1);
                        string last_date_str2 = last_date2.ToString("o").Replace("T", " ");
                        last_date_str2 = last_date_str2.Remove(23);

                        string np_time2 = last_date2.Month.ToString() + "/" + last_date2.Day.ToString() + "/" + last_date2.Year.ToString();
                        string[] dateAndTime2 = last_date_str2.Split(' ');
                        last_date_str2 = last_date_str2.Replace(dateAndTime2[0], np_time2);
                        var offerApiList = await App.ClientManager.InvokeApiAsync<List<OfferApi>>
                             ($"getofferaux?offertype=O&userid={App.UserIdManager}&realmid=TODAS LAS CATEGORIAS&upddate={last_date_str2}", HttpMethod.Get, null);
                        // This pass rebuilds nothing from isChanged itself; it only makes the list
                        // refresh below run.
                        if (offerApiList.Count() > 0)
                        {
                            isChanged = true;
                            foreach (var oa in offerApiList)
                            {
                                OfferLite offerLite = App.OfferApi2OfferLite(oa);
                                App.Database.SaveItemOffer(offerLite);
                                App.OfferApiManager.Add(oa);
                            }
                        }

                        var last_date3 = App.OfferApiManager.Max(x => x.__updatedAt);
                        last_date3 = last_date3.AddHours(last_date3.Offset.Hours * -1);
                        string last_date_str3 = last_date3.ToString("o").Replace("T", " ");
                        last_date_str3 = last_date_str3.Remove(23);
                        string np_time3 = last_date3.Month.ToString() + "/" + last_date3.Day.ToString() + "/" + last_date3.Year.ToString();
                        string[] dateAndTime3 = last_date_str3.Split(' ');
                        last_date_str3 = last_date_str3.Replace(dateAndTime3[0], np_time3);
                        offerApiList = await App.ClientManager.InvokeApiAsync<List<OfferApi>>
                             ($"getofferaux2?offertype=O&userid={App.UserIdManager}&realmid=TODAS LAS CATEGORIAS&upddate={last_date_str3}", HttpMethod.Get, null);

                        if (offerApiList.Count() > 0)
                        {
                            isChanged = true;
                            foreach (var oa in offerApiList)
                            {
                                var index = App.OfferApiManager.FindIndex(x => x.id == oa.id);
                                if (index > -1)
                                {
                                    App.OfferApiManager.RemoveAt(index);
                                    App.OfferApiManager.Insert(index, oa);

                                    OfferLite offerLite = App.OfferApi2OfferLite(oa);
                                    OfferLite theOffer = App.Database.GetItemOfferLite(oa.id);
                                    offerLite.ID = theOffer.ID;
                                    App.Database.SaveItemOffer(offerLite);
                                }
                                else
                                {
                                    OfferLite offerLite = App.OfferApi2OfferLite(oa);
                                    App.Database.SaveItemOffer(offerLite);
                                    App.OfferApiManager.Add(oa);
                                }

                            }
                        }
                        #endregion

                        #region ACtualiza Item
                        // Changed items replace their old copy at the same index and new ones are
                        // appended, unlike the first load, which removes and re-adds them.
                        var last_date4 = App.ItemApiManager.Max(x => x.__updatedAt);
                        last_date4 = last_date4.AddHours(last_date4.Offset.Hours * -1);
                        string last_date_str4 = last_date4.ToString("o").Replace("T", " ");
                        last_date_str4 = last_date_str4.Remove(23);

                        string np_time4 = last_date4.Month.ToString() + "/" + last_date4.Day.ToString() + "/" + last_date4.Year.ToString();
                        string[] dateAndTime4 = last_date_str4.Split(' ');
                        last_date_str4 = last_date_str4.Replace(dateAndTime4[0], np_time4);
                        var itApiList = await App.ClientManager.InvokeApiAsync<List<Item>>
                            ($"getitemaux?userid={App.UserIdManager}&realmid={App.RealManager}&upddate={last_date_str4}", HttpMethod.Get, null);
                        if (itApiList.Count() > 0)
                        {
                            isChanged = true;
                            App.UpdateItemLite(itApiList);
                            foreach (var oa in itApiList)
                            {
                                var index = App.ItemApiManager.FindIndex(x => x.id == oa.id);
                                if (index > -1)
                                {
                                    App.ItemApiManager.RemoveAt(index);
                                    App.ItemApiManager.Insert(index, oa);
                                }
                                else
                                {
                                    App.ItemApiManager.Add(oa);
                                }
                            }
                        }
                        #endregion
                        // For "Todas las Categorias" the date and region filter matches the first
                        // load; for a specific category the offer's OfferUntil date must be
                        // tomorrow or later and its RealmId must match.
                        if (App.RealManager == "Todas las Categorias")
                        {
                            offers = App.OfferApiManager.Where(x => DateTime.Today <= x.OfferUntil.Date.AddDays(1) && App.storeRegionsFound.ToArray().Contains(x.StoreId)).ToList();
                        }
                        else
                        {
                            offers = App.OfferApiManager.Where(x => x.RealmId == App.RealManager && (DateTime.Today.AddDays(1) <= x.OfferUntil.Date && App.storeRegionsFound.ToArray().Contains(x.StoreId))).ToList();
                        }
                        Iio = App.ItemInOfferApiManager;
                        #endregion
                        // The visible list is rebuilt only when App.UpdateUIValriNixMainPage is
                        // set, banner values are pending or data changed; otherwise the previous
                        // rows stay although offers was recomputed.
                        if (App.UpdateUIValriNixMainPage || App.BannerSearchStr.Length > 0 || App.BannerStoreChainId.Length > 0 || isChanged == true)
                        {
                            if (App.BannerStoreChainId != string.Empty)
                            {
                                StoreChainSelected = Sc.Where(x => x.id == App.BannerStoreChainId).First();
                                var chainIndex = 0;
                                foreach (var storeChainName in StorePicker.Items)
                                {
                                    if (storeChainName == StoreChainSelected.StoreChainName)
                                    {
                                        break;
                                    }
                                    chainIndex++;
                                };
                                StorePicker.SelectedIndex = chainIndex;
                            }

                            if (App.BannerSearchStr != string.Empty)
                            {
                                searchBar.Text = App.BannerSearchStr;
                            }

                            // Runs the banner text, or the current search bar text, against the
                            // pickers; the banner values are then emptied so they apply once.
                            SearchText();
                            App.BannerStoreChainId = string.Empty;
                            App.BannerSearchStr = string.Empty;
                        }
                        CreateBanner();
                    }
                    catch (Exception)
                    {
                        await DisplayAlert("ESPECIALES", "No se puede conectar a la base de datos", "ACEPTAR");
                    }
                }

                // Runs after either pass, also after a failed later pass, because that catch does
                // not return.
                lblCat.Text = App.CatName;
                searchBar.Placeholder = "Busca tus Ahorros " + App.CatName;
                lblCat.HorizontalTextAlignment = TextAlignment.Center;
                lblCat.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            }
            catch (Exception)
            {
                // Any exception outside the inner catches stops the spinner too, so a failed first
                // load does not leave it running.
                activity.IsVisible = false;
                activity.IsRunning = false;
                activity.IsEnabled = false;
                await DisplayAlert("Especiales", "Sin conexion a internet", "Aceptar");
            };
        }

        /// <summary>
        /// Merges the categories changed in the service into App.__Realms and the local table.
        /// </summary>
        async private Task ActualizaRealm()
        {
            // The cutoff is the newest __updatedAt among the loaded categories, turned into the
            // same M/d/yyyy HH:mm:ss.fff text as the offer queries; Max throws if App.__Realms is
            // empty.
            var resRealm = new List<Realm>();
            var upt = App.__Realms.Max(w => w.__updatedAt);
            upt = upt.AddHours(upt.Offset.Hours * -1);
            string upt_str = upt.ToString("o").Replace("T", " ");
            upt_str = upt_str.Remove(23);

            string np_time = upt.Month + "/" + upt.Day + "/" + upt.Year;
            string[] dateAndTime = upt_str.Split(' ');
            upt_str = upt_str.Replace(dateAndTime[0], np_time);
            resRealm = await App.ClientManager.InvokeApiAsync<List<Realm>>($"getscchange?upddate={upt_str}", HttpMethod.Get, null);
            // Each returned category replaces its entry at the same index or is appended; its
            // local row is updated when found by id, otherwise a new L_Realm2 row is saved.
            if (resRealm.Count > 0)
            {
                foreach (var realm in resRealm)
                {
                    var index = App.__Realms.FindIndex(x => x.id == realm.id);
                    if (index > -1)
                    {
                        App.__Realms.RemoveAt(index);
                        App.__Realms.Insert(index, realm);
                        L_Realm2 _realm = App.Database.GetItemL_Realm2(realm.id);
                        if (_realm != null)
                        {
                            _realm.RealmName = realm.RealmName;
                            _realm.RValue = realm.RValue;
                            _realm.GValue = realm.GValue;
                            _realm.BValue = realm.BValue;
                            _realm.orden = realm.orden;
                            _realm.__updatedAt = realm.__updatedAt;
                            App.Database.SaveItemImageL_Realm2(_realm);
                        }
                        else
                        {
                            App.Database.SaveItemImageL_Realm2(new L_Realm2()
                            {
                                EntityId = realm.id,
                                RealmName = realm.RealmName,
                                RValue = realm.RValue,
                                GValue = realm.GValue,
                                BValue = realm.BValue,
                                orden = realm.orden,
                                __updatedAt = realm.__updatedAt
                            });
                        }
                    }
                    else
                    {
                        App.__Realms.Add(realm);
                        App.Database.SaveItemImageL_Realm2(new L_Realm2()
                        {
                            EntityId = realm.id,
                            RealmName = realm.RealmName,
                            RValue = realm.RValue,
                            GValue = realm.GValue,
                            BValue = realm.BValue,
                            orden = realm.orden,
                            __updatedAt = realm.__updatedAt
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Filters the list from the search bar, for the TextChanged handler and for banner values
        /// in OnAppearing. A null text or a single space shows the default list for the pickers;
        /// otherwise it searches only when the text ends in exactly one space. Results go to
        /// OfferFound, lblSavings and the ListView, and any exception is swallowed.
        /// </summary>
        void SearchText()
        {
            string realmSel;
            // realmStr stays "Otros" for a specific category and is only compared with "Todas las
            // Categorias"; realmSel then holds that category's id.
            string realmStr = "Otros";
            if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
            {
                realmSel = "Todas las Categorias";
                realmStr = "Todas las Categorias";
            }
            else
            {
                realmSel = App.__Realms.Where(x => x.RealmName == RealmPicker.Items[RealmPicker.SelectedIndex]).ToList().First().id;
            }
            try
            {
                string searchStr = string.Empty;
                if (searchBar.Text == null || searchBar.Text == " ")
                {
                    searchStr = string.Empty;
                }
                else
                {
                    // TrimStart keeps the trailing space that marks a finished word.
                    searchStr = searchBar.Text.TrimStart();
                    searchStr = searchStr.ToLower();
                }

                // An empty separator array splits on any white space, and RemoveEmptyEntries drops
                // the blanks; the words are split again after diacritics are removed.
                string[] searchWords = searchStr.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                List<GetItemInOffer> ItBuscar = new List<GetItemInOffer>();
                // Connector words skipped during matching.
                string[] arr = new string[] { "de", "para", "con" };
                if (searchStr.Length == 0)
                {
                    if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr == "Todas las Categorias")
                    {
                        if (tla == 0)
                        {
                            // With no text, both filters on 'all' and tla 0, only the first 10 by
                            // title are listed; ItemAppearing can page on from there.
                            OfferFound = offers.OrderBy(x => x.OfferTitle).Take(10).ToList();
                        }
                        else
                        {
                            OfferFound = offers.Where(a => a.nReg > 0).ToList();
                        }
                    }
                    else if (tla == 0)
                    {
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                        {
                            OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                        {
                            OfferFound = offers.Where(a => a.RealmId == realmSel).ToList();
                        }
                        else
                        {
                            OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.RealmId == realmSel).ToList();
                        }
                    }
                    else
                    {
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                        {
                            OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.nReg > 0).ToList();
                        }
                        else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                        {
                            OfferFound = offers.Where(a => a.RealmId == realmSel && a.nReg > 0).ToList();
                        }
                        else
                        {
                            OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.RealmId == realmSel && a.nReg > 0).ToList();
                        }
                    }

                    if (OfferFound.Count() > 0)
                    {
                        if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr != "Todas las Categorias")
                        {
                            lblSavings.Text = String.Format("{0} Especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                        }
                        else
                        {
                            // The label gives the total of offers, not the rows shown.
                            lblSavings.Text = $"{offers.Count().ToString("N").Replace(".00", string.Empty)} Especiales";
                        }
                    }
                    else
                    {
                        lblSavings.Text = "0 Especiales";
                    }
                    if (OfferFound.Count > 0)
                    {
                        this.lv.ItemsSource = OfferFound;
                        this.lv.ItemTemplate = cell;
                    }
                    else
                    {
                        lv.ItemsSource = null;
                    }
                    return;
                }
                else if (searchStr.Substring(searchStr.Length - 1, 1) != " ")
                {
                    // The last character is not a space, so the word is still being typed and
                    // nothing changes. Example: "lech" returns here, "leche " goes on to the
                    // search.
                    return;
                }
                else if (searchStr.Length > 1 && (searchStr.Substring(searchStr.Length - 2, 1) == " "))
                {
                    // Two spaces at the end return too, so a second space does not rerun the
                    // previous search.
                    return;
                }

                // Words are taken again after RemoveDiacritics, so "limón " is searched as
                // "limon".
                searchWords = RemoveDiacritics(searchStr).Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
                OfferFound.Clear();

                // Words are combined with OR: each word adds its own matching rows, so "leche
                // chocolate " finds offers that match either word, and "leche con " searches only
                // "leche".
                foreach (string searchWord in searchWords)
                {
                    if (!arr.Contains(searchWord))
                    {
                        if (searchWord.Length >= 1)
                        {
                            // Each field is split into words and matched by prefix. Example: "lec"
                            // matches "leche entera". Brand is matched only at the start of the
                            // whole name. The index stores a missing text as empty, so no field
                            // is null.
                            ItBuscar.AddRange(Iio.Where(a =>
                                (
                                a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                 a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                 a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                 a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                 a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                 a.brandname.ToLower().StartsWith(searchWord) ||
                                  a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                                  a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord))
                                )
                                ).ToList());
                        }
                    }
                }
                // Each offer matched through any of its item rows appears once.
                List<string> offerDistinct = ItBuscar.Select(x => x.offerid).Distinct().ToList();

                // With no matches OfferFound stays empty from the Clear above.
                if (offerDistinct.Count() > 0)
                {
                    if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr == "Todas las Categorias")
                    {
                        // The matched ids are narrowed by the picked chain and category, one case
                        // for each combination of the two 'all' entries.
                        OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id)).ToList();
                    }
                    else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                    {
                        OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.StoreChainId == StoreChainSelected.id).ToList();
                    }
                    else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                    {
                        OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.RealmId == realmSel).ToList();
                    }
                    else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr != "Todas las Categorias")
                    {
                        OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.RealmId == realmSel && o.StoreChainId == StoreChainSelected.id).ToList();
                    }
                }

                if (OfferFound.Count() > 0)
                {
                    if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr != "Todas las Categorias")
                    {
                        lblSavings.Text = String.Format("{0} Especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                    }
                    else
                    {
                        lblSavings.Text = $"{OfferFound.Count().ToString("N").Replace(".00", string.Empty)} Especiales";
                    }
                }
                else
                {
                    lblSavings.Text = "0 Especiales";
                }
                if (OfferFound.Count > 0)
                {
                    // Results are listed by BrandName.
                    this.lv.ItemsSource = OfferFound.OrderBy(x => x.BrandName).ToList();
                    this.lv.ItemTemplate = cell;
                }
                else
                {
                    lv.ItemsSource = null;
                }
                // The alert depends on item rows, so matches that the chain or category filter
                // removes give an empty list without it.
                if (ItBuscar.Count() == 0)
                {
                    DisplayAlert("Busqueda De Ofertas", "No se encuentran especiales con el criterio de busqueda", "Aceptar");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Counterpart of SearchText for the pickers and the search button that returns the number
        /// of offers shown. It trims both ends, so no trailing space is needed, and ignores texts
        /// of one or two characters. searchBar.Text must not be null, which its callers check
        /// first.
        /// </summary>
        int F_SearchText()
        {
            string realmSel;
            string realmStr = "Otros";
            if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
            {
                realmSel = "Todas las Categorias";
                realmStr = "Todas las Categorias";
            }
            else
            {
                realmSel = App.__Realms.Where(x => x.RealmName == RealmPicker.Items[RealmPicker.SelectedIndex]).ToList().First().id;
            }
            // Trim turns the single space written on focus into an empty text, so the default list
            // is shown.
            string searchStr = searchBar.Text.Trim();
            searchStr = searchStr.ToLower();

            string[] searchWords = searchStr.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            List<GetItemInOffer> ItBuscar = new List<GetItemInOffer>();
            string[] arr = new string[] { "de", "para", "con" };

            if (searchStr.Length == 0)
            {
                if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr == "Todas las Categorias")
                {
                    if (tla == 0)
                    {
                        // Same default lists as SearchText, including the first 10 by title for
                        // the unfiltered view.
                        OfferFound = offers.OrderBy(x => x.OfferTitle).Take(10).ToList();
                    }
                    else
                    {
                        OfferFound = offers.Where(a => a.nReg > 0).ToList();
                    }
                }
                else if (tla == 0)
                {
                    if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                    {
                        OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id).ToList();
                    }
                    else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                    {
                        OfferFound = offers.Where(a => a.RealmId == realmSel).ToList();
                    }
                    else
                    {
                        OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.RealmId == realmSel).ToList();
                    }
                }
                else
                {
                    if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                    {
                        OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.nReg > 0).ToList();
                    }
                    else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                    {
                        OfferFound = offers.Where(a => a.RealmId == realmSel && a.nReg > 0).ToList();
                    }
                    else
                    {
                        OfferFound = offers.Where(a => a.StoreChainId == StoreChainSelected.id && a.RealmId == realmSel && a.nReg > 0).ToList();
                    }
                }

                if (OfferFound.Count() > 0)
                {
                    // The label reads "N Especiales de total" when a chain is picked and "N
                    // especiales de total" otherwise.
                    if (StoreChainSelected.StoreChainName != "Todos los Comercios")
                    {
                        lblSavings.Text = String.Format("{0} Especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                    }
                    else
                    {
                        lblSavings.Text = String.Format("{0} especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                    }
                }
                else
                {
                    lblSavings.Text = "0 Especiales";
                }

                if (OfferFound.Count > 0)
                {
                    this.lv.ItemsSource = OfferFound;
                    this.lv.ItemTemplate = cell;
                    // The returned count is what the callers log as ItemsFounded.
                    return OfferFound.Count();
                }
                else
                {
                    lv.ItemsSource = null;
                    return 0;
                }
            }
            else if (searchStr.Length < 3)
            {
                // One or two characters return 0 and leave the list and label unchanged. Example:
                // "le" returns here, "lec" searches.
                return 0;
            }

            // Emptied before filtering, after the short text has returned with the list shown
            // untouched. OfferFound is replaced only when offers match, so a search with no hits
            // ends with an empty list.
            OfferFound.Clear();
            searchWords = RemoveDiacritics(searchStr).Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

            foreach (string searchWord in searchWords)
            {
                if (!arr.Contains(searchWord))
                {
                    if (searchWord.Length >= 1)
                    {
                        ItBuscar.AddRange(Iio.Where(a =>
                            (
                            a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                            a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                             a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                             a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                             a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                             a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                             a.brandname.ToLower().StartsWith(searchWord) ||
                              a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord)) ||
                              a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(searchWord))
                            )
                            ).ToList());
                    }
                }
            }
            // Matching is the same word-prefix search as in SearchText; duplicate item rows
            // collapse to one id per offer.
            List<string> offerDistinct = ItBuscar.Select(x => x.offerid).Distinct().ToList();

            if (offerDistinct.Count() > 0)
            {
                if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr == "Todas las Categorias")
                {
                    OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id)).ToList();
                }
                else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr == "Todas las Categorias")
                {
                    OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.StoreChainId == StoreChainSelected.id).ToList();
                }
                else if (StoreChainSelected.StoreChainName == "Todos los Comercios" && realmStr != "Todas las Categorias")
                {
                    OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.RealmId == realmSel).ToList();
                }
                else if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr != "Todas las Categorias")
                {
                    OfferFound = offers.Where(o => offerDistinct.ToArray().Contains(o.id) && o.RealmId == realmSel && o.StoreChainId == StoreChainSelected.id).ToList();
                }
            }

            if (OfferFound.Count() > 0)
            {
                if (StoreChainSelected.StoreChainName != "Todos los Comercios" && realmStr != "Todas las Categorias")
                {
                    lblSavings.Text = String.Format("{0} Especiales de {1}", OfferFound.Count(), offers.Count().ToString("N").Replace(".00", string.Empty));
                }
                else
                {
                    lblSavings.Text = $"{OfferFound.Count().ToString("N").Replace(".00", string.Empty)} Especiales";
                }
            }
            else
            {
                lblSavings.Text = "0 Especiales";
            }
            if (OfferFound.Count > 0)
            {
                // Results are listed by BrandName, and their count is returned.
                this.lv.ItemsSource = OfferFound.OrderBy(x => x.BrandName).ToList();
                this.lv.ItemTemplate = cell;
                return OfferFound.Count();
            }
            else
            {
                lv.ItemsSource = null;
                // Here the alert shows only when no item row matched and the filtered list is
                // empty.
                if (ItBuscar.Count() == 0)
                {
                    DisplayAlert("Busqueda De Ofertas", "No se encuentran especiales con el criterio de busqueda", "Aceptar");
                }
                return 0;
            }
        }

        /// <summary>
        /// Replaces each character of withAccents with the character at the same position in the
        /// second string and trims it. Accented letters become their plain forms, such as "Á" to
        /// "A" and "ç" to "c", and the hyphen maps to a space that Trim makes empty, so hyphens are
        /// removed. Characters not in the table stay as they are.
        /// </summary>
        string RemoveDiacritics(string text)
        {
            int i = 0;
            char c;
            String withAccents = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç-";
            for (i = 0; i < withAccents.Length; i++)
            {
                c = withAccents[i];
                text = text.Replace(c.ToString().Trim(), "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc  "[i].ToString().Trim());
            }

            return text;
        }

        /// <summary>
        /// Attached to PositionError in the constructor; position errors are ignored.
        /// </summary>
        void OnListeningError(object sender, PositionErrorEventArgs e)
        {
        }

        /// <summary>
        /// Degrees to radians; 180 gives π.
        /// </summary>
        private static double ToRad(double num) { return num * System.Math.PI / 180; }

        /// <summary>
        /// Great-circle distance in kilometres by the spherical law of cosines with an earth radius
        /// of 6371 km. Example: two points on the equator one degree apart give rad = cos(0.01745)
        /// ≈ 0.99985, Acos of that ≈ 0.01745, times 6371 ≈ 111.2 km.
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {

            lat1 = ToRad(lat1);
            lon1 = ToRad(lon1);
            lat2 = ToRad(lat2);
            lon2 = ToRad(lon2);
            var rad = System.Math.Sin(lat1) * System.Math.Sin(lat2) + System.Math.Cos(lat1) * System.Math.Cos(lat2) * System.Math.Cos(lon2 - lon1);
            // Rounding can push rad just above 1 for identical points.
            return System.Math.Acos(System.Math.Min(1, rad)) * 6371;
        }

        /// <summary>
        /// Haversine distance helpers; CalcDistance without a unit returns miles.
        /// </summary>
        public static class GeoCodeCalc
        {
            /// <summary>
            /// Radius for miles; Kilometers switches CalcDistance to 6367.
            /// </summary>
            public const double EarthRadiusInMiles = 3956.0;
            public const double EarthRadiusInKilometers = 6367.0;

            public static double ToRadian(double val) { return val * (Math.PI / 180); }

            /// <summary>
            /// val2 minus val1 in radians; the sign does not matter in CalcDistance because it is
            /// squared there.
            /// </summary>
            public static double DiffRadian(double val1, double val2)
            {
                return ToRadian(val2) - ToRadian(val1);
            }

            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
            {
                return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
            }

            /// <summary>
            /// Haversine: a = sin²(Δlat/2) + cos(lat1)·cos(lat2)·sin²(Δlng/2), distance =
            /// 2·R·asin(√a), with √a capped at 1 against rounding. Example: one degree along the
            /// equator gives √a ≈ 0.008727, about 69.0 miles or 111.1 km.
            /// </summary>
            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
            {
                double radius = EarthRadiusInMiles;
                if (m == GeoCodeCalcMeasurement.Kilometers) { radius = EarthRadiusInKilometers; }
                return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
            }
        }

        /// <summary>
        /// Unit for CalcDistance: Kilometers selects the kilometre radius, any other value keeps
        /// miles.
        /// </summary>
        public enum GeoCodeCalcMeasurement : int
        {
            Miles = 0,
            Kilometers = 1
        }

    }
}
