/*
 * Tests for the start after sign-in. Each test seeds or edits the service's JSON tables through
 * AppTest, launches the app on the device, then reads the screen dump, the alerts, or App's static
 * lists through Phone.Get. Expected values are computed from the same tables wherever possible, so
 * the sample data can change without the tests changing. Rows turns the screen dump into list rows
 * split on " | ", and most assertions compare only the first part of each row, the title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// The start after sign-in (LoadingView, App.LoadData) and the service's custom APIs it reads.
    /// </summary>
    public class DataLoadTests : AppTest
    {
        /// <summary>
        /// The expected list is the offers whose store is linked to region-centro in StoreRegionz,
        /// sorted by title and cut to the first 30, which is the first page the list shows.
        /// </summary>
        [Fact]
        public void InsideARegionTheTabsListThatRegionsOffersFirst30ByTitle()
        {
            Start(signedIn: true, location: Centro);
            var screen = Phone.Screen();

            // The bracketed entry is the selected one; later tests show the brackets moving to
            // Scan when that tab is chosen.
            Assert.Contains("tabs: [ValriNixMainPage] | Favoritos | Scan | SettingsPage", screen);
            Assert.Contains("picker \"Escoja una Categoria\": [Todas las Categorias] | Bebidas | Lacteos | Limpieza", screen);
            Assert.Contains("picker \"Escoja un Comercio\": [Todos los Comercios] | Mercado Central | Super Ahorro | Tiendas Norte", screen);
            // The store ids come from the sample's StoreRegionz table rather than from literals,
            // so adding a store to the region keeps the test valid.
            var centro = Table("StoreRegionz").Where(r => (string)r["RegionId"] == "region-centro").Select(r => (string)r["StoreId"]).ToList();
            var expected = Table("Offer").Where(o => centro.Contains((string)o["StoreId"])).Select(o => (string)o["OfferTitle"]).OrderBy(t => t).Take(30);
            // Only part 0 of each row, the title, is compared.
            Assert.Equal(expected, Rows(screen).Select(r => r[0]));
            Assert.Empty(Alerts);
        }

        [Fact]
        public void OutsideEveryRegionTheAlertAsksForOne()
        {
            // Lejos lies outside every sample region, so no stores are found: the alert is raised
            // and the list stays empty.
            Start(signedIn: true, location: Lejos);
            Assert.Contains("Selecciona Tu Region De Interés / No pudimos usar tu localizacion", Alerts);
            Assert.Empty(Rows(Phone.Screen()));
        }

        [Fact]
        public void LoadDataMarksItemsAndOffersForTheSignedInUserAndIndexesTheOfferedItems()
        {
            // Only i-leche carries a synonym with an accent; its index entry is later expected
            // unaccented.
            WriteTable("Item", Json(@"[
                {id:'i-leche', ItemDesc:'Leche', RealmId:'realm-lacteos', syno_1:'Lácteo', __updatedAt:'2026-01-02T09:00:00.000Z'},
                {id:'i-pan', ItemDesc:'Pan', RealmId:'realm-pan', __updatedAt:'2026-01-02T09:00:00.000Z'},
                {id:'i-cafe', ItemDesc:'Café', RealmId:'realm-bebidas', __updatedAt:'2026-01-02T09:00:00.000Z'}]"));
            // i-leche has two rows for the user (action 1, then a newer action 2) and i-pan has
            // one action-1 row. i-cafe has a row only for another user. The expected values below
            // show i-leche with nReg 2 but Unchecked, i-pan with nReg 1 and Checked, and i-cafe
            // with nReg 0.
            WriteTable("UserItem", Json(@"[
                {id:'u1', UserId:'user-ana', ItemId:'i-leche', action:1, __createdAt:'2026-02-01T10:00:00.000Z'},
                {id:'u2', UserId:'user-ana', ItemId:'i-leche', action:2, __createdAt:'2026-02-02T10:00:00.000Z'},
                {id:'u3', UserId:'user-ana', ItemId:'i-pan', action:1, __createdAt:'2026-02-01T10:00:00.000Z'},
                {id:'u4', UserId:'user-fb', ItemId:'i-cafe', action:1, __createdAt:'2026-02-01T10:00:00.000Z'}]"));
            // Only the signed-in user's product is expected among the items, under id p-ana with
            // its ProductName as ItemDesc; the other user's product is left out.
            WriteTable("UserProd", Json(@"[
                {id:'p-ana', UserId:'user-ana', ProductName:'Tortillas', RealmId:'realm-pan'},
                {id:'p-fb', UserId:'user-fb', ProductName:'Chiles', RealmId:'realm-pan'}]"));
            // itemid lists "id|desc;" pairs. o1 also names i-nada, which is not in Item, and the
            // index below has no entry for it. o3 holds i-pan, the only Checked item, and is the
            // only offer expected with nReg 1 and Checked.
            WriteTable("Offer", Json(@"[
                {id:'o1', StoreId:'store-sa-centro', OfferTitle:'Leche Lala', OfferDescription:'Leche', BrandName:'Lala', itemid:'i-leche|Leche;i-nada|Nada;', OfferUntil:'2030-01-01T00:00:00Z'},
                {id:'o2', StoreId:'store-sa-centro', OfferTitle:'Café molido', OfferDescription:'Café de olla', BrandName:'Nescafé', itemid:'i-cafe|Café;', OfferUntil:'2030-01-01T00:00:00Z'},
                {id:'o3', StoreId:'store-sa-centro', OfferTitle:'Desayuno', OfferDescription:'Pan y leche', BrandName:'Bimbo', itemid:'i-pan|Pan;i-leche|Leche;', OfferUntil:'2030-01-01T00:00:00Z'}]"));
            Start(signedIn: true);

            var items = Phone.Get(() => App.ItemApiManager.ToDictionary(i => i.id));
            // Service items keep their table order and the user's product comes last. NumOffer
            // counts the offers naming each item: 2 for i-leche (o1, o3), 1 for i-pan and i-cafe,
            // 0 for p-ana.
            Assert.Equal(new[] { "i-leche", "i-pan", "i-cafe", "p-ana" }, items.Keys);
            Assert.Equal("Tortillas", items["p-ana"].ItemDesc);
            Assert.Equal(new[] { "2 Unchecked.png delItem.png 2", "1 Checked.png delItem.png 1", "0 Unchecked.png  1", "0 Unchecked.png  0" },
                items.Values.Select(i => $"{i.nReg} {i.selImg} {i.delImg} {i.NumOffer}"));
            var offers = Phone.Get(() => App.OfferApiManager.Select(o => o.id + ":" + o.nReg + ":" + o.selImg).ToList());
            Assert.Equal(new[] { "o1:0:Unchecked.png", "o2:0:Unchecked.png", "o3:1:Checked.png" }, offers);

            var index = Phone.Get(() => App.ItemInOfferApiManager.ToList());
            // There is one entry per known item of each offer, in itemid order, so o3 yields i-pan
            // before i-leche.
            Assert.Equal(new[] { "o1 i-leche", "o2 i-cafe", "o3 i-pan", "o3 i-leche" }, index.Select(e => e.offerid + " " + e.itemid));
            var cafe = index[1];
            // Accents are stripped from every text field copied into the index: "Café" becomes
            // "Cafe", both in the item name and in the title.
            Assert.Equal(new[] { "Cafe", "Cafe molido", "Cafe de olla", "Nescafe" }, new[] { cafe.itemdesc, cafe.offertitle, cafe.offerdescription, cafe.brandname });
            Assert.Equal("Lacteo", index[0].syno_1);
        }

        [Fact]
        public void StoresAreFoundWithinEachRegionsRatioKmOfThePosition()
        {
            // Both regions are centred about 10 km north of Centro.
            WriteTable("Region", Json(@"[
                {id:'r-11', RegionName:'Once', Latitude:19.5226, Longitude:-99.1332, RatioKm:11},
                {id:'r-9', RegionName:'Nueve', Latitude:19.5226, Longitude:-99.1332, RatioKm:9}]"));
            // Centro sits 0.09° of latitude south of both centres, about 10 km, so it is inside
            // r-11's 11 km but outside r-9's 9 km. Only r-11's stores, store-a and store-c, are
            // expected.
            WriteTable("StoreRegionz", Json(@"[
                {id:'sr1', RegionId:'r-11', StoreId:'store-a'},
                {id:'sr2', RegionId:'r-9', StoreId:'store-b'},
                {id:'sr3', RegionId:'r-11', StoreId:'store-c'}]"));
            Start(signedIn: true, location: Centro);
            Assert.Equal(new[] { "store-a", "store-c" }, Phone.Get(() => App.storeRegionsFound.ToList()));

            // A second launch in the same test: ResetApp restores App's statics, so the first
            // run's stores do not carry over. A null location clears the variable, leaving no
            // position.
            Start(signedIn: true, location: null);
            Assert.Empty(Phone.Get(() => App.storeRegionsFound.ToList()));
            Assert.Contains("Selecciona Tu Region De Interés / No pudimos usar tu localizacion", Alerts);
        }

        [Fact]
        public void WhenTheServiceHasNoOffersTheCachedOnesAreShownOnce()
        {
            // The first launch fills the local cache, the second launch runs with the offers still
            // in the service, and the third launch runs with the service table emptied.
            Start(signedIn: true);
            var shown = Rows(Phone.Screen()).Select(r => r[0]).ToList();
            var ids = Table("Offer").Select(o => (string)o["id"]).ToList();
            Phone.Start();
            WriteTable("Offer", new JArray());
            Phone.Start();

            var cached = Phone.Get(() => App.OfferApiManager.Select(o => o.id).ToList());
            // Sorted id lists are compared, so a cached offer listed twice would fail the test.
            Assert.Equal(ids.OrderBy(id => id), cached.OrderBy(id => id));
            Assert.Equal("No", Phone.Get(() => App.strFirstRun));
            Assert.Equal(shown, Rows(Phone.Screen()).Select(r => r[0]));

            // So are they when the offers request fails.
            BreakTable("Offer");
            // A truncated JSON array makes the service fail to read Offer, so the request fails
            // instead of returning nothing.
            Phone.Start();
            Assert.Equal(ids.OrderBy(id => id), Phone.Get(() => App.OfferApiManager.Select(o => o.id).OrderBy(id => id).ToList()));
        }

        [Fact]
        public void AnOfferWithoutTitleDescriptionOrBrandIsIndexedLikeTheOthers()
        {
            WriteTable("Offer", Json(@"[
                {id:'o1', StoreId:'store-sa-centro', itemid:'item-leche|Leche;', OfferUntil:'2030-01-01T00:00:00Z'},
                {id:'o2', StoreId:'store-sa-centro', OfferTitle:'Café', OfferDescription:'Café', BrandName:'Nescafé', itemid:'item-cafe|Café;', OfferUntil:'2030-01-01T00:00:00Z'}]"));
            Start(signedIn: true);
            // The trailing space in "o1 item-leche " is the empty offertitle of the offer that has
            // no title; it gets an index entry like o2.
            Assert.Equal(new[] { "o1 item-leche ", "o2 item-cafe Cafe" }, Phone.Get(() => App.ItemInOfferApiManager.Select(e => e.offerid + " " + e.itemid + " " + e.offertitle).ToList()));
        }

        /// <summary>
        /// Json.NET accepts the unquoted names and single-quoted strings used in these rows.
        /// </summary>
        static JArray Json(string rows) => JArray.Parse(rows);

        /// <summary>
        /// The list rows printed on a screen, each split into its shown parts.
        /// </summary>
        internal static List<string[]> Rows(string screen) => screen.Split('\n')
            .Select(l => Regex.Match(l.TrimEnd('\r'), @"^  \d+: (.*)$")).Where(m => m.Success)
            .Select(m => m.Groups[1].Value.Split(" | ")).ToList();
    }
}
