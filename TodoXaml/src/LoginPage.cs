/*
 * Page without content of its own that, each time it appears, pushes a RedirectLoginPageAuth0 page
 * whenever App.EmailAuth0 is not empty.
 */
using System;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Security.Cryptography;

namespace TodoXaml
{
    public class LoginPage : ContentPage
    {
        public LoginPage ()
            : base ()
        {
            
        }

        protected override async void OnAppearing ()
        {
            base.OnAppearing ();

            if (App.EmailAuth0 != string.Empty) {
                await Navigation.PushAsync (new RedirectLoginPageAuth0 ());
    		}
		}
	}
}
