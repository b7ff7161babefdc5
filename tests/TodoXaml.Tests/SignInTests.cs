/*
 * Checks each way of signing in: the Auth0 start, user and password, the password reminder mail,
 * Facebook by button and by tap gesture, registration, and the Auth0 redirect pages. Auth0 and
 * Facebook profiles are supplied as JSON through Set before the flow starts. The mail port is
 * moved with SetParam to a local SmtpResponder. Each test then judges the outcome by the UserTbl,
 * UserLog and UserLogInfo rows, by the saved logins from App.Database.GetItems, by the alerts, and
 * by whether the tab line in Tabs appears. Failing services are simulated with BreakTable and
 * BlockSaving, and tests also assert that these end in alerts rather than in Phone.Errors.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// Every way in: Auth0 (the start), user and password, the password reminder, Facebook,
    /// registration and the Auth0 redirect pages.
    /// </summary>
    public class SignInTests : AppTest
    {
        /// <summary>
        /// Screen line for the tab page with the first tab selected; finding it means the sign-in
        /// finished.
        /// </summary>
        const string Tabs = "tabs: [ValriNixMainPage] | Favoritos | Scan | SettingsPage";

        /// <summary>
        /// SingleOrDefault gives null when no row has that UserName and fails on duplicates; OfType
        /// skips entries that are not objects.
        /// </summary>
        JObject User(string userName) => Table("UserTbl").OfType<JObject>().SingleOrDefault(u => (string)u["UserName"] == userName);

        /// <summary>
        /// One "UserId UserName" string per saved login.
        /// </summary>
        string[] Logins() => Phone.Get(() => App.Database.GetItems().Select(a => a.UserId + " " + a.UserName).ToArray());

        // LoginView as a caller shows it (nothing in the app constructs it).
        void ShowLoginView()
        {
            Start();
            // LoginView is wrapped in a NavigationPage so its own pushes have a stack.
            Phone.Run(() => Application.Current.MainPage = new NavigationPage(new LoginView()));
        }

        void SetParam(string name, string value)
        {
            var rows = Table("Params");
            // Single requires exactly one Params row of that type.
            rows.Single(r => (string)r["ParamsTypeId"] == name)["ParamsValue"] = value;
            WriteTable("Params", rows);
        }

        // ---- Auth0 ----

        [Fact]
        public void Auth0SignInRegistersTheUserAndTheRecreatedActivityLoadsTheTabs()
        {
            // A profile with an email and a provider: Start must register the user with the
            // provider as Password, Gender "N" and today as BirthDate. It must also save one login
            // and one UserLog row, then show the tabs.
            Set("TODOXAML_AUTH0_PROFILE", "{\"email\":\"nuevo@tienda.example\",\"identities\":[{\"provider\":\"google-oauth2\"}]}");
            Start();
            var user = User("nuevo@tienda.example");
            Assert.Equal(new[] { "google-oauth2", "N", DateTime.Today.ToString("yyyy-MM-dd") },
                new[] { (string)user["Password"], (string)user["Gender"], ((DateTime)user["BirthDate"]).ToString("yyyy-MM-dd") });
            Assert.Equal(new[] { user["id"] + " nuevo@tienda.example" }, Logins());
            Assert.Equal((string)user["id"], (string)Table("UserLog").Single()["UserId"]);
            Assert.Contains(Tabs, Phone.Screen());
        }

        [Fact]
        public void Auth0SignInFindsAKnownEmailNamesAMissingProviderAndStaysWhenCancelled()
        {
            // With no profile the start stays on LoginAuth0 and saves nothing.
            Start();
            Assert.Contains("== LoginAuth0 ==", Phone.Screen());
            Assert.Empty(Logins());

            // A known email reuses the existing user: one login is saved and no row is added.
            Set("TODOXAML_AUTH0_PROFILE", "{\"email\":\"ana@tienda.example\"}");
            Phone.Start();
            Assert.Equal(new[] { "user-ana ana@tienda.example" }, Logins());
            Assert.Equal(2, Table("UserTbl").Count);

            // The saved login is removed so the next start signs in again. A profile with no
            // identities gives Password "NA".
            Phone.Run(() => App.Database.DeleteItem(App.Database.GetItems().Single().ID));
            Set("TODOXAML_AUTH0_PROFILE", "{\"email\":\"sin@tienda.example\"}");
            Phone.Start();
            Assert.Equal("NA", (string)User("sin@tienda.example")["Password"]);
            Assert.Contains(Tabs, Phone.Screen());
        }

        // LoginAuth0 as a caller shows it for otra@tienda.example, with this Auth0 profile.
        void ShowLoginAuth0(string profile)
        {
            Start();
            // The email and profile are set before LoginAuth0 is built, and the page is then
            // shown.
            Phone.Run(() =>
            {
                App.EmailAuth0 = "otra@tienda.example";
                App.userJson = JObject.Parse(profile);
                Application.Current.MainPage = new NavigationPage(new LoginAuth0());
            });
        }

        [Fact]
        public void LoginAuth0WithAnEmailRegistersItAndOpensTheTabs()
        {
            ShowLoginAuth0("{\"email\":\"otra@tienda.example\",\"identities\":[{\"provider\":\"auth0\"}]}");
            var user = User("otra@tienda.example");
            Assert.Equal(new[] { "auth0", "N" }, new[] { (string)user["Password"], (string)user["Gender"] });
            Assert.Equal(new[] { user["id"] + " otra@tienda.example" }, Logins());
            Assert.Contains(Tabs, Phone.Screen());
        }

        [Fact]
        public void LoginAuth0StaysWhenTheMemberCannotBeSavedOrLookedUp()
        {
            // A profile without an email cannot be registered: the test expects an alert, no saved
            // login, and the page stays.
            ShowLoginAuth0("{\"identities\":[{\"provider\":\"auth0\"}]}");
            Assert.StartsWith("Registro De Usuarios / ", Alerts);
            Assert.Empty(Logins());
            Assert.Contains("== LoginAuth0 ==", Phone.Screen());

            // With the user table broken, the lookup fails with a "Login / " alert and no
            // unhandled error.
            BreakTable("UserTbl");
            Phone.Run(() => Application.Current.MainPage = new NavigationPage(new LoginAuth0()));
            Assert.StartsWith("Login / ", Phone.Alerts.Last());
            Assert.Empty(Phone.Errors);
        }

        // ---- user and password ----

        [Fact]
        public void PasswordLoginSavesTheLoginClearsTheCachesAndOpensTheTabs()
        {
            ShowLoginView();
            Phone.Run(() =>
            {
                // Stale cache rows are stored before login; a successful login must clear both
                // caches.
                App.Database.SaveItemOffer(new OfferLite { oid = "vieja" });
                App.Database.SaveItemLite(new ItemLite { ItemId = "viejo" });
            });
            Phone.Type("Username", "ana@tienda.example");
            Phone.Type("Password", "secreto1");
            Phone.Tap("Login");
            Assert.Equal(new[] { "user-ana ana@tienda.example" }, Logins());
            Assert.DoesNotContain("vieja", Phone.Get(() => App.Database.GetItemsOfferLite().Select(o => o.oid).ToList()));
            Assert.DoesNotContain("viejo", Phone.Get(() => App.Database.GetItemsLite().Select(o => o.ItemId).ToList()));
            Assert.Contains(Tabs, Phone.Screen());
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            ShowLoginView();
            Phone.Type("Username", "ana@tienda.example");
            Phone.Type("Password", "otra");
            Phone.Tap("Login");
            Assert.Equal("Login / Usuario o Contraseña errado [Aceptar]", Alerts);
            Assert.Empty(Logins());
        }

        [Fact]
        public void WhenTheServiceFailsTheLoginAndTheReminderSaySo()
        {
            ShowLoginView();
            // With the user table broken, both the login and the reminder fail, giving two alerts
            // in this order.
            BreakTable("UserTbl");
            Phone.Type("Username", "ana@tienda.example");
            Phone.Type("Password", "secreto1");
            Phone.Tap("Login");
            Phone.Tap("Olvido su Contraseña");
            Assert.Equal(2, Phone.Alerts.Count);
            Assert.StartsWith("Login / ", Phone.Alerts[0]);
            Assert.Equal("Email / Sucedio un error al intentar enviar el correo, reintenta mas tarde por favor [Aceptar]", Phone.Alerts[1]);
            Assert.Empty(Phone.Errors);
            Assert.Empty(Logins());
        }

        // ---- the password reminder ----

        [Fact]
        public void TheForgottenPasswordIsMailedThroughTheServerInParams()
        {
            // The using declaration keeps the responder listening until the test ends.
            using var smtp = new SmtpResponder();
            SetParam("mail_port", smtp.Port.ToString());
            ShowLoginView();
            Phone.Type("Username", "ana@tienda.example");
            Phone.Tap("Olvido su Contraseña");
            Assert.Equal("Email / Se envio un email con el recordatorio de contraseña [Aceptar]", Alerts);
            var mail = Assert.Single(smtp.Messages);
            Assert.Contains("MAIL FROM:<no-reply@tienda.example>", mail);
            Assert.Contains("RCPT TO:<ana@tienda.example>", mail);
            // The body starts after the first blank line; it is joined without line breaks,
            // base64-decoded and read as UTF-8 text.
            var body = mail.Substring(mail.IndexOf("\n\n", StringComparison.Ordinal)).Replace("\n", "");
            Assert.Equal("Tu contraseña es: secreto1", System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(body)));
        }

        [Fact]
        public void TheReminderIsRefusedToBadUsersAndAFailedSendIsSaid()
        {
            var rows = Table("UserTbl");
            // A user whose Password is "NOPWD" must be refused the reminder with the Facebook
            // alert.
            rows.Add(new JObject { ["id"] = "user-redirect", ["UserName"] = "redirect@tienda.example", ["Password"] = "NOPWD" });
            WriteTable("UserTbl", rows);
            // The responder is disposed straight after its port is saved, so the later send fails.
            using (var closed = new SmtpResponder())
                SetParam("mail_port", closed.Port.ToString());
            ShowLoginView();
            // Four names in turn: not an email, unregistered, a "NOPWD" user, and a known user
            // whose send fails, giving four alerts in this order.
            foreach (var name in new[] { "ana", "nadie@tienda.example", "redirect@tienda.example", "ana@tienda.example" })
            {
                Phone.Type("Username", name);
                Phone.Tap("Olvido su Contraseña");
            }
            Assert.Equal(new[]
            {
                "Correo Electronico / Usuario no es un correo electronico valido [Aceptar]",
                "Correo Electronico / Usuario no esta registrado en ShopSaver [Aceptar]",
                "Correo Electronico / Usuario se registro en ShopSaver usando FaceBook, por favor use el boton de autenticacion por Facebook  [Aceptar]",
                "Email / Sucedio un error al intentar enviar el correo, reintenta mas tarde por favor [Aceptar]"
            }, Phone.Alerts);
        }

        // ---- Facebook ----

        const string Luis = "{\"id\":\"10150000000000777\",\"name\":\"Luis\",\"email\":\"luis@fb.example\"}";

        [Fact]
        public void TheFacebookButtonSignsInThroughFacebookActivity()
        {
            // A new Facebook user is stored with the Facebook id as UserName and "NOPWD" as
            // Password. The id is also kept as ClientId in UserLogInfo, and one LOGIN row holds
            // the profile JSON; no alerts appear.
            Set("TODOXAML_FACEBOOK_PROFILE", Luis);
            ShowLoginView();
            Phone.Tap("Login Facebook");
            var user = User("10150000000000777");
            Assert.Equal("NOPWD", (string)user["Password"]);
            Assert.Equal("10150000000000777", (string)Table("UserLogInfo").Single()["ClientId"]);
            var log = Table("UserLog").Single();
            Assert.Equal(new[] { (string)user["id"], "LOGIN", "Luis" }, new[] { (string)log["UserId"], (string)log["LogType"], (string)JObject.Parse((string)log["LogStr"])["name"] });
            Assert.Equal(new[] { user["id"] + " 10150000000000777" }, Logins());
            Assert.Contains(Tabs, Phone.Screen());
            Assert.Empty(Phone.Alerts);
        }

        [Fact]
        public void FacebookFindsAKnownUserAndACancelLeavesTheLoginPage()
        {
            ShowLoginView();
            // With no profile set the tap acts as a cancel: the button stays and nothing is
            // logged.
            Phone.Tap("Login Facebook");
            Assert.Contains("[Login Facebook]", Phone.Screen());
            Assert.Empty(Table("UserLogInfo"));

            // A known Facebook id signs in as the existing user without adding a row.
            Set("TODOXAML_FACEBOOK_PROFILE", "{\"id\":\"10150000000000001\",\"name\":\"Beto\"}");
            Phone.Tap("Login Facebook");
            Assert.Equal(new[] { "user-fb 10150000000000001" }, Logins());
            Assert.Equal(2, Table("UserTbl").Count);
        }

        [Fact]
        public void FacebookStopsAndSaysSoWhenTheUserCannotBeLookedUpOrSaved()
        {
            // A row the user lookup cannot read makes it fail; a known user is then not added again.
            var rows = Table("UserTbl");
            // A UserName that is an object makes the lookup fail, so sign-in stops with a "Login /
            // " alert and the count stays at three.
            rows.Add(new JObject { ["id"] = "user-raro", ["UserName"] = new JObject() });
            WriteTable("UserTbl", rows);
            Set("TODOXAML_FACEBOOK_PROFILE", "{\"id\":\"10150000000000001\",\"name\":\"Beto\"}");
            ShowLoginView();
            Phone.Tap("Login Facebook");
            Assert.StartsWith("Login / ", Alerts);
            Assert.Equal(3, Table("UserTbl").Count);

            // The service cannot store the new user.
            rows.RemoveAt(2);
            WriteTable("UserTbl", rows);
            BlockSaving("UserTbl");
            Set("TODOXAML_FACEBOOK_PROFILE", Luis);
            ShowLoginView();
            Phone.Tap("Login Facebook");
            Assert.StartsWith("Registro De Usuarios / ", Alerts);
            Assert.Empty(Phone.Errors);
            Assert.Empty(Logins());
        }

        [Fact]
        public void TheFacebookTapGestureSignsInThroughTheMobileClient()
        {
            Set("TODOXAML_FACEBOOK_PROFILE", Luis);
            ShowLoginView();
            Phone.Run(() =>
            {
                // The login view keeps exactly one FacebookLoginButton in mainStackLayOut, with
                // one tap recognizer; SendTapped fires it directly.
                var button = App.logview.mainStackLayOut.Children.OfType<FacebookLoginButton>().Single();
                button.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(button);
            });
            var user = User("10150000000000777");
            Assert.Equal("NOPWD", (string)user["Password"]);
            Assert.Equal((string)user["id"], (string)Table("UserLog").Single()["UserId"]);
            Assert.Equal(new[] { user["id"] + " 10150000000000777" }, Logins());
            Assert.Contains(Tabs, Phone.Screen());
        }

        // ---- registration ----

        void ShowRegisView()
        {
            ShowLoginView();
            // The registration form is reached from the login view.
            Phone.Tap("Registrarse");
        }

        void FillForm(string email, string password, string confirmation, string birthDate)
        {
            // Each entry is found by its placeholder.
            Phone.Type("email", email);
            Phone.Type("Password", password);
            Phone.Type("Confirm Password", confirmation);
            Phone.Type("F. Nacimiento", birthDate);
        }

        [Fact]
        public void RegisteringInsertsTheUserAndOpensTheTabs()
        {
            ShowRegisView();
            FillForm("nueva@tienda.example", "clave1", "clave1", "1995-03-20");
            // Tapping both gender options leaves the last one chosen, "F".
            Phone.Tap("Masculino");
            Phone.Tap("Femenino");
            Phone.Tap("Register");
            var user = User("nueva@tienda.example");
            Assert.Equal(new[] { "clave1", "F", "1995-03-20" }, new[] { (string)user["Password"], (string)user["Gender"], ((DateTime)user["BirthDate"]).ToString("yyyy-MM-dd") });
            // The new user's coordinates come from the device location.
            Assert.Equal(new[] { 19.4326, -99.1332 }, new[] { (double)user["Latitude"], (double)user["Longitude"] });
            Assert.Equal(new[] { user["id"] + " nueva@tienda.example" }, Logins());
            Assert.Contains(Tabs, Phone.Screen());
        }

        [Fact]
        public void EachCheckOfTheRegistrationFormGivesItsAlert()
        {
            ShowRegisView();
            // Trace: an email alone is incomplete, and today's birth date counts as missing too,
            // so both give the same alert. Then come a mismatched confirmation, an existing user,
            // a malformed email and, offline, no connection.
            Phone.Type("email", "nueva@tienda.example");
            Phone.Tap("Register");
            FillForm("nueva@tienda.example", "clave1", "clave1", DateTime.Today.ToString("yyyy-MM-dd"));
            Phone.Tap("Masculino");
            Phone.Tap("Register");
            FillForm("nueva@tienda.example", "clave1", "clave2", "1995-03-20");
            Phone.Tap("Register");
            FillForm("ana@tienda.example", "clave1", "clave1", "1995-03-20");
            Phone.Tap("Register");
            FillForm("nueva", "clave1", "clave1", "1995-03-20");
            Phone.Tap("Register");
            Set("TODOXAML_NETWORK", "off");
            Phone.Tap("Register");
            var missing = "Usuario / Completa la Información de email, contraseña, confirmacion de contraseña, fecha de nacimiento y genero, por favor revisa [Aceptar]";
            Assert.Equal(new[]
            {
                missing, missing,
                "Usuario / La contraseña y la confirmacion no son iguales, por favor revisalas [Aceptar]",
                "Usuario / Usuario Ya Existe En ValriNix [Aceptar]",
                "Correo Electronico / Correo electronico invalido [Aceptar]",
                "Conexion / Sin Conexion A Internet [Aceptar]"
            }, Phone.Alerts);
            // No row was added by any of the six refused attempts.
            Assert.Equal(2, Table("UserTbl").Count);
            Assert.Empty(Logins());
        }

        // ---- the Auth0 redirect pages ----

        [Fact]
        public void TheAuth0RedirectPageRegistersTheEmailLogsTheLoginAndLoads()
        {
            Start();
            // The email and log text are set before the redirect page is built.
            Phone.Run(() =>
            {
                App.EmailAuth0 = "redir@tienda.example";
                App.LoginInfo = "auth0 google";
                Application.Current.MainPage = App.GetMainPageAuth0();
            });
            var user = User("redir@tienda.example");
            Assert.Equal("NOPWD", (string)user["Password"]);
            // The first UserLog row is checked; its LogStr is the App.LoginInfo text.
            var log = Table("UserLog").First();
            Assert.Equal(new[] { (string)user["id"], "LOGIN", "auth0 google" }, new[] { (string)log["UserId"], (string)log["LogType"], (string)log["LogStr"] });
            Assert.Equal(new[] { user["id"] + " redir@tienda.example" }, Logins());
            Assert.Contains(Tabs, Phone.Screen());
            Assert.Empty(Phone.Alerts);
        }

        [Fact]
        public void LoginPageRedirectsAKnownEmailAndWithoutNetworkTheRedirectSaysSo()
        {
            Start();
            Phone.Run(() =>
            {
                App.EmailAuth0 = "ana@tienda.example";
                // LoginPage with a known email goes on to the tabs without adding a user.
                Application.Current.MainPage = new NavigationPage(new LoginPage());
            });
            Assert.Equal(new[] { "user-ana ana@tienda.example" }, Logins());
            Assert.Equal(2, Table("UserTbl").Count);
            Assert.Contains(Tabs, Phone.Screen());

            // Offline, the redirect page alerts and stays shown.
            Set("TODOXAML_NETWORK", "off");
            Phone.Run(() => Application.Current.MainPage = App.GetMainPageAuth0());
            Assert.Contains("Conexion / Sin Conexion A Internet [Aceptar]", Alerts);
            Assert.Contains("== RedirectLoginPageAuth0 ==", Phone.Screen());
        }

        [Fact]
        public void PagesPushLoginAuth0WhileNobodyIsSignedIn()
        {
            Start();
            // While App.EmailAuth0 is unset, both pages push LoginAuth0 modally.
            Phone.Run(() => Application.Current.MainPage = new BaseContentPage());
            Assert.Contains("== LoginAuth0 == (modal)", Phone.Screen());
            Phone.Run(() => Application.Current.MainPage = new ProfilePage());
            Assert.Contains("== LoginAuth0 == (modal)", Phone.Screen());
            // Once App.EmailAuth0 holds an address, ProfilePage shows itself instead.
            Phone.Run(() =>
            {
                App.EmailAuth0 = "ana@tienda.example";
                Application.Current.MainPage = new ProfilePage();
            });
            Assert.Contains("== ProfilePage ==", Phone.Screen());
        }
    }
}
