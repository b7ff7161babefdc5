using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace TodoXaml
{
    /// <summary>
    /// The rotating banner at the bottom of the offers and list pages.
    /// </summary>
    public static class BottomBanner
    {
        /// <summary>
        /// Loads App.BannerManager from the Banner table when it is empty, then shows the next
        /// banner by orden; its id goes into ClassId, where the pages' tap handlers look it up.
        /// </summary>
        public static async void ShowNext(Image imgBanner)
        {
            if (App.BannerManager == null || App.BannerManager.Count == 0)
            {
                var banners = await App.ClientManager.GetTable<Banner>().ToListAsync();
                App.BannerManager = banners.Where(b => !string.IsNullOrEmpty(b.imgStr)).OrderBy(b => b.orden).ToList();
            }
            if (App.BannerManager.Count == 0)
                return;

            var banner = App.BannerManager[App.LastBanner % App.BannerManager.Count];
            App.LastBanner = (App.LastBanner + 1) % App.BannerManager.Count;

            var bytes = Convert.FromBase64String(banner.imgStr);
            imgBanner.Source = ImageSource.FromStream(() => new MemoryStream(bytes));
            imgBanner.ClassId = banner.id;
        }
    }
}
