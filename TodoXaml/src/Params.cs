/*
 * Serializable parameter record: a ParamsTypeId with a text value and a float value, each mapped
 * to the JSON name in its attribute.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class Params
	{

		public Params()
		{

		}


		[JsonProperty(PropertyName = "id")]
		public string id { get; set; }


		[JsonProperty(PropertyName = "ParamsTypeId")]
		public string ParamsTypeId { get; set; }


		[JsonProperty(PropertyName = "ParamsValue")]
		public string ParamsValue { get; set; }

		[JsonProperty(PropertyName = "NumberValue")]
		public float NumberValue { get; set; }

	}

}
