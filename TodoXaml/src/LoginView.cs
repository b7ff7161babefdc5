/*
 * Builds the login screen in code and runs its three entry paths: username and password login
 * through a "getuser" API call, Facebook login through the IMobileClient service, and a password
 * reminder sent by IEmailService when the forgot-password label is tapped. Both login paths end
 * the same way. They store the user in App and in the local database, delete the cached OfferLite
 * and ItemLite rows, await App.LoadData, then show a four-tab page modally and pop this page. The
 * constructor creates the controls and wires every handler, and the handlers read those controls.
 * GeoCodeCalc and GetDistance are separate static helpers that compute the distance between two
 * latitude/longitude points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;

namespace TodoXaml
{
    /// <summary>
    /// Login page whose whole layout and behaviour are set up in the constructor; the handlers swap
    /// mainStackLayOut's children for a loading view once a login succeeds.
    /// </summary>
    public class LoginView : ContentPage
    {
        /// <summary>
        /// Haversine distance helpers that take angles in degrees and return a distance in miles or
        /// kilometers, depending on GeoCodeCalcMeasurement.
        /// </summary>
        public static class GeoCodeCalc
        {
            public static double ToRadian(double val)
            {
                // Degrees to radians, for example 180 becomes π and 90 becomes π/2.
                return (Math.PI / 180) * val;
            }

            public static double DiffRadian(double val1, double val2)
            {
                // Signed difference in radians, second argument minus first, so DiffRadian(10, 0)
                // is negative; callers only square its sine, so the sign does not matter there.
                return ToRadian(val2) - ToRadian(val1);
            }

            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
            {
                // Defaults to miles.
                return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
            }

            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
            {
                // Only Kilometers selects the kilometer radius; Miles and any other enum value
                // fall back to the mile radius.
                double radius = m == GeoCodeCalcMeasurement.Kilometers ? EarthRadiusInKilometers : EarthRadiusInMiles;
                // Haversine formula: a = sin²(Δlat/2) + cos(lat1)·cos(lat2)·sin²(Δlng/2), distance
                // = 2·R·asin(√a). Math.Min clamps √a to 1, because rounding could push it slightly
                // above 1 and Math.Asin would then return NaN. Example: (0,0) to (0,1) gives √a ≈
                // 0.0087265, asin ≈ 0.0087266, times 2 times 3956 ≈ 69.05 miles.
                return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
            }

            public const double EarthRadiusInMiles = 3956.0;
            public const double EarthRadiusInKilometers = 6367.0;
        }

        /// <summary>
        /// Unit selector for CalcDistance; Miles is 0 and is therefore the enum's default value.
        /// </summary>
        public enum GeoCodeCalcMeasurement : int
        {
            Miles = 0,
            Kilometers = 1
        }


        Image imgIcon;

        Entry txtUsr;
        Entry txtPwd;
        Button btnLogin;
        FacebookLoginButton btnLoginOther;
        Label lblForgotPwd;
        Label lblor;
        Button btnRegister;

        /// <summary>
        /// Root layout that is set as the page content; both login handlers clear it to show a
        /// loading label and spinner.
        /// </summary>
        public StackLayout mainStackLayOut;

        public ActivityIndicator loadingActivity;

        public Label loadingLabel;


        private IEmailService EmailService;

        public LoginView()
        {
            // Publishes this instance through the static App.logview so other code can reach the
            // page.
            App.logview = this;

            imgIcon = new Image
            {
                Source = ImageSource.FromFile("logoapp.png")
            };

            txtUsr = new Entry { Placeholder = "Username" };

            txtPwd = new Entry { Placeholder = "Password", IsPassword = true };

            btnLogin = new Button
            {
                Text = "Login",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("77D065"), //Verde
            };
            


            btnLoginOther = new FacebookLoginButton { Text = "Login Facebook" };
            
            lblForgotPwd = new Label { Text = "Olvido su Contraseña", HorizontalTextAlignment = TextAlignment.Center };
            lblor = new Label { Text = "o", HorizontalTextAlignment = TextAlignment.Center };
            btnRegister = new Button
            {
                Text = "Registrarse",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("77D065"), //Verde
                
            };

            mainStackLayOut = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(50, 2),
                Spacing = 10
            };

            // Captures the scheduler of the synchronization context that is current while the
            // constructor runs.
            scheduler = TaskScheduler.FromCurrentSynchronizationContext();


            loadingActivity = new ActivityIndicator { Color = Color.White, IsEnabled = true };
            loadingLabel = new Label { };

            activity = new ActivityIndicator { Color = Color.White, IsEnabled = true };
            lblLoading = new Label { };


            // Password login is wired through a named method. The forgot-password and Facebook
            // actions are attached further down as tap gestures.
            btnLogin.Clicked += btnLoginClick;

            EmailService = DependencyService.Get<IEmailService>();

            // Android-only styling: a colored background and white label text.
            if (Device.OS == TargetPlatform.Android)
            {
              
                this.mainStackLayOut.BackgroundColor = Color.FromRgb(160, 188, 199);

                lblForgotPwd.TextColor = Color.White;
                lblor.TextColor = Color.White;
                
            }

            // Callback stored on App for a Facebook sign-in that finishes elsewhere; it pushes a
            // LoadingView onto this page's navigation stack and does not use the token.
            App.PostSuccessFacebookAction = async (string token) =>
            {
                // Llego form Faceboook
                await this.Navigation.PushAsync(new LoadingView());

            };

            // Wraps the registration page in its own NavigationPage before pushing it modally, so
            // it has a navigation stack of its own; the push is not awaited.
            btnRegister.Clicked += (object sender, EventArgs e) =>
            {
                RegisView regisView = new RegisView();

                var navigationPage = new NavigationPage(regisView);

                this.Navigation.PushModalAsync(navigationPage);

            };

            var tapGesture = new TapGestureRecognizer();
            // Forgot-password flow: it checks the email format, looks up the user, rejects
            // Facebook-created accounts, loads the Params rows and asks the email service to send
            // the reminder. Every failure shows an alert and returns early.
            tapGesture.Tapped += async (object sender, EventArgs e) =>
            {
                string status = string.Empty;

                if (txtUsr.Text == null)
                {
                    // Regex.IsMatch throws on a null input, so an empty entry is turned into ""
                    // and then fails the pattern below.
                    txtUsr.Text = string.Empty;
                }
                bool status2=System.Text.RegularExpressions.Regex.IsMatch(txtUsr.Text, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                if (!status2)
                {
                    await this.DisplayAlert("Correo Electronico", "Usuario no es un correo electronico valido", "Aceptar");
                    return;

                }

                List<UserTbl> usuario = new List<UserTbl>();  //Carga el nombrer
                try
                {
                    // Exact match on UserName; the username entry holds the email address.
                    usuario = await App.ClientManager.GetTable<UserTbl>().Where(a => a.UserName == this.txtUsr.Text).ToListAsync();
                }
                catch (Exception)
                {
                    await this.DisplayAlert("Email", "Sucedio un error al intentar enviar el correo, reintenta mas tarde por favor", "Aceptar");
                    return;
                }

                if (usuario.Count == 0)
                {
                    // El usuario no Exisre
                    await this.DisplayAlert("Correo Electronico", "Usuario no esta registrado en ShopSaver", "Aceptar");

                    return;
                }

                // "NOPWD" is the Password value the Facebook flow writes for accounts it creates,
                // so such users have no password to send.
                if(usuario.First().Password== "NOPWD")
                {
                    // El usuario proviene de FB
                    await this.DisplayAlert("Correo Electronico", "Usuario se registro en ShopSaver usando FaceBook, por favor use el boton de autenticacion por Facebook ", "Aceptar");

                    return;
                }


                List<Params> par;
                try
                {
                    par = await App.ClientManager.GetTable<Params>().ToListAsync();
                }
                catch (Exception)
                {
                    await this.DisplayAlert("Email", "Sucedio un error al intentar enviar el correo, reintenta mas tarde por favor", "Aceptar");
                    return;
                }


                // Passes the username, the first matching user's Password and all Params rows.
                // Only the exact string "OK" counts as success; any other return value shows the
                // error alert.
                status = this.EmailService.CreateTestMessage3(this.txtUsr.Text, usuario.First().Password,par);

                if (status == "OK")
                {
                    await this.DisplayAlert("Email", "Se envio un email con el recordatorio de contraseña", "Aceptar");
                }
                else
                {
                    await this.DisplayAlert("Email", "Sucedio un error al intentar enviar el correo, reintenta mas tarde por favor", "Aceptar");

                }

            };

            var facebookTapGesture = new TapGestureRecognizer();
            // Facebook login flow: authorize, show a loading view, resolve or create the UserTbl
            // row, log the login, cache the auth info, reload data and open the tabbed page.
            facebookTapGesture.Tapped += async (object sender, EventArgs e) =>
            {
                MobileServiceAuthenticationProvider provider = MobileServiceAuthenticationProvider.Facebook;

                try
                {
                    // Get the authentication result and save it.
                    this.user = await DependencyService.Get<IMobileClient>().Authorize(provider);


                    // From here on the original login controls are removed from the layout, so a
                    // later failure leaves only the loading view on this page.
                    this.mainStackLayOut.Children.Clear();
                    // This local shadows the loadingActivity field, so the spinner shown and later
                    // stopped is this new instance, not the field.
                    ActivityIndicator loadingActivity = new ActivityIndicator { Color = Color.White, IsEnabled = true };

                    Label loadingLabel = new Label { };

                    if (App.__DeviceOSGlobal == "Android")
                    {
                        loadingLabel.TextColor = Color.White;
                    }
                    loadingLabel.Text = "Loginview.197.Actualizando la Información de los especiales...";
                    loadingLabel.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    loadingActivity.VerticalOptions = LayoutOptions.Center;
                    loadingActivity.HorizontalOptions = LayoutOptions.Center;

                    this.mainStackLayOut.Children.Add(loadingLabel);
                    this.mainStackLayOut.Children.Add(loadingActivity);

                    loadingActivity.IsVisible = true;
                    loadingActivity.IsRunning = true;
                    loadingActivity.IsEnabled = true;

                    string facebookId = user.UserId;
                    // Keeps the text after the first ':'. For "x:123" IndexOf gives 1 and the id
                    // becomes "123"; with no colon IndexOf gives -1, the start index is 0 and the
                    // whole string is kept.
                    facebookId = facebookId.Substring(facebookId.IndexOf(':') + 1);

                    UserLogInfo usrlog = new UserLogInfo();
                    usrlog.UserName = string.Empty;
                    usrlog.ClientId = facebookId;
                    usrlog.LogStr = string.Empty;

                    try
                    {
                        // Records the login attempt keyed by the Facebook id; a failure here is
                        // ignored and the login continues.
                        await App.ClientManager.GetTable<UserLogInfo>().InsertAsync(usrlog);
                    } catch(Exception)
                    {
                    }


                    string deviceid = string.Empty;

                    // Maps the platform to the string stored in UserTbl.Device and UserLog.Device.
                    if (Device.OS == TargetPlatform.iOS)
                    {
                        deviceid = "iOS";
                    }
                    else if (Device.OS == TargetPlatform.Android)
                    {
                        deviceid = "Android";
                    }
                    else if (Device.OS == TargetPlatform.WinPhone)
                    {
                        deviceid = "WinPhone";
                    }
                    else
                    {
                        deviceid = "Other";
                    }

                    // Gets a position first when none has been obtained, so App.Latitude and
                    // App.Longitude are set before a new user row copies them.
                    if (App.PositionStatus == string.Empty)
                    {
                        await App.GetPosition();
                    }



                    List<UserTbl> usuario = new List<UserTbl>();  //Carga el nombrer
                    // Facebook users are stored with the Facebook id as UserName, so this lookup
                    // finds earlier Facebook sign-ins.
                    usuario = await App.ClientManager.GetTable<UserTbl>().Where(x => x.UserName == facebookId).ToListAsync();


                    if (usuario.Count == 0) //Usuario no fue encontrado
                    {
                        UserTbl newuser = new UserTbl();
                        newuser.UserName = facebookId;

                        // Marks the account as Facebook-created; the forgot-password flow checks
                        // for this value.
                        newuser.Password = "NOPWD";
                        newuser.Device = deviceid;

                        newuser.Latitude = App.Latitude;
                        newuser.Longitude = App.Longitude;


                        try
                        {
                            await App.ClientManager.GetTable<UserTbl>().InsertAsync(newuser);
                            // The new row is added to the list only after the insert succeeds, so
                            // usuario.First() below refers to it.
                            usuario.Add(newuser);
                        }
                        catch (Exception ex)
                        {
                            await DisplayAlert("Registro De Usuarios", ex.Message, "Aceptar");

                        }

                    }


                    // mete registro de log 

                    await App.ClientManager.GetTable<UserLog>().InsertAsync(new UserLog { UserId = usuario.First().id, LogType = "LOGIN", LogStr = App.LoginInfo, Device = deviceid });

                    App.UserLoggedManager = usuario.First();

                    AuthInfo authInfo = new AuthInfo();
                    authInfo.UserName = usuario.First().UserName;
                    authInfo.UserId = usuario.First().id;

                    // Saves the user name and id locally through App.Database.
                    App.Database.SaveItem(authInfo);


                    App.UserIdManager = usuario.First().id;

                    List<OfferLite> dboffers = App.Database.GetItemsOfferLite().ToList();
                    List<ItemLite> dbitems = App.Database.GetItemsLite().ToList();

                    // Deletes every cached offer and item row one by one before App.LoadData runs.
                    foreach (var item in dboffers)
                    {
                        App.Database.DeleteItemOffer(item.ID);
                    }

                    foreach (var item in dbitems)
                    {
                        App.Database.DeleteItemLite(item.ID);
                    }

                    await App.LoadData();





                    ValriNixMainPage valriNixMainPage = new ValriNixMainPage();

                    Favoritos favoritos = new Favoritos();
                    Scan scan = new Scan();
                    SettingsPage settingsPage = new SettingsPage();

                    // Tab order is main page, favorites, scan, settings.
                    TabbedPage page = new TabbedPage();

                    page.Children.Add(valriNixMainPage);
                    page.Children.Add(favoritos);
                    page.Children.Add(scan);
                    page.Children.Add(settingsPage);


                    App.myTabbedPage = page;

                    // Shows the tabs modally, then pops this login page off the navigation stack
                    // underneath them.
                    await this.Navigation.PushModalAsync(App.myTabbedPage);

                    loadingActivity.IsVisible = false;
                    loadingActivity.IsRunning = false;
                    loadingActivity.IsEnabled = false;

                    await this.Navigation.PopAsync();

                    // Logs the mobile client out after the tabs are shown.
                    DependencyService.Get<IMobileClient>().Logout();



                }
                catch (System.InvalidOperationException ex)
                {
                    // The cancellation message is matched by substring; the branch is empty, so
                    // cancelling ends the flow without an alert.
                    if (ex.Message.Contains("Autentication was cancelled by the user"))
                    {  //Si es una cancelación
                    }
                }
                catch (System.Exception)
                {
                    // A new ContentPage is created only to show the "Sin Conexion" alert for any
                    // other exception.
                    ContentPage conpag = new ContentPage();
 

                    await conpag.DisplayAlert("Error", "Sin Conexion", "OK", null);
                }
            };


            // The Facebook button reacts to a tap gesture, not to a Clicked handler.
            btnLoginOther.GestureRecognizers.Add(facebookTapGesture);
            lblForgotPwd.GestureRecognizers.Add(tapGesture);


            // Layout order from top to bottom: logo, username, password, login, Facebook login,
            // forgot password, "o", register.
            mainStackLayOut.Children.Add(this.imgIcon);
            mainStackLayOut.Children.Add(this.txtUsr);
            mainStackLayOut.Children.Add(this.txtPwd);
            mainStackLayOut.Children.Add(btnLogin);
            mainStackLayOut.Children.Add(btnLoginOther);
            mainStackLayOut.Children.Add(this.lblForgotPwd);
            mainStackLayOut.Children.Add(this.lblor);
            mainStackLayOut.Children.Add(this.btnRegister);

            // Top padding is 20 on iOS and 0 on Android and WinPhone, in OnPlatform's argument
            // order.
            this.Padding = new Thickness(1, Device.OnPlatform<int>(20, 0, 0), 1, 1);
            this.Content = mainStackLayOut;
        }

        /// <summary>
        /// Password login: it posts the credentials to the "getuser" API and treats a non-empty
        /// result list as success. Its post-login steps mirror the Facebook flow without the log
        /// entries.
        /// </summary>
        async void btnLoginClick(object sender, EventArgs e)
        {
            List<UserTbl> usuario = new List<UserTbl>();

            AuthInfo authInfo;
            Exception mye = null;

            try
            {
                // The user and password go in the request's body, not in its address.
                usuario = await App.ClientManager.InvokeApiAsync<Dictionary<string, string>, List<UserTbl>>("getuser", new Dictionary<string, string> { { "username", this.txtUsr.Text ?? string.Empty }, { "password", this.txtPwd.Text ?? string.Empty } }, System.Net.Http.HttpMethod.Post, null);
            }
            catch (Exception caught)
            {
                // Any API failure shows the exception message and stops, leaving the form as it
                // was.
                await DisplayAlert("Login", caught.Message, "Aceptar");
                return;
            }


            if (usuario.Count > 0)
            {
                // Only the first returned user is used when the API returns several.
                App.UserLoggedManager = usuario.First();

                authInfo = new AuthInfo();
                authInfo.UserName = usuario.First().UserName;
                authInfo.UserId = usuario.First().id;


                try
                {
                    // A local save failure is captured and shown, but the login still continues.
                    App.Database.SaveItem(authInfo);
                }
                catch (Exception caught)
                {
                    mye = caught;
                }

                if (mye != null)
                {
                    await DisplayAlert(string.Empty, mye.Message, string.Empty);
                }

                App.UserIdManager = usuario.First().id;




                // As in the Facebook flow, these spinner and label locals shadow the public fields
                // of the same names.
                this.mainStackLayOut.Children.Clear();
                ActivityIndicator loadingActivity = new ActivityIndicator { Color = Color.White, IsEnabled = true };

                Label loadingLabel = new Label { };
                               
                if (App.__DeviceOSGlobal == "Android")
                {
                    loadingLabel.TextColor = Color.White;
                }
                loadingLabel.Text = "LoginView.441.Actualizando la Información de los especiales...";
                loadingActivity.VerticalOptions = LayoutOptions.Center;
                loadingActivity.HorizontalOptions = LayoutOptions.Center;

                this.mainStackLayOut.Children.Add(loadingLabel);
                this.mainStackLayOut.Children.Add(loadingActivity);

                loadingActivity.IsVisible = true;
                loadingActivity.IsRunning = true;
                loadingActivity.IsEnabled = true;

                List<OfferLite> dboffers = App.Database.GetItemsOfferLite().ToList();
                List<ItemLite> dbitems = App.Database.GetItemsLite().ToList();

                foreach (var item in dboffers)
                {
                    App.Database.DeleteItemOffer(item.ID);
                }

                foreach (var item in dbitems)
                {
                    App.Database.DeleteItemLite(item.ID);
                }

                await App.LoadData();

                // The spinner stops here, before the tabs are built, whereas the Facebook flow
                // stops it after the push.
                loadingActivity.IsRunning = false;
                loadingActivity.IsVisible = false;
                loadingActivity.IsEnabled = false;


                ValriNixMainPage valriNixMainPage = new ValriNixMainPage();

                Favoritos favoritos = new Favoritos();
                Scan scan = new Scan();
                SettingsPage settingsPage = new SettingsPage();

                TabbedPage page = new TabbedPage();

                page.Children.Add(valriNixMainPage);
                page.Children.Add(favoritos);
                page.Children.Add(scan);
                page.Children.Add(settingsPage);




                App.myTabbedPage = page;

                await this.Navigation.PushModalAsync(App.myTabbedPage);
                // Pops this page after the modal push, leaving the tabs on top.
                await this.Navigation.PopAsync();

            }
            else
            {
                // An empty result list means no match for the given username and password.
                await this.DisplayAlert("Login", "Usuario o Contraseña errado", "Aceptar");
            }


        }

        /// <summary>
        /// Degrees to radians for GetDistance.
        /// </summary>
        static double ToRad(double num)
        {
            return num * Math.PI / 180;
        }

        /// <summary>
        /// Spherical law of cosines: the central angle is acos(sin φ1·sin φ2 + cos φ1·cos φ2·cos
        /// Δλ), multiplied by 6371. Identical points give acos(1) = 0.
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            lat1 = ToRad(lat1);
            lon1 = ToRad(lon1);
            lat2 = ToRad(lat2);
            lon2 = ToRad(lon2);

            return Math.Acos(Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1)) * 6371;
        }

        ActivityIndicator activity;
        Label lblLoading;
        /// <summary>
        /// Assigned in the constructor from the synchronization context current at that moment.
        /// </summary>
        TaskScheduler scheduler;
        CancellationTokenSource cancelSource;

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }



        /// <summary>
        /// Result of the Facebook Authorize call; it is read only inside that handler.
        /// </summary>
        MobileServiceUser user;
    }
}
