// Stand-in for the Azure Mobile Services table client and its service side (not the real SDK).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices
{
    public interface IMobileServiceTableQuery<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task<List<T>> ToListAsync();
    }

    public interface IMobileServiceTable<T>
    {
        IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate);

        Task<List<T>> ToListAsync();

        Task InsertAsync(T instance);

        Task UpdateAsync(T instance);

        Task DeleteAsync(T instance);
    }

    internal sealed class MobileServiceTableQuery<T> : IMobileServiceTableQuery<T>
    {
        private readonly TableStore store;
        private readonly Func<T, bool>[] filters;

        internal MobileServiceTableQuery(TableStore store, Func<T, bool>[] filters)
        {
            this.store = store;
            this.filters = filters;
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }
            // The real SDK translates the expression into a query that the service runs; here it
            // is compiled and later run in memory against every row of the table.
            return new MobileServiceTableQuery<T>(store, filters.Append(predicate.Compile()).ToArray());
        }

        public Task<List<T>> ToListAsync()
        {
            return TableStore.Run(() => store.Load(typeof(T).Name)
                .Select(row => row.ToObject<T>(TableStore.Serializer))
                .Where(item => filters.All(f => f(item)))
                .ToList());
        }
    }

    internal sealed class MobileServiceTable<T> : IMobileServiceTable<T>
    {
        private readonly TableStore store;
        /// <summary>
        /// The real SDK takes the table name from an attribute such as DataTable when one is
        /// present; this stub always uses the class name, which is also the JSON file name.
        /// </summary>
        private readonly string name = typeof(T).Name;

        internal MobileServiceTable(TableStore store)
        {
            this.store = store;
        }

        public IMobileServiceTableQuery<T> Where(Expression<Func<T, bool>> predicate)
        {
            return new MobileServiceTableQuery<T>(store, new Func<T, bool>[0]).Where(predicate);
        }

        public Task<List<T>> ToListAsync()
        {
            return new MobileServiceTableQuery<T>(store, new Func<T, bool>[0]).ToListAsync();
        }

        public Task InsertAsync(T instance)
        {
            return TableStore.Run(() =>
            {
                JObject row = ToRow(instance);
                JArray rows = store.Load(name);
                string id = TableStore.IdOf(row);
                if (string.IsNullOrEmpty(id))
                {
                    id = Guid.NewGuid().ToString();
                    row[row.Property("id", StringComparison.OrdinalIgnoreCase)?.Name ?? "id"] = id;
                }
                else if (IndexOf(rows, id) >= 0)
                {
                    throw new MobileServiceInvalidOperationException("A row with id '" + id + "' already exists in " + name + ".");
                }
                string now = TableStore.Now();
                row["__createdAt"] = now;
                row["__updatedAt"] = now;
                rows.Add(row);
                store.Save(name, rows);
                TableStore.Serializer.Populate(row.CreateReader(), instance);
                return true;
            });
        }

        public Task UpdateAsync(T instance)
        {
            return TableStore.Run(() =>
            {
                JObject row = ToRow(instance);
                JArray rows = store.Load(name);
                int index = IndexOf(rows, TableStore.IdOf(row));
                if (index < 0)
                {
                    throw new MobileServiceInvalidOperationException("The row with id '" + TableStore.IdOf(row) + "' was not found in " + name + ".");
                }
                row["__createdAt"] = rows[index]["__createdAt"]?.DeepClone();
                row["__updatedAt"] = TableStore.Now();
                rows[index] = row;
                store.Save(name, rows);
                TableStore.Serializer.Populate(row.CreateReader(), instance);
                return true;
            });
        }

        public Task DeleteAsync(T instance)
        {
            return TableStore.Run(() =>
            {
                string id = TableStore.IdOf(ToRow(instance));
                JArray rows = store.Load(name);
                int index = IndexOf(rows, id);
                if (index < 0)
                {
                    throw new MobileServiceInvalidOperationException("The row with id '" + id + "' was not found in " + name + ".");
                }
                rows.RemoveAt(index);
                store.Save(name, rows);
                return true;
            });
        }

        private static JObject ToRow(T instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            return JObject.FromObject(instance, TableStore.Serializer);
        }

        private static int IndexOf(JArray rows, string id)
        {
            for (int i = 0; id != null && i < rows.Count; i++)
            {
                if (TableStore.IdOf(rows[i]) == id)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
