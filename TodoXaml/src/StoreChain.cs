using Newtonsoft.Json;

namespace TodoXaml
{
   /// <summary>
   /// A store chain as getsc returns it.
   /// </summary>
   public class StoreChain
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "StoreChainName")]
      public string StoreChainName { get; set; }
   }

   /// <summary>
   /// Rows of the service tables that Activity1 opens; only their ids are read.
   /// </summary>
   public class Store
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }
   }

   public class Offer
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }
   }

   public class Brand
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }
   }

   public class Category
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }
   }

   public class TodoItem
   {
      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }
   }
}
