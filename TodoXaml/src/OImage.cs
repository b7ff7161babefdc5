/*
 * SQLite row pairing an entity id string with an image held as a string, keyed by an
 * auto-incremented integer.
 */
using Xamarin;
using Xamarin.Forms;
using SQLite.Net.Attributes;
using Microsoft.WindowsAzure.MobileServices;

using Newtonsoft.Json;

namespace TodoXaml
{
	public class OImage
	{

		public OImage()
		{

		}

		[PrimaryKey, AutoIncrement]
		public int ID { get; set; }


		public string EntityId { get; set; }


		public string ImageStr { get; set; }
	}
}
