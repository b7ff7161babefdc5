using Xamarin;
using Xamarin.Forms;
using Xamarin.Auth;

using QuickTodo;

namespace TodoXaml
{
	public class LoginPageAndroid : ContentPage
	{
		public LoginPageAndroid()
		{
			
		}

		/// <summary>
		/// Does nothing beyond the base behaviour.
		/// </summary>
		protected override void OnAppearing ()
		{
			base.OnAppearing ();
		}
	}


}
