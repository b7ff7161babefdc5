/*
 * Builds a settings screen in code as a TableView of text cells and two switch cells, with
 * commands for sign-out, terms of use, privacy policy and the app version. The constructor creates
 * the cells and attaches their commands. OnAppearing checks the connection, rebuilds the table and
 * loads the current user's UserSetting rows, inserting two default rows when the user has none.
 * Each switch keeps "settingId|rowId" in its ClassId, and the change handlers split that value to
 * update the matching row. Handlers are detached while the switches are set and reattached
 * afterward, so loading does not trigger updates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Xamarin.Forms;



namespace TodoXaml
{
	/// <summary>
	/// Cells are created once in the constructor and reused; OnAppearing only places them into a
	/// freshly built table.
	/// </summary>
	public class SettingsPage : ContentPage
	{
		StackLayout mainStackLayOut;

		TextCell lblAuth;
		SwitchCell gpsSwitch;
		SwitchCell notifSwitch;
		TextCell lblUso;
		TextCell lblPriv;
		TextCell __acercade;
		TableView tableView;

		/// <summary>
		/// Replaced with the full Setting table each time the terms or privacy command runs.
		/// </summary>
		List<Setting> settings;
		public SettingsPage()
		{
			mainStackLayOut = new StackLayout()
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(2, 5),
				Spacing = 2
			};

			lblAuth = new TextCell();
			gpsSwitch = new SwitchCell();
			notifSwitch = new SwitchCell();
			lblUso = new TextCell();
			lblPriv = new TextCell();
			__acercade = new TextCell();

			tableView = new TableView();
			settings = new List<Setting>();

			// Title and icon are set only on iOS; other platforms keep the defaults.
			if (Device.OS == TargetPlatform.iOS)
			{
				this.Title = "Configuracion";
				this.Icon = "settings.png";
			}



			// Fetches every Setting row, takes the URL of the fixed terms-of-use row and shows it
			// modally in a SettingsPageDetail. The NavigationPage wrapper gives the modal page a
			// navigation bar.
			lblUso.Command = new Command(async () =>
			{
			App.IsConn = App.ConnServ.IsConnected();
			if (App.IsConn == false)
			{
			    await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
			    return;
			}
			try
			{
			settings = await App.ClientManager.GetTable<Setting>().ToListAsync();

			// The Setting table must hold a row with this id; First throws when none matches,
			// and the alert below says so.
			var mUrl = settings.Where(a => a.id == "0D455B57-A10C-45F1-9595-84582B078E00").First().SettingStrValue;

			
			var details = new SettingsPageDetail(mUrl, "Terminos De uso", this);
			var newpage = new NavigationPage(details);
			await Navigation.PushModalAsync(newpage);
			}
			catch (Exception ex)
			{
			    await DisplayAlert("SETTINGS", ex.Message, "Aceptar");
			}
			});

			// Same steps as the terms command, using the fixed privacy-policy row and its title.
			lblPriv.Command = new Command(async () =>
			{
			App.IsConn = App.ConnServ.IsConnected();
			if (App.IsConn == false)
			{
			    await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
			    return;
			}
			try
			{
			settings = await App.ClientManager.GetTable<Setting>().ToListAsync();

			// The Setting table must hold a row with this id; First throws when none matches,
			// and the alert below says so.
			var mUrl = settings.Where(a => a.id == "8EFC3C44-A18B-4892-A6DA-DA4C2D085BD3").First().SettingStrValue;
			var details = new SettingsPageDetail(mUrl, "Politicas De Privacidad", this);
			var newpage = new NavigationPage(details);
			await Navigation.PushModalAsync(newpage);
			}
			catch (Exception ex)
			{
			    await DisplayAlert("SETTINGS", ex.Message, "Aceptar");
			}
			});

			// Shows the version for iOS or Android; on any other platform the tap does nothing.
			__acercade.Command = new Command(async () =>
			{


			if (Device.OS == TargetPlatform.iOS)
			{

			    await DisplayAlert("Version", "Version " + App.iOSVersion, "Aceptar");
			}
			else if (Device.OS == TargetPlatform.Android)
			{

			    await DisplayAlert("Version", "Version " + App.AndroidVersion, "Aceptar");
			}

			});


			// OnAppearing sets the text back to "Cerrar Sesion" each time, so the "Sin Sesion"
			// guard only holds until the page appears again. Sign-out deletes each AuthInfo row
			// from App.Database by its ID.
			lblAuth.Command = new Command(async () =>
			{
			    if (this.lblAuth.Text == "Sin Sesion")
			        return;
			    // The sign-out continues only when the user accepts.
			    if (!await DisplayAlert("Configuracion", "Cerraras tu sesion la proxima vez que ingreses se te pedirá tu Información, Deseas continuar?", "ACEPTAR", "CANCELAR"))
			        return;


			    List<AuthInfo> lstAuth = new List<AuthInfo>();

			    lstAuth = App.Database.GetItems().ToList();

			    foreach (AuthInfo item in lstAuth)
			    {
			        App.Database.DeleteItem(item.ID);
			    }

																this.lblAuth.Text = "Sin Sesion";
																this.lblAuth.Detail = "Sin Sesion";
																await DisplayAlert("Login", "Sesion cerrada con exito", "Aceptar");
			});

			mainStackLayOut.Children.Add(tableView);


			BackgroundColor = Color.FromRgb(72, 74, 85);
			// Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
			// the top padding is 20 on iOS and 0 on the others.
			Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);

			Content = mainStackLayOut;
		}

		/// <summary>
		/// OnAppearing is async void, so this call starts the reload and returns without waiting
		/// for it.
		/// </summary>
		public void callOnAppearing()
		{
			OnAppearing();
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
		/// <summary>
		/// Every failure inside the try shows one generic alert. With no connection the method
		/// returns before rebuilding the table or reattaching the switch handlers.
		/// </summary>
		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// The handlers of an earlier appearance are taken off before the switches are
				// set again; they are attached once more below.
				gpsSwitch.OnChanged -= gpsSwitchOnChanged;
				notifSwitch.OnChanged -= notifSwitchOnChanged;
				App.IsConn = App.ConnServ.IsConnected();
				if (App.IsConn == false)
				{
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}

				lblAuth.Text = "Cerrar Sesion";
				lblAuth.TextColor = Color.FromRgb(64, 159, 227);
				lblUso.Text = "Terminos De Uso";
				lblUso.TextColor = Color.FromRgb(64, 159, 227);
				lblPriv.Text = "Politicas De Privacidad";
				lblPriv.TextColor = Color.FromRgb(64, 159, 227);
				__acercade.Text = "Acerca De Tienda Ejemplo";
				__acercade.TextColor = Color.FromRgb(64, 159, 227);
				gpsSwitch.Text = "Activar Localizacion";
				notifSwitch.Text = "Recibir Notificaciones";

				// Each ClassId is reset to the bare setting id here before a row id is appended
				// below, so repeated appearances do not pile up segments.
				gpsSwitch.ClassId = "46C3126D-7D4E-43AC-9DD8-13677ED0D0E5";
				notifSwitch.ClassId = "E2B219E4-C1E2-435E-BEFF-8725E1454085";

				// A new TableRoot replaces the old one, so sections are not duplicated when the
				// page appears again.
				tableView.Root = new TableRoot("Configuracion");

				var authSect = new TableSection("Autenticacion");
				tableView.Root.Add(authSect);
				authSect.Add(lblAuth);

				var notSect = new TableSection("Notificaciones");
				tableView.Root.Add(notSect);
				notSect.Add(gpsSwitch);
				notSect.Add(notifSwitch);

				var infoSect = new TableSection("Condiciones De uso");
				tableView.Root.Add(infoSect);
				infoSect.Add(lblUso);
				infoSect.Add(lblPriv);
				infoSect.Add(__acercade);


				// A null user name leaves the detail text from any earlier appearance.
				if (App.UserLoggedManager.UserName != null)
					lblAuth.Detail = App.UserLoggedManager.UserName;

				        var userSettings = new List<UserSetting>();
				        userSettings = await App.ClientManager.GetTable<UserSetting>().ToListAsync();

				        // The whole UserSetting table is downloaded and then filtered to the
				        // logged-in user.
				        userSettings = userSettings.Where(a => a.UserId == App.UserLoggedManager.id)
																	.ToList();

				        // First use: two rows with SettingOn true are inserted. Their ids are read
				        // from the inserted objects and appended to the ClassIds.
				        if (userSettings.Count == 0)
				        {
				            var setting = new UserSetting
				            {
				                UserId = App.UserLoggedManager.id,
				                SettingId = gpsSwitch.ClassId,
				                SettingOn = true
				            };
				            var setting2 = new UserSetting
				            {
				                UserId = App.UserLoggedManager.id,
				                SettingId = notifSwitch.ClassId,
				                SettingOn = true
				            };


				            await App.ClientManager.GetTable<UserSetting>().InsertAsync(setting);
				            await App.ClientManager.GetTable<UserSetting>().InsertAsync(setting2);

				            gpsSwitch.On = true;
				            // ClassId becomes "46C3126D-7D4E-43AC-9DD8-13677ED0D0E5|" followed by
				            // the new row id, which the handler later splits at '|'.
				            gpsSwitch.ClassId += "|" + setting.id;
				            notifSwitch.On = true;
				            notifSwitch.ClassId += "|" + setting2.id;
				        }
				        else
				        {
				            // Rows with other SettingIds are ignored. If two rows share a
				            // SettingId, both ids are appended, and the handler uses only the
				            // first. A switch without a matching row keeps no "|" segment.
				            foreach (UserSetting us in userSettings)
				            {
				                if (us.SettingId == "46C3126D-7D4E-43AC-9DD8-13677ED0D0E5")
				                {
				                    gpsSwitch.ClassId += "|" + us.id;
				                    gpsSwitch.On = us.SettingOn;

				                }
				                if (us.SettingId == "E2B219E4-C1E2-435E-BEFF-8725E1454085")
				                {
				                    notifSwitch.ClassId += "|" + us.id;
				                    notifSwitch.On = us.SettingOn;
				                }
				            }
				        }


				        // Attached only after the On values are set, so loading does not send
				        // updates.
				        gpsSwitch.OnChanged += gpsSwitchOnChanged;
				        notifSwitch.OnChanged += notifSwitchOnChanged;
			}
			catch (Exception)
			{
				await DisplayAlert("SETTINGS", "Error al descargar la configuracion del usuario", "Aceptar");
			}


		}

		/// <summary>
		/// Sends the new state as an update of the row named in the ClassId. The UserId comes from
		/// the logged-in user, and SettingOn comes from the toggle value.
		/// </summary>
		async void gpsSwitchOnChanged(object sender, ToggledEventArgs e)
		{
			try
			{

				App.IsConn = App.ConnServ.IsConnected();
				if (App.IsConn == false)
				{
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}
				var gpsswtch = (SwitchCell)sender;


				var dataSettings = gpsswtch.ClassId.Split('|');

				// No row id was found while loading, so there is no row to update.
				if (dataSettings.Count() < 2)
				{
					return;
				}

				var gpsSw = new UserSetting()
				{
					id = dataSettings[1],
					UserId = App.UserLoggedManager.id,
					SettingId = dataSettings[0],
					SettingOn = e.Value
				};




				await App.ClientManager.GetTable<UserSetting>().UpdateAsync(gpsSw);
			}
			catch (Exception)
			{
				await DisplayAlert("SETTINGS", "Error al actualizar configuracion", "Aceptar");
			}
		}

		/// <summary>
		/// Same logic as the location handler; the sender is cast rather than the field, so either
		/// switch would work here.
		/// </summary>
		async void notifSwitchOnChanged(object sender, ToggledEventArgs e)
		{
			try
			{

				App.IsConn = App.ConnServ.IsConnected();
				if (App.IsConn == false)
				{
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}
				var gpsswtch = (SwitchCell)sender;


				var dataSettings = gpsswtch.ClassId.Split('|');

				if (dataSettings.Count() < 2)
				{
					return;
				}

				var gpsSw = new UserSetting()
				{
					id = dataSettings[1],
					UserId = App.UserLoggedManager.id,
					SettingId = dataSettings[0],
					SettingOn = e.Value
				};




				await App.ClientManager.GetTable<UserSetting>().UpdateAsync(gpsSw);
			}
			catch (Exception)
			{
				await DisplayAlert("SETTINGS", "Error al actualizar configuracion", "Aceptar");
			}
		}


	}
}
