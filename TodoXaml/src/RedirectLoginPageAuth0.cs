/*
 * After login, the page checks connectivity and looks up the remote UserTbl row whose UserName
 * equals App.EmailAuth0, inserting one when none exists. It then writes a LOGIN entry to UserLog,
 * stores the user in App state and the local database, and opens LoadingView inside a modal
 * NavigationPage. Any exception from these steps is caught and shown in an alert.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin;
using Xamarin.Forms;

using System.Linq.Expressions;

namespace TodoXaml
{
	public class RedirectLoginPageAuth0 : ContentPage
	{
		public RedirectLoginPageAuth0()
		{
			
		}

		protected async override void OnAppearing ()
		{
			base.OnAppearing();

			try
			{
				App.IsConn = App.ConnServ.IsConnected ();
				// Without a connection the page stops here and leaves the App user state
				// unchanged.
				if (!App.IsConn) {
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}

				List<UserTbl> ltu = new List<UserTbl> ();
				ltu = await App.ClientManager.GetTable<UserTbl>().Where(a => a.UserName == App.EmailAuth0).ToListAsync();
				if (ltu.Count == 0) {

					string os = String.Empty;
					if(Device.OS == TargetPlatform.iOS){
						os="iOS";
					}
					else if(Device.OS == TargetPlatform.Android){
						os="Android";
					}
					else if(Device.OS == TargetPlatform.WinPhone){
						os="WinPhone";
					}
					else {
						os="Other";
					}

					UserTbl u = new UserTbl();
					u.UserName = App.EmailAuth0;
					u.Password = "NOPWD";
					u.Device = os;

					// If the insert fails, the alert is shown and ltu stays empty, so First()
					// below throws and the outer catch reports that error instead.
					try
					{
						await App.ClientManager.GetTable<UserTbl> ().InsertAsync (u);
						ltu.Add (u);
					}
					catch (Exception e)
					{
						await DisplayAlert("Registro De Usuarios", e.Message, "Aceptar");
					}

				}

				var locate = App.ClientManager.GetTable<UserLog> ();
				UserLog l = new UserLog ();
				l.UserId = ltu.First ().id;
				l.LogType = "LOGIN";
				l.LogStr = App.LoginInfo;
				await locate.InsertAsync (l);

				App.UserLoggedManager = ltu.First ();

				AuthInfo auth = new AuthInfo();
				auth.UserName = ltu.First ().UserName;
				auth.UserId = ltu.First ().id;

				App.Database.SaveItem(auth);

				App.UserIdManager = ltu.First ().id;

				LoadingView lv = new LoadingView ();

				await Navigation.PushModalAsync (new NavigationPage (lv));


			}
			catch(Exception e)
			{
				await DisplayAlert("INICIO", e.Message, "ACEPTAR");
			}

		}
	}
}
