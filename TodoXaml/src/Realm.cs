/*
 * Maps a Realm row through Json.NET, with each property bound to the same-named key.
 */
using System;
using Newtonsoft.Json;

namespace TodoXaml
{
   /// <summary>
   /// A category of products, with its colour; L_Realm2 keeps a local copy.
   /// </summary>
   public class Realm
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "RealmName")]
      public string RealmName { get; set; }

      /// <summary>
      /// Three separate int channels; nothing here limits them to 0–255.
      /// </summary>
      [JsonProperty(PropertyName = "RValue")]
      public int RValue { get; set; }

      [JsonProperty(PropertyName = "GValue")]
      public int GValue { get; set; }

      [JsonProperty(PropertyName = "BValue")]
      public int BValue { get; set; }

      [JsonProperty(PropertyName = "orden")]
      public int orden { get; set; }

      /// <summary>
      /// DateTimeOffset, so the service's offset is kept.
      /// </summary>
      [JsonProperty(PropertyName = "__updatedAt")]
      public DateTimeOffset __updatedAt { get; set; }
   }
}
