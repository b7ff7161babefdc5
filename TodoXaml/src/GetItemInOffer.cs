/*
 * Data record for one item inside an offer, with its item and brand ids, descriptions, the offer's
 * title and description, and a realm id. Newtonsoft.Json maps each property to the JSON name given
 * in its attribute, which here matches the property name.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class GetItemInOffer
	{

		public GetItemInOffer()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }

		[JsonProperty(PropertyName = "offerid")]
		public string offerid { get; set; }

		[JsonProperty(PropertyName = "itemid")]
		public string itemid { get; set; }

		[JsonProperty(PropertyName = "itemdesc")]
		public string itemdesc { get; set; }

		[JsonProperty(PropertyName = "brandid")]
		public string brandid { get; set; }

		[JsonProperty(PropertyName = "brandname")]
		public string brandname { get; set; }

		/// <summary>
		/// The five syno_ values are separate string properties rather than a collection, so each
		/// one is read and written under its own JSON key.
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

		[JsonProperty(PropertyName = "offertitle")]
		public string offertitle { get; set; }

		[JsonProperty(PropertyName = "offerdescription")]
		public string offerdescription { get; set; }

		[JsonProperty(PropertyName = "realmId")]
		public string realmId { get; set; }

	}

}
