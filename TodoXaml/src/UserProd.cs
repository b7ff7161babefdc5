/*
 * Serializable record tying a product name to a UserId and a RealmId, each property mapped to the
 * JSON name in its JsonProperty attribute.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class UserProd
	{

		public UserProd()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }


		[JsonProperty(PropertyName = "UserId")]
		public string UserId { get; set; }


		[JsonProperty(PropertyName = "ProductName")]
		public string ProductName { get; set; }

		[JsonProperty(PropertyName = "RealmId")]
		public string RealmId { get; set; }

	}

}
