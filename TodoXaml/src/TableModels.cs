/*
 * Plain data classes for Json.NET with no logic of their own. Each JsonProperty names the JSON key
 * explicitly, so renaming a C# property leaves the serialized key unchanged.
 */
using Newtonsoft.Json;

namespace TodoXaml
{
    #region UserSetting
    /// <summary>
    /// Pairs a UserId with a SettingId and an on/off flag, all carried as strings except the flag.
    /// </summary>
    public class UserSetting
    {
        /// <summary>
        /// Empty parameterless constructor, which Json.NET calls before filling the properties from
        /// the JSON.
        /// </summary>
        public UserSetting ()
        {
        }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "SettingId")]
        public string SettingId { get; set; }

        /// <summary>
        /// When this key is absent from the JSON, Json.NET leaves the property at false.
        /// </summary>
        [JsonProperty(PropertyName = "SettingOn")]
        public bool SettingOn { get; set; }
    }
    #endregion

    #region Setting
    /// <summary>
    /// Carries three typed value slots side by side; nothing here decides which one applies, so all
    /// three are written out on each serialization.
    /// </summary>
    public class Setting
    {
        public Setting ()
        {
        }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        /// <summary>
        /// Setting item name
        /// </summary>
        [JsonProperty(PropertyName = "SettingName")]
        public string SettingName { get; set; }

        /// <summary>
        /// Setting item value string
        /// </summary>
        [JsonProperty(PropertyName = "SettingStrValue")]
        public string SettingStrValue { get; set; }

        /// <summary>
        /// Setting item value float
        /// </summary>
        [JsonProperty(PropertyName = "SettingNumValue")]
        public float SettingNumValue { get; set; }

        /// <summary>
        /// Setting item value boolean
        /// </summary>
        [JsonProperty(PropertyName = "SettingBitValue")]
        public bool SettingBitValue { get; set; }

    }
    #endregion

    #region OfferAgrup
    /// <summary>
    /// Holds one storechainname with three int counts; keys absent from the JSON leave those counts
    /// at 0.
    /// </summary>
    public class OfferAgrup
    {
        public OfferAgrup ()
        {
        }

        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        /// <summary>
        /// OfferAgrup item storechainname
        /// </summary>
        [JsonProperty(PropertyName = "storechainname")]
        public string storechainname { get; set; }

        /// <summary>
        /// OfferAgrup item nro_ofertas
        /// </summary>
        [JsonProperty(PropertyName = "nro_ofertas")]
        public int nro_ofertas { get; set; }

        /// <summary>
        /// OfferAgrup item nro_ofertas_lista
        /// </summary>
        [JsonProperty(PropertyName = "nro_ofertas_lista")]
        public int nro_ofertas_lista { get; set; }

        /// <summary>
        /// OfferAgrup item notif
        /// </summary>
        [JsonProperty(PropertyName = "notif")]
        public int notif { get; set; }

    }
    #endregion
}
