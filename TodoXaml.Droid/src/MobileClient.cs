/*
 * Hands sign-in and sign-out to the shared App.ClientManager, so the signed-in user lives on that
 * client; the login task is returned unawaited.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.MobileClient))]
namespace TodoXaml
{
    /// <summary>
    /// Signs in through the app's mobile service client.
    /// </summary>
    public class MobileClient : IMobileClient
    {
        public Task<MobileServiceUser> Authorize(MobileServiceAuthenticationProvider provider)
        {
            return App.ClientManager.LoginAsync(provider);
        }

        public void Logout()
        {
            App.ClientManager.Logout();
        }
    }
}
