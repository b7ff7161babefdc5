/*
 * Maps a StoreRegionz row through Json.NET. Every property except Id carries its key's exact
 * spelling; Id reads the lowercase id key, the only place where the C# name and the JSON key
 * differ.
 */
using System;
using Newtonsoft.Json;

namespace TodoXaml
{
   /// <summary>
   /// A store with the region it belongs to, as the service's StoreRegionz table holds it.
   /// </summary>
   public class StoreRegionz
   {
      /// <summary>
      /// Serialized as id even though the property is named Id.
      /// </summary>
      [JsonProperty(PropertyName = "id")]
      public string Id { get; set; }

      [JsonProperty(PropertyName = "Cargo")]
      public string Cargo { get; set; }

      [JsonProperty(PropertyName = "ChainName")]
      public string ChainName { get; set; }

      [JsonProperty(PropertyName = "Colonia")]
      public string Colonia { get; set; }

      [JsonProperty(PropertyName = "EMail")]
      public string EMail { get; set; }

      [JsonProperty(PropertyName = "RealmId")]
      public string RealmId { get; set; }

      [JsonProperty(PropertyName = "RegionId")]
      public string RegionId { get; set; }

      [JsonProperty(PropertyName = "RegionName")]
      public string RegionName { get; set; }

      /// <summary>
      /// Offsets sent by the service are kept, as DateTimeOffset.
      /// </summary>
      [JsonProperty(PropertyName = "__createdAt")]
      public DateTimeOffset __createdAt { get; set; }

      [JsonProperty(PropertyName = "__updatedAt")]
      public DateTimeOffset __updatedAt { get; set; }

      [JsonProperty(PropertyName = "searchkey")]
      public string searchkey { get; set; }

      /// <summary>
      /// The key is spelled StoreAdress, as is StoreAdressNum below; the PropertyName must match
      /// the service exactly or the value stays null.
      /// </summary>
      [JsonProperty(PropertyName = "StoreAdress")]
      public string StoreAdress { get; set; }

      [JsonProperty(PropertyName = "StoreAdressNum")]
      public string StoreAdressNum { get; set; }

      [JsonProperty(PropertyName = "StoreChainId")]
      public string StoreChainId { get; set; }

      /// <summary>
      /// A separate key from id; nothing here ties the two together.
      /// </summary>
      [JsonProperty(PropertyName = "StoreId")]
      public string StoreId { get; set; }

      /// <summary>
      /// Doubles like Position's Latitude and Longitude; a missing key leaves 0, which reads as a
      /// real coordinate rather than as no location.
      /// </summary>
      [JsonProperty(PropertyName = "StoreLatitude")]
      public double StoreLatitude { get; set; }

      [JsonProperty(PropertyName = "StoreLongitude")]
      public double StoreLongitude { get; set; }

      [JsonProperty(PropertyName = "StoreName")]
      public string StoreName { get; set; }

      [JsonProperty(PropertyName = "StorePhone")]
      public string StorePhone { get; set; }

      [JsonProperty(PropertyName = "TheGeom")]
      public string TheGeom { get; set; }

      [JsonProperty(PropertyName = "UserId")]
      public string UserId { get; set; }

      [JsonProperty(PropertyName = "uvStoreId")]
      public string uvStoreId { get; set; }

      [JsonProperty(PropertyName = "uvStoreLogo")]
      public string uvStoreLogo { get; set; }

      [JsonProperty(PropertyName = "ZipCode")]
      public string ZipCode { get; set; }
   }
}
