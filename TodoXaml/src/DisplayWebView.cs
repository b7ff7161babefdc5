/*
 * Builds a page whose vertical stack holds one full-height web view, which loads a fixed web
 * address the first time the page appears.
 */
using System.Net.Http;


using Xamarin.Forms;

namespace TodoXaml
{
	public class DisplayWebView: ContentPage
	{
		StackLayout mainStackLayOut;
		WebView wv;
		int onApp=0;

		public DisplayWebView()
		{

			mainStackLayOut = new StackLayout
			{
				VerticalOptions = LayoutOptions.FillAndExpand, 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(2,5),
				Spacing = 2,
			};

			wv = new WebView
			{
				VerticalOptions= LayoutOptions.FillAndExpand,
			};

			if(Device.OS == TargetPlatform.iOS)
			{
				this.Title = "Ayuda";
				this.Icon = "CustomerSupportOperator.png";
			}
			mainStackLayOut.Children.Add(wv);
			this.Padding = new Thickness(10, Device.OnPlatform(20, 0, 0), 10, 5);
			this.Content = mainStackLayOut;
		}
			
		protected override async void OnAppearing()
		{
			base.OnAppearing();
			// Counting appearances means the source is set only on the first one, so returning to
			// the page keeps the loaded content instead of reloading it.
			onApp += 1;
			if(onApp==1)
				wv.Source = new UrlWebViewSource(){Url="http://test.example/Chat/WebForm1.aspx"};

		}
	}
}
