/*
 * Holds two Android renderers for login. The button renderer saves the current Activity and
 * attaches one shared click listener, which opens FacebookActivity. The page renderer runs an
 * Auth0 login as soon as its element changes. ShowResult then looks up the user by email on the
 * mobile service and inserts a new UserTbl row if none is found. It then stores the user in
 * App-wide fields and the local database, and recreates the activity.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using Auth0.SDK;
using Microsoft.WindowsAzure.MobileServices;
using Android.Content;
using Newtonsoft.Json.Linq;
using System.Net.Http;

using Android.Runtime;
using Android.Views;

[assembly: ExportRenderer(typeof(TodoXaml.FacebookLoginButton), typeof(TodoXaml.FacebookLoginButtonRendererAndroid))]
[assembly: ExportRenderer(typeof(TodoXaml.LoginAuth0), typeof(TodoXaml.LoginAuth0Renderer))]

namespace TodoXaml
{
    using Android.App;
    using Android.OS;
    using Xamarin.Forms;

public class FacebookLoginButtonRendererAndroid: Xamarin.Forms.Platform.Android.ButtonRenderer
{
    /// <summary>
    /// Static so that the shared listener can reach the Activity, since it holds no renderer
    /// reference. Each element change overwrites it, so the latest renderer's context is used.
    /// </summary>
    static Activity _activity;

    public FacebookLoginButtonRendererAndroid()
    {
    }

    protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Button> e)
    {
        base.OnElementChanged(e);

        _activity = this.Context as Activity;
        if (Control != null)
        {
            var button = Control;
            button.SetOnClickListener(ButtonClickListener.Instance.Value);
        }
    }

    private class ButtonClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
    {
        /// <summary>
        /// Lazy creates the listener once, on first use; every button renderer attaches this same
        /// instance.
        /// </summary>
        public static readonly Lazy<ButtonClickListener> Instance = new Lazy<ButtonClickListener>(() => {
            return new FacebookLoginButtonRendererAndroid.ButtonClickListener();
        });

        public ButtonClickListener()
        {

        }

        public void OnClick(Android.Views.View v)
        {
            Intent intent = new Intent(_activity, typeof(TodoXaml.FacebookActivity));
            // Starts FacebookActivity with request code 0.
            _activity.StartActivityForResult(intent, 0);
        }



    }

}


public class LoginAuth0Renderer : Xamarin.Forms.Platform.Android.PageRenderer
{
    Auth0Client client = new Auth0Client("YOUR_AUTH0_DOMAIN", "YOUR_AUTH0_CLIENT_ID");
    Activity activity;
    protected async override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Page> e)
    {

        base.OnElementChanged(e);

        this.activity = this.Context as Activity;
        try
        {
            // Passes false, so no refresh token is requested.
            Auth0User user = await client.LoginAsync(this.activity, string.Empty, false);


            // ShowResult is async void and is not awaited, so exceptions it throws after its first
            // await are not caught by the handlers below.
            ShowResult(user);
        }
        catch (AggregateException ag)
        {

        }
        catch (Exception e2)
        {

        }
    }

    async void ShowResult(Auth0User user)
    {





        string AccessToken = user.IdToken;


        var JsonText = user.Profile.ToString();

        string RefreshToken = string.IsNullOrEmpty(user.RefreshToken) ? "Not requested. Use withRefreshToken: true when calling LoginAsync." : user.RefreshToken;

        App.EmailAuth0 = user.Profile["email"].ToString();
        App.userJson = user.Profile;
        string provider = string.Empty;
        try
        {
            // Takes the provider from the first identity; if that lookup throws for any reason,
            // "NA" is used. For new users it is stored as Password.
            provider = App.userJson["identities"][0]["provider"].ToString();
        }
        catch (Exception ex ) { provider = "NA"; }

        List<UserTbl> list = new List<UserTbl>(); UserTbl ut = new UserTbl();
        // The email is escaped so that characters such as + or & do not change the query string.
        list = await App.ClientManager.InvokeApiAsync<List<UserTbl>>("getuser?username=" + Uri.EscapeDataString(App.EmailAuth0) + "&password=NOPWDSEND", HttpMethod.Get, null);

        // When the lookup finds rows, the first one is used; otherwise a new record is filled in
        // and inserted.
        if (list.Count > 0)
        {
            ut = list[0];
        }
        else
        {
            var device = string.Empty;
            if (Device.OS == TargetPlatform.iOS)
            {
                device = "iOS";
            }
            else if (Device.OS == TargetPlatform.Android)
            {
                device = "Android";
            }
            else if (Device.OS == TargetPlatform.WinPhone)
            {
                device = "WinPhone";
            }
            else
            {
                device = "Other";
            }


            ut.UserName = App.userJson["email"].ToString();
            ut.Password = provider;
            ut.Device = device;
            // Gives today's date with the time dropped, by round-tripping through the short date
            // string of the current culture.
            ut.BirthDate = DateTime.Parse(DateTime.Now.ToString("d"));
            ut.Gender = "N";
            ut.Latitude = App.Latitude;
            ut.Longitude = App.Longitude;

            await App.ClientManager.GetTable<UserTbl>().InsertAsync(ut);
            List<OfferLite> OfferLiteList = new List<OfferLite>(); List<ItemLite> ItemLiteList = new List<ItemLite>();
            OfferLiteList = (App.Database.GetItemsOfferLite()).ToList();
            ItemLiteList = (App.Database.GetItemsLite()).ToList();
            OfferLiteList.RemoveAll(x => x.OfferUntil < DateTime.Today);

        }
        App.UserLoggedManager = ut;


        AuthInfo ai = new AuthInfo(); ai.UserName = ut.UserName; ai.UserId = ut.id;
        try
        {
            // Exceptions from the local save are swallowed, so the login goes on even if that save
            // fails.
            App.Database.SaveItem(ai);
        }
        catch (Exception ex ) { }


        App.UserIdManager = ut.id;
        
        var result = AccessToken.Remove(0, 20); result = result.Insert(0, "...");
        // Restarts the current activity once the App-wide user fields are set.
        activity.Recreate();

    }
}
}
