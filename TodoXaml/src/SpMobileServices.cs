/*
 * Holds the data model classes. Most carry JsonProperty attributes that name their fields for the
 * mobile service's JSON. The OImage1, ErrorLogLite, ItemLite and L_Realm2 classes instead carry
 * SQLite.Net PrimaryKey and AutoIncrement on an int ID, so SQLite assigns that key when a row is
 * inserted. Every JsonProperty name here equals its C# property name, so renaming a property
 * without changing the attribute keeps the column mapping.
 */
using System;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net;
using System.Net.Http;

namespace TodoXaml
{
    #region ENTIDADES

    /// <summary>
    /// Pairs a notification id with a user id, all as strings.
    /// </summary>
    public class UserNotification
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "NotificationId")]
        public string NotificationId { get; set; }    

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }

       
    }

    /// <summary>
    /// All fields are strings, including the chain id that ties a notification to a store chain.
    /// </summary>
    public class Notification
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "NotifName")]
        public string NotifName { get; set; }

        [JsonProperty(PropertyName = "NotifTitle")]
        public string NotifTitle { get; set; }

        [JsonProperty(PropertyName = "NotifDetail")]
        public string NotifDetail { get; set; }

        [JsonProperty(PropertyName = "StoreChainId")]
        public string StoreChainId { get; set; }

        [JsonProperty(PropertyName = "NotifSearchStr")]
        public string NotifSearchStr { get; set; }

       
    }
    /// <summary>
    /// __updatedAt maps the service's system update timestamp and is read as a DateTimeOffset, so
    /// the offset is kept.
    /// </summary>
    public class OfferDetailImage
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "OfferId")]
        public string OfferId { get; set; }

        [JsonProperty(PropertyName = "ImgStr")]
        public string ImgStr { get; set; }

        [JsonProperty(PropertyName = "__updatedAt")]
        public DateTimeOffset __updatedAt { get; set; }
    }

    /// <summary>
    /// Each property is a separate optional column; unset strings serialize as null and unset
    /// numbers as 0.
    /// </summary>
    public class UserAction
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "ActionType")]
        public string ActionType { get; set; }

        [JsonProperty(PropertyName = "StrToSearch")]
        public string StrToSearch { get; set; }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "StoreId")]
        public string StoreId { get; set; }

        [JsonProperty(PropertyName = "ItemId")]
        public string ItemId { get; set; }

        [JsonProperty(PropertyName = "BrandId")]
        public string BrandId { get; set; }

        [JsonProperty(PropertyName = "Screen")]
        public string Screen { get; set; }

        [JsonProperty(PropertyName = "ItemsFounded")]
        public int ItemsFounded { get; set; }

        [JsonProperty(PropertyName = "BannerId")]
        public string BannerId { get; set; }

        [JsonProperty(PropertyName = "StoreLocationId")]
        public string StoreLocationId { get; set; }

        /// <summary>
        /// Latitude and Longitude are float, unlike the double used in Region, so about seven
        /// significant digits survive; -99.133208 keeps roughly -99.13321.
        /// </summary>
        [JsonProperty(PropertyName = "Latitude")]
        public float Latitude { get; set; }

        [JsonProperty(PropertyName = "Longitude")]
        public float Longitude { get; set; }

        [JsonProperty(PropertyName = "OfferId")]
        public string OfferId { get; set; }

        [JsonProperty(PropertyName = "StoreBranchId")]
        public string StoreBranchId { get; set; }
    }
  
    /// <summary>
    /// The local cache row that OfferImageView reads and writes. A null ImageStr makes LoadImg
    /// fetch the image again and update this same row.
    /// </summary>
    public class OImage1
    {
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int ID { get; set; }
        /// <summary>
        /// Holds the server row id taken from the fetched offer.
        /// </summary>
        public string EntityId { get; set; }
        public string ImageStr { get; set; }
         
    }

    /// <summary>
    /// Local error record. Compared with ErrorLog, it has an int key assigned by SQLite and an
    /// extra ErrorSended flag.
    /// </summary>
    public class ErrorLogLite
    {
        [SQLite.Net.Attributes.PrimaryKey,SQLite.Net.Attributes.AutoIncrement]
        public int ID { get; set; }

        public DateTime ErrorDate { get; set; }

        public string UserId { get; set; }

        public string DeviceOS { get; set; }

        public string ErrorMsg { get; set; }

        /// <summary>
        /// A bool that defaults to false on new rows.
        /// </summary>
        public bool ErrorSended { get; set; }
    }
    /// <summary>
    /// JSON counterpart of ErrorLogLite with a string id and no sent flag.
    /// </summary>
    public class ErrorLog
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "ErrorDate")]
        public DateTime ErrorDate { get; set; }

        [JsonProperty(PropertyName = "UserId")]
        public string UserId { get; set; }

        [JsonProperty(PropertyName = "DeviceOS")]
        public string DeviceOS { get; set; }

        [JsonProperty(PropertyName = "ErrorMsg")]
        public string ErrorMsg { get; set; }
    }

    /// <summary>
    /// RowHeight is a double paired with a string id.
    /// </summary>
    public class RowCache
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "RowHeight")]
        public double RowHeight { get; set; }
    }
    // MODELO DE DATOS REALIZADO PARA LA REGION(ES) EN EL SERVICIO MOBILE APPS 
    public class Region
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "RegionName")]
        public string RegionName { get; set; }

        [JsonProperty(PropertyName = "Latitude")]
        public double Latitude { get; set; }

        [JsonProperty(PropertyName = "Longitude")]
        public double Longitude { get; set; }

        /// <summary>
        /// RatioKm is an int, so fractional kilometres cannot be stored.
        /// </summary>
        [JsonProperty(PropertyName = "RatioKm")]
        public int RatioKm { get; set; }
    }

    public class StoreRegion
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "StoreId")]
        public string StoreId { get; set; }

        [JsonProperty(PropertyName = "RegionId")]
        public string RegionId { get; set; }

        // The store's row as StoreRegionz brings it; App.LoadData copies every field.
        public string Cargo { get; set; }
        /// <summary>
        /// These properties have no JsonProperty attribute, so Json.NET matches them by their own
        /// names, for example StoreAdress, as written.
        /// </summary>
        public string ChainName { get; set; }
        public string Colonia { get; set; }
        public string EMail { get; set; }
        public string RealmId { get; set; }
        public string RegionName { get; set; }
        /// <summary>
        /// The two timestamps use the service's system column names __createdAt and __updatedAt.
        /// </summary>
        public DateTimeOffset __createdAt { get; set; }
        public DateTimeOffset __updatedAt { get; set; }
        public string searchkey { get; set; }
        public string StoreAdress { get; set; }
        public string StoreAdressNum { get; set; }
        public string StoreChainId { get; set; }
        public double StoreLatitude { get; set; }
        public double StoreLongitude { get; set; }
        public string StoreName { get; set; }
        public string StorePhone { get; set; }
        public string TheGeom { get; set; }
        public string UserId { get; set; }
        public string uvStoreId { get; set; }
        public string uvStoreLogo { get; set; }
        public string ZipCode { get; set; }
    }

    // esta clase AppVersion esta ligada a la tabla en Azure_MobileServices
    // por el nomre de la clase "AppVersion" y a sus columnas por
    // los atributos JsonProperty (PropertyName = "NombrePropCompleto")
    public class AppVersion
    {
        [JsonProperty(PropertyName = "id")]
        public string id { get; set; }

        [JsonProperty(PropertyName = "DeviceOS")]
        public string DeviceOS { get; set; }    

        [JsonProperty(PropertyName = "__AppVersion")]
        public string __AppVersion { get; set; }

        [JsonProperty(PropertyName = "__AppVersionDesc")]
        public string __AppVersionDesc { get; set; }

        /// <summary>
        /// A boolean that defaults to false when the column is missing from the JSON.
        /// </summary>
        [JsonProperty(PropertyName = "IsCritical")]
        public Boolean IsCritical { get; set; }

        /// <summary>
        /// The only numeric key in this class; the row's id is still the string id.
        /// </summary>
        [JsonProperty(PropertyName = "__RowId")]
        public int __RowId { get; set; }
    }
  

    /// <summary>
    /// Local SQLite row. Besides the auto-increment ID, it keeps the server's ItemId as a string,
    /// so lookups by server id go through ItemId rather than ID.
    /// </summary>
    public class ItemLite
    {
        [SQLite.Net.Attributes.PrimaryKey, SQLite.Net.Attributes.AutoIncrement]
        public int ID { get; set; }
        public string ItemId { get; set; }

        public string ItemDesc { get; set; }

        public string CategoryId { get; set; }
        public string CategoryName { get; set; }

        public int nReg { get; set; }

        public string selImg { get; set; }

        public string utId { get; set; }

        public string delImg { get; set; }
        public string GroupText { get; set; }

        public string NumOffer { get; set; }

       
        /// <summary>
        /// Stored as a DateTimeOffset so the offset of the server timestamp is kept.
        /// </summary>
        public DateTimeOffset __updatedAt { get; set; }

        public String RealmId { get; set; }
        public string syno_1 { get; set; }
        public string syno_2 { get; set; }
        public string syno_3 { get; set; }
        public string syno_4 { get; set; }
        public string syno_5 { get; set; }
    }

    /// <summary>
    /// Adds no members; it differs from Button only by its type.
    /// </summary>
    public class FacebookLoginButton : Button
    {
    }

    /// <summary>
    /// Local SQLite row with its own auto-increment ID and the server id in EntityId. It also holds
    /// three int values, an image string, an int orden and an update timestamp.
    /// </summary>
    public class L_Realm2
    {
        [SQLite.Net.Attributes.PrimaryKey,SQLite.Net.Attributes.AutoIncrement]
        public int ID { get; set; }
        public string EntityId { get; set; }
        public string RealmName { get; set; }
        public int RValue { get; set; }
        public int GValue { get; set; }
        public int BValue { get; set; }
        public string ImageStr { get; set; }
        public int orden { get; set; }
        public DateTimeOffset __updatedAt { get; set; }
    }

    #endregion
}
