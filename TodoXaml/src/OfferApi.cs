/*
 * Carries an offer through Json.NET, with every property bound by JsonProperty to a JSON key of
 * identical spelling, so renaming a C# property keeps the wire format while editing a PropertyName
 * breaks it. CustomViewCell binds its labels by name to OfferTitle, OfferDescription, Special and
 * storename, and keys its row-height cache on id, so those property names also hold the list
 * together.
 */
using System;
using Newtonsoft.Json;

namespace TodoXaml
{
   /// <summary>
   /// An offer row as the offer APIs return it; App copies it to and from OfferLite.
   /// </summary>
   public class OfferApi
   {
      /// <summary>
      /// Key of App.rowCache: one computed row height per id, so two offers sharing an id share a
      /// height.
      /// </summary>
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "storename")]
      public string storename { get; set; }

      /// <summary>
      /// DateTimeOffset keeps the offset the service sends; the underscores are part of the key.
      /// </summary>
      [JsonProperty(PropertyName = "__updatedAt")]
      public DateTimeOffset __updatedAt { get; set; }

      [JsonProperty(PropertyName = "__createdAt")]
      public DateTimeOffset __createdAt { get; set; }

      [JsonProperty(PropertyName = "StoreId")]
      public string StoreId { get; set; }

      /// <summary>
      /// Plain DateTime: under Json.NET's default settings, an offset in the JSON is converted to
      /// local time rather than kept.
      /// </summary>
      [JsonProperty(PropertyName = "OfferFrom")]
      public DateTime OfferFrom { get; set; }

      [JsonProperty(PropertyName = "OfferUntil")]
      public DateTime OfferUntil { get; set; }

      /// <summary>
      /// Its length sets the row height in CustomViewCell; null counts as empty, which gives one
      /// line.
      /// </summary>
      [JsonProperty(PropertyName = "OfferDescription")]
      public string OfferDescription { get; set; }

      [JsonProperty(PropertyName = "OfferTitle")]
      public string OfferTitle { get; set; }

      [JsonProperty(PropertyName = "OfferImageStr")]
      public string OfferImageStr { get; set; }

      /// <summary>
      /// Non-nullable value types, here and below: a missing key leaves 0 or false, while a JSON
      /// null makes Json.NET throw by default.
      /// </summary>
      [JsonProperty(PropertyName = "OfferPrice")]
      public float OfferPrice { get; set; }

      [JsonProperty(PropertyName = "Ahorro")]
      public float Ahorro { get; set; }

      /// <summary>
      /// Text, unlike OfferPrice, so it is shown exactly as sent, with no numeric parsing.
      /// </summary>
      [JsonProperty(PropertyName = "Special")]
      public string Special { get; set; }

      [JsonProperty(PropertyName = "RegularPrice")]
      public string RegularPrice { get; set; }

      [JsonProperty(PropertyName = "nReg")]
      public int nReg { get; set; }

      [JsonProperty(PropertyName = "selImg")]
      public string selImg { get; set; }

      [JsonProperty(PropertyName = "CategoryId")]
      public string CategoryId { get; set; }

      [JsonProperty(PropertyName = "BrandId")]
      public string BrandId { get; set; }

      [JsonProperty(PropertyName = "itemdesc")]
      public string itemdesc { get; set; }

      [JsonProperty(PropertyName = "itemid")]
      public string itemid { get; set; }

      [JsonProperty(PropertyName = "listImg")]
      public string listImg { get; set; }

      [JsonProperty(PropertyName = "ut_itemId")]
      public string ut_itemId { get; set; }

      [JsonProperty(PropertyName = "ut_Id")]
      public string ut_Id { get; set; }

      [JsonProperty(PropertyName = "rowId")]
      public int rowId { get; set; }

      [JsonProperty(PropertyName = "StoreChainId")]
      public string StoreChainId { get; set; }

      [JsonProperty(PropertyName = "OfferNumber")]
      public int OfferNumber { get; set; }

      [JsonProperty(PropertyName = "IsRejected")]
      public int IsRejected { get; set; }

      [JsonProperty(PropertyName = "favoriteId")]
      public string favoriteId { get; set; }

      [JsonProperty(PropertyName = "BrandName")]
      public string BrandName { get; set; }

      [JsonProperty(PropertyName = "RealmId")]
      public string RealmId { get; set; }

      [JsonProperty(PropertyName = "ShowImage")]
      public bool ShowImage { get; set; }

      [JsonProperty(PropertyName = "OfferUrl")]
      public string OfferUrl { get; set; }

      [JsonProperty(PropertyName = "ShowCarousel")]
      public bool ShowCarousel { get; set; }

      [JsonProperty(PropertyName = "CartURL")]
      public string CartURL { get; set; }

      [JsonProperty(PropertyName = "CouponUrl")]
      public string CouponUrl { get; set; }

      [JsonProperty(PropertyName = "CustServiceURL")]
      public string CustServiceURL { get; set; }

      [JsonProperty(PropertyName = "Price")]
      public string Price { get; set; }

      [JsonProperty(PropertyName = "brand")]
      public string brand { get; set; }
   }
}
