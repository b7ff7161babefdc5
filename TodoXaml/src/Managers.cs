using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices;

namespace TodoXaml
{
    /// <summary>
    /// Each manager holds the service table that Activity1 hands it.
    /// </summary>
    public class StoreChainManager
    {
        IMobileServiceTable<StoreChain> table;

        public StoreChainManager(IMobileServiceTable<StoreChain> table)
        {
            this.table = table;
        }
    }

    public class StoreManager
    {
        /// <summary>
        /// Not null-checked: a null table fails only when GetTasksAsync calls ToListAsync.
        /// </summary>
        IMobileServiceTable<Store> table;

        public StoreManager(IMobileServiceTable<Store> table)
        {
            this.table = table;
        }

        public Task<List<Store>> GetTasksAsync()
        {
            // Each call starts a fresh query; nothing is cached between calls.
            return table.ToListAsync();
        }
    }

    public class OfferManager
    {
        IMobileServiceTable<Offer> table;

        public OfferManager(IMobileServiceTable<Offer> table)
        {
            this.table = table;
        }
    }

    public class BrandManager
    {
        IMobileServiceTable<Brand> table;

        public BrandManager(IMobileServiceTable<Brand> table)
        {
            this.table = table;
        }
    }

    public class CategoryManager
    {
        IMobileServiceTable<Category> table;

        public CategoryManager(IMobileServiceTable<Category> table)
        {
            this.table = table;
        }
    }

    public class NotificationManager
    {
        IMobileServiceTable<Notification> table;

        public NotificationManager(IMobileServiceTable<Notification> table)
        {
            this.table = table;
        }

        /// <summary>
        /// The notification rows; ValriNixMainPage deletes them once read.
        /// </summary>
        public Task<List<Notification>> GetTasksAsync()
        {
            return table.ToListAsync();
        }
    }

    public class TodoItemManager
    {
    }

    public class CouponManager
    {
    }
}
