/*
 * Defines a flat record for one list item that Json.NET reads and writes under a fixed key for
 * each property, and that SQLite.Net stores as a local table row, with realmid alone kept out of
 * the table. Every property is a plain public get/set pair with no logic, so callers and the
 * deserializer fill and read the values directly.
 */
using System;
using Newtonsoft.Json;

namespace TodoXaml
{
   public class Item
   {
      /// <summary>
      /// Until a caller or the deserializer assigns them, every string stays null, nReg stays 0,
      /// EstaSincronizado stays false and __updatedAt stays default(DateTimeOffset).
      /// </summary>
      public Item()
      {
      }

      /// <summary>
      /// Each JsonProperty pins the JSON key to its quoted text, so renaming a C# property here
      /// leaves the exchanged key unchanged, while editing the text changes it.
      /// </summary>
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "ItemDesc")]
      public string ItemDesc { get; set; }

      [JsonProperty(PropertyName = "CategoryId")]
      public string CategoryId { get; set; }

      [JsonProperty(PropertyName = "CategoryName")]
      public string CategoryName { get; set; }

      /// <summary>
      /// Typed int, so the JSON value must be numeric for Json.NET to read it, and a missing key
      /// leaves 0.
      /// </summary>
      [JsonProperty(PropertyName = "nReg")]
      public int nReg { get; set; }

      [JsonProperty(PropertyName = "selImg")]
      public string selImg { get; set; }

      [JsonProperty(PropertyName = "utId")]
      public string utId { get; set; }

      [JsonProperty(PropertyName = "delImg")]
      public string delImg { get; set; }

      [JsonProperty(PropertyName = "GroupText")]
      public string GroupText { get; set; }

      [JsonProperty(PropertyName = "NumOffer")]
      public string NumOffer { get; set; }

      /// <summary>
      /// Typed DateTimeOffset, so Json.NET parses this key as a date, and a missing key leaves the
      /// default value.
      /// </summary>
      [JsonProperty(PropertyName = "__updatedAt")]
      public DateTimeOffset __updatedAt { get; set; }

      [JsonProperty(PropertyName = "RealmId")]
      public string RealmId { get; set; }

      [JsonProperty(PropertyName = "syno_1")]
      public string syno_1 { get; set; }

      [JsonProperty(PropertyName = "syno_2")]
      public string syno_2 { get; set; }

      [JsonProperty(PropertyName = "syno_3")]
      public string syno_3 { get; set; }

      [JsonProperty(PropertyName = "syno_4")]
      public string syno_4 { get; set; }

      [JsonProperty(PropertyName = "syno_5")]
      public string syno_5 { get; set; }

      /// <summary>
      /// Fields of the local list row that ShowOffersPage stores for an offer's item.
      /// </summary>
      [JsonProperty(PropertyName = "paraQue")]
      public string paraQue { get; set; }

      [JsonProperty(PropertyName = "tt")]
      public string tt { get; set; }

      [JsonProperty(PropertyName = "text")]
      public string text { get; set; }

      [JsonProperty(PropertyName = "brand")]
      public string brand { get; set; }

      [JsonProperty(PropertyName = "productname")]
      public string productname { get; set; }

      [JsonProperty(PropertyName = "store")]
      public string store { get; set; }

      [JsonProperty(PropertyName = "cantidad")]
      public string cantidad { get; set; }

      [JsonProperty(PropertyName = "storeid")]
      public string storeid { get; set; }

      [JsonProperty(PropertyName = "brandid")]
      public string brandid { get; set; }

      [JsonProperty(PropertyName = "ut_id")]
      public string ut_id { get; set; }

      [JsonProperty(PropertyName = "grupo_id")]
      public string grupo_id { get; set; }

      /// <summary>
      /// Not stored locally: SQLite column names ignore case, and RealmId holds the realm there.
      /// </summary>
      [JsonProperty(PropertyName = "realmid")]
      [SQLite.Net.Attributes.Ignore]
      public string realmid { get; set; }

      /// <summary>
      /// A missing key leaves this false, which is the same value an explicit false gives.
      /// </summary>
      [JsonProperty(PropertyName = "EstaSincronizado")]
      public bool EstaSincronizado { get; set; }

   }
}
