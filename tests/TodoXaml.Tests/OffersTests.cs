/*
 * Tests for the offers tab as a signed-in user at Centro. Each test drives the device by tapping,
 * picking, typing, searching and scrolling, then checks the screen dump, the alerts, the log, the
 * service's JSON tables and the app's local database read through Phone.Get. Expected titles come
 * from the Offer table through Titles and are compared as sorted sets wherever the list order is
 * not the point. The sync tests follow a fixed order: start, then rewrite service tables with Edit
 * or ChangeTheService, then make the page appear again with BackToTheTab, because only a later
 * appearance fetches what changed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// The offers tab (ValriNixMainPage) and its copy Scan at tab index 2, as a signed-in user
    /// reaches them from the start: the load and the later syncs, the pickers, the search, the
    /// saved offers, paging, the offer rows and their image and share, the bottom banner.
    /// </summary>
    public class OffersTests : AppTest
    {
        /// <summary>
        /// These are the sample stores reached from Centro. Their offers, 36 in all as later
        /// assertions count, are the ones the unfiltered list pages through.
        /// </summary>
        static readonly string[] CentroStores = { "store-sa-centro", "store-mc-zocalo", "store-sa-roma" };

        /// <summary>The titles of the rows the offers list shows.</summary>
        List<string> Rows() =>
            Regex.Matches(Phone.Screen(), @"^  \d+: (.*?) \|", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();

        /// <summary>
        /// Carriage returns are trimmed so that Assert.Contains can match whole screen lines
        /// exactly.
        /// </summary>
        List<string> Lines() => Phone.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToList();

        /// <summary>The titles of the sample offers with these ids, sorted.</summary>
        List<string> Titles(params string[] ids) =>
            Table("Offer").Where(o => ids.Contains((string)o["id"])).Select(o => (string)o["OfferTitle"]).OrderBy(t => t).ToList();

        /// <summary>
        /// A read-modify-write of one service table file; change edits the parsed rows in place
        /// before they are written back.
        /// </summary>
        void Edit(string table, Action<JArray> change)
        {
            var rows = Table(table);
            change(rows);
            WriteTable(table, rows);
        }

        /// <summary>
        /// Single fails the test at setup if the id is missing or appears twice.
        /// </summary>
        static JObject Row(JArray rows, string id) => rows.OfType<JObject>().Single(r => (string)r["id"] == id);

        /// <summary>
        /// In the service: adds offer-nueva (a copy of offer-30, "Aceite Nuevo 1 L") created at ADDED, renames
        /// item-agua at ADDED and offer-19 at CHANGED; changed offers are asked for after the newest update
        /// time, which includes the added one's.
        /// </summary>
        void ChangeTheService(string added, string changed)
        {
            Edit("Offer", rows =>
            {
                // DeepClone gives an independent object, so changing its id and title leaves
                // offer-30 as it was.
                var offer = (JObject)Row(rows, "offer-30").DeepClone();
                offer["id"] = "offer-nueva";
                offer["OfferTitle"] = "Aceite Nuevo 1 L";
                offer["__createdAt"] = offer["__updatedAt"] = added;
                rows.Add(offer);
                Row(rows, "offer-19")["OfferTitle"] = "Agua Bonafont 4x3";
                Row(rows, "offer-19")["__updatedAt"] = changed;
            });
            Edit("Item", rows =>
            {
                Row(rows, "item-agua")["ItemDesc"] = "Agua purificada";
                // The item is stamped with the added time, so its rename arrives with the same
                // sync as the new offer.
                Row(rows, "item-agua")["__updatedAt"] = added;
            });
        }

        /// <summary>Another tab (one that does not sync offers itself) and back: the page appears again.</summary>
        void BackToTheTab()
        {
            Phone.Tap("SettingsPage");
            Phone.Tap("ValriNixMainPage");
        }

        /// <summary>
        /// The first appearance must fill the pickers, the local realms, offers and items, and the
        /// first page of 30 titles.
        /// </summary>
        [Fact]
        public void TheFirstAppearanceLoadsEverythingAndListsTheFirst30OffersByTitle()
        {
            Start(signedIn: true);

            var screen = Phone.Screen();
            Assert.Contains("picker \"Escoja una Categoria\": [Todas las Categorias] | Bebidas | Lacteos | Limpieza", screen);
            Assert.Contains("picker \"Escoja un Comercio\": [Todos los Comercios] | Mercado Central | Super Ahorro | Tiendas Norte", screen);
            Assert.Contains("image [image]", screen);
            var expected = Table("Offer").Where(o => CentroStores.Contains((string)o["StoreId"])).Select(o => (string)o["OfferTitle"]).OrderBy(t => t).Take(30);
            Assert.Equal(expected, Rows());

            // The first load leaves the service's Notification table empty.
            Assert.Empty(Table("Notification"));
            var (realms, offerRows, items, parameters) = Phone.Get(() => (
                App.Database.GetItems_L_Realm2().Select(r => r.RealmName).OrderBy(n => n).ToList(),
                App.Database.GetItemsOfferLite().Count(),
                App.Database.GetItemsLite().Count(),
                new[] { App.AvgCharsInRow, App.DefaultHeight, App.ExtraLineHeight }));
            Assert.Equal(new[] { "Bebidas", "Lacteos", "Limpieza" }, realms);
            // The local table holds 40 offers, while only 36 of them belong to Centro's stores and
            // can be listed.
            Assert.Equal(40, offerRows);
            Assert.Equal(11, items);
            Assert.Equal(new[] { 30, 120, 20 }, parameters);
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void RealmsComeFromTheLocalTableWhenItHasRows()
        {
            // A realm row is saved in the local database before the first launch.
            Directory.CreateDirectory(Path.Combine(Root, "home", "Documents"));
            var db = new SQLite.Net.SQLiteConnection(Path.Combine(Root, "home", "Documents", "TodoXaml.db3"));
            db.CreateTable<L_Realm2>();
            db.Insert(new L_Realm2 { EntityId = "realm-lacteos", RealmName = "Lacteos guardados", __updatedAt = DateTimeOffset.UtcNow });

            Start(signedIn: true);

            // The picker shows only the saved name, not the service's three realms, so a non-empty
            // local table is used instead of the service.
            Assert.Contains("picker \"Escoja una Categoria\": [Todas las Categorias] | Lacteos guardados", Lines());
        }
        [Fact]
        public void ALaterAppearanceMergesWhatChangedInTheService()
        {
            Start(signedIn: true);
            // Closing an offer's image clears App.UpdateUIValriNixMainPage: only the changes found
            // in the service rebuild the list then.
            Phone.Tap("Agua Jumex 1 L");
            Phone.Tap("<");
            ChangeTheService(added: "2026-12-01T10:00:00.000Z", changed: "2026-12-01T11:00:00.000Z");
            Edit("Realm", rows => rows.Add(new JObject { ["id"] = "realm-frutas", ["RealmName"] = "Frutas", ["orden"] = 4, ["__updatedAt"] = "2026-12-01T10:00:00.000Z" }));

            BackToTheTab();

            // offer-nueva's title sorts ahead of every other shown title, so the merge puts it at
            // index 0.
            var rowsShown = Rows();
            Assert.Equal("Aceite Nuevo 1 L", rowsShown[0]);
            Assert.Contains("Agua Bonafont 4x3", rowsShown);
            // offer-19's old title is gone, so the changed offer is replaced rather than added a
            // second time.
            Assert.DoesNotContain("Agua Bonafont oferta 3x2", rowsShown);
            Assert.Contains("picker \"Escoja una Categoria\": [Todas las Categorias] | Bebidas | Lacteos | Limpieza | Frutas", Lines());
            var (offers, changed, item, realms) = Phone.Get(() => (
                App.Database.GetItemsOfferLite().Count(),
                App.Database.GetItemsOfferLite().Where(o => o.oid == "offer-19").Select(o => o.OfferTitle).ToList(),
                App.Database.GetItemLite("item-agua").ItemDesc,
                App.Database.GetItems_L_Realm2().Count()));
            // The 40 offers from the first load plus offer-nueva make 41; the realms go from 3 to
            // 4 with the added one.
            Assert.Equal(41, offers);
            Assert.Equal(new[] { "Agua Bonafont 4x3" }, changed);
            Assert.Equal("Agua purificada", item);
            Assert.Equal(4, realms);

            // A Realm table the service cannot read on a later appearance is expected to raise an
            // alert, with no unhandled error reaching Phone.Errors.
            BreakTable("Realm");
            BackToTheTab();
            Assert.Contains("ESPECIALES / No se puede conectar a la base de datos [ACEPTAR]", Alerts);
            Assert.Empty(Phone.Errors);
        }

        [Fact]
        public void AFailedStoreChainRequestLeavesTheFirstLoadToTheNextAppearance()
        {
            var chains = Table("StoreChain");
            // With StoreChain unreadable the first load stops with an alert. Restoring the table
            // and appearing again is expected to finish that load: the store picker fills and 30
            // rows show.
            BreakTable("StoreChain");
            Start(signedIn: true);
            Assert.Equal("Especiales / Sin conexion a internet [Aceptar]", Alerts);

            WriteTable("StoreChain", chains);
            BackToTheTab();
            Assert.Contains("picker \"Escoja un Comercio\": [Todos los Comercios] | Mercado Central | Super Ahorro | Tiendas Norte", Phone.Screen());
            Assert.Equal(30, Rows().Count);
        }
        [Fact]
        public void TheSyncAsksForWhatIsNewerThanTheNewestDateInUtcToTheMillisecond()
        {
            // The newest offer and item carry a -05:00 offset: 23:30 on the 25th there is 04:30 UTC
            // on the 26th, sent as "11/26/2026 04:30:00.000".
            const string newest = "2026-11-25T23:30:00.000-05:00";
            Edit("Offer", rows => Row(rows, "offer-05")["__createdAt"] = Row(rows, "offer-05")["__updatedAt"] = newest);
            Edit("Item", rows => Row(rows, "item-jugo")["__updatedAt"] = newest);
            Start(signedIn: true);
            // The changes come 1 ms and 2 ms after the newest stored time, so they are fetched
            // only when the lower bound is that time in UTC, kept to the millisecond.
            ChangeTheService(added: "2026-11-26T04:30:00.001Z", changed: "2026-11-26T04:30:00.002Z");

            BackToTheTab();

            var (ids, title, item) = Phone.Get(() => (
                App.OfferApiManager.Select(o => o.id).ToList(),
                App.OfferApiManager.Single(o => o.id == "offer-19").OfferTitle,
                App.Database.GetItemLite("item-agua").ItemDesc));
            Assert.Equal(41, ids.Count);
            // 41 distinct ids mean offer-nueva was added once and offer-19 was replaced in place.
            Assert.Equal(ids.Count, ids.Distinct().Count());
            Assert.Contains("offer-nueva", ids);
            Assert.Equal("Agua Bonafont 4x3", title);
            Assert.Equal("Agua purificada", item);
            Assert.Empty(Phone.Alerts);
        }

        [Fact]
        public void ThePickersFilterTheListAndTheLabelCountsIt()
        {
            Start(signedIn: true);

            // Picking a category narrows the store picker to the stores with offers in it, so
            // Tiendas Norte drops out, and the label counts the 15 matches.
            Phone.Pick("Escoja una Categoria", "Lacteos");
            var lines = Lines();
            Assert.Contains("picker \"Escoja un Comercio\": [Todos los Comercios] | Mercado Central | Super Ahorro", lines);
            Assert.Contains("15 Ofertas", lines);
            Assert.Equal(Titles("offer-00", "offer-01", "offer-02", "offer-03", "offer-11", "offer-12", "offer-13", "offer-14", "offer-22", "offer-23", "offer-24", "offer-25", "offer-33", "offer-34", "offer-35"), Rows().OrderBy(t => t));

            Phone.Pick("Escoja un Comercio", "Mercado Central");
            Assert.Contains("5 Ofertas", Lines());
            Assert.Equal(Titles("offer-01", "offer-13", "offer-22", "offer-25", "offer-34"), Rows().OrderBy(t => t));

            Phone.Pick("Escoja una Categoria", "Todas las Categorias");
            lines = Lines();
            Assert.Contains("picker \"Escoja un Comercio\": [Todos los Comercios] | Mercado Central | Super Ahorro | Tiendas Norte | Todos los Comercios", lines);
            Assert.Contains("30 especiales de 36", lines);
            Assert.Equal(30, Rows().Count);

            Phone.Pick("Escoja un Comercio", "Mercado Central");
            Assert.Contains("12 Ofertas", Lines());
            Phone.Pick("Escoja un Comercio", "Todos los Comercios");
            Assert.Contains("30 especiales de 36", Lines());
            Assert.Equal(30, Rows().Count);
        }

        [Fact]
        public void TypingSearchesEachFinishedWordWithTheSearchRules()
        {
            Start(signedIn: true);
            var first = Rows();

            // A word with no space after it is not searched yet, so the list keeps the first page.
            Phone.Type("Busca tus Ahorros", "jabon");
            Assert.Equal(first, Rows());

            // Accents removed; item names, synonyms ("jabon en polvo" of Detergente) and titles.
            Phone.Type("Busca tus Ahorros", "jabón ");
            Assert.Equal(Titles("offer-04", "offer-05", "offer-06", "offer-15", "offer-17", "offer-26", "offer-28"), Rows().OrderBy(t => t));

            // Brands.
            Phone.Type("Busca tus Ahorros", "bonafont ");
            Assert.Equal(Titles("offer-18", "offer-19", "offer-20", "offer-21"), Rows().OrderBy(t => t));

            // "de" is skipped (it would find "deslactosada" and "Detergente"): nothing to look for.
            Phone.Type("Busca tus Ahorros", "de ");
            Assert.Equal("Busqueda De Ofertas / No se encuentran especiales con el criterio de busqueda [Aceptar]", Assert.Single(Phone.Alerts));
            Assert.Contains("list: (empty)", Lines());

            // Within a store and a category.
            Phone.Type("Busca tus Ahorros", "");
            Phone.Pick("Escoja una Categoria", "Lacteos");
            Phone.Pick("Escoja un Comercio", "Super Ahorro");
            Phone.Type("Busca tus Ahorros", "leche ");
            Assert.Equal(Titles("offer-00", "offer-11", "offer-23", "offer-33", "offer-35"), Rows().OrderBy(t => t));
            // Within Lacteos and Super Ahorro, the label counts the 5 matches out of the 36
            // offers.
            Assert.Contains("5 Especiales de 36", Lines());
        }

        [Fact]
        public void TheSearchButtonSearchesTheWholeTextAndLogsTheSearch()
        {
            Start(signedIn: true);

            Phone.Type("Busca tus Ahorros", "Jabón Zote");
            // The search button searches the text as typed, without the trailing space that typing
            // needs.
            Phone.Search();

            Assert.Equal(Titles("offer-04", "offer-05", "offer-06", "offer-15", "offer-17", "offer-26", "offer-27", "offer-28"), Rows().OrderBy(t => t));
            var action = (JObject)Assert.Single(Table("UserAction"));
            Assert.Equal(new[] { "SEARCH", "user-ana", "chain-todos", "OFFER", "Jabón Zote" },
                new[] { "ActionType", "UserId", "StoreId", "Screen", "StrToSearch" }.Select(f => (string)action[f]));
            Assert.Equal(8, (int)action["ItemsFounded"]);

            Phone.Type("Busca tus Ahorros", "xyz");
            Phone.Search();
            Assert.Contains("Busqueda De Ofertas / No se encuentran especiales con el criterio de busqueda [Aceptar]", Phone.Alerts);
            Assert.Contains("list: (empty)", Lines());
            // The failed search adds a second UserAction row, with ItemsFounded 0.
            Assert.Equal(0, (int)Table("UserAction")[1]["ItemsFounded"]);
        }

        [Fact]
        public void TheSavingsImageSwitchesToTheSavedOffersAndBack()
        {
            // A single action-1 row for item-cafe makes the saved offers the three that contain
            // it.
            WriteTable("UserItem", JArray.Parse("[{\"id\":\"ui-1\",\"UserId\":\"user-ana\",\"ItemId\":\"item-cafe\",\"action\":1,\"__createdAt\":\"2026-02-01T10:00:00.000Z\"}]"));
            Start(signedIn: true);

            Phone.Tap("todoslosahorros.png");
            var lines = Lines();
            Assert.Contains("image misahorros.png", lines);
            Assert.Contains("3 Especiales", lines);
            Assert.Equal(Titles("offer-10", "offer-21", "offer-32"), Rows().OrderBy(t => t));

            Phone.Tap("misahorros.png");
            Assert.Contains("image todoslosahorros.png", Lines());
            Assert.Equal(30, Rows().Count);
        }

        [Fact]
        public void ScrollingToTheLastRowOfTheWholeListAppendsTheNext30()
        {
            Start(signedIn: true);
            Assert.Equal(30, Rows().Count);
            // The search button with fewer than three letters leaves the list as it is.
            Phone.Type("Busca tus Ahorros", "ag");
            Phone.Search();
            Assert.Equal(30, Rows().Count);
            Phone.Type("Busca tus Ahorros", "");

            // The first scroll appends the other 6 of the 36 offers in title order. The second
            // scroll finds nothing left to append, so the count stays at 36.
            Phone.Scroll();
            var all = Table("Offer").Where(o => CentroStores.Contains((string)o["StoreId"])).Select(o => (string)o["OfferTitle"]).OrderBy(t => t);
            Assert.Equal(all, Rows());
            Phone.Scroll();
            Assert.Equal(36, Rows().Count);

            // A filtered list is not paged.
            Phone.Pick("Escoja una Categoria", "Limpieza");
            var limpieza = Rows();
            Phone.Scroll();
            Assert.Equal(limpieza, Rows());
        }

        [Fact]
        public void AnOfferOpensItsImageWhichIsKeptForTheNextOpening()
        {
            Start(signedIn: true);

            Phone.Tap("Agua Jumex 1 L");
            var lines = Lines();
            Assert.Contains("== Agua Jumex 1 L == (modal)", lines);
            Assert.Contains("image [image]", lines);
            // Opening the offer stores its image in the local database under offer-30.
            Assert.NotNull(Phone.Get(() => App.Database.GetItemImage1("offer-30")?.ImageStr));

            Phone.Tap("<");
            Assert.Contains("== ValriNixMainPage == (modal)", Lines());

            // With the service's image table emptied, the image still shows on the second opening,
            // so it comes from the local copy.
            WriteTable("OfferDetailImage", new JArray());
            Phone.Tap("Agua Jumex 1 L");
            Assert.Contains("image [image]", Lines());
        }

        [Fact]
        public void TheShareIconPostsTheOfferOfItsRow()
        {
            Start(signedIn: true);

            // The share icon at index 3 belongs to offer-30's row, whose text the log is expected
            // to hold.
            Phone.Tap("facebook.png", 3);

            // The date is formatted with "d" in the test's current culture, so the expected text
            // matches whatever culture the tests run under.
            var until = Phone.Get(() => App.OfferApiManager.Single(o => o.id == "offer-30").OfferUntil.ToString("d"));
            Assert.Contains("FACEBOOK SHARE: Agua Jumex 1 L / Agua Jumex a precio especial, Precio: $40.40, Valido hasta: " + until, Log.ToString());
        }

        [Fact]
        public void TheUrlBannerOpensTheWebPageAndTheScreenBannerSearchesOnTheThirdTab()
        {
            Start(signedIn: true);

            // The first tap hits banner-bottom-1, whose click is logged with an empty StoreId.
            Phone.Tap("[image]");
            var lines = Lines();
            Assert.Contains("== WebPage == (modal)", lines);
            Assert.Contains("web http://tienda.example/promo", lines);

            Phone.Back();
            // After Back, the banner tapped is banner-bottom-2. It switches to the Scan tab, fills
            // the search with "leche ", picks Super Ahorro and logs chain-sa.
            Phone.Tap("[image]");

            lines = Lines();
            Assert.Contains("tabs: ValriNixMainPage | Favoritos | [Scan] | SettingsPage", lines);
            Assert.Contains("search \"Busca tus Ahorros \" = \"leche \"", lines);
            Assert.Contains("picker \"Escoja un Comercio\": Todos los Comercios | Mercado Central | [Super Ahorro] | Tiendas Norte | Todos los Comercios", lines);
            Assert.Equal(Titles("offer-00", "offer-11", "offer-23", "offer-33", "offer-35"), Rows().OrderBy(t => t));
            var clicks = Table("UserAction").Select(a => (string)a["ActionType"] + " " + a["BannerId"] + " " + a["StoreId"]);
            Assert.Equal(new[] { "BANNER_CLICK banner-bottom-1 ", "BANNER_CLICK banner-bottom-2 chain-sa" }, clicks);
        }

        [Fact]
        public void AScreenBannerReplacesTheStoreAlreadyPickedOnTheThirdTab()
        {
            // With banner-bottom-1 removed, the first banner tap goes to the banner that searches
            // on the third tab.
            Edit("Banner", rows => rows.Remove(Row(rows, "banner-bottom-1")));
            Start(signedIn: true);
            Phone.Tap("Scan");
            // The store picked here on Scan is expected to be replaced by the banner's store.
            Phone.Pick("Escoja un Comercio", "Mercado Central");
            Phone.Tap("ValriNixMainPage");

            Phone.Tap("[image]");

            Assert.Contains("picker \"Escoja un Comercio\": Todos los Comercios | Mercado Central | [Super Ahorro] | Tiendas Norte | Todos los Comercios", Lines());
            Assert.Equal(Titles("offer-00", "offer-11", "offer-23", "offer-33", "offer-35"), Rows().OrderBy(t => t));
        }

        [Fact]
        public void APositionChangeIsKept()
        {
            Start(signedIn: true);
            // The position changes only after launch; StartListening is expected to copy the new
            // position into App.Latitude and App.Longitude.
            Set("TODOXAML_LOCATION", "25.6866,-100.3161");

            var position = Phone.Get(() =>
            {
                App.GeolocatorManager.StartListening(1000, 10);
                return (App.Latitude, App.Longitude);
            });

            Assert.Equal((25.6866, -100.3161), position);
        }

        [Fact]
        public void WithoutNetworkThePageSaysSo()
        {
            Start(signedIn: true);
            // The network is switched off after the first load. Both appearances, Scan and then
            // ValriNixMainPage, are expected to raise the same alert, one each.
            Set("TODOXAML_NETWORK", "off");

            Phone.Tap("Scan");
            Phone.Tap("ValriNixMainPage");

            Assert.Equal(new[] { "Conexion / Sin Conexion A Internet [Aceptar]", "Conexion / Sin Conexion A Internet [Aceptar]" }, Phone.Alerts);
        }
    }
}
