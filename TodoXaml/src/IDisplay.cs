/*
 * Declares platform screen metrics: pixel size, dots per inch, a device string, and conversions
 * from inches to size requests.
 */
using Xamarin.Forms;
namespace TodoXaml
{
    public interface IDisplay
    {
        int Height { get; }
        int Width { get; }
        double Xdpi { get; }
        double Ydpi { get; }
        double WidthRequestInInches(double inches);
        double HeightRequestInInches(double inches);
        string DeviceStr { get; }
            
    }
}
