/*
 * Holds one store location record mapped to backend JSON by Newtonsoft.Json, with each JSON key
 * equal to its property name; the class only carries values.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	/// <summary>
	/// A store branch of a chain, with coordinates stored as float. JSON names match the property
	/// names.
	/// </summary>
	public class StoreLocation
	{

		public StoreLocation()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }


		[JsonProperty(PropertyName = "StoreChainId")]
		public string StoreChainId { get; set; }


		[JsonProperty(PropertyName = "StoreName")]
		public string StoreName { get; set; }

		[JsonProperty(PropertyName = "Address")]
		public string Address { get; set; }

		[JsonProperty(PropertyName = "Latitude")]
		public float Latitude { get; set; }

		[JsonProperty(PropertyName = "Longitude")]
		public float Longitude { get; set; }

		[JsonProperty(PropertyName = "isValid")]
		public bool isValid { get; set; }

		/// <summary>
		/// The branch coordinates are double, unlike the float Latitude and Longitude, so they keep
		/// more significant digits; the two pairs are separate fields and nothing here keeps them
		/// in step.
		/// </summary>
		[JsonProperty(PropertyName = "StoreBranchLatitude")]
		public double StoreBranchLatitude { get; set; }

		[JsonProperty(PropertyName = "StoreBranchLongitude")]
		public double StoreBranchLongitude { get; set; }

		[JsonProperty(PropertyName = "StoreBranchName")]
		public string StoreBranchName { get; set; }

	}

}
