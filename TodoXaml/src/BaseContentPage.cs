/*
 * Base page that pushes the LoginAuth0 page modally on each appearance while App.EmailAuth0 equals
 * string.Empty.
 */
using Xamarin;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;


namespace TodoXaml
{
	public class BaseContentPage : ContentPage
	{
		public BaseContentPage()
		{
			
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();

			if (App.EmailAuth0 == string.Empty) {
				Navigation.PushModalAsync(new LoginAuth0());
			}
		}
	}
}
