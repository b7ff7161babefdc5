/*
 * Checks the "Mi Lista" tab. This covers syncing items, offers and realms into the App caches and
 * the local database, search, adding a missing product, marking rows, banners, and the per-item
 * offers page with its select-all and deselect-all. The constructor seeds three UserItem rows
 * before each test. In them action 1 marks an item and action 2 unmarks it, and the later row for
 * an item decides its state, as the marking tests show. Tests open the tab with
 * Phone.Tap("Favoritos") and read rows through DataLoadTests.Rows, where column 0 is the check
 * image and column 1 the name. Find walks the tab's element tree to reach controls that the screen
 * text does not expose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// "Mi Lista" (Favoritos) as the tab page shows it, its rows (UserItemCell) and the offers of
    /// one item (ShowOffersPage). Ana starts with Leche on her list and Queso taken off it.
    /// </summary>
    public class ShoppingListTests : AppTest
    {
        /// <summary>
        /// Placeholder text of the search entry; Phone.Type finds the entry by it.
        /// </summary>
        const string SearchBox = "Busca y agrega a tu lista";

        public ShoppingListTests()
        {
            // xUnit builds a new instance for each test, so each test starts from these rows.
            // Leche is marked; Queso is marked and then unmarked a day later.
            WriteTable("UserItem", JArray.Parse(@"[
                {id:'u1', UserId:'user-ana', ItemId:'item-leche', action:1, __createdAt:'2026-02-01T10:00:00.000Z'},
                {id:'u2', UserId:'user-ana', ItemId:'item-queso', action:1, __createdAt:'2026-02-01T10:00:00.000Z'},
                {id:'u3', UserId:'user-ana', ItemId:'item-queso', action:2, __createdAt:'2026-02-02T10:00:00.000Z'}]"));
        }

        [Fact]
        public void TheListTabSyncsAndShowsMarkedThenUnmarkedItemsUnderTheRealmsWithABanner()
        {
            Start(signedIn: true);
            // Added after Start with later stamps than the seed rows. The asserts below check that
            // the tab's visit brings in the new item, its UserItem row, its offer and the retitled
            // first offer.
            Add("Item", "{id:'item-pan', ItemDesc:'Pan', RealmId:'realm-lacteos', __updatedAt:'2026-12-01T00:00:00.000Z'}");
            Add("UserItem", "{id:'u4', UserId:'user-ana', ItemId:'item-pan', action:1, __createdAt:'2026-12-01T00:00:00.000Z'}");
            Add("Offer", "{id:'offer-40', StoreId:'store-sa-centro', OfferTitle:'Pan Bimbo', OfferDescription:'Pan blanco', BrandName:'Bimbo', itemid:'item-pan|Pan;', __createdAt:'2026-12-01T00:00:00.000Z', __updatedAt:'2026-12-01T00:00:00.000Z'}");
            var offers = Table("Offer");
            offers[0]["OfferTitle"] = "Leche Lala rebajada";
            offers[0]["__updatedAt"] = "2026-12-02T00:00:00.000Z";
            WriteTable("Offer", offers);

            Phone.Tap("Favoritos");
            var screen = Phone.Screen();
            // The picker lists the realm names, with the all-categories entry selected.
            Assert.Contains("picker \"\": [Todas las Categorias] | Bebidas | Lacteos | Limpieza", screen);
            // Marked rows come first and unmarked rows after.
            Assert.Equal(new[] { "Checked.png Leche", "Checked.png Pan", "Unchecked.png Queso" }, DataLoadTests.Rows(screen).Select(r => r[0] + " " + r[1]));
            Assert.Equal("Leche Lala rebajada", Phone.Get(() => App.OfferApiManager.Single(o => o.id == "offer-00").OfferTitle));
            // The new offer must reach the offer cache, the local OfferLite table and the
            // item-to-offer links; its itemid "item-pan|Pan;" is what links it to item-pan.
            Assert.True(Phone.Get(() => App.OfferApiManager.Any(o => o.id == "offer-40") && App.Database.GetItemOfferLite("offer-40") != null
                && App.ItemInOfferApiManager.Any(i => i.offerid == "offer-40" && i.itemid == "item-pan")));

            // The banner after the offers page's one: a SCREEN banner opens the third tab.
            Assert.Equal("banner-bottom-2", Phone.Get(() => Find<Image>(ListPage, i => i.Source is StreamImageSource).ClassId));
            Phone.Tap("[image]");
            Assert.Contains("tabs: ValriNixMainPage | Favoritos | [Scan] | SettingsPage", Phone.Screen());
            Assert.Equal("banner-bottom-2", (string)Table("UserAction").Single(a => (string)a["ActionType"] == "BANNER_CLICK")["BannerId"]);

            // A later visit merges the realms changed since.
            var realms = Table("Realm");
            realms[2]["RealmName"] = "Bebidas y Jugos";
            realms[2]["__updatedAt"] = "2026-12-01T00:00:00.000Z";
            WriteTable("Realm", realms);
            Phone.Tap("Favoritos");
            Assert.Contains("Bebidas y Jugos", Phone.Get(() => Find<Picker>(ListPage, p => true).Items.ToList()));
            Assert.Equal("Bebidas y Jugos", Phone.Get(() => App.Database.GetItemL_Realm2("realm-bebidas").RealmName));

            // A realm request that fails is said on the page.
            BreakTable("Realm");
            Phone.Tap("SettingsPage");
            Phone.Tap("Favoritos");
            Assert.StartsWith("MI LISTA / ", Phone.Alerts.Last());
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void ABannerTapThatCannotBeLoggedSaysSo()
        {
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            // Saving a UserAction fails, so the banner tap must end in a "Conexion / " alert
            // rather than an error.
            BlockSaving("UserAction");
            Phone.Tap("[image]");
            Assert.StartsWith("Conexion / ", Phone.Alerts.Last());
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void TypingBeforeTheListHasLoadedChangesNothing()
        {
            Start(signedIn: true);
            // A null item cache stands for a list not loaded yet; typing must then do nothing and
            // raise no error.
            Phone.Run(() => App.ItemApiManager = null);
            Phone.Tap("Favoritos");
            Phone.Type(SearchBox, "leche");
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void AProductNotFoundCanBeAddedToTheUsersProducts()
        {
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            // The picked realm becomes the new product's RealmId.
            Phone.Pick("Bebidas");
            Phone.Type(SearchBox, "Tortillas");
            // Tap returns true only when the button could be tapped, so this also proves the
            // button is enabled.
            Assert.True(Phone.Tap("Agregar Producto"));

            Assert.Contains("Insertar Producto / El producto se añadió con exito [Aceptar]", Alerts);
            var added = Table("UserProd").Single();
            Assert.Equal(new[] { "user-ana", "Tortillas", "realm-bebidas" }, new[] { (string)added["UserId"], (string)added["ProductName"], (string)added["RealmId"] });
            // The new product shows as a single unmarked row with 0 in the third column.
            Assert.Equal(new[] { "Unchecked.png", "Tortillas", "0" }, DataLoadTests.Rows(Phone.Screen()).Single().Take(3));
        }

        [Fact]
        public void SearchStartsAtThreeLettersWithNamesOffTheListThenEveryWordThroughTheOffers()
        {
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            // Types into the search box and returns the name column of the rows shown.
            string[] Found(string text)
            {
                Phone.Type(SearchBox, text);
                return DataLoadTests.Rows(Phone.Screen()).Select(r => r[1]).ToArray();
            }

            // Trace: two letters leave the list as it is, and three letters search names that are
            // not on the list. "que" finds nothing because Queso is already on it, and an empty
            // box restores the list. Two words go through the offers, so "agua jumex" finds Agua
            // and "agua zote" finds nothing.
            Assert.Equal(new[] { "Leche", "Queso" }, Found("ma"));
            Assert.False(AddEnabled());
            Assert.Equal(new[] { "Mantequilla" }, Found("man"));
            Assert.False(AddEnabled());
            Assert.Empty(Found("que"));                     // Queso is on the list already
            Assert.Equal(new[] { "Leche", "Queso" }, Found(""));
            Assert.Equal(new[] { "Agua" }, Found("agua jumex"));
            Assert.True(AddEnabled());                      // no name starts with it
            Assert.Empty(Found("agua zote"));
            // "lala" appears in no item name, so both rows come through the offers.
            Assert.Equal(new[] { "Yogur", "Mantequilla" }, Found("lala"));

            // Once a realm is picked, only its items and offers are searched.
            Phone.Pick("Limpieza");
            Assert.Empty(Found("man"));
            Assert.Empty(Found("lala"));
            Assert.Equal(new[] { "Detergente", "Cloro", "Jabón" }, Found("ariel"));
        }

        [Fact]
        public void TappingTheCheckImageMarksTheItemUnlessOffline()
        {
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            // Taps the first unchecked image, Queso's. It must become marked, with an action-1 row
            // appended and the local ItemLite showing nReg 1 and the checked image.
            Phone.Tap("Unchecked.png");

            Assert.Equal(new[] { "Checked.png Leche", "Checked.png Queso" }, DataLoadTests.Rows(Phone.Screen()).Select(r => r[0] + " " + r[1]));
            Assert.Equal(1, (int)Table("UserItem").Last()["action"]);
            var cached = Phone.Get(() => App.Database.GetItemLite("item-queso"));
            Assert.Equal("1 Checked.png", cached.nReg + " " + cached.selImg);

            // Offline, the tap only alerts: the table keeps its three seed rows plus the one just
            // added.
            Set("TODOXAML_NETWORK", "off");
            Phone.Tap("Checked.png");
            Assert.Contains("Conexion / Sin Conexion A Internet [Aceptar]", Alerts);
            Assert.Equal(4, Table("UserItem").Count);
        }

        [Fact]
        public void MarkingAndUnmarkingIsKeptAcrossStartsAndWorksOnSearchResults()
        {
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            Phone.Tap("Checked.png");                       // Leche off
            Assert.Equal(new[] { "Unchecked.png Leche", "Unchecked.png Queso" }, DataLoadTests.Rows(Phone.Screen()).Select(r => r[0] + " " + r[1]));
            // The second match is Queso, since Leche was unmarked by the tap above.
            Phone.Tap("Unchecked.png", 2);                  // Queso on
            Phone.Type(SearchBox, "man");
            Phone.Tap("Unchecked.png");                     // Mantequilla on
            Assert.Equal(new[] { "Checked.png Mantequilla" }, DataLoadTests.Rows(Phone.Screen()).Select(r => r[0] + " " + r[1]));
            // Each tap appends one row after the seed's 1, 1, 2: Leche off (2), Queso on (1) and
            // Mantequilla on (1).
            Assert.Equal(new[] { 1, 1, 2, 2, 1, 1 }, Table("UserItem").Select(r => (int)r["action"]));

            // After a restart the rows rebuild from UserItem: marked rows first, with Leche
            // unmarked last.
            Phone.Start();
            Phone.Tap("Favoritos");
            Assert.Equal(new[] { "Checked.png Queso", "Checked.png Mantequilla", "Unchecked.png Leche" }, DataLoadTests.Rows(Phone.Screen()).Select(r => r[0] + " " + r[1]));
        }

        [Fact]
        public void AnItemsOffersOpenByBrandAndSelectingAllStoresThemLocally()
        {
            var today = DateTime.UtcNow.Date;
            // Two Leche offers at the same store, one ending yesterday and one ending today. The
            // expected list below must leave out the first and keep the second.
            Add("Offer", $"{{id:'offer-ayer', StoreId:'store-sa-centro', OfferTitle:'Leche vencida', BrandName:'Alpura', storename:'Super Ahorro Centro', Price:'1.00', itemid:'item-leche|Leche;', OfferUntil:'{today.AddDays(-1):yyyy-MM-dd}T12:00:00Z'}}");
            Add("Offer", $"{{id:'offer-hoy', StoreId:'store-sa-centro', OfferTitle:'Leche de hoy', BrandName:'Zarpa', storename:'Super Ahorro Centro', Price:'9.99', itemid:'item-leche|Leche;', OfferUntil:'{today:yyyy-MM-dd}T12:00:00Z'}}");
            Start(signedIn: true);
            Phone.Tap("Favoritos");
            Phone.Tap("Leche");

            var centro = new[] { "store-sa-centro", "store-mc-zocalo", "store-sa-roma" };
            // Expected rows: Leche offers at the listed stores, less the expired one, ordered by
            // brand name.
            var shown = Table("Offer").Where(o => ((string)o["itemid"]).Contains("item-leche") && centro.Contains((string)o["StoreId"]) && (string)o["id"] != "offer-ayer")
                .OrderBy(o => (string)o["BrandName"]).ToList();
            var expected = shown.Select(o => (string)o["OfferTitle"]).ToList();
            var screen = Phone.Screen();
            Assert.Contains("== Leche == (modal)", screen);
            Assert.Equal(expected, DataLoadTests.Rows(screen).Select(r => r[0]));

            Add("Item", "{id:'item-pan', ItemDesc:'Pan', RealmId:'realm-lacteos', __updatedAt:'2026-12-01T00:00:00.000Z'}");
            Add("UserItem", "{id:'u4', UserId:'user-ana', ItemId:'item-pan', action:1, __createdAt:'2026-12-01T00:00:00.000Z'}");
            Phone.Tap("Seleccionar Todo");
            // Selecting all queues one operation per shown offer and stores each offer's store
            // name and price in the local by-store table.
            Assert.Equal(expected.Count, Phone.Get(() => App.OpQueue.Count));
            Assert.Equal(shown.Select(o => o["storename"] + " " + o["Price"]).OrderBy(t => t),
                Phone.Get(() => App.Database.GetItemsBySynStore(null).Select(r => r.store + " " + r.cantidad).OrderBy(t => t).ToList()));
            screen = Phone.Screen();
            Assert.Contains("== Favoritos == (modal)", screen);
            Assert.Contains("Pan", DataLoadTests.Rows(screen).Select(r => r[1]));   // the list was refreshed

            Phone.Tap("Leche");
            Assert.Equal(expected, DataLoadTests.Rows(Phone.Screen()).Select(r => r[0]));
            // Reopening and leaving with "<" must queue nothing more.
            Phone.Tap("<");
            Assert.Contains("== Favoritos == (modal)", Phone.Screen());
            Assert.Equal(expected.Count, Phone.Get(() => App.OpQueue.Count));

            Phone.Tap("Leche");
            Phone.Tap("Desseleccionar Todo");
            Assert.Contains("== Favoritos == (modal)", Phone.Screen());
            // Deselecting all queues one more operation per offer, doubling the count.
            Assert.Equal(2 * expected.Count, Phone.Get(() => App.OpQueue.Count));
        }

        void Add(string table, string row)
        {
            // Appends one parsed row to the table and writes the whole table back.
            var rows = Table(table);
            rows.Add(JObject.Parse(row));
            WriteTable(table, rows);
        }

        /// <summary>
        /// Tab index 1 read at call time, so it is only valid after Start has built the tabs and
        /// should be read inside Phone.Get.
        /// </summary>
        static Page ListPage => App.myTabbedPage.Children[1];

        /// <summary>
        /// Finds the add button by its text and reports whether it is enabled.
        /// </summary>
        bool AddEnabled() => Phone.Get(() => Find<Button>(ListPage, b => b.Text == "Agregar Producto").IsEnabled);

        /// <summary>
        /// Depth-first over logical children: the root is tested first, then each child subtree in
        /// order, and the first match is returned; when nothing matches the result is null.
        /// </summary>
        static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            root is T t && match(t) ? t : ((IElementController)root).LogicalChildren.Select(c => Find(c, match)).FirstOrDefault(f => f != null);
    }
}
