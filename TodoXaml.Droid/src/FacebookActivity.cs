using System;
using Android.App;
using Android.OS;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;

namespace TodoXaml
{
    /// <summary>
    /// Signs in with Facebook and hands the user's id and profile to Activity1, whose OnResume
    /// finishes the sign-in once this activity is gone.
    /// </summary>
    [Activity(Label = "Facebook")]
    public class FacebookActivity : Activity
    {
        protected override async void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            FacebookSdk.SdkInitialize(this);
            try
            {
                var result = await LoginManager.Instance.LogInAsync(this, new[] { "public_profile", "email" });
                App.FbId = result.AccessToken.UserId;
                App.FbJson = result.ProfileJson;
                SetResult(Result.Ok, null);
            }
            catch (OperationCanceledException)
            {
                SetResult(Result.Canceled, null);
            }
            Finish();
        }
    }
}
