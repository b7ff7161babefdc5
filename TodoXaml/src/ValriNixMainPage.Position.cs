namespace TodoXaml
{
    public partial class ValriNixMainPage
    {
        void CreateBanner()
        {
            BottomBanner.ShowNext(imgBanner);
        }

        /// <summary>
        /// Keeps the newest position for the region and distance rules.
        /// </summary>
        void OnPositionChanged(object sender, PositionEventArgs e)
        {
            App.Latitude = e.Position.Latitude;
            App.Longitude = e.Position.Longitude;
        }
    }
}
