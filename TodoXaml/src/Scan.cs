namespace TodoXaml
{
    /// <summary>
    /// The "Ahorros" tab: an offers page that banners and notifications open with a search text
    /// or a store chain (App.BannerSearchStr, App.BannerStoreChainId).
    /// </summary>
    public class Scan : ValriNixMainPage
    {
    }
}
