/*
 * Serializable record joining a ClientId and a UserName with a LogStr text, each property mapped
 * to the JSON name in its attribute.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class UserLogInfo
	{

		public UserLogInfo()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }

		[JsonProperty(PropertyName = "ClientId")]
		public string ClientId { get; set; }


		[JsonProperty(PropertyName = "UserName")]
		public string UserName { get; set; }


		[JsonProperty(PropertyName = "LogStr")]
		public string LogStr { get; set; }

	}

}
