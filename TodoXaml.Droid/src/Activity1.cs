/*
 * Android launcher activity that starts the app and signs a Facebook user in against an Azure
 * Mobile Services backend. OnCreate builds one MobileServiceClient, wraps several of its typed
 * tables in manager objects, hands each to App through static setters, then loads the Forms app.
 * When OnResume finds a pending Facebook id in App.FbId, it looks the user up or registers them,
 * records the login, stores the user locally and swaps in a LoadingView. Notification intents
 * arrive through OnNewIntent and set App's banner fields before switching to the third tab.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Android;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Facebook;
using Xamarin.Facebook.Login;
using Xamarin.Facebook.Share;
using Xamarin.Facebook.Share.Model;
using Xamarin.Facebook.Share.Widget;

using Microsoft.WindowsAzure.MobileServices;

namespace TodoXaml
{
    /// <summary>
    /// SingleTop means a launch intent aimed at this activity while it is already on top goes to
    /// OnNewIntent instead of creating a second instance.
    /// </summary>
    [Activity(Label = "ValriNix", MainLauncher = true,
        ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait,
        LaunchMode = Android.Content.PM.LaunchMode.SingleTop)]
    public class Activity1 : FormsApplicationActivity
    {
     
        /// <summary>
        /// Each table is kept next to the manager that wraps it; the rest of this class reaches the
        /// backend through App, not through these fields.
        /// </summary>
        MobileServiceClient Client;
        IMobileServiceTable<TodoItem> todoTable;
        TodoItemManager todoItemManager;
        IMobileServiceTable<StoreChain> storeChainTable;
        StoreChainManager storeChainManager;
        IMobileServiceTable<Store> storeTable;
        StoreManager storeManager;
        IMobileServiceTable<Offer> offerTable;
        OfferManager offerManager;
        IMobileServiceTable<Brand> brandTable;
        BrandManager brandManager;
        IMobileServiceTable<Category> categoryTable;
        CategoryManager categoryManager;

        protected override void OnCreate(Bundle bundle)
        {
            
            
            base.OnCreate(bundle);
       
            // Subscribing before Forms starts means exceptions raised during start-up also reach
            // App.SaveError; Dispose removes the handler.
            AndroidEnvironment.UnhandledExceptionRaiser += MyApp_UnhandledExceptionHandler;

            // Forms must be initialised before Device or any page type below is used, and before
            // LoadApplication.
            Forms.Init(this, bundle);

  
            // Azure Mobile Services platform setup, done before the client is created.
            CurrentPlatform.Init();
       
            Client = new MobileServiceClient(Constants.Url, Constants.Key);
            App.SetClientManager(Client);

            storeChainTable = Client.GetTable<StoreChain>();
            storeChainManager = new StoreChainManager(storeChainTable);
            App.SetStoreChainManager(storeChainManager);

            storeTable = Client.GetTable<Store>();
            storeManager = new StoreManager(storeTable);
            App.SetStoreManager(storeManager);

            offerTable = Client.GetTable<Offer>();
            offerManager = new OfferManager(offerTable);
            App.SetOfferManager(offerManager);

            brandTable = Client.GetTable<Brand>();
            brandManager = new BrandManager(brandTable);
            App.SetBrandManager(brandManager);

            categoryTable = Client.GetTable<Category>();
            categoryManager = new CategoryManager(categoryTable);
            App.SetCategoryManager(categoryManager);

            // Unlike the managers above, this one is assigned straight to a property rather than
            // through a setter.
            App.NotificationManager = new NotificationManager(Client.GetTable<Notification>());



            // Size in density-independent units: a 1080x1920 pixel screen at density 3.0 gives
            // 360x640.
            App.ScreenSize = new Size(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density, 
                Resources.DisplayMetrics.HeightPixels / Resources.DisplayMetrics.Density);

            App.SetTextToSpeech(new Speech());  

            // Runs last, so every App setting above is in place before the Forms app is built.
            LoadApplication(new App());
            
        }

        protected override void OnStop()
        {
            base.OnStop();
            // Every lifecycle callback in this class sets BannerCount back to 2.
            App.BannerCount = 2;

        }

        protected override async void OnResume()
        {
            base.OnResume();

            App.BannerCount = 2;

            // An empty FbId means no sign-in is pending; it is cleared only after a successful
            // sign-in, so an early return leaves it set and the next resume runs the whole
            // sequence again.
            if (App.FbId == string.Empty)
                return;

            // The log view's stack is emptied and refilled with just the label and spinner while
            // the sign-in runs.
            App.logview.mainStackLayOut.Children.Clear();
            App.logview.loadingLabel.Text = "MainActivity.Actualizando la Información de los especiales...";
            App.logview.loadingLabel.FontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
            App.logview.loadingActivity.VerticalOptions = LayoutOptions.Center;
            App.logview.loadingActivity.HorizontalOptions = LayoutOptions.Center;
            App.logview.mainStackLayOut.Children.Add(App.logview.loadingLabel);
            App.logview.mainStackLayOut.Children.Add(App.logview.loadingActivity);
            App.logview.loadingActivity.IsVisible = true;
            App.logview.loadingActivity.IsRunning = true;

            String cuid = App.FbId;

            // Failures of this first log insert are swallowed so the sign-in continues.
            UserLogInfo item2 = new UserLogInfo();
            item2.UserName = string.Empty;
            item2.ClientId = cuid;
            item2.LogStr = string.Empty;
          
            try
            {
                await App.ClientManager.GetTable<UserLogInfo>().InsertAsync(item2);
            }
            catch (Exception)
            {
            }
      
            // Coordinates are zeroed here, so a user registered on this path is stored at 0,0.
            App.Latitude = 0.0;
            App.Longitude = 0.0;
        
            var result = new List<UserTbl>();

            try
            {
                  result = await App.ClientManager.InvokeApiAsync<List<UserTbl>>("getuser?username=" + cuid + "&password=" + "NOPWDSEND", HttpMethod.Get, null);
            }
            catch (Exception e)
            {
                // A failed lookup is not "no such user": the sign-in is tried again on the next resume.
                await App.logview.DisplayAlert("Login", e.Message, "Aceptar");
                return;
            }

            // An empty list means the id is unknown; the new user is added to result locally so
            // the code below can take First() on either path.
            if (result.Count == 0)
            {
                UserTbl item = new UserTbl();
                item.UserName = cuid;
                item.Password = "NOPWD";
                item.Device = App.__DeviceOSGlobal;
                item.Latitude = App.Latitude;
                item.Longitude = App.Longitude;

                try
                {
                    await App.ClientManager.GetTable<UserTbl>().InsertAsync(item);

                    result.Add(item);
                }
                catch (Exception e)
                {
                    await App.logview.DisplayAlert("Registro De Usuarios", e.Message, "Aceptar");
                    return;
                }
            }
       
            var table = App.ClientManager.GetTable<UserLog>();
            UserLog item1 = new UserLog();
            // result holds at least one user here: either the lookup returned some or the
            // registration added one.
            item1.UserId = result.First().id;
            item1.LogType = "LOGIN";
            // The raw Facebook JSON is kept as the login log text.
            item1.LogStr = App.FbJson;
            item1.Device = App.__DeviceOSGlobal;
            await table.InsertAsync(item1);

            App.UserLoggedManager = result.First();

            AuthInfo authInfo = new AuthInfo();

            authInfo.UserName = result.First().UserName;
            authInfo.UserId = result.First().id;

            // AuthInfo goes to the local database, not the backend.
            App.Database.SaveItem(authInfo);


            App.UserIdManager = result.First().id;
         
            App.logview.loadingActivity.IsVisible = false;
            App.logview.loadingActivity.IsRunning = false;
            App.logview.loadingActivity.IsEnabled = false;

            App.FbId = string.Empty;

           

            // Replaces the page tree, so navigation starts fresh from LoadingView.
            SetPage(new NavigationPage(new LoadingView()));

        }

        public override void OnBackPressed()
        {
            // Without tabs, CloseApp kills the process and otherwise the default back handling
            // runs.
            if (App.myTabbedPage == null)
            {
                if (App.CloseApp)
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
                else
                {
                    base.OnBackPressed();
                }
            }
            else
            {
                // With tabs and CloseApp set, back on the first tab kills the process and back on
                // any other tab returns to the first tab instead.
                if (App.CloseApp && App.myTabbedPage.CurrentPage == App.myTabbedPage.Children[0])
                {
                    Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
                }
                else if (App.CloseApp && App.myTabbedPage.CurrentPage != App.myTabbedPage.Children[0])
                {
                    App.myTabbedPage.CurrentPage = App.myTabbedPage.Children[0];
                }
                else if (!App.CloseApp)
                    base.OnBackPressed();
            }
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);

            App.BannerCount = 2;

            // "Data not available" marks a missing extra for each of the three keys read here.
            string s = intent.GetStringExtra("MyData") ?? "Data not available";

            if (s != "Data not available")
            {
                // A store matches when its name occurs anywhere in the extra's text; only the
                // first match's chain is used.
                IEnumerable<StoreLocation> query = from x in App.storeLocation
                                                   where s.Contains(x.StoreName)
                                                   select x;

                if (query.Count() >  0)
                {
                    App.BannerStoreChainId = query.First().StoreChainId;
                }

                // Before the tabs exist the offers page reads the chain when it first appears.
                if (App.myTabbedPage != null)
                    App.myTabbedPage.CurrentPage = App.myTabbedPage.Children[2];
            }

            s = intent.GetStringExtra("Action") ?? "Data not available";

            if (s != "Data not available")
            {
                string NotifId = string.Empty;
                string _action = string.Empty;

                // The extra is "action|notificationId"; for "open|42" the id looked up is "42".
                _action = s.Split('|')[0];
                NotifId = s.Split('|')[1];

                IEnumerable<Notification> query = from x in App.notifications
                                                  where x.id == NotifId
                                                  select x;

                // Empty chain or search values leave the earlier banner values unchanged.
                if (query.First().StoreChainId != string.Empty)
                {
                    App.BannerStoreChainId = query.First().StoreChainId;
                }

                if (query.First().NotifSearchStr != string.Empty)
                {
                    App.BannerSearchStr = query.First().NotifSearchStr;
                }

                // This path always switches to the third tab.
                App.myTabbedPage.CurrentPage = App.myTabbedPage.Children[2];
            }

            s = intent.GetStringExtra("facebookToken") ?? "Data not available";

            if (s != "Data not available")
            {
            }
        }

        protected override void OnPause()
        {
            base.OnPause();

            App.BannerCount = 2;
        }

        protected override void OnRestart()
        {
            base.OnRestart();

            App.BannerCount = 2;
        }

        void MyApp_UnhandledExceptionHandler(object sender, RaiseThrowableEventArgs e)
        {
            // The full exception text, stack trace included, is saved.
            App.SaveError(e.Exception.ToString());
        }

        protected override void Dispose(bool disposing)
        {
            // Removing the handler keeps the static event from holding this activity after
            // disposal.
            AndroidEnvironment.UnhandledExceptionRaiser -= MyApp_UnhandledExceptionHandler;

            base.Dispose(disposing);
        }

        void ReadWriteStream(Stream readStream, Stream writeStream)
        {
            // Copies in 256-byte chunks until Read returns 0, then closes both streams, so the
            // caller cannot reuse either stream afterwards.
            int Length = 256;
            Byte[] buffer = new Byte[Length];
            int bytesRead = readStream.Read(buffer, 0, Length);
            while (bytesRead > 0)
            {
                writeStream.Write(buffer, 0, bytesRead);
                bytesRead = readStream.Read(buffer, 0, Length);
            }
            readStream.Close();
            writeStream.Close();
        }

    }
}
