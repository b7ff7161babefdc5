/*
 * Supplies screen size, density and device model for the DependencyService, reading the current
 * display metrics on every access, and turns physical inches into layout sizes.
 */
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.DisplayService))]
namespace TodoXaml
{
    /// <summary>
    /// The screen's metrics in pixels and dots per inch.
    /// </summary>
    public class DisplayService : IDisplay
    {
        public int Height { get { return Forms.Context.Resources.DisplayMetrics.HeightPixels; } }

        public int Width { get { return Forms.Context.Resources.DisplayMetrics.WidthPixels; } }

        public double Xdpi { get { return Forms.Context.Resources.DisplayMetrics.Xdpi; } }

        public double Ydpi { get { return Forms.Context.Resources.DisplayMetrics.Ydpi; } }

        public double WidthRequestInInches(double inches)
        {
            // Pixels per inch divided by Density gives layout units per inch: 1 inch at Xdpi 320
            // and Density 2 requests 160.
            return inches * Xdpi / Forms.Context.Resources.DisplayMetrics.Density;
        }

        public double HeightRequestInInches(double inches)
        {
            return inches * Ydpi / Forms.Context.Resources.DisplayMetrics.Density;
        }

        public string DeviceStr { get { return Android.OS.Build.Model; } }
    }
}
