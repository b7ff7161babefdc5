/*
 * Drives the app through the test phone to check the settings tab, the home view and its banners,
 * the side menu, the web pages, the Android activity's intents and back key, the saved-list cell
 * and the edit-distance helper. Each test seeds service tables with WriteTable or AddRows and
 * calls Start, with or without a signed-in user. It then acts through Phone taps, intents and
 * switches set with Set, and checks Phone.Screen text, the alerts, Phone.Errors, table rows and
 * static App fields. UI objects are read through Phone.Get and changed through Phone.Run rather
 * than touched directly. The small helpers at the top wrap the lookups that several tests repeat.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// Settings, the home page and its menu, the web pages, Activity1's intents and back key, the
    /// saved-list cell and the edit distance.
    /// </summary>
    public class SettingsHomeTests : AppTest
    {
        /// <summary>
        /// SettingId values of the two user settings; On finds a row by them, and tapping "Activar
        /// Localizacion" is asserted to flip the Gps row.
        /// </summary>
        const string Gps = "46C3126D-7D4E-43AC-9DD8-13677ED0D0E5", Notif = "E2B219E4-C1E2-435E-BEFF-8725E1454085";

        // RootPage as a caller shows it: the app's main page.
        RootPage ShowRoot()
        {
            // The page is built and installed as MainPage inside Phone.Run. The captured local
            // carries it out so callers can read root.Detail and root.IsPresented afterwards.
            RootPage root = null;
            // The chained assignment sets both the local and MainPage to the same new RootPage.
            Phone.Run(() => Application.Current.MainPage = root = new RootPage());
            return root;
        }

        // The device reports its location (TODOXAML_LOCATION) to the geolocator's listeners.
        void Listen() => Phone.Run(() => CrossGeolocator.Current.StartListening(1, 1));

        /// <summary>
        /// Shows which tab is selected; tests read it after an intent or a back press.
        /// </summary>
        Page CurrentTab => Phone.Get(() => App.myTabbedPage.CurrentPage);

        /// <summary>
        /// Single fails the test unless exactly one row carries that SettingId, so On suits only
        /// tests where one user owns settings; the test with a second user's row does not call it.
        /// </summary>
        bool On(string settingId) => (bool)Table("UserSetting").Single(r => (string)r["SettingId"] == settingId)["SettingOn"];

        /// <summary>
        /// JObject.Parse accepts the single-quoted names and strings that the seed rows below use.
        /// </summary>
        static JObject Row(string json) => JObject.Parse(json);

        void AddRows(string table, params string[] rows)
        {
            // Appends to the rows already in the table and writes them all back, so the fixture
            // rows stay and the new ones come after them.
            var all = Table(table);
            foreach (var r in rows)
                all.Add(Row(r));
            WriteTable(table, all);
        }

        // ---- 1. SettingsPage ----

        [Fact]
        public void SettingsTabCreatesBothUserSettingsOnAndASwitchSavesItsRow()
        {
            // Opening the tab while signed in must create both settings, switched on, for the
            // signed-in user.
            Start(signedIn: true);
            Phone.Tap("SettingsPage");
            var screen = Phone.Screen();
            Assert.Contains("Cerrar Sesion - ana@tienda.example", screen);
            Assert.Contains("Activar Localizacion = on", screen);
            Assert.Contains("Recibir Notificaciones = on", screen);
            Assert.All(Table("UserSetting"), r => Assert.Equal("user-ana", (string)r["UserId"]));
            Assert.True(On(Gps) && On(Notif));

            // Flips only the Gps row; the Notif row stays on.
            Phone.Tap("Activar Localizacion");
            Assert.False(On(Gps));
            Assert.True(On(Notif));

            // Back on the tab, a toggle runs its handler once.
            Phone.Tap("ValriNixMainPage");
            Phone.Tap("SettingsPage");
            // With the network off, the no-connection alert marks each run of the toggle handler,
            // so Assert.Single proves that showing the tab a second time did not attach the
            // handler twice.
            Set("TODOXAML_NETWORK", "off");
            Phone.Tap("Activar Localizacion");
            Assert.Single(Phone.Alerts, a => a == "Conexion / Sin Conexion A Internet [Aceptar]");
        }

        [Fact]
        public void StoredSettingsSetTheSwitchesAndEachSwitchUpdatesTheRowInItsClassId()
        {
            // Stored rows drive the switches; the third row belongs to another user with the same
            // SettingId and must be left alone.
            WriteTable("UserSetting", new JArray(
                Row($"{{'id':'us-gps','UserId':'user-ana','SettingId':'{Gps}','SettingOn':false}}"),
                Row($"{{'id':'us-notif','UserId':'user-ana','SettingId':'{Notif}','SettingOn':true}}"),
                Row($"{{'id':'us-otro','UserId':'user-otro','SettingId':'{Notif}','SettingOn':true}}")));
            Start(signedIn: true);
            Phone.Tap("SettingsPage");
            Assert.Contains("Activar Localizacion = off", Phone.Screen());
            // Still three rows, so opening the tab added no settings when stored ones exist.
            Assert.Equal(3, Table("UserSetting").Count);

            Phone.Tap("Recibir Notificaciones");
            Phone.Tap("Activar Localizacion");
            var rows = Table("UserSetting").ToDictionary(r => (string)r["id"], r => (bool)r["SettingOn"]);
            // Worked trace: Notif goes from true to false, Gps from false to true, and the other
            // user's row stays true.
            Assert.Equal(new[] { true, false, true }, new[] { rows["us-gps"], rows["us-notif"], rows["us-otro"] });
            // Children[3] is the settings tab. Its StackLayout's first child is the TableView, and
            // Root[1][1] is the second cell of the second section. Its ClassId joins SettingId and
            // row id with "|", which is how a switch finds the row it updates.
            Assert.Equal($"{Notif}|us-notif", Phone.Get(() => ((TableView)((StackLayout)((SettingsPage)App.myTabbedPage.Children[3]).Content).Children[0]).Root[1][1].ClassId));
        }

        [Fact]
        public void TermsPrivacyAndAboutShowTheirTexts()
        {
            Start(signedIn: true);
            Phone.Tap("SettingsPage");
            Phone.Tap("Terminos De Uso");
            var screen = Phone.Screen();
            Assert.Contains("== Terminos De uso == (modal)", screen);
            // The page text must equal the SettingStrValue of the Setting row with that id.
            Assert.Contains((string)Table("Setting").Single(r => (string)r["id"] == "0D455B57-A10C-45F1-9595-84582B078E00")["SettingStrValue"], screen);
            // CloseApp is false while the modal page is open and true again after "Regresar"
            // closes it.
            Assert.False(Phone.Get(() => App.CloseApp));
            Phone.Tap("Regresar");
            Assert.Contains("Cerrar Sesion - ana@tienda.example", Phone.Screen());
            Assert.True(Phone.Get(() => App.CloseApp));

            Phone.Tap("Politicas De Privacidad");
            Assert.Contains("sólo se usan para mostrarte especiales cercanos", Phone.Screen());
            Phone.Tap("Regresar");
            Phone.Tap("Acerca De Tienda Ejemplo");
            Assert.Contains("Version / Version 2.6.18 [Aceptar]", Alerts);

            // With no Setting rows, opening the terms page must end in an alert beginning
            // "SETTINGS / " and no unhandled error.
            WriteTable("Setting", new JArray());
            Phone.Tap("Terminos De Uso");
            Assert.StartsWith("SETTINGS / ", Phone.Alerts.Last());
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void SignOutDeletesEverySavedLoginAndTheNextStartAsksToSignIn()
        {
            // A second saved login is added before start, so sign-out must remove both.
            SaveLogin("user-fb", "10150000000000001");
            Start(signedIn: true);
            Phone.Tap("SettingsPage");
            Phone.Tap("Cerrar Sesion");
            Assert.Contains("Login / Sesion cerrada con exito [Aceptar]", Alerts);
            Assert.Contains("Sin Sesion - Sin Sesion", Phone.Screen());
            // No saved logins remain in the local database.
            Assert.Empty(Phone.Get(() => App.Database.GetItems().ToList()));

            // A fresh start without signedIn must land on LoginAuth0.
            Start();
            Assert.Contains("== LoginAuth0 ==", Phone.Screen());
        }

        [Fact]
        public void WithoutNetworkSettingsSayNoConnectionAndSaveNothing()
        {
            Start(signedIn: true);
            // Network switched off before the tab opens: it alerts, shows no sign-out row and
            // writes no UserSetting rows.
            Set("TODOXAML_NETWORK", "off");
            Phone.Tap("SettingsPage");
            Assert.Contains("Conexion / Sin Conexion A Internet [Aceptar]", Alerts);
            Assert.DoesNotContain("Cerrar Sesion", Phone.Screen());
            Assert.Empty(Table("UserSetting"));

            // Network back on so the tab can load, then off again after it has loaded.
            Set("TODOXAML_NETWORK", null);
            Phone.Tap("Favoritos");
            Phone.Tap("SettingsPage");
            Set("TODOXAML_NETWORK", "off");
            Phone.Tap("Terminos De Uso");
            Phone.Tap("Activar Localizacion");
            // Three no-connection alerts: one from the first visit, then one each from the terms
            // tap and the switch tap. The tab stays on settings with no modal, and Gps keeps its
            // saved value.
            Assert.Equal(3, Phone.Alerts.Count(a => a == "Conexion / Sin Conexion A Internet [Aceptar]"));
            Assert.Contains("tabs: ValriNixMainPage | Favoritos | Scan | [SettingsPage]", Phone.Screen());
            Assert.True(On(Gps));
        }

        // ---- 2. HomeView ----

        [Fact]
        public void HomeShowsTheValidBannersAndAScreenBannerHandsItsSearchAndChainToTab2()
        {
            // An expired banner and an invalid one are added. Neither adds a child: the home stack
            // holds two children, and only the first has a tap gesture.
            AddRows("Banner",
                "{'id':'vencido','BannerType':'N','IsValid':true,'BannerStartDate':'2020-01-01T00:00:00Z','BannerExpiryDate':'2021-01-01T00:00:00Z','BannerImage':'AA=='}",
                "{'id':'invalido','BannerType':'B','IsValid':false,'BannerStartDate':'2020-01-01T00:00:00Z','BannerExpiryDate':'2099-01-01T00:00:00Z','BannerImage':'AA=='}");
            Start(signedIn: true);
            var tabs = Phone.Get(() => App.myTabbedPage);
            var root = ShowRoot();
            var stack = Phone.Get(() => ((StackLayout)((ScrollView)((HomeView)((NavigationPage)root.Detail).CurrentPage).Content).Content).Children.ToList());
            Assert.Equal(2, stack.Count);
            Assert.Equal(new[] { 1, 0 }, stack.Select(v => v.GestureRecognizers.Count));

            // The banner tap must select tab index 2 and hand over the banner's search text and
            // store chain through App fields. It must also hide the banner view and log one
            // INTERSTITIAL_CLICK action from screen "INICIO".
            Phone.Tap("[image]");
            Assert.Same(tabs.Children[2], Phone.Get(() => tabs.CurrentPage));
            Assert.Equal(("cafe", "chain-mc"), Phone.Get(() => (App.BannerSearchStr, App.BannerStoreChainId)));
            Assert.False(Phone.Get(() => stack[0].IsVisible));
            Assert.Empty(Phone.Errors);
            var click = Table("UserAction").Single();
            Assert.Equal(new[] { "INTERSTITIAL_CLICK", "banner-home-n", "chain-mc", "INICIO" },
                new[] { "ActionType", "BannerId", "StoreId", "Screen" }.Select(k => (string)click[k]));
        }

        [Fact]
        public void AUrlHomeBannerOpensItsWebPage()
        {
            var banners = Table("Banner");
            var home = banners.Single(b => (string)b["id"] == "banner-home-n");
            // The home banner is turned into a URL banner; Start runs without a signed-in user.
            home["BannerAction"] = "URL";
            home["BannerUrl"] = "http://tienda.example/cafe";
            WriteTable("Banner", banners);
            Start();
            ShowRoot();
            Phone.Tap("[image]");
            var screen = Phone.Screen();
            // The web page's header carries the back title, and "Regresar" returns to HomeView.
            Assert.Contains("< Bienvenida", screen);
            Assert.Contains("web http://tienda.example/cafe", screen);
            Assert.Equal("banner-home-n", (string)Table("UserAction").Single()["BannerId"]);
            Phone.Tap("Regresar");
            Assert.Contains("== HomeView ==", Phone.Screen());
        }

        [Fact]
        public void NearbyBranchesWithOffersAlertOncePerInterval()
        {
            // Three branches named for their case are added: a far one, one whose chain has no
            // offers and one marked invalid. The asserts below check a count of 3 in the alert,
            // with 5 entries in App.storeLocation.
            AddRows("StoreLocation",
                "{'id':'lejos','StoreChainId':'chain-sa','isValid':true,'StoreBranchLatitude':19.4551,'StoreBranchLongitude':-99.1332,'StoreBranchName':'A 2.5 km'}",
                "{'id':'sin-ofertas','StoreChainId':'chain-xx','isValid':true,'StoreBranchLatitude':19.4326,'StoreBranchLongitude':-99.1332,'StoreBranchName':'Sin ofertas'}",
                "{'id':'no-valida','StoreChainId':'chain-sa','isValid':false,'StoreBranchLatitude':19.4326,'StoreBranchLongitude':-99.1332,'StoreBranchName':'No valida'}");
            Start(signedIn: true);
            ShowRoot();
            Listen();
            // One alert fires and one NOTIFICATION_FIRE_OK action is logged from the HOME screen.
            Assert.Equal(new[] { "3 tiendas cerca de ti / Hay 3 tiendas con especiales cerca de ti [Aceptar]" }, Phone.Alerts);
            var fired = Table("UserAction").Single();
            Assert.Equal(("NOTIFICATION_FIRE_OK", "HOME"), ((string)fired["ActionType"], (string)fired["Screen"]));
            Assert.Equal(5, Phone.Get(() => App.storeLocation.Count));

            // A new location heard inside the interval gives no second alert.
            Set("TODOXAML_LOCATION", "19.4651,-99.1332");
            Listen();
            Assert.Single(Phone.Alerts);

            // Moving the last alert time 2.1 hours back puts it outside the interval, so the next
            // fix alerts again, now counting one store near the new point.
            Phone.Run(() => App.VariablesDateEntered = DateTimeOffset.UtcNow.AddHours(-2.1));
            Listen();
            Assert.Equal("1 tiendas cerca de ti / Hay 1 tiendas con especiales cerca de ti [Aceptar]", Phone.Alerts.Last());
        }

        // ---- 3. RootPage, MenuPage, MenuListView ----

        [Fact]
        public void ChoosingAMenuEntryShowsItsPageAndClosesTheMenu()
        {
            Start(signedIn: true);
            var root = ShowRoot();
            // Opening the menu lists five entries with their icons, in this order.
            Phone.Run(() => root.IsPresented = true);
            var screen = Phone.Screen();
            Assert.Contains("== menu ==", screen);
            Assert.Contains("  0: home.png Inicio\n  1: favorites.png Mi Lista\n  2: offers.png Especiales\n  3: scan.png Ahorros\n  4: settings.png Configuracion", screen.Replace("\r", ""));

            // Choosing an entry must close the menu and make the chosen page the Detail
            // navigation's current page.
            Phone.Tap("Configuracion");
            Assert.False(Phone.Get(() => root.IsPresented));
            Assert.IsType<SettingsPage>(Phone.Get(() => ((NavigationPage)root.Detail).CurrentPage));
            Assert.Contains("Cerrar Sesion - ana@tienda.example", Phone.Screen());
        }

        [Fact]
        public void TheMenuTakesTheRealmColourOnlyWhenARealmIsSet()
        {
            Start();
            var root = ShowRoot();
            // With no realm set, the menu uses the default colour (124, 172, 109).
            Assert.Equal(Color.FromRgb(124, 172, 109), Phone.Get(() => root.Master.BackgroundColor));

            // The realm and its RGB values are set before a new RootPage is built, and the colour
            // is checked on that new page.
            Phone.Run(() =>
            {
                (App.RealManager, App.RValueManager, App.GValueManager, App.BValueManager) = ("realm-lacteos", 10, 20, 30);
                root = new RootPage();
                Application.Current.MainPage = root;
            });
            Assert.Equal(Color.FromRgb(10, 20, 30), Phone.Get(() => root.Master.BackgroundColor));
        }

        // ---- 4. WebPage, DisplayWebView ----

        [Fact]
        public void AUrlBannerOpensWebPageAndItsHeaderClosesIt()
        {
            // The signed-in first tab shows a URL banner. Tapping it opens WebPage modally with
            // "<" plus the banner title as header and the banner's address loaded.
            Start(signedIn: true);
            Phone.Tap("[image]");
            var screen = Phone.Screen();
            Assert.Contains("== WebPage == (modal)", screen);
            Assert.Contains("< Promociones de temporada", screen);
            Assert.Contains("web http://tienda.example/promo", screen);

            // Tapping the header pops the modal and sets CloseApp back to true.
            Phone.Tap("< Promociones de temporada");
            Assert.Contains("tabs: [ValriNixMainPage]", Phone.Screen());
            Assert.True(Phone.Get(() => App.CloseApp));
        }

        [Fact]
        public void DisplayWebViewSetsTheChatAddressOnTheFirstAppearanceOnly()
        {
            Start();
            // The page is created through Phone.Get so it is built where the app's pages live,
            // then pushed modally.
            var page = Phone.Get(() => new DisplayWebView());
            Phone.Run(() => Application.Current.MainPage.Navigation.PushModalAsync(page));
            Assert.Contains("web http://test.example/Chat/WebForm1.aspx", Phone.Screen());

            // Single requires exactly one WebView among the page's children.
            var web = Phone.Get(() => ((StackLayout)page.Content).Children.OfType<WebView>().Single());
            Phone.Run(() => web.Source = new UrlWebViewSource { Url = "http://test.example/Chat/otra" });
            // The same page instance is popped and pushed again; the changed address stays, so the
            // chat address is set only on the first appearance.
            Phone.Run(() => Application.Current.MainPage.Navigation.PopModalAsync());
            Phone.Run(() => Application.Current.MainPage.Navigation.PushModalAsync(page));
            Assert.Contains("web http://test.example/Chat/otra", Phone.Screen());
        }

        // ---- 5. Activity1 ----

        [Fact]
        public void ANotificationIntentOpensTab2WithItsSearchAndChain()
        {
            Start(signedIn: true);
            // The "Action" extra carries "open|" and a notification id; the Scan tab must open
            // listing that notification's search results, all for one chain.
            Phone.Intent("Action", "open|notif-1");
            Assert.IsType<Scan>(CurrentTab);
            // Lines indented by two spaces are the list rows in Phone.Screen's format ("  0:
            // ...").
            var rows = Phone.Screen().Split('\n').Where(l => l.StartsWith("  ")).ToList();
            Assert.StartsWith("  0: Leche", rows[0]);
            Assert.All(rows, r => Assert.Contains("| Super Ahorro", r));
        }

        [Fact]
        public void AStoreIntentHandsTheBranchChainToTab2()
        {
            // Before the tabs exist there is no tab to open.
            Start();
            // Before sign-in there is no tab page; the intent must be ignored without an error.
            Phone.Intent("MyData", "Especiales en Mercado Central");
            Assert.Empty(Phone.Errors);

            Start(signedIn: true);
            // These are the same steps that fill App.storeLocation in the nearby-branches test, so
            // the branch named in the intent can be found.
            Phone.Run(() => Application.Current.MainPage.Navigation.PushModalAsync(new RootPage()));
            Listen();
            Phone.Run(() => Application.Current.MainPage.Navigation.PopModalAsync());

            // The "MyData" text names a branch; the Scan tab must open with only that branch's
            // rows.
            Phone.Intent("MyData", "Especiales en Mercado Central");
            Assert.IsType<Scan>(CurrentTab);
            var rows = Phone.Screen().Split('\n').Where(l => l.StartsWith("  ")).ToList();
            Assert.NotEmpty(rows);
            Assert.All(rows, r => Assert.Contains("Mercado Central Zócalo", r));
        }

        [Fact]
        public void TheBackKeyGoesToTheFirstTabClosesPagesAndOnTheFirstTabEndsTheProcess()
        {
            Start(signedIn: true);
            Phone.Tap("SettingsPage");
            Phone.Tap("Terminos De Uso");
            // The first back closes the modal terms page, the second goes to the first tab, and
            // the third, on the first tab, kills the process.
            Phone.Back();
            Assert.Contains("tabs: ValriNixMainPage | Favoritos | Scan | [SettingsPage]", Phone.Screen());
            Phone.Back();
            Assert.IsType<ValriNixMainPage>(CurrentTab);
            Assert.False(Phone.Killed);
            Phone.Back();
            Assert.True(Phone.Killed);

            Start();
            // Before sign-in, one back key also ends the process.
            Phone.Back();
            Assert.True(Phone.Killed);
        }

        // ---- 6. SaveListCell, DamerauLevenshtein ----

        [Fact]
        public void ASaveListRowShowsItsStoreAndTheChainLogoCachedOnce()
        {
            Start();
            // Builds a one-row ListView with SaveListCell and makes it the main page, so each call
            // binds a fresh cell.
            ListView Show() => Phone.Get(() =>
            {
                var list = new ListView
                {
                    ItemTemplate = new DataTemplate(typeof(SaveListCell)),
                    ItemsSource = new[] { new SaveList { id = "chain-sa", storename = "Super Ahorro", ahorro = 12.5f, ItemFounded = 3 } }
                };
                Application.Current.MainPage = new ContentPage { Content = list };
                return list;
            });
            Show();
            // The row shows store name, savings, item count and the chain logo.
            Assert.Contains("  0: Super Ahorro | En Especial: $12.5 | Articulos: 3 | [image]", Phone.Screen());
            var cached = Phone.Get(() => App.Database.GetItems_StoreChainImage().Single());
            // The first show caches the logo under the SaveList id.
            Assert.Equal("chain-sa", cached.EntityId);

            // With StoreChain emptied, the second show still has the image, and the cache still
            // holds one entry, so the logo comes from the cache and is not stored twice.
            WriteTable("StoreChain", new JArray());
            Show();
            Assert.Contains("Articulos: 3 | [image]", Phone.Screen());
            Assert.Single(Phone.Get(() => App.Database.GetItems_StoreChainImage().ToList()));
        }

        [Fact]
        public void DamerauLevenshteinCountsAnAdjacentSwapAsOneEdit()
        {
            // One adjacent swap counts as one edit, as does "ch" to "hc" in "leche".
            Assert.Equal(1, "ab".DamerauLevenshteinDistanceTo("ba"));
            Assert.Equal(1, DamerauLevenshtein.DamerauLevenshteinDistance("leche", "lehce"));
            // kitten to sitting: k→s, e→i and an inserted g give 3.
            Assert.Equal(3, DamerauLevenshtein.DamerauLevenshteinDistance("kitten", "sitting"));
            // A null string counts as empty: four insertions reach "cafe", and "" against null is
            // 0.
            Assert.Equal(4, DamerauLevenshtein.DamerauLevenshteinDistance(null, "cafe"));
            Assert.Equal(0, DamerauLevenshtein.DamerauLevenshteinDistance("", null));
        }
    }
}
