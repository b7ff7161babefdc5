/*
 * Declares platform storage that saves and loads text by file name.
 */
using Xamarin.Forms;
namespace TodoXaml
{
    public interface ISaveAndLoad
    {
        void SaveText(string filename, string text);
        string LoadText(string filename);
    }
}
