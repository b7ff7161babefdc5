/*
 * Favoritos shows its next banner through the shared BottomBanner rotation.
 */
namespace TodoXaml
{
    public partial class Favoritos
    {
        void CreateBanner()
        {
            BottomBanner.ShowNext(imgBanner);
        }
    }
}
