/*
 * Shows a loading page that checks the connection, reads the app version table from the mobile
 * service, awaits App.LoadData and then builds four pages while a progress bar advances, finally
 * pushing them as one modal TabbedPage. A separate master-detail menu lists five entries, each
 * naming a page type that RootPage creates when the entry is chosen. The rest are plain row
 * classes for SQLite tables and JSON-mapped classes. State crosses these types through static App
 * members such as IsConn, AppVersions, myTabbedPage and the RGB values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;

using Newtonsoft.Json;
using System.Net.Http;

using System.Net.Http.Headers;

using SQLite.Net;  // NuGet SQLite.Net-PCL

namespace TodoXaml
{
    /// <summary>
    /// SQLite row with an auto-incremented integer key; the other columns are free strings tied to
    /// an EntityId.
    /// </summary>
    public class OfferImageAll
    {
        [SQLite.Net.Attributes.AutoIncrement]
        [SQLite.Net.Attributes.PrimaryKey]
        public int ID { get; set; }

        public string EntityId { get; set; }
        public string ImageStr { get; set; }
        public string ImageType { get; set; }
        public string ImageTable { get; set; }

    }

    /// <summary>
    /// JSON-mapped pair whose property names match the JSON keys exactly.
    /// </summary>
    public class AgrupItem
    {
        [JsonProperty(PropertyName = "maxRowId")]
        public int maxRowId { get; set; }

        [JsonProperty(PropertyName = "rowIdDesc")]
        public string rowIdDesc { get; set; }

    }

    /// <summary>
    /// SQLite row shaped like L_Realm, plus an upddate column of type DateTimeOffset.
    /// </summary>
    public class L_StoreChain
    {
        [SQLite.Net.Attributes.AutoIncrement]
        [SQLite.Net.Attributes.PrimaryKey]
        public int ID { get; set; }

        public string EntityId { get; set; }
        public string ImageStr { get; set; }
        public DateTimeOffset  upddate  { get; set; }
    }



    /// <summary>
    /// Loading screen whose real work happens in OnAppearing, not in the constructor.
    /// </summary>
    public class LoadingView : ContentPage
    {

        ActivityIndicator activity;
        StackLayout mainStackLayOut;
        ProgressBar progressBar;
        Label lblLoading;

        ListView lv;

        /// <summary>
        /// Counts appearances so the load runs only on the first one; OnAppearing resets it to 0
        /// when there is no connection.
        /// </summary>
        int appearing;

        public LoadingView()
        {

            activity = new ActivityIndicator()
            {
                Color = Color.White,
                IsEnabled = true,
            };

            mainStackLayOut = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromRgb(72, 74, 85),
                Spacing = 0
            };

            // Starts at 0.2; OnAppearing animates it through 0.3, 0.5, 0.7, 0.9 and 0.99 as each
            // stage finishes.
            progressBar = new ProgressBar()
            {
                Progress = 0.2,
                IsEnabled = true,
                HeightRequest = 20,
                MinimumHeightRequest = 10,
            };
            lblLoading = new Label();

            lv = new ListView()
            {
                IsVisible = false,
            };



            progressBar.IsVisible = true;
            progressBar.IsEnabled = true;

            lblLoading.Text = "Actualizando la Información de los especiales...";
            lblLoading.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            lblLoading.HorizontalTextAlignment = TextAlignment.Center;

            mainStackLayOut.Children.Add(lblLoading);
            mainStackLayOut.Children.Add(progressBar);
            mainStackLayOut.Children.Add(lv);


            BackgroundColor = Color.FromRgb(72, 74, 85);
            // Top padding is 20 on iOS and 0 on Android and Windows Phone; the other sides are 1.
            Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
            Content = mainStackLayOut;

        }

        /// <summary>
        /// Declared async void, so failures inside it are handled by the try/catch below and do not
        /// reach the caller.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            await progressBar.ProgressTo(0.3, 500, Easing.Linear);

            appearing = appearing + 1;

            // On the second and later appearances only the 0.3 animation runs and nothing is
            // reloaded.
            if (appearing > 1)
            {
                return;
            }

            App.IsConn = App.ConnServ.IsConnected();

            // With no connection the page stays on the loading screen; the counter is set back
            // so that a later appearance tries again.
            if (App.IsConn == false)
            {
                await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
                appearing = 0;
                return;
            }

            try
            {

                App.AppVersions = await App.ClientManager.GetTable<AppVersion>().ToListAsync();
                var appVersions_1 = App.AppVersions;

                // FirstOrDefault gives null when no row matches this device OS; the version then
                // reads as 0.
                AppVersion currentAppVersion = appVersions_1.Where(x => x.DeviceOS == App.__DeviceOSGlobal).FirstOrDefault();
                // Dots are stripped before the number is parsed, e.g. "1.2.3" becomes "123" and
                // then 123; a null string converts to 0.
                int aVs = System.Convert.ToInt32(currentAppVersion?.__AppVersion.Replace(".", string.Empty));
                int forceAppDefinition = 0;
                string showUpdatesInfo = string.Empty;

                // Awaited before any page is constructed, so the four pages below are created only
                // after it completes.
                await App.LoadData();//Carga Imagenes y Valores Precargados

                ValriNixMainPage valriNixMainPage = new ValriNixMainPage();


               uint valTime = 100;

                // Tiempos de Espera de la pantalla de Carga
               uint valSleep = 100;
                // On a first run each timed step is slower: 2500 + 1500 + 1500 + 50 ms, about 5.5
                // s in all, against 100 + 100 + 100 + 50 ms otherwise.
                if (App.strFirstRun == "Yes")
                {
                    valTime = 2500;
                    valSleep = 1500;
                 }
                await progressBar.ProgressTo(0.5, valTime, Easing.Linear);

                Favoritos favoritos = new Favoritos();

                await progressBar.ProgressTo(0.7, valSleep, Easing.Linear);

                Scan scan = new Scan();

                await progressBar.ProgressTo(0.9, valSleep, Easing.Linear);

                SettingsPage settingsPage = new SettingsPage();

                await progressBar.ProgressTo(0.99, 50, Easing.Linear);


                progressBar.IsVisible = false;
                progressBar.IsEnabled = false;

                //Instancia el Tab               
                var myTabbedPage = new TabbedPage();
                
                //Carga las Ventanas
                myTabbedPage.Children.Add(valriNixMainPage);
                myTabbedPage.Children.Add(favoritos);
                myTabbedPage.Children.Add(scan);
                myTabbedPage.Children.Add(settingsPage);

                // Stored on App so code outside this page can reach the tab container.
                App.myTabbedPage = myTabbedPage;

                
                // On iOS the loading page is left beneath the modal; only the Android branch pops
                // it.
                if (Device.OS == TargetPlatform.iOS)
                {
                    
                    await this.Navigation.PushModalAsync(App.myTabbedPage);
                    
                }
                
                // The modal is pushed first and the loading page popped after; PopAsync needs this
                // page to sit inside a NavigationPage, and does nothing when no page lies below it.
                if (Device.OS == TargetPlatform.Android)
                {
                    

                    // Inicia la Nueva Pantalla
                    await this.Navigation.PushModalAsync(App.myTabbedPage);

                    //Cierra la Actual
                    await this.Navigation.PopAsync();
                }

            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // The activity indicator is switched off before any alert is shown.
                activity.IsRunning = false;
                activity.IsVisible = false;
                activity.IsEnabled = false;

                // A cancelled task or a timed-out request is told as a connection problem; any
                // other failure is saved and shown with its message.
                if (ex is OperationCanceledException || message.ToString() == "Error: The request has timed out.")
                {
                    await DisplayAlert("INICIO", "Algo ha sucedido con tu conexion a internet, reinicia la aplicacion y vuelve a intentar", "ACEPTAR");
                }
                else
                {
                    // Saved with a "LoadingView::" prefix so the page where it was raised can be
                    // told apart.
                    App.SaveError("LoadingView::" + message);
                    await DisplayAlert("INICIO", message, "ACEPTAR");
                }


            }


        }

    }




    /// <summary>
    /// SQLite row holding a string per EntityId under an auto-incremented key.
    /// </summary>
    public class L_Realm
    {
        [SQLite.Net.Attributes.AutoIncrement]
        [SQLite.Net.Attributes.PrimaryKey]
        public int ID { get; set; }

        public string EntityId { get; set; }
        public string ImageStr { get; set; }
    }

    /// <summary>
    /// Menu side of the master-detail layout: a title label above the list of MenuListData entries.
    /// </summary>
    public class MenuPage : ContentPage
    {
        public ListView Menu { get; set; }


        public MenuPage()
        {
            Icon = "hamburger.png";
            Title = "menu";
            BackgroundColor = Color.FromRgb(124, 172, 109);

            Menu = new MenuListView();

            var menuLabel = new ContentView
            {
                Padding = new Thickness(10, 36, 0, 5),
                Content = new Label
                {
                    TextColor = Color.White,
                    Text = "ValriNix"
                }
            };

            var layout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            layout.Children.Add(menuLabel);
            layout.Children.Add(Menu);

            Content = layout;
        }

        protected override void OnAppearing()
        {
            
            base.OnAppearing();
            // When App.RealManager is set, the background takes App's RGB values; otherwise it
            // keeps the green (124, 172, 109) set in the constructor.
            if (App.RealManager != null)
            {
                BackgroundColor = Color.FromRgb(App.RValueManager, App.GValueManager, App.BValueManager);
            }
        }


    }

    /// <summary>
    /// Master-detail host; the menu is the master and the chosen page, wrapped in a NavigationPage,
    /// is the detail.
    /// </summary>
    public class RootPage : MasterDetailPage
    {

        public RootPage()
        {
            var menuPage = new MenuPage();
            // Each selection replaces Detail; the as cast yields null when the selected object is
            // not a MenuItem.
            menuPage.Menu.ItemSelected += (sender, e) => NavigateTo(e.SelectedItem as MenuItem);
            Master = menuPage;
            // Starts on HomeView, which matches the first menu entry that MenuListView preselects.
            Detail = new NavigationPage(new HomeView());
        }

        /// <summary>
        /// Activator.CreateInstance needs a public parameterless constructor on TargetType. Every
        /// selection builds a new page instance inside a new NavigationPage, so state from the
        /// previous detail page is not carried over. Setting IsPresented to false closes the menu.
        /// </summary>
        void NavigateTo(MenuItem menu)
        {
            Page displayPage = (Page)Activator.CreateInstance(menu.TargetType);
            Detail = new NavigationPage(displayPage);
            IsPresented = false;
        }

    }


    /// <summary>
    /// Five entries; their order is the display order, and the first one is preselected by
    /// MenuListView.
    /// </summary>
    public class MenuListData : List<MenuItem>
    {
        public MenuListData()
        {

            Add(new MenuItem()
            {
                Title = "Inicio",
                IconSource = "home.png",
                TargetType = typeof(HomeView),
                TitleColor = Color.White
            });

            Add(new MenuItem()
            {
                Title = "Mi Lista",
                IconSource = "favorites.png",
                TargetType = typeof(Favoritos),
                TitleColor = Color.White
            });

            Add(new MenuItem()
            {
                Title = "Especiales",
                IconSource = "offers.png",
                TargetType = typeof(ValriNixMainPage),
                TitleColor = Color.White
            });

            Add(new MenuItem()
            {
                Title = "Ahorros",
                IconSource = "scan.png",
                TargetType = typeof(Scan),
                TitleColor = Color.White
            });

            Add(new MenuItem()
            {
                Title = "Configuracion",
                IconSource = "settings.png",
                TargetType = typeof(SettingsPage),
                TitleColor = Color.White
            });

        }
    }

    /// <summary>
    /// One menu row; TargetType must be a Page type, because NavigateTo casts the created instance
    /// to Page.
    /// </summary>
    public class MenuItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }

        public Color TitleColor { get; set; }
    }

    public class MenuListView : ListView
    {
        public MenuListView()
        {

            var data = new MenuListData();

            ItemsSource = data;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;

            // ImageCell derives from TextCell, so the TextCell text and colour properties bind on
            // it as well.
            var cell = new DataTemplate(typeof(ImageCell));
            cell.SetBinding(TextCell.TextProperty, "Title");
            cell.SetBinding(ImageCell.ImageSourceProperty, "IconSource");
            cell.SetBinding(TextCell.TextColorProperty, "TitleColor");

            ItemTemplate = cell;

            // Set inside the constructor, before RootPage attaches its ItemSelected handler, so
            // this preselection does not trigger navigation.
            SelectedItem = data[0];
        }
    }



    /// <summary>
    /// JSON-mapped screen settings: an id, two integer width/height pairs and an image type string.
    /// </summary>
    public class CfgScreen
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "Width")]
        public int Width { get; set; }

        [JsonProperty(PropertyName = "Height")]
        public int Height { get; set; }

        [JsonProperty(PropertyName = "WidthR")]
        public int WidthR { get; set; }

        [JsonProperty(PropertyName = "HeightR")]
        public int HeightR { get; set; }

        [JsonProperty(PropertyName = "ImageType")]
        public string ImageType { get; set; }

    }



}
