// Stand-in for SQLite.Net-PCL (not served): the SQLiteConnection members the app calls, handing on
// to sqlite-net-pcl, which does the storing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SQLite;

namespace SQLite.Net
{
    public class SQLiteConnection
    {
        readonly SQLite.SQLiteConnection connection;

        public SQLiteConnection(string databasePath)
        {
            connection = new SQLite.SQLiteConnection(databasePath);
        }

        /// <summary>
        /// sqlite-net reads only its own attributes, so SQLite.Net's PrimaryKey/AutoIncrement
        /// become table flags: the "Id" property is the key, auto-incremented where it says so.
        /// </summary>
        public int CreateTable<T>()
        {
            var flags = CreateFlags.ImplicitPK;
            var key = typeof(T).GetProperties().FirstOrDefault(p => p.GetCustomAttribute<Attributes.PrimaryKeyAttribute>() != null);
            if (key != null && key.GetCustomAttribute<Attributes.AutoIncrementAttribute>() != null)
            {
                flags |= CreateFlags.AutoIncPK;
            }
            return (int)connection.CreateTable<T>(flags);
        }

        public TableQuery<T> Table<T>() where T : new()
        {
            return connection.Table<T>();
        }

        public List<T> Query<T>(string query, params object[] args) where T : new()
        {
            return connection.Query<T>(query, args);
        }

        public int Insert(object obj)
        {
            return connection.Insert(obj);
        }

        public int Update(object obj)
        {
            return connection.Update(obj);
        }

        public int Delete<T>(object primaryKey)
        {
            return connection.Delete<T>(primaryKey);
        }
    }
}
