/*
 * Exercises the app's local database and in-memory offer lists after a plain Start. Each test runs
 * its setup and the App or App.Database call on the app's thread inside Phone.Get. It returns the
 * result so the assertions can run outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// The local database and the offer caches that every page rests on.
    /// </summary>
    public class StorageTests : AppTest
    {
        [Fact]
        public void SavingAnAuthInfoTwiceUpdatesItsRow()
        {
            Start();
            var rows = Phone.Get(() =>
            {
                var info = new AuthInfo { UserName = "ana@tienda.example", UserId = "user-ana" };
                // Saving one object twice leaves a single row that holds the second name, so the
                // second save updates the row instead of inserting another.
                App.Database.SaveItem(info);
                info.UserName = "otra@tienda.example";
                App.Database.SaveItem(info);
                return App.Database.GetItems().ToList();
            });
            Assert.Equal("otra@tienda.example", Assert.Single(rows).UserName);
        }

        [Fact]
        public void SaveErrorStoresALogThatIsNotSentYet()
        {
            Start();
            var unsent = Phone.Get(() =>
            {
                // This row is already marked as sent, so the not-sent query must leave it out and
                // return only the "falla" log.
                App.Database.SaveItemErrorLog(new ErrorLogLite { ErrorMsg = "ya enviado", ErrorSended = true });
                App.SaveError("falla");
                return App.Database.GetItemsErrorLogNotSended().Select(e => e.ErrorMsg).ToList();
            });
            Assert.Equal(new[] { "falla" }, unsent);
        }

        [Fact]
        public void UpdateOfferLiteKeepsOneCachedRowPerOffer()
        {
            Start();
            var rows = Phone.Get(() =>
            {
                App.UpdateOfferLite(new List<OfferApi> { new OfferApi { id = "o1", OfferTitle = "antes" } });
                // o1 comes in both calls, and two rows with the later title show it was replaced
                // rather than duplicated.
                App.UpdateOfferLite(new List<OfferApi> { new OfferApi { id = "o1", OfferTitle = "despues" }, new OfferApi { id = "o2" } });
                return App.Database.GetItemsOfferLite().ToList();
            });
            Assert.Equal(2, rows.Count);
            Assert.Equal("despues", rows.Single(r => r.oid == "o1").OfferTitle);
        }

        [Fact]
        public void UpdateIIOIndexesTheKnownItemsOfEachOfferWithoutAccents()
        {
            Start();
            var index = Phone.Get(() =>
            {
                // Starting from an empty list means the asserted entries come only from this
                // UpdateIIO call.
                App.ItemInOfferApiManager = new List<GetItemInOffer>();
                // The offer's itemid "12|a;34|b;99|c;" names item 99, which has no Item here, so
                // only 12 and 34 get index entries.
                App.ItemApiManager = new List<Item>
                {
                    new Item { id = "12", ItemDesc = "Plátano", syno_1 = "Banána" },
                    new Item { id = "34", ItemDesc = "Limón" }
                };
                App.OfferApiManager = new List<OfferApi>
                {
                    new OfferApi { id = "o1", itemid = "12|a;34|b;99|c;", OfferTitle = "Fruta del día", OfferDescription = "Café-Olé", BrandName = "Él" }
                };
                // Text copied into the index loses accents and hyphens: "Café-Olé" becomes
                // "CafeOle" and "Plátano" becomes "Platano".
                App.UpdateIIO();
                return App.ItemInOfferApiManager;
            });
            Assert.Equal(new[] { "12", "34" }, index.Select(i => i.itemid));
            Assert.All(index, i => Assert.Equal("o1", i.offerid));
            Assert.Equal(new[] { "Platano", "Banana", "Fruta del dia", "CafeOle", "El" },
                new[] { index[0].itemdesc, index[0].syno_1, index[0].offertitle, index[0].offerdescription, index[0].brandname });
            // Limón has no synonym, and its index entry holds an empty string rather than null.
            Assert.Equal("", index[1].syno_1);
        }
    }
}
