using System;
using System.IO;
using Xamarin.Forms;

[assembly: Dependency(typeof(TodoXaml.SQLite_Android))]
namespace TodoXaml
{
    /// <summary>
    /// The app's database file in its personal folder.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        public SQLite.Net.SQLiteConnection GetConnection()
        {
            // SpecialFolderOption.Create makes the personal folder if it is missing.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "TodoXaml.db3");
            return new SQLite.Net.SQLiteConnection(path);
        }
    }
}
