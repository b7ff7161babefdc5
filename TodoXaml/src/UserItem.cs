/*
 * Plain Json.NET record that links a UserId to an ItemId under its own id.
 */
using Newtonsoft.Json;

namespace TodoXaml
{
   public class UserItem
   {
      public UserItem()
      {
      }

      [JsonProperty(PropertyName = "id")]
      public string id { get; set; }

      [JsonProperty(PropertyName = "UserId")]
      public string UserId { get; set; }

      [JsonProperty(PropertyName = "ItemId")]
      public string ItemId { get; set; }

      /// <summary>
      /// Typed int, so a missing key leaves 0.
      /// </summary>
      [JsonProperty(PropertyName = "action")]
      public int action { get; set; }

      
   }
}
