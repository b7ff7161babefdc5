/*
 * Builds a product-search page: a category picker, a search box and a list of items, with a banner
 * image and an add-product button. OnAppearing waits for the app's shared data, syncs realms,
 * items and offers with the server and the local database, then binds the default list. Search
 * filters the list in two stages: a prefix match on item descriptions, then a word match over
 * offer rows whose item ids are merged into the result. The picker, search box, list taps and
 * OnAppearing all share the fields items, itemsv2 and realmId, so a change to one of them alters
 * what the others show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace TodoXaml
{
	public partial class Favoritos : ContentPage
	{
		private StackLayout mainStackLayOut;
		private StackLayout stack3;
		private StackLayout stack2;
		/// <summary>
		/// Holds either a realm id or the sentinel text "Todas las Categorias", which every filter
		/// on this page treats as "no realm filter".
		/// </summary>
		private string realmId;
		private SearchBar searchBar;
		/// <summary>
		/// The item list the page filters. It is null until OnAppearing, the picker or the add
		/// button first fills it, which is why the TextChanged handler checks it.
		/// </summary>
		public List<Item> items;
		/// <summary>
		/// Offer rows searched word by word. OnAppearing sets it to App.ItemInOfferApiManager as
		/// is, with no ToList, so it refers to the app's list.
		/// </summary>
		public List<GetItemInOffer> itemsv2;
		/// <summary>
		/// Result of the word-search stage. It is narrowed once per search word and then mapped
		/// back to items by item id.
		/// </summary>
		public List<GetItemInOffer> itemsv2Found;
		public List<Item> itfound;
		/// <summary>
		/// Counts OnAppearing passes. It is passed to ActualizaRealm, where the value 1 means a
		/// full realm load and any other value means a fetch of changes only.
		/// </summary>
		private int appearing;
		private ListView lv;
		private Button btnAddProdct;
		private Image logo;
		private Picker RealmPicker;
		private ActivityIndicator activity;
		private Image imgBanner;
		private Image backgroundImage;
		private Image closeImg;
		private AbsoluteLayout absoluteLayout;
		private Label lblCat;
		/// <summary>
		/// Starts at 0, so the constructor's increment always makes it 1. realmIdAnt therefore
		/// starts equal to the sentinel.
		/// </summary>
		private int onAppearing;
		/// <summary>
		/// The realm in effect when the page last went away or a row was tapped. OnAppearing
		/// compares it with realmId to decide whether to clear the search text.
		/// </summary>
		public string realmIdAnt;

		#region Constructor
		/// <summary>
		/// Builds the whole view tree in code and wires the event handlers. Data is not loaded
		/// here; items, itemsv2 and the picker entries stay empty until OnAppearing runs.
		/// </summary>
		public Favoritos()
		{
			mainStackLayOut = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(2, 5),
				BackgroundColor = Color.FromRgb(46, 204, 112),
				Spacing = 2
			};

			stack3 = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				BackgroundColor = Color.FromRgb(46, 204, 112),
			};

			stack2 = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				BackgroundColor = Color.FromRgb(241, 196, 44),
			};

			realmId = "Todas las Categorias";
			searchBar = new SearchBar
			{
				Placeholder = "Busca y agrega a tu lista"
			};

			// The list height scales with the screen height. For a 640-unit screen this gives 640
			// * 450 / 640 = 450.
			lv = new ListView
			{
				BackgroundColor = Color.FromRgb(46, 204, 112),
				HeightRequest = App.ScreenSize.Height * 450 / 640,
			};

			btnAddProdct = new Button();
			logo = new Image();

			RealmPicker = new Picker
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.FromRgb(241, 196, 44),
			};

			activity = new ActivityIndicator
			{
				Color = Color.White,
				IsEnabled = true
			};

			imgBanner = new Image();
			backgroundImage = new Image();
			closeImg = new Image();
			absoluteLayout = new AbsoluteLayout();
			lblCat = new Label { TextColor = Color.Black };
			realmIdAnt = string.Empty;

			// Only on iOS does the page set its own tab title, icon and background here.
			if (Device.OS == TargetPlatform.iOS)
			{
				Title = "Mi Lista";
				Icon = "favorites.png";
				BackgroundColor = Color.FromRgb(46, 204, 112);
			}

			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition {Height = 80}
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
				},
				BackgroundColor = Color.FromRgb(46, 204, 112),
				RowSpacing = 0
			};

			onAppearing++;
			if (onAppearing == 1)
			{
				realmIdAnt = realmId;
			}

			activity.IsVisible = true;
			activity.IsRunning = true;
			activity.IsEnabled = true;
			btnAddProdct.TextColor = Color.Black;
			btnAddProdct.Text = "Agregar Producto";
			btnAddProdct.BorderWidth = 3;
			btnAddProdct.BorderColor = Color.Black;
			// Starts disabled. Only the search handlers enable it, and only after a search of
			// three or more characters finds no prefix match.
			btnAddProdct.IsEnabled = false;

			logo.Source = ImageSource.FromFile("Logo.png");

			// Saves the search text as a new user product for the current realm. It then reloads
			// items for that realm from the server and shows just the entries HasToSearch accepts,
			// so the list holds the product that was just added.
			btnAddProdct.Clicked += async (sender, e) =>
			{
				App.IsConn = App.ConnServ.IsConnected();
				if (!App.IsConn)
				{
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}

				try
				{
					var tbUserProd = App.ClientManager.GetTable<UserProd>();

					var userProd = new UserProd()
					{
						UserId = App.UserLoggedManager.id,
						ProductName = searchBar.Text,
						RealmId = realmId
					};

					await tbUserProd.InsertAsync(userProd);

					string function = "getitem?userid=" + App.UserIdManager + "&realmid=" + realmId;
					// This replaces items with the server's list for realmId. Later searches run
					// over this list until the picker or OnAppearing resets it.
					items = await App.ClientManager.InvokeApiAsync<List<Item>>(function, HttpMethod.Get, null);

					var matchingItems = items.Where(HasToSearch).ToList();
					lv.ItemsSource = matchingItems;

					await DisplayAlert("Insertar Producto", "El producto se añadió con exito", "Aceptar");
				}
				catch (Exception ex)
				{
					await DisplayAlert("Insertar Producto", ex.Message, "Aceptar");
				}
			};

			// Switches the category. For the sentinel, items is the full App.ItemApiManager;
			// otherwise realmId comes from the first realm whose name equals the picked entry, and
			// items keeps only that realm's entries.
			RealmPicker.SelectedIndexChanged += (sender, e) =>
			{
				if (RealmPicker.Items[RealmPicker.SelectedIndex].ToString() == "Todas las Categorias")
				{
					realmId = "Todas las Categorias";
					items = App.ItemApiManager;
				}
				else
				{
					realmId = App.__Realms.Where(x => x.RealmName == RealmPicker.Items[RealmPicker.SelectedIndex].ToString()).ToList().First().id;
					items = App.ItemApiManager.Where(x => x.RealmId == realmId).ToList();
				}

				// The default list: only entries with nReg 1 or 2, those with 1 first. Entries
				// with nReg 0 appear only through search.
				itfound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();

				lv.ItemsSource = itfound;
				var templateItem = new DataTemplate(typeof(UserItemCell));
				lv.ItemTemplate = templateItem;
			};

			// Runs the live search on every keystroke. SearchText repeats the same steps when
			// OnAppearing restores a saved query.
			searchBar.TextChanged += (sender, e) =>
			{
				// items is null until the page has loaded its data.
				if (searchBar.Text == null || items == null)
					return;

				List<Item> itFound;
				// Under three characters no search runs. The add button is disabled, and only an
				// emptied box restores the default list; a one- or two-character query leaves the
				// current list showing.
				if (searchBar.Text.Length < 3)
				{
					btnAddProdct.IsEnabled = false;

					if (searchBar.Text == string.Empty)
					{
						itFound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();

						lv.ItemsSource = itFound;
					}

					return;
				}
				else if (searchBar.Text == string.Empty)
				{
					itFound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();
				}
				else if (searchBar.Text.Length < 3)
				{
					if (realmId == "Todas las Categorias")
					{
						itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0).ToList();
					}
					else
					{
						itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0 && a.RealmId == realmId).ToList();
					}
				}
				else if (realmId == "Todas las Categorias")
				{
					itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0).ToList();
				}
				else
				{
					itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0 && a.RealmId == realmId).ToList();
				}

				// The add button depends only on the prefix stage: it is enabled when no
				// description starts with the query, even if the word stage below later adds
				// items.
				if (itFound != null)
				{
					if (itFound.Count() == 0)
						btnAddProdct.IsEnabled = true;
					else
						btnAddProdct.IsEnabled = false;
				}

				string strToSearch = searchBar.Text.ToLower();
				// An empty separator array makes Split break on whitespace. RemoveEmptyEntries
				// drops the gaps between repeated spaces, so "leche  entera" gives the two words
				// "leche" and "entera".
				string[] strWords = strToSearch.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

				itemsv2Found = itemsv2;

				// Each pass narrows the previous result, so a row must match every word. Within
				// one word the fields are ORed: a word matches when any space-separated token of
				// the description, the five synonyms, the offer title or the offer description
				// starts with it, or when the whole brand name does.
				foreach (string strWord in strWords)
				{
					if (realmId == "Todas las Categorias")
					{
						itemsv2Found = itemsv2Found.Where(a => a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord))||
						a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.brandname.ToLower().StartsWith(strWord) ||
						a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord))).ToList();
					}
					else
					{
						itemsv2Found = itemsv2Found.Where(a => 
						(a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.brandname.ToLower().StartsWith(strWord) ||
						a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
						a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord))) &&
						a.realmId == realmId).ToList();
					}
				}

				if (itemsv2Found.Count() > 0)
				{
					// The offer rows found are reduced to distinct item ids, and those ids pick
					// items with nReg 0 from the current items.
					List<string> itDist = itemsv2Found.Select(x => x.itemid).Distinct().ToList();
					List<Item> itfd = new List<Item>();
					itfd = items.Where(a => itDist.ToArray().Contains(a.id) && a.nReg == 0).ToList();

					// The word-stage items are appended after the prefix matches, skipping any id
					// already listed, so prefix matches stay first and no item appears twice.
					if(itFound.Count == 0)
						itFound = itfd;
					else
					{
						foreach (var ifound in itfd)
						{
							if(itFound.Where(x => x.id == ifound.id).Count() == 0)
								itFound.Add(ifound);
						}
					}
				}

				lv.ItemsSource = itFound;
			};

			lv.SeparatorVisibility = SeparatorVisibility.Default;
			lv.RowHeight = 40;

			// Opening a row requires a connection. It also records the current realm in realmIdAnt
			// before the offers page is shown.
			lv.ItemTapped += async (sender, e) =>
			{
				App.IsConn = App.ConnServ.IsConnected();
				if (!App.IsConn)
				{
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}

				realmIdAnt = realmId;
				var item = (Item)e.Item;

				try
				{
					List<OfferApi> offersForItem;

					// An offer qualifies when its itemid contains the tapped item's id, its
					// OfferUntil date is today or later, and its store is in
					// App.storeRegionsFound. A realm match is required too unless the sentinel is
					// selected.
					if (realmId == "Todas las Categorias")
					{
						offersForItem = App.OfferApiManager.Where(x => x.itemid.Contains(item.id) && DateTime.Today <= x.OfferUntil.Date &&
							App.storeRegionsFound.ToArray().Contains(x.StoreId)).ToList();
					}
					else
					{
						offersForItem = App.OfferApiManager.Where(x => x.RealmId == realmId && x.itemid.Contains(item.id) && 
							DateTime.Today <= x.OfferUntil.Date && App.storeRegionsFound.ToArray().Contains(x.StoreId)).ToList();
					}

					offersForItem = offersForItem.OrderBy(x => x.BrandName).ToList();
					// The page passes itself to ShowOffersPage and shows it modally inside its own
					// NavigationPage, so the offers page gets a navigation bar.
					var showOffersPage = new ShowOffersPage(offersForItem, item.ItemDesc, item, this);
					var navigationPage = new NavigationPage(showOffersPage);

					await Navigation.PushModalAsync(navigationPage);

					// Clears the highlight left on the tapped row.
					lv.SelectedItem = null;
				}
				catch (Exception ex)
				{
					await DisplayAlert("Mi Lista", ex.Message, "Aceptar");
				}
			};

			stack3.Children.Add(logo);
			stack2.Children.Add(RealmPicker);
			stack2.Children.Add(btnAddProdct);

			grid.Children.Add(stack3, 0, 0);
			Grid.SetRow(stack3, 0);
			Grid.SetColumn(stack3, 0);
			mainStackLayOut.Children.Add(grid);
			mainStackLayOut.Children.Add(stack2);
			mainStackLayOut.Children.Add(searchBar);
			mainStackLayOut.Children.Add(activity);
			mainStackLayOut.Children.Add(lv);
			mainStackLayOut.Children.Add(lblCat);

			if (Device.OS == TargetPlatform.iOS)
			{
				// The main content takes 463/568 of the screen height. On a 568-unit screen that
				// is 463, and the 70-high banner starts at 568 - 127 = 441 on iOS, or 435 with the
				// Android offset.
				absoluteLayout.Children.Add(mainStackLayOut, new Rectangle(0, 0, App.ScreenSize.Width, App.ScreenSize.Height * 463 / 568));
				absoluteLayout.Children.Add(imgBanner, new Rectangle(0, App.ScreenSize.Height - 127, App.ScreenSize.Width, 70));
			}
			else
			{
				absoluteLayout.Children.Add(mainStackLayOut, new Rectangle(0, 0, App.ScreenSize.Width, App.ScreenSize.Height * 463 / 568));
				absoluteLayout.Children.Add(imgBanner, new Rectangle(0, App.ScreenSize.Height - 133, App.ScreenSize.Width, 70));
			}

			IDisplay metric = DependencyService.Get<IDisplay>(DependencyFetchTarget.GlobalInstance);

			// The background and close images use proportional bounds (AbsoluteLayoutFlags.All),
			// so their positions and sizes are fractions of the layout. Both start hidden.
			absoluteLayout.Children.Add(backgroundImage, new Rectangle(0.5, 0.5, 0.8, 0.8), AbsoluteLayoutFlags.All);

			// An iOS display whose IDisplay height is 960 gets its own close-icon position; every
			// other device uses the second one.
			if (Device.OS == TargetPlatform.iOS && metric.Height == 960)
			{
				absoluteLayout.Children.Add(closeImg, new Rectangle(0.18, 0.1, 0.05, 0.05), AbsoluteLayoutFlags.All);
			}
			else
			{
				absoluteLayout.Children.Add(closeImg, new Rectangle(0.12, 0.12, 0.05, 0.05), AbsoluteLayoutFlags.All);
			}

			backgroundImage.IsVisible = false;
			closeImg.IsVisible = false;

			TapGestureRecognizer tapGestureRegAd = new TapGestureRecognizer();

			// Handles a banner tap according to the banner's action. A URL action, or no action at
			// all, opens the link: with the system browser on iOS, or with an in-app WebPage on
			// Android. A "SCREEN" action stores the banner's search text and store chain in App
			// and switches tabs. Any other action does nothing and is not logged.
			tapGestureRegAd.Tapped += async (sender, e) =>
			{
				Banner b;
				bool RecordAction = false;
				var imgSender = (Image)sender;
				// The banner is found through the ClassId of the tapped image; an image that shows
				// no known banner does nothing.
				b = App.BannerManager.Where(x => x.id == imgSender.ClassId).FirstOrDefault();
				if (b == null)
					return;

				if (b.BannerAction == "URL" || b.BannerAction == null || b.BannerAction == string.Empty)
				{
					// The click is logged for URL and empty actions even when the banner has no
					// URL to open.
					RecordAction = true;

					if (b.BannerUrl != null && b.BannerUrl != string.Empty)
					{
						if (Device.OS == TargetPlatform.iOS)
							Device.OpenUri(new Uri(b.BannerUrl));

						if (Device.OS == TargetPlatform.Android)
							await Navigation.PushModalAsync(new WebPage(b.BannerUrl, b.BannerName));
					}
				}
				else
				{
					if (b.BannerAction == "SCREEN")
					{
						RecordAction = true;

						// Null and empty values are both stored as string.Empty, so whatever reads
						// App.BannerSearchStr and App.BannerStoreChainId only has to test for
						// empty.
						if (b.BannerSearchStr != null && b.BannerSearchStr != string.Empty)
							App.BannerSearchStr = b.BannerSearchStr;
						else
							App.BannerSearchStr = string.Empty;

						if (b.StoreChainId != null && b.StoreChainId != string.Empty)
							App.BannerStoreChainId = b.StoreChainId;
						else
							App.BannerStoreChainId = string.Empty;

						// Requires this page's Parent to be a TabbedPage with at least three
						// children; otherwise the cast or the index throws. Children[2] is the
						// third tab.
						var mainPage = (TabbedPage)this.Parent;
						mainPage.CurrentPage = mainPage.Children[2];
					}
				}

				if (RecordAction)
				{
					// The click is logged as a UserAction with screen "INICIO". If the insert
					// fails, only an alert is shown; the navigation already done is not undone.
					var userAction = new UserAction();
					userAction.ActionType = "BANNER_CLICK";
					userAction.UserId = App.UserIdManager;
					userAction.StoreId = b.StoreChainId;
					userAction.Screen = "INICIO";
					userAction.ItemsFounded = 0;
					userAction.StrToSearch = string.Empty;
					userAction.BannerId = b.id;

					try
					{
						await App.ClientManager.GetTable<UserAction>().InsertAsync(userAction);
					}
					catch (Exception ex)
					{
						await DisplayAlert("Conexion", ex.Message, "Aceptar");
					}
				}
			};

			imgBanner.GestureRecognizers.Add(tapGestureRegAd);

			BackgroundColor = Color.FromRgb(46, 204, 112);
			// Device.OnPlatform picks the top padding: 20 on iOS and 0 on Android and Windows
			// Phone.
			Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
			Content = absoluteLayout;
		}
		#endregion

		/// <summary>
		/// Sets App.BannerCount to 2 and saves the current realm in realmIdAnt, so the next
		/// OnAppearing keeps the search text unless the realm changes after this point.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			App.BannerCount = 2;
			realmIdAnt = realmId;
		}

		/// <summary>
		/// A public way to run the full OnAppearing refresh, including the server sync, from
		/// outside this page.
		/// </summary>
		public void callOnAppearing()
		{
			OnAppearing();
		}

		/// <summary>
		/// Keeps App.__Realms and the local L_Realm2 table in step. A value of 1 for _appearing
		/// means a full load; any other value fetches only realms changed since the newest
		/// __updatedAt already held.
		/// </summary>
		async Task ActualizaRealm(int _appearing)
		{
			List<Realm> realmsApi = new List<Realm>();

			if (_appearing == 1)
			{
				// An empty local table means the app has no cached realms. All realms are then
				// fetched and each one is saved locally; otherwise App.__Realms is rebuilt from
				// the cached rows and the server is not called.
				if (App.Database.GetItems_L_Realm2().ToList().Count() == 0)
				{
					App.__Realms = await App.ClientManager.InvokeApiAsync<List<Realm>>("getrealm?rid=TODOS", HttpMethod.Get, null);

					foreach (var r in App.__Realms)
					{
						App.Database.SaveItemImageL_Realm2(new L_Realm2()
						{
							EntityId = r.id,
							RealmName = r.RealmName,
							RValue = r.RValue,
							GValue = r.GValue,
							BValue = r.BValue,
							orden = r.orden,
							__updatedAt = r.__updatedAt
						});

					}
				}
				else
				{
					var l_realm2 = new List<L_Realm2>();
					l_realm2 = App.Database.GetItems_L_Realm2().ToList();

					App.__Realms = new List<Realm>();
					foreach (var r in l_realm2)
					{
						App.__Realms.Add(new Realm()
						{
							id = r.EntityId,
							RealmName = r.RealmName,
							RValue = r.RValue,
							GValue = r.GValue,
							BValue = r.BValue,
							orden = r.orden,
							__updatedAt = r.__updatedAt
						});

					}
				}

			}
			else
			{
				// App.__Realms must already hold at least one realm, because Max throws on an
				// empty sequence.
				DateTimeOffset LastDate;
				LastDate = App.__Realms.Max(w => w.__updatedAt);
				// AddHours keeps the offset but moves the clock back by the offset's whole hours.
				// For a whole-hour offset, the local fields then read as UTC time.
				LastDate = LastDate.AddHours(LastDate.Offset.Hours * (-1));
				// Round-trip format with the "T" replaced by a space, cut to 23 characters, gives
				// the shape yyyy-MM-dd HH:mm:ss.fff; the offset and extra fraction digits are
				// dropped.
				string LastDateStr = LastDate.ToString("o").Replace("T", " ").Remove(23);
				string LastDateStr2 = LastDate.Month + "/" + LastDate.Day + "/" + LastDate.Year;
				string[] wordsStrToSearch = LastDateStr.Split(new char[] { ' ' });
				// The date part is rebuilt as month/day/year without padding, so the final query
				// value has the shape M/d/yyyy HH:mm:ss.fff.
				LastDateStr = LastDateStr.Replace(wordsStrToSearch[0], LastDateStr2);

				realmsApi = await App.ClientManager.InvokeApiAsync<List<Realm>>("getscchange?upddate=" + LastDateStr, HttpMethod.Get, null);

				if (realmsApi.Count > 0)
				{
					foreach (var oa1 in realmsApi)
					{
						// A changed realm replaces the old entry at the same index, so the list
						// order is kept. Its cached row is then updated, or created if missing.
						int idx = App.__Realms.FindIndex(x => x.id == oa1.id);
						if (idx > -1)
						{
							App.__Realms.RemoveAt(idx);
							App.__Realms.Insert(idx, oa1);

							var realm2 = App.Database.GetItemL_Realm2(oa1.id);

							if (realm2 != null)
							{
								realm2.RealmName = oa1.RealmName;
								realm2.RValue = oa1.RValue;
								realm2.GValue = oa1.GValue;
								realm2.BValue = oa1.BValue;
								realm2.orden = oa1.orden;
								realm2.__updatedAt = oa1.__updatedAt;

								App.Database.SaveItemImageL_Realm2(realm2);

							}
							else
							{
								App.Database.SaveItemImageL_Realm2(new L_Realm2()
								{
									EntityId = oa1.id,
									RealmName = oa1.RealmName,
									RValue = oa1.RValue,
									GValue = oa1.GValue,
									BValue = oa1.BValue,
									orden = oa1.orden,
									__updatedAt = oa1.__updatedAt
								});
							}
						}
						else
						{
							// A realm id not yet known is appended to the list and saved as a new
							// cached row.
							App.__Realms.Add(oa1);
							App.Database.SaveItemImageL_Realm2(new L_Realm2()
							{
								EntityId = oa1.id,
								RealmName = oa1.RealmName,
								RValue = oa1.RValue,
								GValue = oa1.GValue,
								BValue = oa1.BValue,
								orden = oa1.orden,
								__updatedAt = oa1.__updatedAt
							});
						}
					}
				}
			}
		}

		/// <summary>
		/// The main refresh. It waits for the app's data and checks for a region, data lists and a
		/// connection, returning with an alert if any is missing. It then syncs realms, items and
		/// offers, rebuilds the bound list and restores any search. Any exception hides the spinner
		/// and is shown as an alert.
		/// </summary>
		protected override async void OnAppearing()
		{
			base.OnAppearing();

			// Polls every 500 ms until App.DataLoaded is set. The delay runs at least once, even
			// when the data is already loaded.
			do
			{
				await Task.Delay(500);
			}
			while (!App.DataLoaded);

			// With no store region found, the page cannot filter offers, so it sends the user to
			// the first tab and loads nothing.
			if (App.storeRegionsFound.Count == 0)
			{
				await DisplayAlert("Selecciona Tu Region De Interés", "No pudimos usar tu localizacion para definir los especiales cercanos a ti, selecciona tu region de interes en el cuadro del centro", "Aceptar");
				App.myTabbedPage.CurrentPage = App.myTabbedPage.Children[0];
				return;
			}
			
			try
			{
				// Incremented before the checks below, so a pass that returns early still counts.
				appearing = appearing + 1;

				// These three shared lists must exist before anything else runs, because every
				// step below reads them.
				if (App.ItemApiManager == null || App.OfferApiManager == null || App.ItemInOfferApiManager == null)
				{
					activity.IsVisible = false;
					activity.IsRunning = false;
					await DisplayAlert("Conexion", "Espere un momento a que se cargue la Información de la pantalla inicial", "Aceptar");
					return;
				}
				
				App.IsConn = App.ConnServ.IsConnected();
				if (!App.IsConn)
				{
					activity.IsVisible = false;
					activity.IsRunning = false;
					await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;
				}

				// Awaited, so the picker below is filled with the realms just loaded.
				await ActualizaRealm(appearing);
				// Realm names are added sorted and only when missing, so repeat passes add only
				// new realms. Existing entries are never removed or reordered.
				foreach (var realm in App.__Realms.OrderBy(x => x.RealmName).ToList())
				{
					if (RealmPicker.Items.Where(x => x == realm.RealmName).Count() == 0)
					{
						RealmPicker.Items.Add(realm.RealmName);
					}
				}

				if (RealmPicker.Items.Where(x => x == "Todas las Categorias").Count() == 0)
				{
					RealmPicker.Items.Insert(0, "Todas las Categorias");
				}

				// The sentinel is always inserted at index 0, so this selects "all categories" and
				// raises SelectedIndexChanged; a category the user picked is kept.
				if (RealmPicker.SelectedIndex < 0)
					RealmPicker.SelectedIndex = 0;
				// The picker's width is twice App.GWidht plus 40.
				RealmPicker.WidthRequest = App.GWidht + App.GWidht + 40;

				// An empty local item table is seeded with every item once. Later passes write
				// only changes, through App.UpdateItemLite.
				if (App.Database.GetItemsLite().ToList().Count == 0)
				{
					foreach (var item in App.ItemApiManager)
					{
						ItemLite itemLite = App.Item2ItemLite(item);
						App.Database.SaveItemLite(itemLite);
					}
				}

				bool itemsChanged = false;

				#region ItemAux
				// Uses the same date-string steps as ActualizaRealm, built from the newest item
				// __updatedAt, so the server returns only items changed since then.
				DateTimeOffset LastDateItem;
				LastDateItem = App.ItemApiManager.Max(x => x.__updatedAt);
				LastDateItem = LastDateItem.AddHours(LastDateItem.Offset.Hours * (-1));
				string LastDateItemStr = LastDateItem.ToString("o").Replace("T", " ").Remove(23);
				string LastDateItemStr2 = LastDateItem.Month + "/" + LastDateItem.Day + "/" + LastDateItem.Year;
				string[] wordsStrToSearchItem = LastDateItemStr.Split(new char[] { ' ' });
				LastDateItemStr = LastDateItemStr.Replace(wordsStrToSearchItem[0], LastDateItemStr2);

				var itApiList = await App.ClientManager.InvokeApiAsync<List<Item>>("getitemaux?userid=" + App.UserIdManager + 
					"&realmid=" + realmId +	"&upddate=" + LastDateItemStr, HttpMethod.Get, null);

				if (itApiList.Count > 0)
				{
					itemsChanged = true;

					App.UpdateItemLite(itApiList);

					// Changed items are removed by id and the new versions appended. Unlike the
					// realm and offer updates, this moves them to the end of the list.
					App.ItemApiManager.RemoveAll(x => itApiList.Select(y => y.id).Contains(x.id));
					App.ItemApiManager.AddRange(itApiList);
				}
				#endregion

				// The local offer table is seeded the same way as the item table.
				if (App.Database.GetItemsOfferLite().ToList().Count == 0)
				{
					foreach (var offer in App.OfferApiManager)
					{
						OfferLite offerLite = App.OfferApi2OfferLite(offer);
						App.Database.SaveItemOffer(offerLite);
					}
				}

				#region OfferAux
				DateTimeOffset LastDateOffer;
				// New offers are found by the newest __createdAt; changed offers are found
				// separately below by the newest __updatedAt.
				LastDateOffer = App.OfferApiManager.Max(x => x.__createdAt);
				LastDateOffer = LastDateOffer.AddHours(LastDateOffer.Offset.Hours * (-1));
				string LastDateOfferStr = LastDateOffer.ToString("o").Replace("T", " ").Remove(23);
				string LastDateOfferStr2 = LastDateOffer.Month + "/" + LastDateOffer.Day + "/" + LastDateOffer.Year;
				string[] wordsStrToSearchOffer = LastDateOfferStr.Split(new char[] { ' ' });
				LastDateOfferStr = LastDateOfferStr.Replace(wordsStrToSearchOffer[0], LastDateOfferStr2);

				var oaApiList = await App.ClientManager.InvokeApiAsync<List<OfferApi>>("getofferaux?offertype=O&userid=" + App.UserIdManager +
					"&realmid=TODAS LAS CATEGORIAS&upddate=" + LastDateOfferStr, HttpMethod.Get, null);

				if (oaApiList.Count > 0)
				{
					itemsChanged = true;

					foreach (var oa in oaApiList)
					{
						OfferLite offerLite = App.OfferApi2OfferLite(oa);
						App.Database.SaveItemOffer(offerLite);

						// New offers are appended before the change query's date is computed, so
						// that date already includes them.
						App.OfferApiManager.Add(oa);
					}
				}

				DateTimeOffset LastDateOfferChanged;
				LastDateOfferChanged = App.OfferApiManager.Max(x => x.__updatedAt);
				LastDateOfferChanged = LastDateOfferChanged.AddHours(LastDateOfferChanged.Offset.Hours * (-1));
				string LastDateOfferChangedStr = LastDateOfferChanged.ToString("o").Replace("T", " ").Remove(23);
				string LastDateOfferChangedStr2 = LastDateOfferChanged.Month + "/" + LastDateOfferChanged.Day + "/" + LastDateOfferChanged.Year;
				string[] wordsStrToSearchOfferaux2 = LastDateOfferChangedStr.Split(new char[] { ' ' });
				LastDateOfferChangedStr = LastDateOfferChangedStr.Replace(wordsStrToSearchOfferaux2[0], LastDateOfferChangedStr2);

				var oaApiListChanged = await App.ClientManager.InvokeApiAsync<List<OfferApi>>("getofferaux2?offertype=O&userid=" + App.UserIdManager +
					"&realmid=TODAS LAS CATEGORIAS&upddate=" + LastDateOfferChangedStr, HttpMethod.Get, null);

				if (oaApiListChanged.Count > 0)
				{
					itemsChanged = true;
					foreach (var oa in oaApiListChanged)
					{
						// A changed offer replaces the existing entry at the same index. Its local
						// row's ID is copied onto the new row before saving, so the save targets
						// the stored row.
						int idx = App.OfferApiManager.FindIndex(x => x.id == oa.id);
						if (idx > -1)
						{
							App.OfferApiManager.RemoveAt(idx);
							App.OfferApiManager.Insert(idx, oa);

							OfferLite offerLite = App.OfferApi2OfferLite(oa);
							OfferLite offerLite2 = App.Database.GetItemOfferLite(oa.id);

							offerLite.ID = offerLite2.ID;
							App.Database.SaveItemOffer(offerLite);
						}
						else
						{
							OfferLite offerLite = App.OfferApi2OfferLite(oa);
							App.Database.SaveItemOffer(offerLite);

							App.OfferApiManager.Add(oa);
						}
					}
				}

				#endregion

				// App.UpdateIIO runs only when this pass received at least one changed item or
				// offer.
				if (itemsChanged)
				{
					App.UpdateIIO();

				}

				App.AvgCharsInRow = 0;
				App.DefaultHeight = 0;
				App.ExtraLineHeight = 0;

				// All three parameters must exist in App.__ParametrosApp, because First throws
				// when none matches. Each is truncated to int.
				App.AvgCharsInRow = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "avgCharsInRows").First().NumberValue;
				App.DefaultHeight = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "defaultHeight").First().NumberValue;
				App.ExtraLineHeight = (int)App.__ParametrosApp.Where(a => a.ParamsTypeId == "extraLineHeight").First().NumberValue;

				itemsv2 = App.ItemInOfferApiManager;

				if (realmId == "Todas las Categorias")
					items = App.ItemApiManager;
				else
					items = App.ItemApiManager.Where(x => x.RealmId == realmId).ToList();

				// Rebuilds the default list for the current realm: nReg 1 or 2, with 1 first.
				itfound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();

				lv.ItemsSource = itfound;
				var templateItem = new DataTemplate(typeof(UserItemCell));
				lv.ItemTemplate = templateItem;

				// A different realm clears the search box, which also raises TextChanged with an
				// empty text. An unchanged realm keeps the query, and the next line re-runs it
				// through SearchText so the list matches the box.
				if (realmIdAnt != realmId)
				{
					searchBar.Text = string.Empty;
					realmIdAnt = realmId;
				}

				if (searchBar.Text != null && searchBar.Text != string.Empty)
					SearchText();

				// Called on every pass that gets this far, after the list is bound.
				CreateBanner();

				lblCat.Text = App.CatName;
				lblCat.HorizontalTextAlignment = TextAlignment.Center;
				lblCat.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

				activity.IsVisible = false;
				activity.IsRunning = false;
				activity.IsEnabled = false;
			}
			catch (Exception ex)
			{
				// On failure the spinner is stopped, so the page never stays in its loading state.
				activity.IsVisible = false;
				activity.IsRunning = false;
				activity.IsEnabled = false;
				await DisplayAlert("MI LISTA", ex.Message, "ACEPTAR");
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
		}

		/// <summary>
		/// Replaces each character of the first string with the character at the same index in the
		/// second, trimmed. A character paired with a space is removed, since Trim turns that space
		/// into an empty string.
		/// </summary>
		string RemoveDiacritics(string text)
		{
			int i = 0;
			string[] accents = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç'-".Select(c => c.ToString()).ToArray();
			foreach (string accent in accents)
			{
				text = text.Replace(accent.Trim(), "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc  "[i].ToString().Trim());
				i++;
			}
			return text;
		}

		/// <summary>
		/// The same two-stage search as the TextChanged handler, run from OnAppearing. It assumes
		/// items is already set. The prefix stage here does not filter by realm; the word stage
		/// does, unless the sentinel is selected.
		/// </summary>
		void SearchText()
		{
			if (searchBar.Text == null)
				return;

			List<Item> itFound;
			if (searchBar.Text.Length < 3)
			{
				btnAddProdct.IsEnabled = false;

				if (searchBar.Text == string.Empty)
				{
					itFound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();

					lv.ItemsSource = itFound;
				}

				return;
			}
			else if (searchBar.Text == string.Empty)
			{
				itFound = items.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();
			}
			else if (searchBar.Text.Length < 3)
			{
				itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0).ToList();
			}
			else
			{
				itFound = items.Where(a => a.ItemDesc.ToLower().StartsWith(searchBar.Text.ToLower()) && a.nReg == 0).ToList();
			}

			if (itFound != null)
			{
				if (itFound.Count() == 0)
					btnAddProdct.IsEnabled = true;
				else
					btnAddProdct.IsEnabled = false;
			}

			string strToSearch = searchBar.Text.ToLower();
			string[] strWords = strToSearch.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);

			itemsv2Found = itemsv2;

			// As in the live search, each word narrows the previous result, so a row must match
			// every word and may match each one in any field.
			foreach (string strWord in strWords)
			{
				if (realmId != "Todas las Categorias")
				{
					itemsv2Found = itemsv2Found.Where(a => (a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.brandname.ToLower().StartsWith(strWord) ||
					a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord))) && 
					a.realmId == realmId).ToList();
				}
				else
				{
					itemsv2Found = itemsv2Found.Where(a => a.itemdesc.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_1.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_2.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_3.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_4.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.syno_5.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.brandname.ToLower().StartsWith(strWord) ||
					a.offertitle.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord)) ||
					a.offerdescription.ToLower().Split(' ').ToList().Any(y => y.StartsWith(strWord))).ToList();
				}
			}

			// Matching offer rows are turned into nReg 0 items by distinct item id. They are
			// appended after the prefix matches, skipping any id already listed.
			if (itemsv2Found.Count() > 0)
			{
				List<string> itDist = itemsv2Found.Select(x => x.itemid).Distinct().ToList();
				List<Item> itfd = new List<Item>();
				itfd = items.Where(a => itDist.ToArray().Contains(a.id) && a.nReg == 0).ToList();

				if (itFound.Count == 0)
					itFound = itfd;
				else
				{
					foreach (var ifound in itfd)
					{
						if (itFound.Where(x => x.id == ifound.id).Count() == 0)
							itFound.Add(ifound);
					}
				}
			}

			lv.ItemsSource = itFound;
		}

		/// <summary>
		/// True only for an item with nReg 0 whose description equals the search text, ignoring
		/// case, with no prefix or partial match. searchBar.Text must not be null.
		/// </summary>
		bool HasToSearch(Item a)
		{
			return a.ItemDesc.ToLower() == searchBar.Text.ToLower() && a.nReg == 0;
		}
	}
}
