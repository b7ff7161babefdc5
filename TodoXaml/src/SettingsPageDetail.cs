/*
 * Shows a text in an editable Editor inside a vertical scroll view, with a toolbar item that
 * closes the page as a modal. It also flips the shared App.CloseApp flag, clearing it while the
 * page is shown and setting it once the page disappears.
 */
using System;

using Xamarin.Forms;

namespace TodoXaml
{
    public class SettingsPageDetail : ContentPage
    {
        SettingsPage __sp;
        Button imgBack = new Button();

        public SettingsPageDetail (string texto, string title, SettingsPage sp)
        {
            this.Title = title;

            StackLayout stackLayout = new StackLayout {
            };
            __sp = sp;
            if (Device.OS == TargetPlatform.Android) {
                this.BackgroundColor = Color.FromRgb (113, 190, 181);
            }

            ScrollView sv = new ScrollView {
                Orientation = ScrollOrientation.Vertical
            };

            Editor edit = new Editor {
                Text = texto,
            };

            ToolbarItems.Add(new ToolbarItem ("Regresar", string.Empty, async () => { 
                // On Android the SettingsPage passed in gets callOnAppearing before the pop;
                // PopModalAsync expects this page to have been pushed with PushModalAsync.
                if (Device.OS == TargetPlatform.Android) {
                   __sp.callOnAppearing();
                }
                await Navigation.PopModalAsync(); 
            }) { Order = ToolbarItemOrder.Default, Priority = 0 } );

            sv.Content = stackLayout;
            stackLayout.Children.Add (edit);
            // Device.OnPlatform takes the iOS, Android and Windows Phone values in that order, so
            // the top padding is 20 on iOS and 0 elsewhere.
            this.Padding = new Thickness (left: 1, top: Device.OnPlatform(20, 0, 0), right: 1, bottom: 1);  
            this.Content = sv;
        }  

        protected override void OnDisappearing ()
        {
            base.OnDisappearing ();
            App.CloseApp = true;
        }

        protected override async void OnAppearing ()
        {
            try {
                base.OnAppearing ();
                App.CloseApp = false;
            }catch (Exception ex) {
                await DisplayAlert ("SETTINGS", ex.Message, "Aceptar");
            }
        }
    }
}
