/*
 * Shows one offer's picture on a modal page. The constructor builds a back button above a
 * RelativeLayout that holds the image with an empty grid laid over it. Each time the page appears,
 * it checks connectivity and then calls LoadImg with the offer's id. LoadImg takes the base64
 * image text from the local OImage1 cache, or fetches it from the getofferbyid1 API and writes it
 * back, then decodes it into the image. The back button and OnDisappearing share IsAppBackPressed,
 * which decides which tab page is refreshed on Android.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;


namespace TodoXaml
{
    public class OfferImageView : ContentPage
    {
        /// <summary>
        /// Vertical stack with the back button on top and the relative layout below it.
        /// </summary>
        StackLayout mainStackLayOut = new StackLayout
        { Orientation = StackOrientation.Vertical };

        /// <summary>
        /// Kept from the constructor so OnAppearing can pass its id to LoadImg.
        /// </summary>
        OfferApi __offerApi;

        RelativeLayout layout = new RelativeLayout();
       
        /// <summary>
        /// Holds no children; it only sits over the image at full size.
        /// </summary>
        Grid grid = new Grid();
        Image imgOffer = new Image { Aspect = Aspect.AspectFit };
        Button imgBack = new Button();
        /// <summary>
        /// False until the back button is clicked, and it stays true for the rest of this page
        /// instance.
        /// </summary>
        bool IsAppBackPressed;
        public OfferImageView(OfferApi offerApi)
        {
            Title = offerApi.OfferTitle;
          
            // Null x and y place the image at the layout's origin, and the width and height
            // lambdas make it fill the parent.
            layout.Children.Add(imgOffer, null, null, Constraint.RelativeToParent((parent) => { return parent.Width; }),Constraint.RelativeToParent((parent) => { return parent.Height; }));
            // Added after the image, so it is drawn on top of it at the same size.
            layout.Children.Add(grid, null, null, Constraint.RelativeToParent((parent) => { return parent.Width; }), Constraint.RelativeToParent((parent) => { return parent.Height; }));
            
            __offerApi = offerApi;           
           
            imgBack.Text = "<";
            imgBack.Font = Font.SystemFontOfSize(NamedSize.Large);
            // The flag is set before the pop because popping raises OnDisappearing, which reads it
            // to skip its own tab refresh.
            imgBack.Clicked += async (sender, args) =>
            {
                IsAppBackPressed = true;

                if (Device.OS == TargetPlatform.Android)
                {                  
                    ((ValriNixMainPage)App.myTabbedPage.Children[0]).callOnAppearing();
                }

                await Navigation.PopModalAsync();
                
            };

            mainStackLayOut.Children.Add(imgBack);
            mainStackLayOut.Children.Add(layout);

            this.BackgroundColor = Color.FromRgb(44, 62, 80);
            // Top padding is 20 on iOS and 0 on Android and WinPhone, with 1 on the other sides.
            this.Padding = new Thickness(1,Device.OnPlatform<int>(iOS:20,Android:0,WinPhone:0),1,1);
            this.Content = mainStackLayOut;
        }

        async Task LoadImg(string offerid)
        {
            try
            {
                // There are three cases. With no row, the image is fetched and a new row is
                // inserted. If the row's ImageStr is null, it is fetched and the row is updated.
                // Otherwise the stored string is used with no request.
                var imgRow = App.Database.GetItemImage1(offerid);
               
                List<OfferImage> items = new List<OfferImage>();
                string ofrImg = string.Empty;
                if (imgRow == null)
                {

                    // para insertar 

                    items = await App.ClientManager.InvokeApiAsync<List<OfferImage>>("getofferbyid1?offerid=" + offerid,
                       System.Net.Http.HttpMethod.Get, null);

                    // If the API returns an empty list, First throws, the catch ends the load, and
                    // the image stays unset.
                    ofrImg = items.First().offerimage;

                    // The new row's EntityId comes from the server row's id, not from the offerid
                    // argument.
                    App.Database.SaveItemImage1(new OImage1
                    {
                        EntityId = items.First().id,
                        ImageStr = items.First().offerimage,                        
                    });

                   
                }
                else
                {
                    if (imgRow.ImageStr == null)
                    {
                        items = await App.ClientManager.InvokeApiAsync<List<OfferImage>>("getofferbyid1?offerid=" + offerid,
                        System.Net.Http.HttpMethod.Get, null);

                        ofrImg = items.First().offerimage;

                        imgRow.ImageStr = ofrImg;
                        App.Database.SaveItemImage1(imgRow);
                        
                    }
                    else
                    {
                        ofrImg = imgRow.ImageStr ;
                    }                    
                }

                // The bytes are captured once, so the factory hands out a fresh MemoryStream each
                // time the source is read.
                var bytes = Convert.FromBase64String(ofrImg);
                imgOffer.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            }
            catch
            {
            }
        }
       
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.CloseApp = true;

            // If the page closes by any way other than its back button on Android, the page in tab
            // 2 is refreshed instead of the one in tab 0.
            if (Device.OS == TargetPlatform.Android && !IsAppBackPressed)
            {            
                ((ValriNixMainPage)App.myTabbedPage.Children[2]).callOnAppearing();               
            }

            App.UpdateUIValriNixMainPage = false;
          
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            App.CloseApp = false;
            // Connectivity is checked before the cache is read, so while offline the alert shows
            // and no image is loaded, not even a cached one.
            App.IsConn = App.ConnServ.IsConnected();

            if (!App.IsConn)
            {
                await DisplayAlert("Conexion", "Sin Conexion A Internet", "Aceptar");
                return;
            }

            await LoadImg(__offerApi.id);               
        }
    }
}
