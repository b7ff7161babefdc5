/*
 * Builds a sign-up page with email, password, confirmation, birth date and three gender switches,
 * all laid out in nested stack layouts. The gender switch handlers write the shared `gender`
 * field, and the Register click handler reads it. On click, the handler checks connectivity and
 * required fields. It then asks the "getuser" API whether the username exists and checks the email
 * format. If all pass, it inserts a UserTbl row remotely, saves an AuthInfo locally, clears the
 * local offer and item caches, reloads data and shows a tabbed page. Two static helpers compute
 * great-circle distances between coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;

using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite.Net;
using Xamarin.Forms;

namespace TodoXaml
{
	public class RegisView: ContentPage
	{
		/// <summary>
		/// Haversine distance on a sphere. Only the Earth radius changes between miles and
		/// kilometers.
		/// </summary>
		public static class GeoCodeCalc
		{
			public const double EarthRadiusInMiles = 3956.0;
			public const double EarthRadiusInKilometers = 6367.0;
			public static double ToRadian(double val) { return val * (Math.PI / 180); }
			/// <summary>
			/// Returns the angle from val1 to val2 in radians, so the sign follows val2 - val1.
			/// </summary>
			public static double DiffRadian(double val1, double val2) { return ToRadian(val2) - ToRadian(val1); }

			public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
			{
				// Defaults to miles.
				return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
			}
			public static double CalcDistance(double lat1, double lng1,	double lat2, double lng2, GeoCodeCalcMeasurement m)
			{
				// Any measurement other than Kilometers, including undefined enum values, falls
				// back to the mile radius.
				double radius = GeoCodeCalc.EarthRadiusInMiles;

				if (m == GeoCodeCalcMeasurement.Kilometers) { radius = GeoCodeCalc.EarthRadiusInKilometers; }
				// Math.Min(1, ...) keeps the Asin argument at or below 1, because rounding could
				// push it slightly over and produce NaN. Example: (0,0) to (0,1) gives sqrt =
				// sin(0.5°) ≈ 0.0087266, so asin ≈ 0.0087266, and 2 × 0.0087266 × 3956 ≈ 69.05
				// miles (≈ 111.12 km with 6367).
				return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
			}
		}

		public enum GeoCodeCalcMeasurement : int
		{
			Miles = 0,
			Kilometers = 1
		}

		Entry txtUsr;
		Entry txtPwd;
		Entry txtPwd1;
		Button btnRegister;
		DatePicker dp;
		Switch swMale, swFemale, swOther;
		Label lblBirthDate, lblMale, lblFemale, lblOther;
		StackLayout GenderStack;
		StackLayout GenderStackB, GenderStackM, GenderStackF, GenderStackN;
		StackLayout mainStackLayOut;
		ActivityIndicator activity;
		/// <summary>
		/// Holds "M", "F", "N" or empty, where empty means no switch is on; registration is refused
		/// while it is empty.
		/// </summary>
		String gender;

		/// <summary>
		/// Initializes a new instance of the <see cref="TodoXaml.RegisView"/> class.
		/// </summary>
		public RegisView ()
		{
			this.txtUsr = new Entry {
				Placeholder = "email"
			};

			this.txtPwd = new Entry {
				Placeholder = "Password",
				IsPassword= true
			};

			this.txtPwd1 = new Entry {
				Placeholder = "Confirm Password",
				IsPassword= true
			};

			this.btnRegister = new Button {
				Text = "Register",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex ("77D065")
			};

			this.dp = new DatePicker () {
				HorizontalOptions = LayoutOptions.EndAndExpand
			};
			this.swMale = new Switch (){HorizontalOptions = LayoutOptions.EndAndExpand};
			this.swFemale = new Switch (){HorizontalOptions = LayoutOptions.EndAndExpand};
			this.swOther = new Switch (){HorizontalOptions = LayoutOptions.EndAndExpand};

			this.lblBirthDate = new Label (){ Text="F. Nacimiento", VerticalTextAlignment = TextAlignment.Center};
			this.lblMale = new Label (){ Text="Masculino", VerticalTextAlignment = TextAlignment.Center };
			this.lblFemale = new Label (){ Text="Femenino", VerticalTextAlignment = TextAlignment.Center };
			this.lblOther = new Label (){ Text="No Contestar", VerticalTextAlignment = TextAlignment.Center };
			// Column holding one horizontal row each for the birth date and the three gender
			// options.
			this.GenderStack = new StackLayout{
				Orientation= StackOrientation.Vertical,
				VerticalOptions = LayoutOptions.Center
			};
			this.GenderStackB = new StackLayout{ Orientation = StackOrientation.Horizontal};
			this.GenderStackM = new StackLayout{ Orientation = StackOrientation.Horizontal};
			this.GenderStackF = new StackLayout{ Orientation = StackOrientation.Horizontal};
			this.GenderStackN = new StackLayout{ Orientation = StackOrientation.Horizontal};

			this.mainStackLayOut = new StackLayout {
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness (50, 25),
				Spacing = 10
			};

			this.activity = new ActivityIndicator{ Color = Color.White, IsEnabled=true,IsVisible=false};
			// Starts empty so validation fails until the user turns a switch on.
			this.gender = String.Empty;
			if (App.__DeviceOSGlobal == "Android") {
				this.lblMale.TextColor = Color.White;
				this.lblFemale.TextColor = Color.White;
				this.lblBirthDate.TextColor = Color.White;
				this.lblOther.TextColor = Color.White;
			}

			if (Device.OS == TargetPlatform.Android) {
				this.mainStackLayOut.BackgroundColor = Color.FromRgb (160, 188, 199);
			}

			// Closes this page by popping the modal navigation stack.
			ToolbarItems.Add (new ToolbarItem ("Regresar", String.Empty, 
				async () => await Navigation.PopModalAsync ()) { 
				Priority = 0, 
				Order = ToolbarItemOrder.Default
			});

			// Turning a switch on first turns the other two off. If one of them was on, its own
			// handler fires with false and clears `gender`, so `gender` must be assigned after
			// those two lines. Turning a switch off by hand clears `gender` whatever the other
			// switches show.
			swMale.Toggled += (object sender, ToggledEventArgs e) => {
				if(e.Value){
					this.swFemale.IsToggled=false;
					this.swOther.IsToggled=false;
					this.gender="M";
				}else{
					this.gender = String.Empty;
				}
			};

			swFemale.Toggled += (object sender, ToggledEventArgs e) => {
				if(e.Value){
					this.swMale.IsToggled=false;
					this.swOther.IsToggled=false;
					this.gender="F";
				}else{
					this.gender = String.Empty;
				}
			};

			swOther.Toggled += (object sender, ToggledEventArgs e) => {
				if(e.Value){
					this.swFemale.IsToggled=false;
					this.swMale.IsToggled=false;
					this.gender="N";
				}else{
					this.gender = String.Empty;
				}
			};

			// The button is disabled and the spinner shown for the whole request, which blocks
			// repeat submissions. Each exit branch below restores both.
			btnRegister.Clicked+= async (object sender, EventArgs e)=>{
				this.activity.IsVisible=true;
				this.activity.IsRunning = true;
				this.btnRegister.IsEnabled=false;
				try
				{
					// Connectivity is re-read on every click instead of trusting a cached value.
					App.IsConn=App.ConnServ.IsConnected();
					if(!App.IsConn)
					{
						this.activity.IsVisible=false;
						this.activity.IsRunning=false;
						this.activity.IsEnabled=false;
						this.btnRegister.IsEnabled=true;
						await DisplayAlert("Conexion","Sin Conexion A Internet","Aceptar");
						return;
					}

					// A birth date equal to today is treated as not chosen, since the picker
					// starts on today. The password, confirmation and email must be neither null
					// nor empty.
					if(this.txtPwd.Text==null||this.txtPwd1.Text==null||this.txtPwd.Text==String.Empty || this.txtPwd1.Text==String.Empty||this.txtUsr.Text==null||this.txtUsr.Text==String.Empty||this.gender==String.Empty||this.dp.Date==DateTime.Today){
						this.activity.IsVisible=false;
						this.activity.IsRunning=false;
						this.activity.IsEnabled=false;
						this.btnRegister.IsEnabled=true;
						await DisplayAlert("Usuario","Completa la Información de email, contraseña, confirmacion de contraseña, fecha de nacimiento y genero, por favor revisa","Aceptar");
						return;
					}
					// Ordinal comparison, so the two passwords must match exactly, including case.
					if(this.txtPwd1.Text.Equals(this.txtPwd.Text,StringComparison.Ordinal))
					{ 
						List<UserTbl> ElementsLst = new List<UserTbl>();
						// Looks the user up by name only, sending a fixed placeholder instead of
						// the password. Any returned row means the name is taken.
						ElementsLst = await App.ClientManager .InvokeApiAsync< List<UserTbl>> (
							"getuser",
							System.Net.Http.HttpMethod.Get,
							new Dictionary<string, string> {
								{ "username", txtUsr.Text },
								{ "password", "NOPWDSEND" }
							});
						if (ElementsLst.Count > 0)
						{
							this.activity.IsVisible=false;
							this.activity.IsRunning=false;
							this.activity.IsEnabled=false;
							this.btnRegister.IsEnabled=true;
							await DisplayAlert("Usuario","Usuario Ya Existe En ValriNix","Aceptar");
						}
						else
						{
							bool isEmail = Regex.IsMatch(this.txtUsr.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", RegexOptions.IgnoreCase);
							if(!isEmail)
							{
								await DisplayAlert("Correo Electronico","Correo electronico invalido","Aceptar");
							}
							else
							{
								// Records the platform as a string for the new row, with "Other"
								// for anything unlisted.
								string device=string.Empty;
								if (Xamarin.Forms.Device.OS == TargetPlatform.iOS)
								{
									device="iOS";
								}
								else if (Xamarin.Forms.Device.OS == TargetPlatform.Android)
								{
									device="Android";
								}
								else if (Xamarin.Forms.Device.OS == TargetPlatform.WinPhone)
								{
									device="WinPhone";
								}
								else
								{
									device="Other";
								}
								// Awaited before the row is built, because the row reads
								// App.Latitude and App.Longitude.
								await App.GetPosition();
								var uTA = new UserTbl
								{
									UserName=this.txtUsr.Text,
									Password=this.txtPwd.Text,
									Device=device,
									BirthDate=this.dp.Date,
									Gender=this.gender,
									Latitude=App.Latitude,
									Longitude=App.Longitude
								};
								// The mobile service client fills the server-assigned id into uTA
								// on insert, so uTA.id is read only after this call.
								await App.ClientManager.GetTable<UserTbl>().InsertAsync(uTA);
								App.UserLoggedManager=uTA;
								//Guardar Info de sesion
								AuthInfo authInfo=new AuthInfo();
								authInfo.UserName=uTA.UserName;
								authInfo.UserId=uTA.id;
								// A local save failure is shown but does not stop the remote
								// registration flow.
								try
								{
									App.Database.SaveItem(authInfo);
								}
								catch(Exception ex)
								{
									await DisplayAlert(String.Empty,ex.Message,String.Empty);
								}
								App.UserIdManager=uTA.id;
								// Replaces the form with a progress message and removes the
								// toolbar, so the back item cannot be used during the reload.
								this.mainStackLayOut.Children.Clear ();
								this.ToolbarItems.Clear ();
								ActivityIndicator activityMessage=new ActivityIndicator{ Color = Color.White, IsEnabled = true };
								Label labelMessage=new Label();
								if (App.__DeviceOSGlobal == "Android") {
									labelMessage.TextColor = Color.White;
								}
								labelMessage.Text = "Regisview.Actualizando la Información de los especiales...";
								activityMessage.VerticalOptions=LayoutOptions.Center;
								activityMessage.HorizontalOptions=LayoutOptions.Center;
								this.mainStackLayOut.Children.Add (labelMessage);
								this.mainStackLayOut.Children.Add (activityMessage);
								activityMessage.IsVisible=true;
								activityMessage.IsRunning=true;
								activityMessage.IsEnabled=true;
								// Both lists are materialized with ToList before the loops delete
								// rows, so deletion does not change a sequence still being
								// enumerated.
								var dboffers=App.Database.GetItemsOfferLite().ToList();
								var dbitems=App.Database.GetItemsLite().ToList();
								foreach(var oitem in dboffers)
								{
									App.Database.DeleteItemOffer(oitem.ID);
								}
								foreach(var oitem in dbitems)
								{
									App.Database.DeleteItemLite(oitem.ID);
								}
								// Reloads data only after both local caches are emptied, so no old
								// offers or items remain.
								await App.LoadData();
								activityMessage.IsRunning=false;
								activityMessage.IsVisible=false;
								activityMessage.IsEnabled=false;
								var ValriNixPage = new ValriNixMainPage();
								var FavoritosPage= new Favoritos();
								var ScanPage = new Scan ();
								var SettingsTab = new SettingsPage ();
								// The four tabs appear in this order. The page is stored in
								// App.myTabbedPage and pushed modally, and then this page is
								// popped from the regular stack.
								var tabbedPage = new TabbedPage
								{
                    				Children = {
										ValriNixPage,
										FavoritosPage,
										ScanPage,
										SettingsTab
									}
								};
								App.myTabbedPage=tabbedPage;
								await Navigation.PushModalAsync(App.myTabbedPage);
								await Navigation.PopAsync();
							}
							// Reached after both the invalid-email branch and the success branch,
							// restoring the button and spinner.
							this.activity.IsVisible=false;
							this.activity.IsRunning=false;
							this.activity.IsEnabled=false;
							this.btnRegister.IsEnabled=true;
						}
					}
					else
					{
						this.activity.IsVisible=false;
						this.activity.IsRunning=false;
						this.activity.IsEnabled=false;
						this.btnRegister.IsEnabled=true;
						await DisplayAlert("Usuario","La contraseña y la confirmacion no son iguales, por favor revisalas","Aceptar");
					}
				}
				catch(Exception)
				{
					this.activity.IsVisible=false;
					this.activity.IsRunning=false;
					this.activity.IsEnabled=false;
					this.btnRegister.IsEnabled=true;
					await DisplayAlert("Registro De Usuarios","Error al registrar usuario","Aceptar");
				}
			};

			this.mainStackLayOut.Children.Add (this.txtUsr);
			this.mainStackLayOut.Children.Add (this.txtPwd);
			this.mainStackLayOut.Children.Add (this.txtPwd1);

			// Each row pairs a label with its control horizontally. The order of these Add calls
			// sets the on-screen order.
			this.GenderStackB.Children.Add (lblBirthDate);
			this.GenderStackB.Children.Add (dp);
			this.GenderStack.Children.Add (GenderStackB);
			this.GenderStackM.Children.Add (lblMale);
			this.GenderStackM.Children.Add (swMale);
			this.GenderStack.Children.Add (GenderStackM);
			this.GenderStackF.Children.Add (lblFemale);
			this.GenderStackF.Children.Add (swFemale);
			this.GenderStack.Children.Add (GenderStackF);
			this.GenderStackN.Children.Add (lblOther);
			this.GenderStackN.Children.Add (swOther);
			this.GenderStack.Children.Add (GenderStackN);
			this.mainStackLayOut.Children.Add (this.GenderStack);
			this.mainStackLayOut.Children.Add (this.activity);
			this.mainStackLayOut.Children.Add (this.btnRegister);

			// Device.OnPlatform takes iOS, Android and WinPhone values in that order, so only iOS
			// gets the 20-unit top inset.
			this.Padding = new Thickness (1, Device.OnPlatform (20, 0, 0), 1, 1);
			//Comenzamos
			this.Content = this.mainStackLayOut;
		}
					

		protected override void OnAppearing()
		{
			base.OnAppearing ();
			// App.CloseApp is false while this page is visible and set back to true when it
			// disappears.
			App.CloseApp = false;		
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing ();
			App.CloseApp = true;
		}
		private static double ToRad(double num)
		{
			return num * Math.PI / 180.0;
		}

		/// <summary>
		/// Spherical law of cosines with a 6371 km radius, so it differs slightly from
		/// GeoCodeCalc's 6367 km. Example: (0,0) to (0,1) gives acos(cos 1°) = 0.0174533 rad, and
		/// 0.0174533 × 6371 ≈ 111.19 km, against 111.12 km from CalcDistance in kilometers.
		/// </summary>
		public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
		{
			//convert to radians
			lat1 = (ToRad(lat1));
			lon1 = (ToRad(lon1));
			lat2 = (ToRad(lat2));
			lon2 = (ToRad(lon2));

			//CAL
			double distance = (Math.Acos(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1)) * (6371));

			return distance;
		}
	}
}
