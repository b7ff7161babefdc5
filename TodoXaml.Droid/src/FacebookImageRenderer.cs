/*
 * Shares the offer bound to this image's parent to Facebook when the image is tapped. On the first
 * element it initializes the Facebook SDK and makes one ShareButton. A tap on the image is passed
 * on to that button. The button's click handler then fills in the share content.
 */
using System;
using Android.Content;
using Android.App;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TodoXaml.FaceBookImage), typeof(TodoXaml.FaceBookImageRenderer))]
namespace TodoXaml
{
	using Xamarin.Facebook.Share.Widget;
	using Xamarin.Facebook;
	using Xamarin.Facebook.Share.Model;


	public class FaceBookImageRenderer : ImageRenderer
	{
        ShareButton sb;
        public FaceBookImageRenderer()
		{
		}
		protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Image> e)
		{
			//SHARE FACEBOOK
			base.OnElementChanged(e);
			// The button and its handlers are made once, for the first element; they read the
			// element of the moment when tapped.
			if (e.OldElement != null || e.NewElement == null)
				return;

			var activity = this.Context as Activity;
			FacebookSdk.SdkInitialize(activity);
			sb = new ShareButton(this.Context);

            Control.Click += delegate (object sender, EventArgs eargs)
			{
				// Passes the image tap to the hidden share button, so the share flow and its click
				// handler run.
				sb.PerformClick();
			};
            sb.Click += delegate (object sender, EventArgs eargs)
            {



                // The offer is read at tap time, so the share follows the parent's current
                // binding. Without an OfferApi there, no content is set.
                OfferApi off = (this.Element.Parent as Xamarin.Forms.BindableObject).BindingContext as OfferApi;
                if (off == null)
                {
                    return;
                }
                // For example, the description reads "desc, Precio: 10, Valido hasta: " followed
                // by the expiry date in the current culture's short date format.
                var builder = new ShareLinkContent.Builder()
					.SetContentDescription(off.OfferDescription + ", Precio: " + off.Special + ", Valido hasta: " + off.OfferUntil.ToString("d"))
					.SetContentTitle(off.OfferTitle);

                builder.SetContentUrl(Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=valrinix.android&hl=en"));

                sb.ShareContent = builder.Build();
            };

        }


    }

}
