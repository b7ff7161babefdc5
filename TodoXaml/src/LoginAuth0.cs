/*
 * Completes sign-in once the page appears. When App holds an email, it looks up the user through a
 * remote API call, registers a new user record if none comes back, saves the user id locally, then
 * shows a progress message while App.LoadData runs and replaces itself with a four-tab main page.
 * With no email it only closes the login modal on iOS. Results pass through App's static fields,
 * where other pages read the signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

using Xamarin.Forms;
using SQLite.Net;




namespace TodoXaml
{
	public class LoginAuth0 : ContentPage
	{
		StackLayout mainStackLayOut;
		DatePicker dp;

		public LoginAuth0()
		{
			mainStackLayOut = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(50, 25),
				BackgroundColor = Color.FromRgb(46,204,112), // green flat UI
				Spacing = 10,
			};
			dp = new DatePicker();
			this.Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
			this.Content = mainStackLayOut;
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
		}
			
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			if (App.EmailAuth0 != string.Empty)
			{
				// get the user , if it doesnt exist, create a new one

				string provider = string.Empty;
				try {
					// The provider comes from the first identity in the login JSON; if that path
					// is missing, the exception is caught and "NA" is used instead.
					provider = App.userJson ["identities"][0]["provider"].ToString ();
				} catch (Exception ex)
				{
					provider = "NA";
				}

				List<UserTbl> lu = new List<UserTbl>();
				UserTbl u = new UserTbl();
				try {
					// Any failure of the lookup shows its message and ends the method, so nothing
					// is saved or loaded.
					lu =  await App.ClientManager.InvokeApiAsync<List<UserTbl>>(string.Concat("getuser?username=", Uri.EscapeDataString(App.EmailAuth0 ?? string.Empty), "&password=NOPWDSEND"), System.Net.Http.HttpMethod.Get,null);
				} catch (Exception ex)
				{
					await DisplayAlert("Login", ex.Message, "Aceptar");
					return;
				}
				if (lu.Count>0)
				{
					// Only the first returned record is used if several match.
					u = lu[0];
				} else
				{
					// if the user doesnt exists, create a new one

					string deviceOS = string.Empty;
					if (Device.OS == TargetPlatform.iOS)
					{
						deviceOS = "iOS";
					} else if (Device.OS == TargetPlatform.Android)
					{
						deviceOS = "Android";
					} else if (Device.OS == TargetPlatform.WinPhone)
					{
						deviceOS = "WinPhone";
					}
					else
					{
						deviceOS = "Other";
					}
						
					try {
						// A new record takes the JSON email as user name, the provider as
						// password, and the position App currently holds.
						u.UserName = App.userJson ["email"].ToString ();
						u.Password = provider;
						u.Device = deviceOS;
						// Formatting to the short date and parsing it back drops the time, leaving
						// today at midnight.
						u.BirthDate = DateTime.Parse(DateTime.Now.ToString ("d"));
						u.Gender = "N";
						u.Latitude = App.Latitude;
						u.Longitude = App.Longitude;
						var ct1 = App.ClientManager.GetTable<UserTbl>();
						await ct1.InsertAsync (u);
					} catch (Exception ex)
					{
						// Without a saved member there is no user id to sign in with.
						await DisplayAlert("Registro De Usuarios", ex.Message, "Aceptar");
						// Returning here leaves App.UserLoggedManager and App.UserIdManager as
						// they were.
						return;
					}

					var aol = App.Database.GetItemsOfferLite().ToList();
					var it = App.Database.GetItemsLite().ToList();
					aol.RemoveAll(x => x.OfferUntil < DateTime.Today);
				}

				App.UserLoggedManager = u;

                AuthInfo ai = new AuthInfo();
                ai.UserName = u.UserName;
                ai.UserId = u.id;
                // A failed local save is shown but does not stop sign-in.
                try {
                    App.Database.SaveItem(ai);
                }
                catch(Exception ex)
                {
                    await DisplayAlert(string.Empty, ex.Message, string.Empty);
                }

                App.UserIdManager = u.id;

				// The content is replaced by a label and spinner so something stays visible while
				// App.LoadData is awaited.
				mainStackLayOut.Children.Clear();
				this.ToolbarItems.Clear();
				ActivityIndicator ai1 = new ActivityIndicator ();
				ai1.Color = Color.White;
				ai1.IsEnabled = true;
				ai1.IsRunning = true;
				Label l = new Label ();
				if (App.__DeviceOSGlobal == "Android") { l.TextColor = Color.White; }
				l.Text = "Loginauth0.Actualizando la Información de los especiales...";

				ai1.VerticalOptions = LayoutOptions.Center;
				ai1.HorizontalOptions = LayoutOptions.Center;
				mainStackLayOut.Children.Add (l);
				mainStackLayOut.Children.Add (ai1);
				ai1.IsVisible = true;
				ai1.IsRunning = true;

				await App.LoadData();

					// load all tabs

				var t = new TabbedPage ();
				t.Children.Add (new ValriNixMainPage());
				t.Children.Add (new Favoritos());
				t.Children.Add (new Scan());
				t.Children.Add (new SettingsPage());

				App.myTabbedPage = t;

				try {

					// The tabbed page is shown modally first, then this page is removed from the
					// navigation stack beneath it.
					await Navigation.PushModalAsync(App.myTabbedPage);

					await this.Navigation.PopAsync();
			  
				} catch (Exception ex) {
				}


			} else
			{
				if (App.auth0Shown)
				{
					if (Device.OS == TargetPlatform.iOS)
					{
						await Navigation.PopModalAsync();
						// The flag is cleared only after the iOS pop, so on other platforms it
						// stays set.
						App.auth0Shown = false;
					}
				}
			}

		}
	}
}
