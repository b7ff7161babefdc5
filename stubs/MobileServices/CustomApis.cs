// Stand-in for the Azure Mobile Services custom APIs (not the real service): every answer is computed from the JSON tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    internal static class CustomApis
    {
        /// <summary>Runs "name?key=value&amp;..." merged with parameters; unknown names throw.</summary>
        internal static JToken Invoke(TableStore store, string apiName, IDictionary<string, string> parameters)
        {
            if (string.IsNullOrWhiteSpace(apiName))
            {
                throw new ArgumentNullException(nameof(apiName));
            }
            var args = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int mark = apiName.IndexOf('?');
            string name = (mark < 0 ? apiName : apiName.Substring(0, mark)).Trim();
            string query = mark < 0 ? "" : apiName.Substring(mark + 1);
            foreach (string pair in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                args[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            foreach (var pair in parameters ?? new Dictionary<string, string>())
            {
                args[pair.Key] = pair.Value;
            }
            string Arg(string key) => args.TryGetValue(key, out string value) && value != null ? value : "";

            switch (name.ToLowerInvariant())
            {
                case "getuser":
                    return Answer(Rows(store, "UserTbl").Where(u => (string)u["UserName"] == Arg("username")
                        && (Arg("password") == "NOPWDSEND" || (string)u["Password"] == Arg("password"))));
                case "getoffergen":
                    return Answer(Offers(store, Arg("userid")));
                case "getofferaux":
                    return Answer(After(InRealm(Offers(store, Arg("userid")), Arg("realmid")), "__createdAt", Arg("upddate")));
                case "getofferaux2":
                    return Answer(After(InRealm(Offers(store, Arg("userid")), Arg("realmid")), "__updatedAt", Arg("upddate")));
                case "getitemgen":
                    return Answer(Items(store, Arg("userid")));
                case "getitem":
                    return Answer(InRealm(Items(store, Arg("userid")), Arg("realmid")));
                case "getitemaux":
                    return Answer(After(InRealm(Items(store, Arg("userid")), Arg("realmid")), "__updatedAt", Arg("upddate")));
                case "getrealm":
                    return Answer(Rows(store, "Realm").Where(r => Arg("rid").Equals("TODOS", StringComparison.OrdinalIgnoreCase)
                        || TableStore.IdOf(r) == Arg("rid")));
                case "getscchange":
                    return Answer(After(Rows(store, "Realm"), "__updatedAt", Arg("upddate")));
                case "getsc":
                    return Answer(Rows(store, "StoreChain")
                        .Where(c => Arg("scid").Equals("TODOS", StringComparison.OrdinalIgnoreCase) || TableStore.IdOf(c) == Arg("scid"))
                        .Select(c => new JObject(new[] { "id", "StoreChainName", "Nombre", "imagen", "__updatedAt" }
                            .Select(field => new JProperty(field, c[field])))));
                case "getofferbyid1":
                    return Answer(Rows(store, "OfferDetailImage").Where(d => (string)d["OfferId"] == Arg("offerid")).Take(1)
                        .Select(d => new JObject { ["id"] = Arg("offerid"), ["OfferImage"] = d["ImgStr"] }));
                default:
                    throw new MobileServiceInvalidOperationException("The custom API '" + name + "' was not found.");
            }
        }

        private static JArray Answer(IEnumerable<JObject> rows)
        {
            return new JArray(rows);
        }

        private static IEnumerable<JObject> Rows(TableStore store, string table)
        {
            return store.Load(table).OfType<JObject>();
        }

        /// <summary>Empty or "Todas las Categorias" (any case) means every realm.</summary>
        private static IEnumerable<JObject> InRealm(IEnumerable<JObject> rows, string realmId)
        {
            realmId = realmId.Trim();
            if (realmId.Length == 0 || realmId.Equals("Todas las Categorias", StringComparison.OrdinalIgnoreCase))
            {
                return rows;
            }
            return rows.Where(r => string.Equals((string)r["RealmId"], realmId, StringComparison.OrdinalIgnoreCase));
        }

        private static IEnumerable<JObject> After(IEnumerable<JObject> rows, string column, string since)
        {
            DateTimeOffset limit = TableStore.ParseClientDate(since);
            return rows.Where(r => TableStore.DateOf(r, column) > limit);
        }

        /// <summary>Item ids listed in an offer's itemid, e.g. "12|a;34|b;" gives 12 and 34.</summary>
        private static IEnumerable<string> OfferItemIds(JObject offer)
        {
            return ((string)offer["itemid"] ?? "").Split(';')
                .Select(entry => entry.Split('|')[0].Trim())
                .Where(id => id.Length > 0)
                .Distinct();
        }

        /// <summary>Per item id, the action of the user's UserItem row with the latest __createdAt (later in file wins ties).</summary>
        private static Dictionary<string, int> LatestActions(TableStore store, string userId)
        {
            var latest = new Dictionary<string, (DateTimeOffset When, int Action)>();
            foreach (JObject row in Rows(store, "UserItem").Where(r => (string)r["UserId"] == userId))
            {
                string item = (string)row["ItemId"] ?? "";
                DateTimeOffset when = TableStore.DateOf(row, "__createdAt") ?? DateTimeOffset.MinValue;
                if (!latest.TryGetValue(item, out var seen) || when >= seen.When)
                {
                    latest[item] = (when, (int?)row["action"] ?? 0);
                }
            }
            return latest.ToDictionary(pair => pair.Key, pair => pair.Value.Action);
        }

        private static List<JObject> Offers(TableStore store, string userId)
        {
            Dictionary<string, int> actions = LatestActions(store, userId);
            var offers = Rows(store, "Offer").Select(o => (JObject)o.DeepClone()).ToList();
            foreach (JObject offer in offers)
            {
                bool chosen = OfferItemIds(offer).Any(id => actions.TryGetValue(id, out int action) && action == 1);
                offer["nReg"] = chosen ? 1 : 0;
                offer["selImg"] = chosen ? "Checked.png" : "Unchecked.png";
            }
            return offers;
        }

        private static List<JObject> Items(TableStore store, string userId)
        {
            Dictionary<string, int> actions = LatestActions(store, userId);
            var offerCounts = Rows(store, "Offer").SelectMany(OfferItemIds).GroupBy(id => id).ToDictionary(g => g.Key, g => g.Count());
            var items = Rows(store, "Item").Select(i => (JObject)i.DeepClone()).ToList();
            foreach (JObject own in Rows(store, "UserProd").Where(p => (string)p["UserId"] == userId))
            {
                items.Add(new JObject
                {
                    ["id"] = own["id"],
                    ["ItemDesc"] = own["ProductName"],
                    ["RealmId"] = own["RealmId"],
                    ["__updatedAt"] = own["__updatedAt"]
                });
            }
            foreach (JObject item in items)
            {
                string id = TableStore.IdOf(item) ?? "";
                int action = actions.TryGetValue(id, out int a) ? a : 0;
                item["nReg"] = action;
                item["selImg"] = action == 1 ? "Checked.png" : "Unchecked.png";
                item["delImg"] = action > 0 ? "delItem.png" : "";
                item["NumOffer"] = (offerCounts.TryGetValue(id, out int count) ? count : 0).ToString(CultureInfo.InvariantCulture);
            }
            return items;
        }
    }
}
