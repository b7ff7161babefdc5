/*
 * Holds one record whose properties Newtonsoft.Json maps to the JSON keys named in their
 * attributes.
 */
using System;
using Newtonsoft.Json;
 
namespace TodoXaml {
    public class TableImage {
 
        public TableImage()
        {
              
        }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
 
        [JsonProperty(PropertyName = "Nombre")]
        public string Nombre { get; set; }
 
        [JsonProperty(PropertyName = "imagen")]
        public string imagen { get; set; }
 
        /// <summary>
        /// Kept as DateTimeOffset so the timestamp's UTC offset survives deserialization.
        /// </summary>
        [JsonProperty(PropertyName = "__updatedAt")]
        public DateTimeOffset __updatedAt { get; set; }
        
        
    }
    
 
}
