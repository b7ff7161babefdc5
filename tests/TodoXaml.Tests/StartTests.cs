/*
 * Tests the app start through the AppTest helpers. Start launches the app with or without a saved
 * login, and Phone.Get, Phone.Run and Phone.Screen reach the pages on the app's thread. The checks
 * cover the page shown first, the logged login row, the no-network alert and retry, and an alert
 * for a failed start.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace TodoXaml.Tests
{
    /// <summary>
    /// The start: Activity1 as the host launches it, with and without a saved login.
    /// </summary>
    public class StartTests : AppTest
    {
        [Fact]
        public void WithoutASavedLoginTheSignInPageShows()
        {
            // With no saved login, the navigation root's current page is the sign-in page.
            Start();
            var page = Phone.Get(() => Application.Current.MainPage);
            Assert.IsType<LoginAuth0>(Assert.IsType<NavigationPage>(page).CurrentPage);
            Assert.Contains("== LoginAuth0 ==", Phone.Screen());
        }

        [Fact]
        public void ASavedLoginIsLoggedAndLoadsTheOffers()
        {
            Start(signedIn: true);
            // Single fails if the start logged no row or more than one row to UserLog.
            var login = Table("UserLog").Single();
            Assert.Equal(new[] { "user-ana", "LOGIN", "Android" }, new[] { (string)login["UserId"], (string)login["LogType"], (string)login["Device"] });

            var loading = Phone.Get(() => ((NavigationPage)Application.Current.MainPage).CurrentPage);
            Assert.IsType<LoadingView>(loading);
            // The loading view's status text is the first Label inside its StackLayout content.
            Assert.Contains("Actualizando la Información de los especiales...", Phone.Get(() => ((StackLayout)((LoadingView)loading).Content).Children.OfType<Label>().First().Text));
            Assert.Contains("tabs: [ValriNixMainPage] | Favoritos | Scan | SettingsPage", Phone.Screen());
        }

        [Fact]
        public void WithoutNetworkTheLoadingPageSaysSo()
        {
            Set("TODOXAML_NETWORK", "off");
            Start(signedIn: true);
            Assert.Contains("Conexion / Sin Conexion A Internet [Aceptar]", Alerts);
            Assert.Contains("== LoadingView ==", Phone.Screen());

            // Back online, the page's next appearance starts the app.
            Set("TODOXAML_NETWORK", null);
            // Sending Disappearing and then Appearing on the app's thread acts like the page being
            // hidden and shown again, which retries the start.
            Phone.Run(() =>
            {
                var loading = (IPageController)((NavigationPage)Application.Current.MainPage).CurrentPage;
                loading.SendDisappearing();
                loading.SendAppearing();
            });
            Assert.Contains("tabs: [ValriNixMainPage] | Favoritos | Scan | SettingsPage", Phone.Screen());
        }

        [Fact]
        public void WithoutAVersionRowTheAppStartsAndAnyOtherStartFailureIsShown()
        {
            // An empty JArray leaves AppVersion with no rows, and the start must still reach the
            // tabs.
            WriteTable("AppVersion", new JArray());
            Start(signedIn: true);
            Assert.Contains("tabs: [ValriNixMainPage] | Favoritos | Scan | SettingsPage", Phone.Screen());

            // With the table broken, the restart fails; its alert starts with "INICIO / " and the
            // loading page stays.
            BreakTable("AppVersion");
            Phone.Start();
            Assert.StartsWith("INICIO / ", Alerts);
            Assert.Contains("== LoadingView ==", Phone.Screen());
        }
    }
}
