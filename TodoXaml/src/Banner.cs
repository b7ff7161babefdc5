/*
 * Carries one banner record between the app and the backend as JSON through Newtonsoft.Json. Every
 * property has a JsonProperty attribute whose key equals the property name, so renaming a property
 * in C# leaves the JSON key unchanged unless the attribute is edited too. The class has no
 * behaviour and only holds values.
 */
using System;
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	/// <summary>
	/// A backend banner row. tiempo and orden are integers, activo is a string, and StoreChainId
	/// ties the banner to a store chain.
	/// </summary>
	public class Banner
	{

		/// <summary>
		/// The parameterless constructor lets the serializer create an instance before it fills the
		/// properties.
		/// </summary>
		public Banner()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }


		[JsonProperty(PropertyName = "BannerName")]
		public string BannerName { get; set; }


		[JsonProperty(PropertyName = "imgStr")]
		public string imgStr { get; set; }

		[JsonProperty(PropertyName = "tiempo")]
		public int tiempo { get; set; }

		[JsonProperty(PropertyName = "activo")]
		public string activo { get; set; }

		[JsonProperty(PropertyName = "orden")]
		public int orden { get; set; }

		[JsonProperty(PropertyName = "StoreChainId")]
		public string StoreChainId { get; set; }

		[JsonProperty(PropertyName = "BannerType")]
		public string BannerType { get; set; }

		[JsonProperty(PropertyName = "BannerUrl")]
		public string BannerUrl { get; set; }

		[JsonProperty(PropertyName = "BannerAction")]
		public string BannerAction { get; set; }

		[JsonProperty(PropertyName = "BannerSearchStr")]
		public string BannerSearchStr { get; set; }

		[JsonProperty(PropertyName = "IsValid")]
		public bool IsValid { get; set; }

		/// <summary>
		/// DateTimeOffset is a value type, so an absent date reads as its default value rather than
		/// null.
		/// </summary>
		[JsonProperty(PropertyName = "BannerStartDate")]
		public DateTimeOffset BannerStartDate { get; set; }

		[JsonProperty(PropertyName = "BannerExpiryDate")]
		public DateTimeOffset BannerExpiryDate { get; set; }

		[JsonProperty(PropertyName = "BannerImage")]
		public string BannerImage { get; set; }

	}

}
