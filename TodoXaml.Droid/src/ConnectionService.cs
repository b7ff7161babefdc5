/*
 * Tells whether the device has a connected active network, registered for the DependencyService as
 * IConnectionService.
 */
using Android.Content;
using Android.Net;
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.ConnectionService))]
namespace TodoXaml
{
    public class ConnectionService : IConnectionService
    {
        public bool IsConnected()
        {
            var manager = (ConnectivityManager)Forms.Context.GetSystemService(Context.ConnectivityService);
            // No active network gives null, which counts as offline.
            return manager.ActiveNetworkInfo != null && manager.ActiveNetworkInfo.IsConnected;
        }
    }
}
