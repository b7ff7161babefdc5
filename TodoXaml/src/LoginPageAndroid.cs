/*
 * Content page with no content; its OnAppearing only calls the base.
 */
using Xamarin;
using Xamarin.Forms;


namespace TodoXaml
{
	public class LoginPageAndroid : ContentPage
	{
		public LoginPageAndroid()
		{
			
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}
	}


}
