/*
 * Builds a home page that, on each appearance, clears many static App fields, starts a new
 * tracking id and fills a vertical stack with banner images from the remote Banner table. It also
 * loads GPS and notification settings from the Params table into fields. Tapping a type "N" banner
 * opens a link or switches tab, and logs a UserAction. Type "B" banners are appended afterwards on
 * the main thread. Geolocator position events, throttled by an hour interval, count nearby valid
 * stores whose chain has an OfferAgrup row. When any are found, the event is logged and an alert
 * built from the loaded texts is shown.
 */
namespace TodoXaml
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Xamarin.Forms;

    public class HomeView : ContentPage
    {
        /// <summary>
        /// Root container: CreateBanner clears it and fills it with banner images, and the
        /// constructor wraps it in the page's ScrollView.
        /// </summary>
        StackLayout VerticalStack;
        private List<Realm> realms;
        private List<TableImage> listImage;
        private List<Realm> realmsUpd;
        private IDisplay Display;
        private Label lblCat;
        private Image imgIcon;
        Label lbl;
        Image imgMain;
        ActivityIndicator activity;
        Image imgBanner;
        Image backgroundImage;
        Image closeImg;
        StackLayout stackPais;
        BoxView bv;
        ScrollView scrollview;

        private int OnAppTimes = 0;
        /// <summary>
        /// Set by OnAppearing from the "gps_mindistancefromstore" parameter and compared in metres
        /// against each store distance in OnPositionChanged.
        /// </summary>
        private double gpsMinDistanceFromStore = 0;
        private double gpsMinDistance = 0;
        private double gps_mintimenotification = 0;
        private string gps_on = string.Empty;
        /// <summary>
        /// Text templates for the nearby-store alert; "{0}" in notif_title and notif_message_long
        /// is replaced by the store count.
        /// </summary>
        private string notif_title = string.Empty;
        private string notif_message_long = string.Empty;
        private string notif_message_short = string.Empty;
        private double widthd;
        private int widthi;
        private double heightd;
        private int heighti;
        private string OnExecution;

        /// <summary>
        /// Only creates controls and lists; banners and settings are loaded later, in OnAppearing.
        /// </summary>
        public HomeView()
        {
            this.VerticalStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Spacing = 12,
            };

            this.realms = new List<Realm>();
            this.listImage = new List<TableImage>();
            this.realmsUpd = new List<Realm>();
            this.lblCat = new Label() { TextColor = Color.White };

            this.imgIcon = new Image();
            this.lbl = new Label();
            this.imgMain = new Image();
            this.activity = new ActivityIndicator()
            {
                Color = Color.White,
                IsEnabled = true,
            };
            this.imgBanner = new Image();
            this.backgroundImage = new Image();
            this.closeImg = new Image();

            stackPais = new StackLayout()
            {
                BackgroundColor = Color.FromRgb(197, 197, 197),
                IsVisible = false,
            };
            bv = new BoxView() { BackgroundColor = Color.Transparent, };
            // The ScrollView becomes the page content, so banners taller than the screen can be
            // scrolled.
            scrollview = new ScrollView() { Content = this.VerticalStack };
            OnExecution = "N";
            Content = scrollview;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Replaces the banner image's source with a bundled file each time the page is hidden.
            this.imgBanner.Source = ImageSource.FromFile("xxx.png");
            App.BannerCount = 2;
            App.UpdateUIValriNixMainPage = false;
        }

        /// <summary>
        /// Runs on every appearance: resets shared App state, starts the banner load, hooks the
        /// geolocator and reads the GPS parameters, in that order.
        /// </summary>
        protected async override void OnAppearing()
        {
            // These resets leave store, address, coordinate, banner and user values blank or zero,
            // so screens that read App after a return to this page see no earlier selection or
            // login.
            App.CurrentStore = string.Empty;
            App.TPGPreferenceEnter = 0;
            App.PostalCode = string.Empty;
            App.Province = string.Empty;
            App.City = string.Empty;
            App.Sector = string.Empty;
            App.Street = string.Empty;
            App.CoordinateLatitude = 0;
            App.CoordinateLongitude = 0;
            App.UpdateUIPreferences = true;

            App.GlobalBannerAction = string.Empty;
            App.GlobalBannerSearchStr = string.Empty;
            App.GlobalBannerSearchOn = string.Empty;
            App.GlobalBannerUrl = string.Empty;
            App.GlobalBannerStoreChainId = string.Empty;
            App.UpdateUIValriNix = false;

            App.selectStoreChainCity = string.Empty;
            App.selectBranchStoreName = string.Empty;
            App.selectStoreChainId = string.Empty;
            App.selectStoreBranchId = string.Empty;
            App.selectStoreBranchAddress = string.Empty;
            App.selectStoreBranchSector = string.Empty;
            App.selectStoreBranchStreet = string.Empty;
            App.selectStoreBranchNumber = string.Empty;
            App.UpdateUIShowCatalog = false;
            App.UpdateUIProfile = false;
            App.showStoreChainId = string.Empty;
            App.HostName = string.Empty;
            App.UserIP = string.Empty;

            App.UpdateUIValriNixMainPage = false;
            App.isBannerActive = false;

            App.IsUserLoggedIn = false;
            App.UserIdManager = string.Empty;
            App.UpdateUIEditUserProfile = true;

            App.RealManager = string.Empty;
            App.RValueManager = 0;
            App.GValueManager = 0;
            App.BValueManager = 0;
            App.StatusValueManager = 0;
            App.SearchStrManager = string.Empty;
            App.CatName = string.Empty;

            App.UpdateUIScan = false;
            App.UpdateUIScanPlus = false;
            App.UpdateGuestSearch = false;
            // A new GUID per appearance, so each visit to this page gets its own tracking id.
            App.UserTrackingId = Guid.NewGuid().ToString();
            base.OnAppearing();
            App.UpdateUIHome = false;
            // CreateBanner is async void: it runs up to its first await and control then returns
            // here, so the Params query below can finish before any banner is shown.
            this.CreateBanner();

            // Handlers are attached only while the geolocator is not listening; OnPositionChanged
            // reads the fields set at the end of this method.
            if (!CrossGeolocator.Current.IsListening)
            {
                CrossGeolocator.Current.PositionChanged += OnPositionChanged;
                CrossGeolocator.Current.PositionError += OnListeningError;
            }
            // Configurations
            List<Params> paramsList = App.ClientManager.GetTable<Params>().Where(x =>
                            x.ParamsTypeId == "gps_mindistancefromstore" || x.ParamsTypeId == "gps_mintimenotification" ||
                            x.ParamsTypeId == "gps_mindistance" || x.ParamsTypeId == "gps_on" ||
                            x.ParamsTypeId == "notif_title" || x.ParamsTypeId == "notif_message_long" ||
                            x.ParamsTypeId == "notif_message_short").ToListAsync().Result;

            gps_mintimenotification = Convert.ToDouble(paramsList.Where(a => a.ParamsTypeId == "gps_mintimenotification").Select(x => x.ParamsValue).FirstOrDefault());
            gpsMinDistance = Convert.ToDouble(paramsList.Where(a => a.ParamsTypeId == "gps_mindistance").Select(x => x.ParamsValue).FirstOrDefault());
            gpsMinDistanceFromStore = Convert.ToDouble(paramsList.Where(a => a.ParamsTypeId == "gps_mindistancefromstore").Select(x => x.ParamsValue).FirstOrDefault());
            // The string settings stay null when their row is absent.
            gps_on = paramsList.Where(a => a.ParamsTypeId == "gps_on").Select(x => x.ParamsValue).FirstOrDefault();
            notif_title = paramsList.Where(a => a.ParamsTypeId == "notif_title").Select(x => x.ParamsValue).FirstOrDefault();
            notif_message_long = paramsList.Where(a => a.ParamsTypeId == "notif_message_long").Select(x => x.ParamsValue).FirstOrDefault();
            notif_message_short = paramsList.Where(a => a.ParamsTypeId == "notif_message_short").Select(x => x.ParamsValue).FirstOrDefault();
        }

        //Metodo para cargar imagenes
        private async void CreateBanner()
        {
            // Clearing first keeps banners and their close handlers from stacking up when the
            // page appears more than once.
            this.VerticalStack.Children.Clear();
            this.closeImg.GestureRecognizers.Clear();

            // Only banners flagged valid whose start and expiry dates bracket the current UTC time
            // are loaded.
            var bBannerList = await App.ClientManager.GetTable<Banner>().Where(
                aBanner => aBanner.IsValid == true &&
                aBanner.BannerStartDate <= DateTimeOffset.UtcNow &&
                aBanner.BannerExpiryDate >= DateTimeOffset.UtcNow).ToListAsync();
            foreach (var B in bBannerList.Where(a => a.BannerType == "N"))
            {
                // The image is stored as Base64 text; the decoded bytes are captured so each call
                // of the FromStream factory gets a fresh MemoryStream over them.
                byte[] temp_backToBytes_i = Convert.FromBase64String(B.BannerImage);
                Image Icono = new Image
                {
                    Source = ImageSource.FromStream(() => new MemoryStream(temp_backToBytes_i)),
                    HeightRequest = this.Height / 9,
                    WidthRequest = this.Width,
                    Aspect = Aspect.AspectFit,
                };
                TapGestureRecognizer tapge = new TapGestureRecognizer();
                // The foreach variable B is a new variable per iteration, so each tap handler acts
                // on its own banner.
                tapge.Tapped += async (sender, e) =>
                {
                    UserAction myUserAction;
                    Image imgSender = (Image)sender;
                    // A null, empty or "URL" action opens BannerUrl when it is set: iOS hands it
                    // to the system, Android shows it in a modal WebPage, and other platforms do
                    // nothing.
                    if (B.BannerAction == null || B.BannerAction == string.Empty || B.BannerAction == "URL")
                    {
                        if (B.BannerUrl != null && B.BannerUrl != string.Empty)
                        {
                            if (Device.OS == TargetPlatform.iOS)
                            {
                                Xamarin.Forms.Device.OpenUri(new Uri(B.BannerUrl));
                            }
                            else if (Device.OS == TargetPlatform.Android)
                            {
                                await this.Navigation.PushModalAsync(new WebPage(B.BannerUrl, B.BannerName));
                            }

                        }
                    }
                    else if (B.BannerAction == "SCREEN")
                    {
                        // The search string and chain id are copied to App, or cleared when blank,
                        // before the tab switch so the target screen can read them.
                        if (B.BannerSearchStr != null && B.BannerSearchStr != String.Empty)
                        {
                            App.BannerSearchStr = B.BannerSearchStr;
                        }
                        else
                        {
                            App.BannerSearchStr = String.Empty;
                        }
                        if (B.StoreChainId != null && B.StoreChainId != String.Empty)
                        {
                            App.BannerStoreChainId = B.StoreChainId;
                        }
                        else
                        {
                            App.BannerStoreChainId = String.Empty;
                        }
                        // The search screen is the third tab (index 2) of the app's tab container.
                        TabbedPage myParentScreen = App.myTabbedPage;
                        myParentScreen.CurrentPage = myParentScreen.Children[2];
                    }
                    // Whatever the action, unknown ones included, the tapped banner and closeImg
                    // are hidden and the click is logged with the banner id.
                    imgSender.IsVisible = false;
                    this.closeImg.IsVisible = false;

                    myUserAction = new UserAction();
                    myUserAction.ActionType = "INTERSTITIAL_CLICK";
                    myUserAction.UserId = App.UserIdManager;
                    myUserAction.StoreId = B.StoreChainId;
                    myUserAction.Screen = "INICIO";
                    myUserAction.ItemsFounded = 0;
                    myUserAction.StrToSearch = string.Empty;
                    myUserAction.BannerId = B.id;
                    await App.ClientManager.GetTable<UserAction>().InsertAsync(myUserAction);
                };
                Icono.GestureRecognizers.Add(tapge);

                TapGestureRecognizer tapClose = new TapGestureRecognizer();
                // Hides the tapped close image together with backgroundImage.
                tapClose.Tapped += async (sender, e) =>
                {
                    Image closeSender = (Image)sender;
                    closeSender.IsVisible = false;
                    this.backgroundImage.IsVisible = false;
                };
                // A close handler is added to the shared closeImg once per "N" banner; the ones of
                // an earlier appearance are cleared at the top.
                this.closeImg.GestureRecognizers.Add(tapClose);

                this.VerticalStack.Children.Add(Icono);
            }

            // The "B" banners come from a second query of the same table and are added on the main
            // thread after the "N" loop has run, so they follow the "N" banners in the stack.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var bBannerListB = await App.ClientManager.GetTable<Banner>().Where(
                    aBanner => aBanner.IsValid == true &&
                    aBanner.BannerStartDate <= DateTimeOffset.UtcNow &&
                    aBanner.BannerExpiryDate >= DateTimeOffset.UtcNow).ToListAsync();
                foreach (var B in bBannerListB.Where(a => a.BannerType == "B"))
                {
                    byte[] temp_backToBytes = Convert.FromBase64String(B.BannerImage);
                    Image Icono = new Image
                    {
                        Source = ImageSource.FromStream(() => new MemoryStream(temp_backToBytes)),
                        Aspect = Aspect.AspectFit,
                        HeightRequest = this.Width / 2,
                        WidthRequest = this.Width,
                    };
                    this.VerticalStack.Children.Add(Icono);
                }
            });
        }

        /// <summary>
        /// Replaces each character of accents with the character at the same index of sin_acento;
        /// both strings have the same length. Trim turns the two trailing space mappings into empty
        /// strings, so apostrophes and hyphens are deleted: "José-Luis" becomes "JoseLuis".
        /// </summary>
        private string RemoveDiacritics(string text)
        {
            int i = 0;
            string accents = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç'-";
            string sin_acento = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc  ";
            foreach (char c in accents)
            {
                text = text.Replace(c.ToString().Trim(), sin_acento[i].ToString().Trim()); i++;
            }
            return text;
        }

        void OnListeningError(object sender, PositionErrorEventArgs e)
        {
        }

        /// <summary>
        /// The work runs on the main thread because it awaits table queries and may show an alert.
        /// </summary>
        void OnPositionChanged(object sender, PositionEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Positions with a zero latitude or longitude, or equal to the stored temporary
                // coordinates, are ignored.
                if (e.Position.Longitude != 0 && e.Position.Latitude != 0 && (App.Temp_UPDATED_LATITUDE != e.Position.Latitude || App.Temp_UPDATED_LONGITUDE != e.Position.Longitude))
                {
                    // A zero interval turns off the whole check, including the coordinate update
                    // at the end.
                    if (gps_mintimenotification == 0)
                    {
                        return;
                    }

                    int storeClose = 0;
                    string user_locationSTR = "nada";
                    double user_location_Latitude = e.Position.Latitude;
                    double user_location_Longitude = e.Position.Longitude;

                    // The "lat, lon" text is logged as the search string of the notification
                    // action.
                    user_locationSTR = user_location_Latitude.ToString() + ", " + user_location_Longitude.ToString();

                    // gps_mintimenotification is the number of hours: with a value of 2, stores are
                    // checked at most once every two hours after App.VariablesDateEntered.
                    if (DateTimeOffset.UtcNow >= App.VariablesDateEntered.AddHours(gps_mintimenotification))
                    {
                        List<StoreLocation> myStoreLocation2 = await App.ClientManager.GetTable<StoreLocation>().Where(
                            a => a.isValid == true).ToListAsync();
                        // The fetched store list is also kept in App.storeLocation.
                        App.storeLocation = myStoreLocation2;
                        List<string> NotifstoreClosenameList = new List<string>();
                        foreach (StoreLocation st in myStoreLocation2)
                        {
                            // GetDistance returns kilometres (Earth radius 6371); in metres it is
                            // compared against gpsMinDistanceFromStore, e.g. 0.5 km becomes 500.
                            double distanceFromStore = GetDistance(st.StoreBranchLatitude, st.StoreBranchLongitude, user_location_Latitude, user_location_Longitude) * 1000;
                            // Only stores in range whose chain id matches an OfferAgrup id are
                            // counted; the OfferAgrup table is read again for each store in range.
                            if (distanceFromStore <= gpsMinDistanceFromStore)
                            {
                                List<OfferAgrup> storeOffers = await App.ClientManager.GetTable<OfferAgrup>().ToListAsync();
                                if (storeOffers.Any(a => a.id == st.StoreChainId))
                                {
                                    NotifstoreClosenameList.Add(st.StoreBranchName);
                                }
                            }
                        }

                        storeClose = NotifstoreClosenameList.Count;
                        if (storeClose >= 1)
                        {
                            // The count is formatted with the group separators of the current
                            // culture, e.g. 1200 gives "1,200" in an English culture.
                            string notifTitle = notif_title.Replace("{0}", storeClose.ToString("#,##0", System.Globalization.NumberFormatInfo.CurrentInfo));
                            string notifMessage = notif_message_long.Replace("{0}", storeClose.ToString("#,##0", System.Globalization.NumberFormatInfo.CurrentInfo));

                            UserAction myUserAction = new UserAction();
                            myUserAction.ActionType = "NOTIFICATION_FIRE_OK";
                            myUserAction.Screen = "HOME";
                            myUserAction.ItemsFounded = 1;
                            myUserAction.UserId = App.UserIdManager;
                            myUserAction.StrToSearch = user_locationSTR;
                            myUserAction.StoreId = string.Empty;
                            myUserAction.StoreBranchId = string.Empty;
                            // The notification is logged before the alert is awaited.
                            await App.ClientManager.GetTable<UserAction>().InsertAsync(myUserAction);

                            await this.DisplayAlert(notifTitle, notifMessage, "Aceptar");
                        }

                        // The timer restarts after every check, whether or not a store was close,
                        // so the next check waits another gps_mintimenotification hours.
                        App.VariablesDateEntered = DateTimeOffset.UtcNow;
                    }

                    // Keeps the last handled position in App.
                    App.UPDATED_LATITUDE = e.Position.Latitude;
                    App.UPDATED_LONGITUDE = e.Position.Longitude;

                }
            });
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
        }

        /// <summary>
        /// Degrees to radians: 180 gives π.
        /// </summary>
        static double ToRad(double num)
        {
            return num * Math.PI / 180;
        }

        /// <summary>
        /// Spherical law of cosines on a 6371 km radius; the result is in kilometres. Min(1, ...)
        /// keeps the Acos argument, which rounding can push just above 1 for identical points, in
        /// its domain.
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2)
        {
            lat1 = ToRad(lat1);
            lon1 = ToRad(lon1);
            lat2 = ToRad(lat2);
            lon2 = ToRad(lon2);
            return Math.Acos(Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1))) * 6371;
        }
        /// <summary>
        /// Chooses the earth radius that CalcDistance uses.
        /// </summary>
        public enum GeoCodeCalcMeasurement : int
        {
            Miles = 0,
            Kilometers = 1
        }

        public static class GeoCodeCalc
        {
            public const double EarthRadiusInMiles = 3956.0;
            /// <summary>
            /// This radius differs from the 6371 km used by GetDistance, so the two methods give
            /// slightly different kilometre values.
            /// </summary>
            public const double EarthRadiusInKilometers = 6367.0;

            public static double ToRadian(double val) { return val * (Math.PI / 180); }
            /// <summary>
            /// Returns val2 minus val1 in radians; the sign does not matter in CalcDistance, which
            /// squares the sines of the half differences.
            /// </summary>
            public static double DiffRadian(double val1, double val2)
            {
                return ToRadian(val2) - ToRadian(val1);
            }

            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
            {
                // Without a unit the result is in miles.
                return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
            }
            public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
            {
                double radius = GeoCodeCalc.EarthRadiusInMiles;

                if (m == GeoCodeCalcMeasurement.Kilometers)
                {
                    radius = GeoCodeCalc.EarthRadiusInKilometers;
                }
                // Haversine formula: Min(1, ...) keeps the Asin argument in its domain, and the
                // result is in the chosen unit, e.g. two points one degree of latitude apart give
                // about 111.1 km.
                return radius * 2 * Math.Asin(Math.Min(1, Math.Sqrt((Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) + Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0)))));
            }
        }
        
    }
}
