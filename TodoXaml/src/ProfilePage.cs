/*
 * Tabbed page that pushes LoginAuth0 modally on each appearance while App.EmailAuth0 equals
 * string.Empty; disappearing only calls the base.
 */
using Xamarin;
using Xamarin.Forms;


namespace TodoXaml
{
	public class ProfilePage : TabbedPage
	{
		public ProfilePage()
		{
			
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			if (App.EmailAuth0 == string.Empty) {
				Navigation.PushModalAsync(new LoginAuth0());
			}
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();

		}
	}
}
