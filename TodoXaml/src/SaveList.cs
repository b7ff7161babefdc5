/*
 * Plain record that Json.NET maps one to one onto JSON keys named like its properties. It holds
 * two float amounts, ahorro and ahorroFav, an int count ItemFounded, and string identifiers and an
 * image field.
 */
using Newtonsoft.Json;

namespace TodoXaml
{
   public class SaveList
   {
      public SaveList()
      {
      }

      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "storename")]
      public string storename { get; set; }

      /// <summary>
      /// Both ahorro and ahorroFav are float, so values keep only about seven significant digits.
      /// </summary>
      [JsonProperty(PropertyName = "ahorro")]
      public float ahorro { get; set; }

      [JsonProperty(PropertyName = "ahorroFav")]
      public float ahorroFav { get; set; }

      [JsonProperty(PropertyName = "ItemFounded")]
      public int ItemFounded { get; set; }

      [JsonProperty(PropertyName = "storeChainImage")]
      public string storeChainImage { get; set; }

      [JsonProperty(PropertyName = "StoreId")]
      public string StoreId { get; set; }

   }
}
