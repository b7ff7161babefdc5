/*
 * Declares an image control that adds nothing to the base Image.
 */
using System.Dynamic;
using System.Net.Http;
using System.Net.Http.Headers;

using Xamarin.Forms;
using TodoXaml;

namespace TodoXaml
{
	public class FaceBookImage : Image
	{
		public FaceBookImage()
		{
		}
	}
}
