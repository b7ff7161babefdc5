using System;
using System.Linq;
using Xamarin.Forms;

namespace TodoXaml
{
    /// <summary>
    /// An offer row: title, description, special price and store, with the share icon. Tapping the
    /// offer opens its image; the row's height grows with the description's length.
    /// </summary>
    public class CustomViewCell : ViewCell
    {
        public CustomViewCell()
        {
            var title = new Label { TextColor = Color.White, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, "OfferTitle");

            var description = new Label { TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            description.SetBinding(Label.TextProperty, "OfferDescription");

            var special = new Label { TextColor = Color.Yellow, FontAttributes = FontAttributes.Bold };
            special.SetBinding(Label.TextProperty, "Special");

            var store = new Label { TextColor = Color.White, FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)) };
            store.SetBinding(Label.TextProperty, "storename");

            // The share icon's renderer reads the offer from the BindingContext of this row's layout.
            var share = new FaceBookImage { Source = ImageSource.FromFile("facebook.png"), WidthRequest = 30, HeightRequest = 30 };

            var text = new StackLayout
            {
                Spacing = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Children = { title, description, special, store }
            };
            var tap = new TapGestureRecognizer();
            tap.Tapped += async (sender, e) =>
            {
                await ParentView.Navigation.PushModalAsync(new OfferImageView((OfferApi)BindingContext));
            };
            text.GestureRecognizers.Add(tap);

            View = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5),
                Children = { text, share }
            };
        }

        /// <summary>
        /// DefaultHeight plus ExtraLineHeight for each line past the first, a line holding
        /// AvgCharsInRow characters; kept per offer in App.rowCache.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var offer = BindingContext as OfferApi;
            if (offer == null)
                return;

            var row = App.rowCache.FirstOrDefault(r => r.id == offer.id);
            if (row == null)
            {
                int length = (offer.OfferDescription ?? string.Empty).Length;
                int extraLines = App.AvgCharsInRow > 0 && length > 0 ? (length - 1) / App.AvgCharsInRow : 0;
                row = new RowCache { id = offer.id, RowHeight = App.DefaultHeight + App.ExtraLineHeight * extraLines };
                App.rowCache.Add(row);
            }
            Height = row.RowHeight;
        }
    }
}
