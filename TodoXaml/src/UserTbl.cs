/*
 * Defines two data classes: UserTbl, a user record whose JsonProperty attributes fix the JSON
 * member names it is serialized under, and AuthInfo, a small record marked with SQLite.Net
 * attributes for local storage.
 */
using System;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace TodoXaml
{
    #region UserTbl CS
    public class UserTbl
    {

        /// <summary>
        /// The JSON name matches the property name exactly, including lowercase "id".
        /// </summary>
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }
        [JsonProperty(PropertyName = "UserName")]
        public string UserName { get; set; }

        [JsonProperty(PropertyName = "Password")]
        public string Password { get; set; }
        [JsonProperty(PropertyName = "Device")]
        public string Device { get; set; }

        /// <summary>
        /// Latitude and Longitude are non-nullable doubles, so when the JSON omits them they keep
        /// the default 0.
        /// </summary>
        [JsonProperty(PropertyName = "Latitude")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "Longitude")]
        public double Longitude { get; set; }

        [JsonProperty(PropertyName = "BirthDate")]
        public DateTime BirthDate { get; set; }
		[JsonProperty(PropertyName = "Gender")]
		public string Gender { get; set; }

        /// <summary>
        /// The leading underscore is part of the JSON name, not dropped.
        /// </summary>
        [JsonProperty(PropertyName = "_Realm")]
        public string _Realm { get; set; }

        [JsonProperty(PropertyName = "lastUpdated")]
        public DateTime lastUpdated { get; set; }
        }
        #endregion
        #region AuthInfo
        public class AuthInfo
        {
            /// <summary>
            /// SQLite.Net assigns ID when a row is inserted, so new instances need not set it.
            /// </summary>
            [PrimaryKey, AutoIncrement]
            public int ID { get; set; }
            public string UserName { get; set; }
            public string UserId { get; set; }
        }
    #endregion
}
