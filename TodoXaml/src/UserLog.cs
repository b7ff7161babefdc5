/*
 * Serializable log entry linking a UserId to a LogType and LogStr text, plus a Device string; the
 * login page here sets UserId, LogType and LogStr.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class UserLog
	{

		public UserLog()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }


		[JsonProperty(PropertyName = "UserId")]
		public string UserId { get; set; }


		[JsonProperty(PropertyName = "LogType")]
		public string LogType { get; set; }

		[JsonProperty(PropertyName = "LogStr")]
		public string LogStr { get; set; }

		[JsonProperty(PropertyName = "Device")]
		public string Device { get; set; }
	}

}
