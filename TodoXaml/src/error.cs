/*
 * Holds an error record, an id and a message, whose JSON names equal the property names.
 */
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace TodoXaml
{
   #region error Class
   public class error
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "errmsg")]
        public string errmsg { get; set; } 

    }//end class error
}
    #endregion
