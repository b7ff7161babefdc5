/*
 * Maps one JSON object onto plain string properties: offer title and description, item id and
 * description, brand id and name, and five synonym fields.
 */
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json.Linq;

using Newtonsoft.Json;
using System.Net.Http;

using System.Net.Http.Headers;

using SQLite.Net;  // NuGet SQLite.Net-PCL

namespace TodoXaml

{
    /// <summary>
    /// Each JsonProperty name equals its property name, so the incoming keys must use exactly this
    /// lowercase spelling; every value, ids included, is read as a string.
    /// </summary>
    public class GetIioV2
    {
        [JsonProperty(PropertyName = "offertitle")]
        public string offertitle { get; set; }

        [JsonProperty(PropertyName = "offerdescription")]
        public string offerdescription { get; set; }

        [JsonProperty(PropertyName = "itemid")]
        public string itemid { get; set; }

        [JsonProperty(PropertyName = "itemdesc")]
        public string itemdesc { get; set; }

        [JsonProperty(PropertyName = "brandid")]
        public string brandid { get; set; }

        [JsonProperty(PropertyName = "brandname")]
        public string brandname { get; set; }

        /// <summary>
        /// The five synonym fields are separate properties, so adding a sixth needs a new property
        /// here.
        /// </summary>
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
    }

    
}
