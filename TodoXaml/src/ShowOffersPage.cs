/*
 * Modal page that lists one store's offers and lets the user select or deselect them all against a
 * parent Item. Each action writes matching Item rows to the local database and queues an
 * OperationCompleted for each change. Both toolbar actions and the "<" button pop the modal, and
 * on Android they then call miLista.callOnAppearing. OnAppearing and OnDisappearing toggle
 * App.CloseApp.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace TodoXaml
{
	public class ShowOffersPage : ContentPage
	{
		private StackLayout mainStackLayOut;
		private ListView lv;
		private Button imgBack;

		public ShowOffersPage(List<OfferApi> offers, string storeName, Item item, Favoritos miLista)
		{
			this.mainStackLayOut = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(2, 5),
				Spacing = 2
			};

			this.lv = new ListView
			{ 
				BackgroundColor = Color.Transparent,
				HasUnevenRows = true,
				RowHeight = -1
			};

			this.imgBack = new Button();

			Title = storeName;

			this.ToolbarItems.Add(new ToolbarItem("Seleccionar Todo", "Checked.png", async () => {
				// Offers with nReg 0 get an Item inserted when the lookup finds none. The lookup
				// key is the offer's itemid followed by the parent item id, so "A" and "B" give
				// "AB". Unlike the later loops, nReg is not copied from the offer here.
				List<OfferApi> limpl = offers.FindAll(x => x.nReg == 0);
				foreach (var cp in limpl)
				{
					Item cx = App.Database.GetItemBySynId(cp.itemid + item.id);
					if (cx == null)
					{
						Item c = new Item();
						c.id = cp.itemid;
						c.paraQue = item.paraQue;
						c.tt = item.text;
						c.brand = cp.brand;
						c.productname = cp.itemdesc;
						c.store = cp.storename;
						c.cantidad = cp.Price;
						c.storeid = cp.StoreId;
						c.brandid = cp.BrandId;
						c.ut_id = App.UserIdManager;
						c.grupo_id = item.grupo_id;
						c.realmid = item.realmid;
						
						var cts = App.Database.GetItemsBySynStore(c.text);
						if (cts == null)
						{
							c.EstaSincronizado = false;

						}
						var le = App.Database.GetItems();
						var synid = item.id;
						// The saved id prepends each id from cts to item.id in order. With item.id
						// "B" and ids "x" then "y", synid goes "xB" then "yxB".
						foreach (Item trx in cts)
						{
							synid = trx.id + synid;
						}

						c.id = synid;
						App.Database.SaveItem(c);

						// An operation is queued for a new row only when its EstaSincronizado is
						// false.
						if (c.EstaSincronizado == false)
						{
							App.OpQueue.Enqueue(new OperationCompleted());
						}
					}
				}

				// Offers with nReg 1 are inserted the same way when missing. When a row already
				// exists, its cantidad and nReg are overwritten from the offer and an operation is
				// queued without any further check.
				List<OfferApi> limpl2 = offers.FindAll(x => x.nReg == 1);
				foreach (var cp in limpl2)
				{
					Item cx = App.Database.GetItemBySynId(cp.itemid + item.id);
					if (cx == null)
					{
						Item c = new Item();
						c.id = cp.itemid;
						c.paraQue = item.paraQue;
						c.tt = item.text;
						c.brand = cp.brand;
						c.productname = cp.itemdesc;
						c.store = cp.storename;
						c.cantidad = cp.Price;
						c.nReg = cp.nReg;
						c.storeid = cp.StoreId;
						c.brandid = cp.BrandId;
						c.ut_id = App.UserIdManager;
						c.grupo_id = item.grupo_id;
						c.realmid = item.realmid;

						var cts = App.Database.GetItemsBySynStore(c.text);
						if (cts == null)
						{
							c.EstaSincronizado = false;

						}
						var le = App.Database.GetItems();
						var synid = item.id;
						foreach (Item trx in cts)
						{
							synid = trx.id + synid;
						}

						c.id = synid;
						App.Database.SaveItem(c);

						if (c.EstaSincronizado == false)
						{
							App.OpQueue.Enqueue(new OperationCompleted());
						}
					}
					else
					{
						cx.cantidad = cp.Price;
						cx.nReg = cp.nReg;
						App.Database.SaveItem(cx);

						App.OpQueue.Enqueue(new OperationCompleted());
					}
				}

				// The modal closes only after every row is saved; only on Android is
				// miLista.callOnAppearing called afterwards.
				await Navigation.PopModalAsync();
				if (Device.OS == TargetPlatform.Android)
				{
					miLista.callOnAppearing();
				}
			}, ToolbarItemOrder.Default, 0));

			this.ToolbarItems.Add(new ToolbarItem("Desseleccionar Todo", "Unchecked.png", async () => {
				// For nReg 1 offers, missing rows are inserted. Existing rows for nReg 0 offers
				// then take the offer's cantidad and nReg and queue an operation, while nReg 0
				// offers without a row are skipped.
				List<OfferApi> limpl = offers.FindAll(x => x.nReg == 1);
				foreach (var cp in limpl)
				{
					Item cx = App.Database.GetItemBySynId(cp.itemid + item.id);
					if (cx == null)
					{
						Item c = new Item();
						c.id = cp.itemid;
						c.paraQue = item.paraQue;
						c.tt = item.text;
						c.brand = cp.brand;
						c.productname = cp.itemdesc;
						c.store = cp.storename;
						c.cantidad = cp.Price;
						c.nReg = cp.nReg;
						c.storeid = cp.StoreId;
						c.brandid = cp.BrandId;
						c.ut_id = App.UserIdManager;
						c.grupo_id = item.grupo_id;
						c.realmid = item.realmid;

						var cts = App.Database.GetItemsBySynStore(c.text);
						if (cts == null)
						{
							c.EstaSincronizado = false;

						}
						var le = App.Database.GetItems();
						var synid = item.id;
						foreach (Item trx in cts)
						{
							synid = trx.id + synid;
						}

						c.id = synid;

						App.Database.SaveItem(c);

						if (c.EstaSincronizado == false)
						{
							App.OpQueue.Enqueue(new OperationCompleted());
						}
					}
				}

				List<OfferApi> limpl2 = offers.FindAll(x => x.nReg == 0);
				foreach (var cp in limpl2)
				{
					Item c = App.Database.GetItemBySynId(cp.itemid + item.id);
					if (c != null)
					{
						c.cantidad = cp.Price;
						c.nReg = cp.nReg;
						App.Database.SaveItem(c);

						App.OpQueue.Enqueue(new OperationCompleted());
					}
				}

				await Navigation.PopModalAsync();
				if (Device.OS == TargetPlatform.Android)
				{
					miLista.callOnAppearing();
				}
			}, ToolbarItemOrder.Default, 0));

			this.imgBack.Text = "<";

			this.imgBack.Font = Font.SystemFontOfSize(NamedSize.Large);

			this.imgBack.Clicked += async (object sender, EventArgs args) => {
				await Navigation.PopModalAsync();
				if (Device.OS == TargetPlatform.Android)
				{
					miLista.callOnAppearing();
				}
			};


			this.mainStackLayOut.Children.Add(imgBack);

			// The list shows the same offers the toolbar actions scan; CustomViewCell renders each
			// entry, and uneven rows with RowHeight -1 let cells size themselves.
			this.lv.ItemsSource = offers;

			DataTemplate lvdt = new DataTemplate(typeof(CustomViewCell));
			this.lv.ItemTemplate = lvdt;

			this.mainStackLayOut.Children.Add(lv);

				BackgroundColor = Color.FromRgb (46, 204, 112);
				// Device.OnPlatform gives a top padding of 20 on iOS and 0 on Android and Windows
				// Phone.
				Padding = new Thickness (1, Device.OnPlatform (20, 0, 0), 1, 1);
				Content = mainStackLayOut;
		}
		/// <summary>
		/// App.CloseApp is true while this page is hidden and false while it is shown.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			App.CloseApp = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			App.CloseApp = false;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

		}

	}
}
