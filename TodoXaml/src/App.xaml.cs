/*
 * Acts as the application root and keeps process-wide state in static members: the mobile service
 * client, data managers, cached offer, item and store lists, location and UI flags. The
 * constructor reads the local login store and opens either a login page or LoadingView. LoadData
 * pulls offers, items, store regions, regions and parameters from the mobile service. It mirrors
 * offers and items into the local database, rebuilds the item-in-offer index, and finds nearby
 * stores using GetPosition and GeoCodeCalc. The conversion helpers map service rows to local rows
 * and back. ClientManager must be set before the constructor logs a stored login and before
 * LoadData runs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Newtonsoft.Json.Linq;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using System.Threading;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;


namespace TodoXaml
{
	public class App : Application
	{
		public static string strOffer = @"";

		public static bool DataLoaded = false;


		public static string FbId = string.Empty;
		public static string FbJson = string.Empty;


		public static bool auth0Shown;

		public static JObject userJson;

		public static LoginView logview;

		public static Size ScreenSize;


		/// <summary>
		/// Picks the first page from the local login store. With no stored AuthInfo row and an
		/// empty EmailAuth0 it opens the login flow; otherwise it restores the stored user and
		/// opens LoadingView. ConnServ and geolocator1 are only fetched when still null, so a later
		/// construction keeps services set earlier, while __DeviceOSGlobal is overwritten every
		/// time.
		/// </summary>
		public App()
		{
			var el = new List<AuthInfo> ();

			// The Database getter creates the AuthInfoDatabase on first use, so this call opens
			// the local store.
			el = Database.GetItems ().ToList ();
			if (ConnServ == null) {
				ConnServ = DependencyService.Get<IConnectionService> ();
			}


			LastBanner = 0;
				
			OnExec = "N";



			if (Device.OS == TargetPlatform.iOS) {
				__DeviceOSGlobal = "iOS";
			} else if (Device.OS == TargetPlatform.Android) {
				__DeviceOSGlobal = "Android";
			} else if (Device.OS == TargetPlatform.WinPhone) {
				__DeviceOSGlobal = "WinPhone";
			} else {
				__DeviceOSGlobal = "Other";
			}


			if (geolocator1 == null) {
				// If resolving the geolocator throws, the error is swallowed and geolocator1 stays
				// null; GetPosition then fails inside its own catch and PositionStatus stays
				// empty.
				try{
				geolocator1 = DependencyService.Get<IGeolocator> ();
				}catch(Exception){
				}
			}


			auth0Shown = false;

			// A stored AuthInfo row or a non-empty EmailAuth0 counts as logged in and skips the
			// login pages.
			if (el.Count == 0 && EmailAuth0 == string.Empty) {

				if (Device.OS == TargetPlatform.iOS) {

					MainPage = new BaseContentPage ();
				}else{

					MainPage = new NavigationPage (new LoginAuth0 ());
				}

			} else {

				string DeviceOS = string.Empty;

				if (Device.OS == TargetPlatform.iOS) {
					DeviceOS = "iOS";
				} else if (Device.OS == TargetPlatform.Android) {
					DeviceOS = "Android";
				} else if (Device.OS == TargetPlatform.WinPhone) {
					DeviceOS = "WinPhone";
				} else {
					DeviceOS = "Other";
				}

				// The insert is started but not awaited, so the constructor goes on at once and
				// its outcome is never observed; ClientManager must already be set here or
				// GetTable fails.
				ClientManager.GetTable<UserLog>().InsertAsync(new UserLog() {
					UserId = el.First().UserId,
					LogType = "LOGIN",
					LogStr = LoginInfo,
					Device = DeviceOS
				});

				// UserIdManager is the user id that LoadData puts into every service query and
				// that SaveError stamps on error rows.
				UserIdManager = el.First().UserId;
				UserLogged = new UserTbl () {
					id = el.First ().UserId,
					UserName = el.First ().UserName
				};
				var myp = new LoadingView ();
				// Only Android wraps LoadingView in a NavigationPage; other platforms show it
				// bare.
				if (Device.OS == TargetPlatform.Android) {
					MainPage = new NavigationPage (myp);
				} else {
					MainPage = myp;
				}

			}



		}


		public static Action<string> PostSuccessFacebookAction { get; set;}


		/// <summary>
		/// Records the message in the local database with ErrorSended false, tagged with the
		/// platform name and the current UserIdManager, which is still null before a user is
		/// restored.
		/// </summary>
		public static void SaveError(string errmsg){
			string DeviceOS = string.Empty;

			if (Device.OS == TargetPlatform.iOS) {
				DeviceOS = "iOS";
			} else if (Device.OS == TargetPlatform.Android) {
				DeviceOS = "Android";
			} else if (Device.OS == TargetPlatform.WinPhone) {
				DeviceOS = "WinPhone";
			} else {
				DeviceOS = "Other";
			}


				DateTime dt = DateTime.Now;
			if (dt.Year > 1) {
				var elog_lite = new ErrorLogLite () {
					ErrorDate = dt,
					UserId = UserIdManager,
					DeviceOS = DeviceOS,
					ErrorMsg = errmsg,
					ErrorSended = false
				};
				Database.SaveItemErrorLog (elog_lite);
			}
		}



		public static string CatName { get; set;}

		public static int GWidht { get; set;}

		public static int GHeight { get; set;}

		public static string OnExec { get; set;}

		public static int AvgCharsInRow { get; set;}

		public static int DefaultHeight { get; set;}

		public static int ExtraLineHeight { get; set;}

		public static List<GetIioV2> ItemInOfferApiManagerv2 { get; set; }

		public static DateTime MaxOffer { get; set;}

		public static List<Realm> __Realms { get; set; }

		public static List<Store> SManager { get; set; }

		public static List<GetItemInOffer> ItemInOfferApiManager { get; set; }

		public static List<StoreChain> ScManager { get; set; }

		public static List<Item> ItemApiManager { get; set; }

		public static List<OfferApi> OfferApiManager { get; set; }

		public static List<StoreRegion> storeRegions = new List<StoreRegion>();

		public static List<string> storeRegionsFound = new List<string>();

		public static List<Region> regions = new List<Region>();

		public static int LastBanner { get; set;}

		public static int BannerCount { get; set;}

		public static List<Banner> BannerManager { get; set;}

		public static bool IsConn { get; set;}

		public static IConnectionService ConnServ { get; set;}

		public static List<Params> __ParametrosApp { get; set;}

		static TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext ();


		public static string PositionStatus = string.Empty;
		public static double Latitude = 0;
		public static double Longitude = 0;

		private static IGeolocator geolocator = null;

		public static IGeolocator geolocator1 = null;

		public static IGeolocator GeolocatorManager { 
			get { return geolocator;}
			set { geolocator = value;}
		}

		static CancellationTokenSource cancelSource;

		static bool IsBusy;

		static string loginTypeAndroid = string.Empty;

		public static string LoginTypeAndroid {
			get { return loginTypeAndroid; }
			set { loginTypeAndroid = value; }
		}

		static NavigationPage _NavPage;

		public static NavigationPage _NavPageManager { 
			get { return _NavPage;}
			set { _NavPage = value;}
		}

		/// <summary>
		/// Each read builds a new action that pops the top modal page of _NavPage, so
		/// _NavPageManager must be set before the action is invoked.
		/// </summary>
		public static Action SuccessfulLoginAction {
			get {
				return () => {
					_NavPage.Navigation.PopModalAsync ();
				};
			}
		}
			

		/// <summary>
		/// Builds a fresh navigation stack around RedirectLoginPageAuth0 on each call and only
		/// returns it; the caller decides whether it becomes MainPage.
		/// </summary>
		public static Page GetMainPageAuth0 ()
		{
			var reg = new RedirectLoginPageAuth0 ();
			var MainPage = new NavigationPage (reg);
			return MainPage;
		}

		static string loginInfo = string.Empty;

		public static string LoginInfo {
			get { return loginInfo; }
			set { loginInfo = value; }
		}

		static string emailAuth0 = string.Empty;

		public static string EmailAuth0 {
			get { return emailAuth0; }
			set { emailAuth0 = value; }
		}

		static AuthInfoDatabase database;

		public static AuthInfoDatabase Database {
			get {
				if (database == null) {
					database = new AuthInfoDatabase ();
				}
				return database;
			}
		}

		public enum GeoCodeCalcMeasurement : int
		{
			Miles = 0,
			Kilometers = 1
		};

		/// <summary>
		/// Great-circle distance by the haversine formula on a sphere of 3956 miles or 6367 km.
		/// Example: two points one degree of latitude apart on the same meridian give 2 × 6367 ×
		/// asin(sin(0.0087266)) ≈ 111.12 km.
		/// </summary>
		public static class GeoCodeCalc
		{
			public const double EarthRadiusInMiles = 3956.0;
			public const double EarthRadiusInKilometers = 6367.0;

			public static double ToRadian(double val)
			{
				return val * (Math.PI / 180);
			}

			public static  double DiffRadian(double val1, double val2)
			{
				return ToRadian(val2) - ToRadian(val1);
			}

			public static double CalcDistance(double lat1, double lng1, double lat2, double lng2)
			{
				// With no unit given the result is in miles.
				return CalcDistance(lat1, lng1, lat2, lng2, GeoCodeCalcMeasurement.Miles);
			}

			public static double CalcDistance(double lat1, double lng1, double lat2, double lng2, GeoCodeCalcMeasurement m)
			{
				double radius = EarthRadiusInMiles;

				if (m == GeoCodeCalcMeasurement.Kilometers)
				{
					radius = EarthRadiusInKilometers;
				}

				// Math.Min(1, …) clamps rounding error that can push the root slightly above 1,
				// where Asin would return NaN.
				return radius * 2 *
					Math.Asin(Math.Min(1, 
						Math.Sqrt(Math.Pow(Math.Sin((DiffRadian(lat1, lat2)) / 2.0), 2.0) 
							+ Math.Cos(ToRadian(lat1)) * Math.Cos(ToRadian(lat2)) * Math.Pow(Math.Sin((DiffRadian(lng1, lng2)) / 2.0), 2.0))));
			}
		}


		public static List<Notification> notifications = new List<Notification>();

		public static NotificationManager NotificationManager { get; set;}

		public static Queue<OperationCompleted> OpQueue = new Queue<OperationCompleted>();

		// Shared screen state that HomeView resets on every appearance.
		public static string CurrentStore, PostalCode, Province, City, Sector, Street;
		public static string GlobalBannerAction, GlobalBannerSearchStr, GlobalBannerSearchOn, GlobalBannerUrl, GlobalBannerStoreChainId;
		public static string selectStoreChainCity, selectBranchStoreName, selectStoreChainId, selectStoreBranchId;
		public static string selectStoreBranchAddress, selectStoreBranchSector, selectStoreBranchStreet, selectStoreBranchNumber;
		public static string showStoreChainId, HostName, UserIP, SearchStrManager, UserTrackingId;
		public static bool UpdateUIPreferences, UpdateUIValriNix, UpdateUIShowCatalog, UpdateUIProfile, isBannerActive, IsUserLoggedIn;
		public static bool UpdateUIEditUserProfile, UpdateUIScanPlus, UpdateGuestSearch, UpdateUIHome;
		public static int TPGPreferenceEnter, StatusValueManager;
		public static double CoordinateLatitude, CoordinateLongitude;
		public static double Temp_UPDATED_LATITUDE, Temp_UPDATED_LONGITUDE, UPDATED_LATITUDE, UPDATED_LONGITUDE;
		public static DateTimeOffset VariablesDateEntered;



		public static bool CloseApp = true;

		public static string GotoShopper = string.Empty;

		public static List<StoreLocation> storeLocation = new List<StoreLocation>();

		public static List<RowCache> rowCache = new List<RowCache>();

		public static List<OfferAgrup> offerAgrup = new List<OfferAgrup> ();

		public static TabbedPage myTabbedPage = null;

		public static int AppHeight = 0;

		public static string BannerStoreChainId = string.Empty;

		public static string BannerSearchStr = string.Empty;

		static string realmid;

		static string userid;

		static UserTbl UserLogged = new UserTbl();

		static int RValue;

		static int GValue;

		static int BValue;

		public static string iOSVersion = "2.6.14";

		public static string AndroidVersion = "2.6.18";

		public static string __DeviceOSGlobal = string.Empty;

		public static bool UpdateUIScan = true;

		public static bool UpdateUIValriNixMainPage = true;

		public static string strFirstRun = "No";

		public static List<AppVersion> AppVersions = new List<AppVersion>();

		public static  string RealManager
		{
			get { return realmid; }
			set { realmid = value; }
		}

		public static string UserIdManager
		{
			get { return userid; }
			set { userid = value; }
		}

		public static UserTbl UserLoggedManager
		{
			get { return UserLogged; }
			set { UserLogged = value; }
		}


		public static int RValueManager
		{
			get { return RValue; }
			set {RValue = value; }
		}
		public static int GValueManager
		{
			get { return GValue; }
			set { GValue = value; }
		}
		public static int BValueManager
		{
			get { return BValue; }
			set { BValue = value; }
		}


		static MobileServiceClient client;

		public static MobileServiceClient ClientManager
		{
			get { return client; }
			set { client = value; }
		}

		public static void SetClientManager(MobileServiceClient clientManager)
		{
			client = clientManager;
		}

		static TodoItemManager todoItemManager;
		public static TodoItemManager TodoManager
		{
			get { return todoItemManager; }
			set { todoItemManager = value; }
		}

		public static void SetTodoItemManager(TodoItemManager todoItemManager)
		{
			TodoManager = todoItemManager;
		}

		static StoreChainManager storeChainManager;

		public static StoreChainManager StoreChainManager
		{
			get { return storeChainManager; }
			set { storeChainManager = value; }
		}

		public static void SetStoreChainManager(StoreChainManager storeChainManager1)
		{
			StoreChainManager = storeChainManager1;
		}

		static StoreManager storeManager;

		public static StoreManager StoreManager
		{
			get { return storeManager; }
			set { storeManager = value; }
		}

		public static void SetStoreManager(StoreManager storeManager1)
		{
			StoreManager = storeManager1;
		}

		static OfferManager offerManager;

		public static OfferManager OfferManager
		{
			get { return offerManager; }
			set { offerManager = value; }
		}

		public static void SetOfferManager(OfferManager offerManager1)
		{
			OfferManager = offerManager1;
		}

		static BrandManager brandManager;

		public static BrandManager BrandManager
		{
			get { return brandManager; }
			set { brandManager = value; }
		}

		public static void SetBrandManager(BrandManager brandManager1)
		{
			BrandManager = brandManager1;
		}

		static CategoryManager categoryManager;

		public static CategoryManager CategoryManager
		{
			get { return categoryManager; }
			set { categoryManager = value; }
		}

		public static void SetCategoryManager(CategoryManager categoryManager1)
		{
			CategoryManager = categoryManager1;
		}

		static CouponManager couponManager;

		public static CouponManager CouponManager
		{
			get { return couponManager; }
			set { couponManager = value; }
		}

		public static void SetCouponManager(CouponManager couponManager1)
		{
			CouponManager = couponManager1;
		}


		static ITextToSpeech TextToSpeech ;

		public static void SetTextToSpeech(ITextToSpeech speech)
		{
			TextToSpeech = speech;
		}

		public static ITextToSpeech Speech{ 
			get{ return TextToSpeech; }
		}



		/// <summary>
		/// Copies every listed field one to one, mapping the service id into oid; the local ID
		/// stays at its default for the caller to set.
		/// </summary>
		public static OfferLite OfferApi2OfferLite(OfferApi offerapiman){
			var conv = new OfferLite () {
				storename = offerapiman.storename,
				oid = offerapiman.id,
				__updatedAt = offerapiman.__updatedAt,
				__createdAt = offerapiman.__createdAt,
				StoreId = offerapiman.StoreId,
				OfferFrom = offerapiman.OfferFrom,
				OfferUntil = offerapiman.OfferUntil,
				OfferDescription = offerapiman.OfferDescription,
				OfferTitle = offerapiman.OfferTitle,
				OfferImageStr = offerapiman.OfferImageStr,
				OfferPrice = offerapiman.OfferPrice,
				Ahorro = offerapiman.Ahorro,
				Special = offerapiman.Special,
				RegularPrice = offerapiman.RegularPrice,
				nReg = offerapiman.nReg,
				selImg = offerapiman.selImg,
				CategoryId = offerapiman.CategoryId,
				BrandId = offerapiman.BrandId,
				itemdesc = offerapiman.itemdesc,
				itemid = offerapiman.itemid,
				listImg = offerapiman.listImg,
				ut_itemId = offerapiman.ut_itemId,
				ut_Id = offerapiman.ut_Id,
				rowId = offerapiman.rowId,
				StoreChainId = offerapiman.StoreChainId,
				OfferNumber = offerapiman.OfferNumber,
				IsRejected = offerapiman.IsRejected,
				favoriteId = offerapiman.favoriteId,
				BrandName = offerapiman.BrandName,
				RealmId = offerapiman.RealmId,
				ShowImage = offerapiman.ShowImage,
				OfferUrl = offerapiman.OfferUrl,
				ShowCarousel = offerapiman.ShowCarousel,
				CartURL = offerapiman.CartURL,
				CouponUrl = offerapiman.CouponUrl,
				CustServiceURL = offerapiman.CustServiceURL
			};
			return conv;
		}

		/// <summary>
		/// Inverse of OfferApi2OfferLite: oid goes back into id, and the local ID is dropped
		/// because OfferApi has no such field.
		/// </summary>
		public static OfferApi OfferLite2OfferApi(OfferLite ol){
			var conv = new OfferApi () {
				storename = ol.storename,
				id = ol.oid,
				__updatedAt = ol.__updatedAt,
				__createdAt = ol.__createdAt,
				StoreId = ol.StoreId,
				OfferFrom = ol.OfferFrom,
				OfferUntil = ol.OfferUntil,
				OfferDescription = ol.OfferDescription,
				OfferTitle = ol.OfferTitle,
				OfferImageStr = ol.OfferImageStr,
				OfferPrice = ol.OfferPrice,
				Ahorro = ol.Ahorro,
				Special = ol.Special,
				RegularPrice = ol.RegularPrice,
				nReg = ol.nReg,
				selImg = ol.selImg,
				CategoryId = ol.CategoryId,
				BrandId = ol.BrandId,
				itemdesc = ol.itemdesc,
				itemid = ol.itemid,
				listImg = ol.listImg,
				ut_itemId = ol.ut_itemId,
				ut_Id = ol.ut_Id,
				rowId = ol.rowId,
				StoreChainId = ol.StoreChainId,
				OfferNumber = ol.OfferNumber,
				IsRejected = ol.IsRejected,
				favoriteId = ol.favoriteId,
				BrandName = ol.BrandName,
				RealmId = ol.RealmId,
				ShowImage = ol.ShowImage,
				OfferUrl = ol.OfferUrl,
				ShowCarousel = ol.ShowCarousel,
				CartURL = ol.CartURL,
				CouponUrl = ol.CouponUrl,
				CustServiceURL = ol.CustServiceURL
			};
			return conv;
		}

		/// <summary>
		/// The service id becomes ItemId; the local ID is left at its default, so callers that
		/// update a stored row copy it in afterwards.
		/// </summary>
		public static ItemLite Item2ItemLite(Item it){
			var conv = new ItemLite () {
				ItemId = it.id,
				ItemDesc = it.ItemDesc,
				CategoryId = it.CategoryId,
				CategoryName = it.CategoryName,
				nReg = it.nReg,
				selImg = it.selImg,
				utId = it.utId,
				delImg = it.delImg,
				GroupText = it.GroupText,
				NumOffer = it.NumOffer,
				__updatedAt = it.__updatedAt,
				RealmId = it.RealmId,
				syno_1 = it.syno_1,
				syno_2 = it.syno_2,
				syno_3 = it.syno_3,
				syno_4 = it.syno_4,
				syno_5 = it.syno_5
			};
			return conv;
		}

		public static Item ItemLite2Item(ItemLite itl){
			var conv = new Item () {
				id = itl.ItemId,
				ItemDesc = itl.ItemDesc,
				CategoryId = itl.CategoryId,
				CategoryName = itl.CategoryName,
				nReg = itl.nReg,
				selImg = itl.selImg,
				utId = itl.utId,
				delImg = itl.delImg,
				GroupText = itl.GroupText,
				NumOffer = itl.NumOffer,
				__updatedAt = itl.__updatedAt,
				RealmId = itl.RealmId,
				syno_1 = itl.syno_1,
				syno_2 = itl.syno_2,
				syno_3 = itl.syno_3,
				syno_4 = itl.syno_4,
				syno_5 = itl.syno_5
			};
			return conv;
		}



		/// <summary>
		/// Upserts each offer by its service id: a new row when none is stored, otherwise a fresh
		/// copy that carries the stored row's ID.
		/// </summary>
		public static void UpdateOfferLite(List<OfferApi> toUpdList){
			foreach (var o in toUpdList) {
				var olit = Database.GetItemOfferLite (o.id);
				if (olit == null) {
					olit = OfferApi2OfferLite (o);
					Database.SaveItemOffer (olit);
				} else {
					var oli = OfferApi2OfferLite (o);
					oli.ID = olit.ID;
					Database.SaveItemOffer (oli);
				}
			}
		}

		/// <summary>
		/// Saves a copy of every offer without looking up a stored row, so the local ID stays at
		/// its default.
		/// </summary>
		public static void InsertOfferLite(List<OfferApi> toUpdList){
			foreach (var o in toUpdList) {
				var olit = OfferApi2OfferLite (o);
				Database.SaveItemOffer (olit);
			}
		}

		/// <summary>
		/// Same upsert as UpdateOfferLite, keyed by the item's service id.
		/// </summary>
		public static void UpdateItemLite(List<Item> itApiList){
			foreach (var o in itApiList) {
				var itLit = Database.GetItemLite (o.id);
				if (itLit == null) {
					itLit = Item2ItemLite (o);
					Database.SaveItemLite (itLit);
				} else {
					var ili = Item2ItemLite (o);
					ili.ID = itLit.ID;
					Database.SaveItemLite (ili);
				}
			}
		}

		/// <summary>
		/// Unlike UpdateItemLite this reads itl.ID without a null check, so a row for item.id must
		/// already be stored.
		/// </summary>
		public static void UpdateItemLite2(Item item){
			var itl = Database.GetItemLite (item.id);
			var ili = Item2ItemLite (item);
			ili.ID = itl.ID;
			Database.SaveItemLite (ili);
		}

		/// <summary>
		/// Requires a stored offer row for offerapi.id, as oft.ID is read without a null check.
		/// </summary>
		public static void UpdateOfferLite2(OfferApi offerapi){
			var oft = Database.GetItemOfferLite (offerapi.id);
			var ofl = OfferApi2OfferLite (offerapi);
			ofl.ID = oft.ID;
			Database.SaveItemOffer (ofl);
		}

		/// <summary>
		/// Treats two offers as equal when their ids match, so Distinct or Union keeps one offer
		/// per id; GetHashCode needs a non-null id.
		/// </summary>
		public class OfferApiComparer : IEqualityComparer<OfferApi>
		{
			public bool Equals(OfferApi p1, OfferApi p2)
			{

				return (p1.id == p2.id);
			}

			// If Equals() returns true for a pair of objects 
			// then GetHashCode() must return the same value for these objects.

			public int GetHashCode(OfferApi p)
			{
				return p.id.GetHashCode(); 

			}

		}

		/// <summary>
		/// Rebuilds ItemInOfferApiManager in place from OfferApiManager and ItemApiManager; all
		/// three lists must be non-null. Each offer's itemid is a ';'-separated list of
		/// '|'-separated entries with the item id first. For example "12|a;34|b;" yields entries
		/// for items 12 and 34, each carrying the offer id in both id and offerid.
		/// </summary>
		public static void UpdateIIO(){

			App.ItemInOfferApiManager.Clear ();
			foreach (var o in App.OfferApiManager) {
				foreach(var item1 in o.itemid.Split(';'))
				{
					// A trailing ';' produces an empty entry, which is skipped here.
					if (item1 != String.Empty) {
						var it = new GetItemInOffer ();
						it.id = o.id;
						it.offerid = o.id;
						it.offertitle = RemoveDiacriticsGen (o.OfferTitle ?? string.Empty);
						it.offerdescription = RemoveDiacriticsGen (o.OfferDescription ?? string.Empty);
						it.brandname = RemoveDiacriticsGen (o.BrandName ?? string.Empty);
						it.realmId = o.RealmId;

						// Only the first '|' field, the item id, is used; the other fields are
						// ignored.
						string[] itemdet = item1.Split('|');


						List<Item> fitems = new List<Item>();
						// Each entry scans the whole item list, so the cost grows with offers ×
						// entries × items.
						fitems = App.ItemApiManager.Where (x=>x.id == itemdet[0]).ToList();

						if (fitems.Count > 0) {
							it.itemid = itemdet [0];
							it.itemdesc = App.RemoveDiacriticsGen(fitems.First ().ItemDesc ?? string.Empty);
							it.syno_1 = App.RemoveDiacriticsGen(fitems.First ().syno_1 ?? string.Empty);
							it.syno_2 = App.RemoveDiacriticsGen(fitems.First ().syno_2 ?? string.Empty);
							it.syno_3 = App.RemoveDiacriticsGen(fitems.First ().syno_3 ?? string.Empty);
							it.syno_4 = App.RemoveDiacriticsGen(fitems.First ().syno_4 ?? string.Empty);
							it.syno_5 = App.RemoveDiacriticsGen(fitems.First ().syno_5 ?? string.Empty);
							App.ItemInOfferApiManager.Add (it);
						} else {
							it.itemdesc = String.Empty;
							it.syno_1 = String.Empty;
							it.syno_2 = String.Empty;
							it.syno_3 = String.Empty;
							it.syno_4 = String.Empty;
							it.syno_5 = String.Empty;

						}
					}

				}
			}

		}

		public static void LoadData2()
		{
		}

		/// <summary>
		/// Runs five independent try blocks in order. A failure in one is logged with its
		/// LoadData-n tag and the next block still runs, so callers can get partially refreshed
		/// lists. DataLoaded becomes true only when the final Params read succeeds, whatever
		/// happened earlier.
		/// </summary>
		public static async Task LoadData()
		{

			try{

				// A failed request leaves no offers from the service, so the cache below is used.
				try {
					OfferApiManager = await App.ClientManager.InvokeApiAsync<List<OfferApi>>(String.Concat("getoffergen?offertype=O&userid=",UserIdManager),System.Net.Http.HttpMethod.Get,null);
				} catch (Exception exo) {
					SaveError ("LoadData-1::" + exo.Message);
					OfferApiManager = new List<OfferApi>();
				}


				// Each offer's save has its own try, so one bad row is logged and the others are
				// still stored.
				foreach (var offerapi in OfferApiManager) {

					try {


						var ofl = App.OfferApi2OfferLite (offerapi);
						// Zero means no stored row for this offer id; otherwise the stored row's
						// ID is reused.
						ofl.ID = App.Database.GetItemOfferLite (offerapi.id)?.ID ?? 0;
						App.Database.SaveItemOffer (ofl);

						// strFirstRun is static and never reset, so once any offer has been saved
						// in this process a later empty result no longer falls back to the cache.
						App.strFirstRun = "Yes";


					} catch (Exception exu) {
						SaveError ("LoadData-2::" + exu.Message);
					}
				}

				// The cache fallback runs only when the list is empty and no earlier LoadData call
				// in this process saved an offer.
				if (((OfferApiManager == null) || (OfferApiManager.Count == 0)) && (App.strFirstRun == "No")) {
					OfferApiManager = new List<OfferApi>();
					var listOfferLite = App.Database.GetItemsOfferLite ();
					foreach (var ol in listOfferLite) {
						var oa = App.OfferLite2OfferApi (ol);
						App.OfferApiManager.Add (oa);
					}
				}

				// If this request throws, the item loop is skipped and ItemApiManager keeps its
				// previous value, which is null on the first run.
				ItemApiManager = await App.ClientManager.InvokeApiAsync<List<Item>>(String.Concat("getitemgen?userid=",UserIdManager),System.Net.Http.HttpMethod.Get,null);

					// Items are saved without looking up a stored row, unlike the getitemaux
					// upsert below.
					foreach (var item in ItemApiManager) {
					var itl = App.Item2ItemLite (item);
					App.Database.SaveItemLite (itl);
				}


			} catch (Exception ex) {
				SaveError ("LoadData-3::" + ex.Message);


			}

			try{

				// Asks for items in the user's realm changed since lastUpdated, sent in the "s"
				// sortable format (yyyy-MM-ddTHH:mm:ss); these go to the local database only and
				// not into ItemApiManager.
				var itemsAux = await App.ClientManager.InvokeApiAsync<List<Item>>(String.Concat("getitemaux?userid=",UserIdManager, "&realmid=", UserLoggedManager._Realm, "&upddate=", UserLoggedManager.lastUpdated.ToString("s")),System.Net.Http.HttpMethod.Get,null);

				if (itemsAux.Count > 0) {
					App.UpdateItemLite (itemsAux);
				}

			} catch (Exception ex) {
				SaveError ("LoadData-4::" + ex.Message);


			}


			try{

			// The list is cleared before the table read, so if the read throws, storeRegions stays
			// empty until the next call.
			App.storeRegions.Clear();




				var listStoreRegionz = await ClientManager.GetTable<StoreRegionz>().ToListAsync ();

				foreach (var sr in listStoreRegionz) {
				
						var sr1 = new StoreRegion () {
							Cargo = sr.Cargo,
							ChainName = sr.ChainName,
							Colonia = sr.Colonia,
							EMail = sr.EMail,
							id = sr.Id,
							RealmId = sr.RealmId,
							RegionId = sr.RegionId,
							RegionName = sr.RegionName,
							__createdAt = sr.__createdAt,
							__updatedAt = sr.__updatedAt,
							searchkey = sr.searchkey,
							StoreAdress=sr.StoreAdress,
							StoreAdressNum = sr.StoreAdressNum,
							StoreChainId = sr.StoreChainId,
							StoreId = sr.StoreId,
							StoreLatitude = sr.StoreLatitude,
							StoreLongitude = sr.StoreLongitude,
							StoreName = sr.StoreName,
							StorePhone = sr.StorePhone,
							TheGeom = sr.TheGeom,
							UserId = sr.UserId,
							uvStoreId = sr.uvStoreId,
							uvStoreLogo = sr.uvStoreLogo,
							ZipCode = sr.ZipCode
						};
					
						App.storeRegions.Add (sr1);

					}

				// Stores whose region lies within its RatioKm of the position; no position, none.
				regions = await ClientManager.GetTable<Region>().ToListAsync ();
				// A position is requested only while PositionStatus is still empty; after one
				// attempt, even a failed one, later calls reuse the stored status and coordinates.
				if (PositionStatus == string.Empty) {
					await GetPosition ();
				}
				// Example: a region with RatioKm 5 whose centre is 3.2 km from the device keeps
				// all its stores. A StoreId is listed once per matching StoreRegion row, so
				// duplicates can appear.
				storeRegionsFound = storeRegions.Where (sr => PositionStatus == "OK" && regions.Any (r => r.id == sr.RegionId &&
					GeoCodeCalc.CalcDistance (Latitude, Longitude, r.Latitude, r.Longitude, GeoCodeCalcMeasurement.Kilometers) <= r.RatioKm))
					.Select (sr => sr.StoreId).ToList ();

			} catch (Exception ex) {
				SaveError ("LoadData-5::" + ex.Message);


			}

			try{

				// Same indexing as UpdateIIO, but into a new list instead of clearing the shared
				// one.
				ItemInOfferApiManager = new List<GetItemInOffer>();

				foreach (var o in App.OfferApiManager) {

					foreach(var item1 in o.itemid.Split(';'))
					{
						if (item1 != String.Empty) {
							var it = new GetItemInOffer ();
							it.id = o.id;
							it.offerid = o.id;
							it.offertitle = RemoveDiacriticsGen (o.OfferTitle ?? string.Empty);
							it.offerdescription = RemoveDiacriticsGen (o.OfferDescription ?? string.Empty);
							it.brandname = RemoveDiacriticsGen (o.BrandName ?? string.Empty);
							it.realmId = o.RealmId;


						string[] itemdet = item1.Split('|');


						List<Item> fitems = new List<Item> ();
						// If ItemApiManager is still null this throws, ending the step; the list
						// keeps the entries added so far.
						fitems = App.ItemApiManager.Where (x => x.id == itemdet [0]).ToList ();

							if (fitems.Count > 0) {
								it.itemid = itemdet [0];
								it.itemdesc = App.RemoveDiacriticsGen (fitems.First ().ItemDesc ?? string.Empty);
								it.syno_1 = App.RemoveDiacriticsGen (fitems.First ().syno_1 ?? string.Empty);
								it.syno_2 = App.RemoveDiacriticsGen (fitems.First ().syno_2 ?? string.Empty);
								it.syno_3 = App.RemoveDiacriticsGen (fitems.First ().syno_3 ?? string.Empty);
								it.syno_4 = App.RemoveDiacriticsGen (fitems.First ().syno_4 ?? string.Empty);
								it.syno_5 = App.RemoveDiacriticsGen (fitems.First ().syno_5 ?? string.Empty);
								App.ItemInOfferApiManager.Add (it);
							} else {
								it.itemdesc = String.Empty;
								it.syno_1 = String.Empty;
								it.syno_2 = String.Empty;
								it.syno_3 = String.Empty;
								it.syno_4 = String.Empty;
								it.syno_5 = String.Empty;

							}
						}
					}
				}

			} catch (Exception ex) {
				SaveError ("LoadData-6::" + ex.Message);


			}


			try{

				// Parameters are the last step, and only their successful load sets DataLoaded.
				__ParametrosApp = await ClientManager.GetTable<Params> ().ToListAsync ();
				DataLoaded = true;
			} catch (Exception ex) {
				SaveError ("LoadData-7::" + ex.Message);

			}
		}


			
		/// <summary>
		/// Replaces each character of dia with the one at the same index in rep, after Trim on
		/// both. The hyphen's counterpart is a space that Trim turns into an empty string, so
		/// hyphens are removed: "Café-Olé" becomes "CafeOle". The input must not be null, which is
		/// why callers pass "?? string.Empty".
		/// </summary>
		public static string RemoveDiacriticsGen(string text) 
		{
			int i = 0;
			String dia = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç-";
			String rep = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc  ";
			char c;
			for (int ix = 0; ix < dia.Length; ix++) {
				c = dia[ix];
				text = text.Replace (c.ToString().Trim(), rep[i].ToString().Trim());
				i++;
			}
			return text;
		}

		private static double ToRad(double num) {
			return num * Math.PI / 180;
		}

		/// <summary>
		/// Example: points one degree of latitude apart give acos(cos(0.017453)) × 6371 ≈ 111.19
		/// km.
		/// </summary>
		public static double GetDistance(double lat1, double lon1, double lat2, double lon2) {
			lat1 = ToRad(lat1);
			lon1 = ToRad(lon1);
			lat2 = ToRad(lat2);
			lon2 = ToRad(lon2);

			// Spherical law of cosines with a radius of 6371 km, so the result is in kilometres.
			// This uses a different radius from GeoCodeCalc's 6367 km, so the two methods give
			// slightly different numbers. Min(1, ...) keeps Acos in its domain for close points.
			return Math.Acos(Math.Min(1, Math.Sin(lat1) * Math.Sin(lat2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Cos(lon2 - lon1))) * 6371;
		}

		/// <summary>
		/// Asks geolocator1 for one fix and records the outcome in PositionStatus, Latitude and
		/// Longitude. The continuation is awaited, so these fields are already set when the
		/// returned task completes without an error.
		/// </summary>
		public static async Task GetPosition ()
		{
			// Any exception, including a null geolocator1, is swallowed, and PositionStatus keeps
			// its previous value.
			try
			{
				// Each call replaces cancelSource with a new source whose token goes to this
				// request.
				cancelSource = new CancellationTokenSource();
				IsBusy = true;


				// The continuation runs through scheduler, the synchronization context captured
				// when App's static fields were first initialized.
				await geolocator1.GetPositionAsync(10000, cancelSource.Token, true)
						.ContinueWith(t =>
						{
							IsBusy = false;
							// A fault is expected to wrap a GeolocationException; any other
							// exception type makes this cast throw, and the outer catch swallows
							// it with PositionStatus unchanged.
							if (t.IsFaulted)
								PositionStatus = ((GeolocationException)t.Exception.InnerException).Error.ToString();
							else if (t.IsCanceled)
								PositionStatus = "Canceled";
							else
							{
								// "OK" is the only status that LoadData's nearby-store filter
								// accepts.
								PositionStatus = "OK";
								Latitude = t.Result.Latitude;
								Longitude = t.Result.Longitude;
						}
					
					}, scheduler);



			}
			catch (Exception ex)
			{
			}
		}






	}
}
