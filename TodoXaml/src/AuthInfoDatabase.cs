/*
 * Wraps one SQLite.Net connection, obtained from the platform's ISQLite service through
 * DependencyService, and offers list, lookup, save and delete calls for a set of model tables. The
 * constructor must finish first: it opens the connection and calls CreateTable for each model
 * type, so every later call finds its table. Every method body runs under one static lock, so
 * calls from all instances take turns. Most save methods choose between Update and Insert by
 * whether the integer ID is zero, while SaveItem(Item) checks for a stored row with the same id
 * string instead.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Forms;
using System.Linq;

namespace TodoXaml
{
    public class AuthInfoDatabase
    {
        /// <summary>
        /// Set once in the constructor and used by every method; each use happens inside a lock on
        /// locker.
        /// </summary>
        private SQLite.Net.SQLiteConnection database;
        /// <summary>
        /// Static, so all instances share it, and two AuthInfoDatabase objects still take turns
        /// even if their connections differ.
        /// </summary>
        static object locker = new object();

        public AuthInfoDatabase()
        {
            // Relies on a platform implementation of ISQLite being registered with
            // DependencyService; the connection it returns is kept for the object's lifetime.
            database = DependencyService.Get<ISQLite> ().GetConnection();
            // CreateTable only creates the table when it does not exist yet, so running this on
            // each start keeps rows already stored.
            database.CreateTable<AuthInfo>();
            database.CreateTable<OImage>();
            database.CreateTable<OfferLite>();
            database.CreateTable<OfferImageAll>();
            database.CreateTable<L_StoreChain>();
            database.CreateTable<L_Realm>();
            database.CreateTable<OImage1>();
            database.CreateTable<ErrorLogLite>();
            database.CreateTable<ItemLite>();
            database.CreateTable<L_Realm2>();
            database.CreateTable<Item>();
        }

        public IEnumerable<AuthInfo> GetItems ()
        {
            lock (locker) {
                // ToList runs the query while the lock is held; returning the query itself would
                // defer execution until the caller enumerates it, outside the lock. The same holds
                // for each list method below.
                return (from i in database.Table<AuthInfo>() select i).ToList();
            }
        }

        public IEnumerable<L_StoreChain> GetItems_StoreChainImage ()
        {
            lock (locker) {
                return (from i in database.Table<L_StoreChain>() select i).ToList();
            }
        }

        public IEnumerable<L_Realm> GetItems_L_Realm ()
        {
            lock (locker) {
                return (from i in database.Table<L_Realm>() select i).ToList();
            }
        }

        public IEnumerable<L_Realm2> GetItems_L_Realm2 ()
        {
            lock (locker) {
                return (from i in database.Table<L_Realm2>() select i).ToList();
            }
        }

        public IEnumerable<OImage> GetItems_OImage ()
        {
            lock (locker) {
                return (from i in database.Table<OImage>() select i).ToList();
            }
        }

        public IEnumerable<ErrorLogLite> GetItems_ErrorLog ()
        {
            lock (locker) {
                return (from i in database.Table<ErrorLogLite>() select i).ToList();
            }
        }

        public IEnumerable<OfferLite> GetItems_OfferLite ()
        {
            lock (locker) {
                return (from i in database.Table<OfferLite>() select i).ToList();
            }
        }

        public IEnumerable<ItemLite> GetItems_ItemLite ()
        {
            lock (locker) {
                return (from i in database.Table<ItemLite>() select i).ToList();
            }
        }

        public IEnumerable<AuthInfo> GetItemsNotDone ()
        {
            lock (locker) {
                // Raw SQL with no WHERE clause, so this returns every AuthInfo row, the same set
                // as GetItems; SQLite matches the table name without regard to case.
                return database.Query<AuthInfo>("SELECT * FROM [Authinfo]");
            }
        }

        public AuthInfo GetItem (int id)
        {
            lock (locker) {
                // FirstOrDefault yields null when no row has this ID, so callers must check the
                // result; the other single-row lookups below behave the same way.
                return database.Table<AuthInfo>().FirstOrDefault(x => x.ID == id);
            }
        }

        public OImage GetItemImage (string id)
        {
            lock (locker) {
                return database.Table<OImage>().FirstOrDefault(x => x.EntityId == id);
            }
        }

        public OImage1 GetItemImage1 (string id)
        {
            lock (locker) {
                return database.Table<OImage1>().FirstOrDefault(x => x.EntityId == id);
            }
        }

        public ErrorLogLite GetItemErrorLog (int id)
        {
            lock (locker) {
                return database.Table<ErrorLogLite>().FirstOrDefault(x => x.ID == id);
            }
        }

        public OfferLite GetItemOfferLite (string id)
        {
            lock (locker) {
                return database.Table<OfferLite>().FirstOrDefault(x => x.oid == id);
            }
        }

        public ItemLite GetItemLite (string id)
        {
            lock (locker) {
                return database.Table<ItemLite>().FirstOrDefault(x => x.ItemId == id);
            }
        }

        public OfferImageAll GetItemImageAll (string id, string ImageType, string ImageTable)
        {
            lock (locker) {
                // A row matches only when all three values are equal; if several rows match, the
                // first one SQLite returns is taken.
                return database.Table<OfferImageAll>().FirstOrDefault(x => x.EntityId == id && x.ImageType == ImageType && x.ImageTable == ImageTable);
            }
        }

        public L_StoreChain GetItemImageStore (string id)
        {
            lock (locker) {
                return database.Table<L_StoreChain>().FirstOrDefault(x => x.EntityId == id);
            }
        }

        public L_Realm GetItemImageL_Realm (string id)
        {
            lock (locker) {
                return database.Table<L_Realm>().FirstOrDefault(x => x.EntityId == id);
            }
        }

        public L_Realm2 GetItemL_Realm2 (string id)
        {
            lock (locker) {
                return database.Table<L_Realm2>().FirstOrDefault(x => x.EntityId == id);
            }
        }

        public int SaveItem (AuthInfo item)
        {
            lock (locker) {
                // ID 0 marks an object never stored. Insert returns the number of rows added,
                // while the update branch returns the ID itself: a new item gives 1, and an item
                // with ID 42 gives 42 after its update. The other integer-ID save methods below
                // follow the same rule.
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImage (OImage item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImage1 (OImage1 item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImageAll (OfferImageAll item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImageStore (L_StoreChain item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImageL_Realm (L_Realm item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemImageL_Realm2 (L_Realm2 item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemOffer (OfferLite item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemLite (ItemLite item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public int SaveItemErrorLog (ErrorLogLite item)
        {
            lock (locker) {
                if (item.ID != 0) {
                    database.Update(item);
                    return item.ID;
                } else {
                    return database.Insert(item);
                }
            }
        }

        public Item GetItemBySynId (string id)
        {
            lock (locker) {
                // Matches on the string id column, not on the integer ID used by the lookups
                // above.
                return database.Table<Item>().FirstOrDefault(x => x.id == id);
            }
        }

        public List<Item> GetItemsBySynStore (string text)
        {
            lock (locker) {
                // Returns every row with an equal text value, or an empty list when none match.
                return database.Table<Item>().Where(x => x.text == text).ToList();
            }
        }

        /// <summary>
        /// Inserts the list row, or replaces the stored row with the same id.
        /// </summary>
        public int SaveItem (Item item)
        {
            lock (locker) {
                // Existence is decided by querying for the same id string, not by a zero check.
                // The check and the write happen under one lock, so no other call through this
                // class can insert the same id between them. Both branches return the number of
                // rows written: an unknown id inserts and gives 1, a stored one updates and gives
                // 1.
                if (database.Table<Item>().FirstOrDefault(x => x.id == item.id) != null) {
                    return database.Update(item);
                }
                return database.Insert(item);
            }
        }

        public IEnumerable<OfferLite> GetItemsOfferLite ()
        {
            lock (locker) {
                return (from i in database.Table<OfferLite>() select i).ToList();
            }
        }

        public IEnumerable<ItemLite> GetItemsLite ()
        {
            lock (locker) {
                return (from i in database.Table<ItemLite>() select i).ToList();
            }
        }

        public IEnumerable<ErrorLogLite> GetItemsErrorLogNotSended ()
        {
            lock (locker) {
                // Keeps only rows whose ErrorSended is false; once a row is saved with it set to
                // true, it drops out of this list.
                return (from i in database.Table<ErrorLogLite>() select i).Where(x => x.ErrorSended == false).ToList();
            }
        }

        public int DeleteItem (int id)
        {
            lock (locker) {
                // Delete<T> removes the row whose primary key equals id and returns how many rows
                // it removed, 0 when none matched; the other delete methods below work the same
                // way for their own tables.
                return database.Delete<AuthInfo>(id);
            }
        }

        public int DeleteItemOffer (int id)
        {
            lock (locker) {
                return database.Delete<OfferLite>(id);
            }
        }

        public int DeleteItemLite (int id)
        {
            lock (locker) {
                return database.Delete<ItemLite>(id);
            }
        }

        public int DeleteLStoreChain (int id)
        {
            lock (locker) {
                return database.Delete<L_StoreChain>(id);
            }
        }

        public int DeleteL_Realm (int id)
        {
            lock (locker) {
                return database.Delete<L_Realm>(id);
            }
        }

        public int DeleteOImage (int id)
        {
            lock (locker) {
                return database.Delete<OImage>(id);
            }
        }

        public int DeleteErrorLog (int id)
        {
            lock (locker) {
                return database.Delete<ErrorLogLite>(id);
            }
        }
    }
}
