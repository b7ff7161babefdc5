/*
 * Builds a reset-password page in code: a vertically centered column with a title, an email entry
 * and a green Reset button, set as the page content.
 */
using Xamarin.Forms;

namespace TodoXaml
{
		public class ResetPasswordView : ContentPage
		{
		    StackLayout mainStackLayOut;
		    public ResetPasswordView ()
		    {
		        mainStackLayOut = new StackLayout
		        {
		            Spacing = 20,
		            Padding = 50,
		            VerticalOptions = LayoutOptions.Center,
		            Children = {
		                new Label { Text = "Reset Password", XAlign = TextAlignment.Center },

		                new Entry{Placeholder="Email"},
		               
		                new Button{
		                    Text="Reset",
		                    TextColor= Color.White,
		                    BackgroundColor= Color.FromHex("77D065")
		                }
		               

		            }
		        };


		        // Device.OnPlatform returns 20 on iOS and 0 on Android and Windows Phone, so only
		        // iOS gets a 20-unit top inset.
		        Padding = new Thickness(1, Device.OnPlatform(20, 0, 0), 1, 1);
		        Content = mainStackLayOut;

		        
		    }
		}
	
}
