/*
 * Declares how each platform supplies its SQLite.Net database connection.
 */
namespace TodoXaml
{
	public interface ISQLite
	{
		SQLite.Net.SQLiteConnection GetConnection ();
	}
}
