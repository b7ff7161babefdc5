/*
 * Defines a list cell and a value converter for saved store lists. The cell lays out the bound
 * store name, special-offer amount and item count to the right of a store image. When the cell
 * appears, it looks up that image by the bound item's id. It uses the local database copy if one
 * has image text; otherwise it fetches the image from the remote API and stores it locally. The
 * image text is base64, and both the cell and the converter decode it into a stream-backed
 * ImageSource.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;
using System.Net.Http;

namespace TodoXaml
{
	public  class SaveListCell : ViewCell
	{
		/// <summary>
		/// Kept as a field because the constructor places it in the grid, and LoadImg later sets
		/// its Source.
		/// </summary>
		Image StoreImage = new Image();

		public  SaveListCell()
		{
			var storename = new Label();
			storename.SetBinding(Label.TextProperty, "storename");
			storename.TextColor = Color.White;
			storename.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));;
			storename.FontAttributes = FontAttributes.Bold;

			var ahorro = new Label();
			ahorro.SetBinding(Label.TextProperty, "ahorro", stringFormat: "En Especial: ${0}");
			ahorro.TextColor = Color.White;
			ahorro.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

			var NumberOfferD = new Label();
			NumberOfferD.SetBinding(Label.TextProperty, "ItemFounded", stringFormat: "Articulos: {0}");
			NumberOfferD.TextColor = Color.White;
			NumberOfferD.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));

			// Layout the screen.
			var grid = new Grid
			{
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				RowDefinitions =
				{
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
					new RowDefinition { Height = GridLength.Auto },
				},
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) },
					new ColumnDefinition { Width = new GridLength (1,GridUnitType.Star) }
				},
				RowSpacing=1,
				Children = {
					{ storename, 2, 0},
					{ ahorro, 2, 1 },
					{ NumberOfferD, 2, 2},
					{ StoreImage,	0,0 },
				}
			};

			// The image spans columns 0–1 and all four rows, so the text labels start at column 2.
			// The offer label spans three columns, reaching the last column.
			Grid.SetColumnSpan(storename, 2);
			Grid.SetColumnSpan(ahorro, 3);
			Grid.SetColumnSpan(NumberOfferD, 2);
			Grid.SetRowSpan(StoreImage, 4);
			Grid.SetColumnSpan(StoreImage, 2);

			View = grid;

		}
		async protected override void OnAppearing()
		{
			base.OnAppearing();
			// The cell expects its BindingContext to be a SaveList; that item's id is the key for
			// both the local lookup and the API query.
			var userdata = (SaveList)BindingContext;
			await LoadImg(userdata.id);

		}



		private async Task LoadImg(string offerid)
		{
			try
			{
				var StoreImagelocal = new L_StoreChain();
				// Three cases follow: there is no local record, there is a record without image
				// text, or there is a cached image.
				StoreImagelocal = App.Database.GetItemImageStore(offerid);

				var StoreImageAzure = new List<TableImage>();
				string item = string.Empty;

				if (StoreImagelocal == null)
				{
					// Only the first element of the API result is used. An empty result makes
					// First throw, which the catch below absorbs, so the image stays unset.
					StoreImageAzure = await App.ClientManager.InvokeApiAsync<List<TableImage>>("getsc?scid=" + offerid + "&offertype=O&realmid=" + App.RealManager, HttpMethod.Get, null);
					item = StoreImageAzure.First().imagen;
					var result = new L_StoreChain()
					{
						EntityId = StoreImageAzure.First().id,
						ImageStr = StoreImageAzure.First().imagen,
						upddate = StoreImageAzure.First().__updatedAt
					};
					App.Database.SaveItemImageStore(result);
				}
				else 
				{
					// An existing record without image text is filled in and saved again instead
					// of creating a new record.
					if (StoreImagelocal.ImageStr == null)
					{
						StoreImageAzure = await App.ClientManager.InvokeApiAsync<List<TableImage>>("getsc?scid=" + offerid + "&offertype=O&realmid=" + App.RealManager, HttpMethod.Get, null);
						item = StoreImageAzure.First().imagen;
						StoreImagelocal.ImageStr = item;
						StoreImagelocal.upddate = StoreImageAzure.First().__updatedAt;
						App.Database.SaveItemImageStore(StoreImagelocal);
					}
					else 
					{
						item = StoreImagelocal.ImageStr;
					}
				}

				// The bytes are decoded once. The factory lambda builds a new MemoryStream each
				// time it runs, so the source can be read more than once.
				var bytes = Convert.FromBase64String(item);
				StoreImage.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
			}
			catch (Exception)
			{
			}

		
		}
			
	}






	/// <summary>
	/// Lets XAML bind a base64 string property straight to an Image source.
	/// </summary>
	public class ByteArrayToImageSourceConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null)
			{
				return null;
			}

			// The value's string form must be valid base64; otherwise Convert.FromBase64String
			// throws a FormatException.
			var bytes = System.Convert.FromBase64String(value.ToString());

			return ImageSource.FromStream(() => new MemoryStream(bytes));
		}

		/// <summary>
		/// The binding can only run one way, from the base64 string to the image.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}



}
