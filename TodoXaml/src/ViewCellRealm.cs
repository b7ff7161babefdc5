/*
 * Builds a list cell whose one-row, one-column grid shows a gray 100-unit box with a blue label
 * over it, the label's text bound to RealmName on the cell's binding context.
 */
using Xamarin.Forms;

namespace TodoXaml
{
	public class ViewCellRealm: ViewCell
    { 
        public ViewCellRealm()
        {
            var nameLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                YAlign = TextAlignment.Center,
				BackgroundColor = Color.Blue
            };
			nameLabel.SetBinding(Label.TextProperty, "RealmName");
            
            var box = new BoxView { BackgroundColor = Color.Gray, HeightRequest = 100 };

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } },
                ColumnSpacing = 0.0
            };

            // Both children share row 0, column 0, and adding the label after the box draws it on
            // top.
            grid.Children.Add(box);
            grid.Children.Add(nameLabel);
            Grid.SetRow(nameLabel, 0);
            Grid.SetColumn(nameLabel, 0);

            View = grid;
        }
    }
}
