/*
 * Builds a list row with a tappable check image, the item's description and count, and a delete
 * image. Tapping the check image refreshes the connection state and flips the bound Item between
 * registered states 1 and 2. It then sends a UserItem record with the matching action to the
 * remote table and updates the local copy. Finally it rebuilds the owning ListView's items so only
 * state 1 and 2 rows remain, with state 1 first. Both handlers find the enclosing ListView or page
 * by walking the parent chain of the layout built at the end of the constructor.
 */
using System;
using Xamarin.Forms;
using System.Net.Http;
using System.Collections.Generic;
using System.Linq;

namespace TodoXaml
{
	public class  UserItemCell : ViewCell
	{
		public UserItemCell()
		{
			var desc = new Label();
			desc.SetBinding(Label.TextProperty, "ItemDesc");
			desc.TextColor = Color.White;
			desc.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
			desc.YAlign = TextAlignment.Center;

			var items = new Label();
			items.SetBinding(Label.TextProperty, "NumOffer");
			items.TextColor = Color.White;
			items.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
			items.YAlign = TextAlignment.Center;

			var fav = new Image();
			fav.SetBinding(Image.SourceProperty, "selImg");
			var favimg = new TapGestureRecognizer();
			favimg.Tapped += async delegate {
  

				// The connection state is rechecked on every tap and stored in the shared
				// App.IsConn.
				App.IsConn = App.ConnServ.IsConnected();
				if (!App.IsConn)
				{
					// The alert is shown on the ContentPage reached by walking five parents up
					// from the image (row, list, page stack, absolute layout, page).
					await ((ContentPage)((AbsoluteLayout)((StackLayout)((ListView)((StackLayout)fav.ParentView).ParentView).ParentView).ParentView).ParentView).DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;

				}

				try
				{
					var item = BindingContext as Item;
					// The image's parent is the row StackLayout, whose parent is this cell, whose
					// parent is the ListView.
					var list = (ListView)((UserItemCell)((StackLayout)fav.Parent).Parent).Parent;

					var users = new UserItem();

					// A state of 0 or 2 becomes 1 (action 1, checked image). Any other state, such
					// as 1, becomes 2 (action 2, unchecked image).
					if (item.nReg == 0 || item.nReg == 2)
					{
						users.action = 1;
						item.nReg = 1;
						item.selImg = "Checked.png";
					}
					else
					{
						users.action = 2;
						item.nReg = 2;
						item.selImg = "Unchecked.png";
					}

					users.UserId = App.UserIdManager;
					item.delImg = "delItem.png";
					users.ItemId = item.id;
					// A new UserItem record is inserted on every tap.
					await App.ClientManager.GetTable<UserItem>().InsertAsync(users);
					App.UpdateItemLite2(item);

					var itemlist = ((IEnumerable<Item>)list.ItemsSource).ToList();
					list.ItemsSource = null;
					// Example: for items with nReg values 2, 0 and 1, the result is the 1 item and
					// then the 2 item. The item with state 0 is dropped.
					list.ItemsSource = itemlist.Where(a => a.nReg == 1 || a.nReg == 2).ToList().OrderBy(o => o.nReg).ToList();

				}
				catch (Exception ex)
				{
					// Failures in the cast chain, the remote insert or the local update are shown
					// to the user as an alert with the exception message.
					await ((ContentPage)((AbsoluteLayout)((StackLayout)((ListView)((StackLayout)fav.ParentView).ParentView).ParentView).ParentView).ParentView).DisplayAlert("Conexion", ex.Message, "Aceptar");
				}
			};
			fav.GestureRecognizers.Add(favimg);

			var delfav = new Image();
			delfav.SetBinding(Image.SourceProperty, "delImg");
			delfav.HorizontalOptions = LayoutOptions.EndAndExpand;
			var delfavimg = new TapGestureRecognizer();
			// This handler only checks the connection and shows the offline alert.
			delfavimg.Tapped += async delegate
			{
				App.IsConn = App.ConnServ.IsConnected();
				if (!App.IsConn)
				{
					await ((ContentPage)((AbsoluteLayout)((StackLayout)((ListView)((StackLayout)delfav.ParentView).ParentView).ParentView).ParentView).ParentView).DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
					return;

				}
			};
			delfav.GestureRecognizers.Add(delfavimg);

			// Layout the screen.
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },

				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) },
				},
				RowSpacing=1,
				Children = {
					{ desc, 0, 0 },
					{ items, 0, 1 },
				}
			};

			// The parent walks in both tap handlers depend on this StackLayout directly holding
			// fav and delfav and being the cell's View.
			var bodyls = new StackLayout
			{
				Padding = new Thickness(20, 0, 0, 0),
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.Start,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Children = { 
					fav,
					grid,
					delfav,
				}
			};


			View = bodyls;
		}
		}
		
}
