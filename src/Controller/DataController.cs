/*
 * Keeps a local SQLite store of menu items, content items, locations, events and the links between
 * menu items and events, with async create, read, update and delete calls for each. Every public
 * method first awaits InitDatabase, so the connection is opened on first use and then shared by
 * all later calls through one field. When the stored app version differs from the running one, the
 * database file is deleted before opening, so the new version starts with empty tables. Writes
 * stamp LastChange with local time before saving.
 */
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Models;
using SQLite;
using System.Diagnostics;
using Location = Elbenor.Models.Location;
using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor.Controller
{
    public class DataController
    {
        /// <summary>
        /// Null until InitDatabase opens it. It is read without the lock, which works because every
        /// caller awaits InitDatabase first and the field is set only once.
        /// </summary>
        private SQLiteAsyncConnection _dataBase;
        /// <summary>
        /// One-slot semaphore, so only one caller at a time runs the version check, open and table
        /// creation.
        /// </summary>
        private readonly SemaphoreSlim _initLock = new(1, 1);

        /// <summary>
        /// Opens the connection once; callers that come while it is being opened wait until the
        /// tables exist, and later calls return at once because the field is already set.
        /// </summary>
        public async Task InitDatabase()
        {
            await _initLock.WaitAsync();
            try
            {
                // A caller that waited on the lock while another caller opened the connection
                // leaves here without opening it again.
                if (_dataBase != null)
                {
                    return;
                }

                // File.Delete does nothing when the file is missing, so a first run passes too.
                // The new version is stored only after the delete succeeds, so a failed delete is
                // retried on the next start. Errors here are only traced, and opening goes on with
                // whatever file exists.
                try
                {
                    var deviceInformation = new DeviceInformation();
                    if (deviceInformation.AppVersion != Elbenor.Services.SettingService.GetAppVersion())
                    {
                        File.Delete(GetDatabasePath());
                        Elbenor.Services.SettingService.SetAppVersion(deviceInformation.AppVersion);
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception);
                }

                // The second argument makes sqlite-net store DateTime values as ticks. The path is
                // the same one used by the delete above.
                _dataBase = new SQLiteAsyncConnection(GetDatabasePath(), true);
                // Create the tables
                await _dataBase.CreateTableAsync<MenuItem>();
                await _dataBase.CreateTableAsync<ContentItem>();
                await _dataBase.CreateTableAsync<Location>();
                await _dataBase.CreateTableAsync<Event>();
                await _dataBase.CreateTableAsync<MenuItemEvent>();
                // Write-ahead logging lets reads go on while a write is in progress.
                await _dataBase.EnableWriteAheadLoggingAsync();
            }
            finally
            {
                // Released in finally, so an exception during creation does not leave later
                // callers blocked on the lock.
                _initLock.Release();
            }
        }

        /// <summary>
        /// Inserts a new row, or replaces the stored row with the same primary key, after setting
        /// LastChange to local time. Returns the affected row count.
        /// </summary>
        public async Task<int> CreateOrUpdateMenuItem(MenuItem item)
        {
            await InitDatabase();

            item.LastChange = DateTime.Now;

            return await _dataBase.InsertOrReplaceAsync(item);
        }

        public async Task<MenuItem?> GetMenuItem(int itemId)
        {
            await InitDatabase();
            // Returns the first item with that ItemId, or null when none matches.
            return await _dataBase.FindAsync<MenuItem>(it => it.ItemId == itemId);
        }

        public async Task<int> DeleteMenuItem(int itemId)
        {
            await InitDatabase();
            // The row is loaded first because DeleteAsync takes the object. A result of 0 means no
            // item had that ItemId.
            var item = await GetMenuItem(itemId);
            if (item != null)
            {
                return await _dataBase.DeleteAsync(item);
            }
            return 0;
        }

        public async Task<int> DeleteSubMenuItems(int menuId)
        {
            await InitDatabase();
            // Removes only the direct children of menuId; their own children stay in the table.
            return await _dataBase.ExecuteAsync("DELETE FROM MenuItem WHERE ParentItemId=?", menuId);
        }

        public async Task<List<MenuItem>> GetTopMenuItems()
        {
            await InitDatabase();
            // Top-level items are those stored with ParentItemId 0.
            return await GetSubMenuItems(0);
        }

        public async Task<List<MenuItem>> GetSubMenuItems(int menuId)
        {
            await InitDatabase();
            // Children come back sorted by OrderNo, and an unknown menuId gives an empty list.
            return await _dataBase.QueryAsync<MenuItem>("SELECT * FROM MenuItem WHERE ParentItemId=? ORDER BY OrderNo", menuId);
        }

        public async Task<int> TruncateMenu()
        {
            await InitDatabase();
            // Empties the whole table and returns the number of rows removed.
            return await _dataBase.DeleteAllAsync<MenuItem>();
        }


        public async Task<int> CreateOrUpdateContentItem(ContentItem item)
        {
            await InitDatabase();

            item.LastChange = DateTime.Now;

            return await _dataBase.InsertOrReplaceAsync(item);
        }

        public async Task<int> UpdateContentItemChangeOnly(int menuId)
        {
            await InitDatabase();

            // Touches only LastChange of the content for one menu item and leaves the other
            // columns as they are. Returns 0 if no row has that MenuItemId.
            return await _dataBase.ExecuteAsync("UPDATE ContentItem SET LastChange=? WHERE MenuItemId=?", DateTime.Now, menuId);
        }

        public async Task<ContentItem?> GetContent(int menuId)
        {
            await InitDatabase();
            return await _dataBase.FindAsync<ContentItem>(it => it.MenuItemId == menuId);
        }

        public async Task<ContentType?> GetContentType(int menuId)
        {
            await InitDatabase();

            var contentType = await _dataBase.QueryScalarsAsync<ContentType>("SELECT ContentType FROM ContentItem WHERE MenuItemId=?", menuId);
            // QueryScalarsAsync yields one value per matching row, so only exactly one row gives a
            // result. Zero rows, or two rows for the same MenuItemId, both return null.
            return contentType?.Count == 1 ? contentType[0] : null;

        }

        public async Task<BaseContentItemDto?> GetBaseContent(int menuItemId)
        {
            await InitDatabase();
            // Reads only the listed columns into the DTO and returns the first matching row or
            // null.
            return await _dataBase.FindWithQueryAsync<BaseContentItemDto>("SELECT ContentId, Title, ShortDescription, LocationId, HasEvents FROM ContentItem WHERE MenuItemId=?", menuItemId);
        }

        public async Task<ContentItem?> GetContentItem(int itemId)
        {
            await InitDatabase();
            return await _dataBase.FindAsync<ContentItem>(it => it.ContentId == itemId);
        }

        public async Task<int> DeleteContentItem(int itemId)
        {
            await InitDatabase();
            var item = await GetContentItem(itemId);
            if (item != null)
            {
                return await _dataBase.DeleteAsync(item);
            }
            return 0;
        }

        public async Task<int> TruncateContent()
        {
            await InitDatabase();
            return await _dataBase.DeleteAllAsync<ContentItem>();
        }

        public async Task<int> CreateOrUpdateLocation(Location item)
        {
            await InitDatabase();

            item.LastChange = DateTime.Now;

            return await _dataBase.InsertOrReplaceAsync(item);
        }

        public async Task<int> UpdateLocationChangeOnly(int locationId)
        {
            await InitDatabase();

            return await _dataBase.ExecuteAsync("UPDATE Location SET LastChange=? WHERE LocationId=?", DateTime.Now, locationId);
        }

        public async Task<Location?> GetLocation(int itemId)
        {
            await InitDatabase();
            // Looks the location up by its primary key, unlike the other getters here, which match
            // on a named column.
            return await _dataBase.FindAsync<Location>(itemId);
        }

        public async Task<List<Location>> GetLocations()
        {
            await InitDatabase();
            // Returns every stored location, in no set order.
            return await _dataBase.Table<Location>().ToListAsync();
        }

        public async Task<int> DeleteLocation(int itemId)
        {
            await InitDatabase();
            var item = await GetLocation(itemId);
            if (item != null)
            {
                return await _dataBase.DeleteAsync(item);
            }
            return 0;
        }

        public async Task<int> TruncateLocations()
        {
            await InitDatabase();
            return await _dataBase.DeleteAllAsync<Location>();
        }

        public async Task<Event?> GetEvent(int eventId)
        {
            await InitDatabase();
            return await _dataBase.FindAsync<Event>(it => it.EventId == eventId);
        }

        public async Task<List<BaseEvent>> GetEvents(int menuId)
        {
            await InitDatabase();
            // Reads the events linked to the menu item through the MenuItemEvents table, earliest
            // Start first, mapped to BaseEvent.
            return await _dataBase.QueryAsync<BaseEvent>("SELECT * FROM Events WHERE EventId IN (SELECT EventId FROM MenuItemEvents WHERE MenuItemId=?) ORDER BY Start", menuId);
        }

        public async Task<int> CreateOrUpdateEvent(Event item)
        {
            await InitDatabase();

            item.LastChange = DateTime.Now;
            // A full event save also stamps LastDescriptionChange, while CreateOrUpdateBaseEvent
            // below sets only LastChange.
            item.LastDescriptionChange = DateTime.Now;

            return await _dataBase.InsertOrReplaceAsync(item);
        }

        public async Task<int> UpdateEventChangeOnly(int eventId)
        {
            await InitDatabase();

            // Touches both timestamps of one event without rewriting its other columns.
            return await _dataBase.ExecuteAsync("UPDATE Events SET LastChange=?, LastDescriptionChange=? WHERE EventId=?", DateTime.Now, DateTime.Now, eventId);
        }

        public async Task<int> CreateOrUpdateBaseEvent(BaseEvent item)
        {
            await InitDatabase();

            item.LastChange = DateTime.Now;

            return await _dataBase.InsertOrReplaceAsync(item);
        }

        public async Task<int> DeleteEvents(int menuId)
        {
            await InitDatabase();

            // Finds the events through their link rows, so it must run before DeleteMenuItemEvents
            // for the same menu. In the other order the subquery matches nothing and the events
            // stay.
            return await _dataBase.ExecuteAsync("DELETE FROM Events WHERE EventId IN (SELECT EventId FROM MenuItemEvents WHERE MenuItemId=?)", menuId);
        }

        public async Task<int> InsertMenuItemEvent(MenuItemEvent item)
        {
            await InitDatabase();

            // Plain insert with no replace, unlike the CreateOrUpdate methods.
            return await _dataBase.InsertAsync(item);
        }

        public async Task<int> DeleteMenuItemEvents(int menuId)
        {
            await InitDatabase();

            return await _dataBase.ExecuteAsync("DELETE FROM MenuItemEvents WHERE MenuItemId=?", menuId);
        }

        public async Task<int> TruncateEvents()
        {
            await InitDatabase();
            return await _dataBase.DeleteAllAsync<Event>();
        }

        public async Task<int> TruncateMenuItemEvents()
        {
            await InitDatabase();
            return await _dataBase.DeleteAllAsync<MenuItemEvent>();
        }


        private string GetDatabasePath()
        {
            // A fixed file name under the ApplicationData folder, used both for the version-based
            // delete and for the connection.
            string databaseFilename = "Elbenor.db3";
            string documentsPath = Environment
                .GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(documentsPath, databaseFilename);
        }

    }
}
