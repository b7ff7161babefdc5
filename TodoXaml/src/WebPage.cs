/*
 * Shows a web address inside a modal page, under a bold header that starts with "<". Both the
 * Regresar toolbar item and a tap on the header pop the modal. On appearing and disappearing, it
 * sets App.CloseApp to false and true, as OfferImageView does.
 */
using System;
using Xamarin.Forms;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;


namespace TodoXaml
{
    public class WebPage : ContentPage
    {
       
        StackLayout mainStackLayOut = new StackLayout();
        
        public WebPage(string UrlStr,string strHeader)
        {
      
            // The empty string is the toolbar item's icon, so only its text shows.
            this.ToolbarItems.Add(new ToolbarItem("Regresar", string.Empty, async () =>
            {
                await Navigation.PopModalAsync();
            }));
            
            var myHeader = new Label()
            {
                Text = "< " + strHeader,
                Font = Font.BoldSystemFontOfSize(15),
                HorizontalOptions = LayoutOptions.Center,
            };

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (sender, e) =>
            {
                await Navigation.PopModalAsync();
            };
            myHeader.GestureRecognizers.Add(tapGestureRecognizer);

            // FillAndExpand lets the web view take all the height left under the header.
            WebView webView = new WebView
            {
                Source = new UrlWebViewSource { Url = UrlStr },
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

          
          

            mainStackLayOut.Children.Add(myHeader);
            mainStackLayOut.Children.Add(webView);
            
            // Side padding is 10 and bottom padding 5; the top is 20 on iOS and 0 elsewhere.
            this.Padding = new Thickness(10, Device.OnPlatform<int>(iOS: 20, Android: 0, WinPhone: 0), 10, 5);
            
            this.Content = mainStackLayOut;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.CloseApp = false;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Set back to true when the page leaves, undoing the false set in OnAppearing.
            App.CloseApp = true;
        }
    }

}
