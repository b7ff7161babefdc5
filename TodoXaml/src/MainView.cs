/*
 * A tabbed page whose constructor sets only its title and icon.
 */
using Xamarin.Forms;

namespace TodoXaml
{
    public class MainView : TabbedPage
    {
        public MainView()
        {
            Title = "ValriNix";
            Icon = "ahorrasicon.png";
        }
   }
}
