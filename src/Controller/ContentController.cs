/*
 * Serves the app's menus, content pages, events, locations and slider images by reading a local
 * store through DataController and, when it is older than a fixed number of minutes or missing,
 * asking the Elbenor API while the device has internet access. Fresh server data is mapped from
 * DTOs with the global AutoMapper, returned to the caller at once, and written back to the local
 * store in fire-and-forget tasks, so the store may lag the returned value briefly. An in-memory
 * cache holds the top menu and a flag that limits registration checks. DownloadContent fills the
 * whole store in one pass and precaches gallery images. ClearCache wipes the store and the cached
 * top menu.
 */
using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using FFImageLoading;
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Models;
using Elbenor.Services;
using Elbenor.Views;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using Application = Microsoft.Maui.Controls.Application;
using HtmlWebViewSource = Microsoft.Maui.Controls.HtmlWebViewSource;
using ImageSource = Microsoft.Maui.Controls.ImageSource;
using INavigation = Microsoft.Maui.Controls.INavigation;
using Page = Microsoft.Maui.Controls.Page;
using AppTheme = Microsoft.Maui.ApplicationModel.AppTheme;
using Location = Elbenor.Models.Location;
using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor.Controller;

/// <summary>
/// Most getters follow one pattern: local copy first, then an online refresh if the copy is older
/// than CHECK_UPDATE_WAIT_TIME minutes, with network and API errors only traced so the caller gets
/// whatever was available.
/// </summary>
public class ContentController : IContentController
{
    private readonly IElbenorApi _elbenorApi = ServiceHelper.GetService<IElbenorApi>()!;
    private readonly ISettingService _settingService = ServiceHelper.GetService<ISettingService>()!;
    private readonly DataController _dataController = ServiceHelper.GetService<DataController>()!;
    private readonly IMemoryCache? _memoryCache = ServiceHelper.GetService<IMemoryCache>();
    /// <summary>
    /// Minutes. It is the freshness window for local rows and also how long a registration check is
    /// remembered. For example, a row changed at 09:00 and read at 09:15 is 15 minutes old, and
    /// since 15 &gt; 10 it is refreshed.
    /// </summary>
    private const int CHECK_UPDATE_WAIT_TIME = 10;
    private const string RegistrationCheckedCacheKey = "RegistrationChecked";
    private const string TopMenuItemsCacheKey = "TopMenuItems";
    /// <summary>
    /// Returns (success, message). Success needs a bearer token for the given credentials, a server
    /// time other than DateTime.MinValue, and a completed user-info update. If the ping returns
    /// MinValue, the result is (false, empty message).
    /// </summary>
    public async Task<Tuple<bool, string>> CheckLogin(string? benutzername, string? passwort, string? fcmToken, string? deviceId)
    {
        var message = string.Empty;
        var result = false;
        try
        {
            var authTokenService = new AuthTokenService();
            // Runs first, so bad credentials stop the method before any other API call. A failure
            // here goes to the catch below.
            await authTokenService.GetBearerTokenAsync(benutzername!, passwort!);

            var ping = await _elbenorApi.GetServerTime();
            if (ping != DateTime.MinValue)
            {
                await _elbenorApi.UpdateUserInfo(new UserInfoDto { FcmToken = fcmToken, DeviceId = deviceId });
                result = true;
            }
        }
        catch (Exception ex)
        {
            // Only the text of the exception message is checked. Any message containing "401" gets
            // the credentials text, and every other failure gets the connection text.
            message = ex.Message.Contains("401") ? "Sie konnten nicht verifiziert werden. Bitte überprüfen Sie Benutzername und Passwort." : "Fehler beim Herstellen der Verbindung mit dem Elbenor Server. Bitte überprüfen Sie Ihre Internetverbindung.";
        }

        return new Tuple<bool, string>(result, message);
    }

    /// <summary>
    /// Returns true when offline, so a missing connection never counts as a lost login. It returns
    /// false only when an online ping gives DateTime.MinValue or throws.
    /// </summary>
    public async Task<bool> CheckIfLoginStillExists()
    {
        var result = true;
        try
        {
            var current = Connectivity.Current.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                var ping = await _elbenorApi.GetServerTime();
                if (ping == DateTime.MinValue)
                {
                    result = false;
                }
            }

        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
            result = false;
        }

        return result;
    }

    /// <summary>
    /// Runs at most once per CHECK_UPDATE_WAIT_TIME window and only with internet access. Inside
    /// the window, or when offline, it returns an error result without calling the API. The flag is
    /// set after any online attempt, whether or not it succeeded.
    /// </summary>
    public async Task<ResultDto> CheckRegistration(string? fcmToken, string? deviceId)
    {
        _memoryCache!.TryGetValue(RegistrationCheckedCacheKey, out bool hasChecked);
        if (!hasChecked)
        {
            var current = Connectivity.Current.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                // Stays a default ResultDto when no registration lookup is made, for example when
                // a username is already stored. That default is what gets returned.
                var result = new ResultDto();
                // Only asks the server when a registration GUID is stored but no username exists
                // yet, that is, while registration is still pending.
                if (!string.IsNullOrEmpty(_settingService.RegisterGuid) && string.IsNullOrEmpty(_settingService.Username))
                {
                    try
                    {
                        if (Guid.TryParse(_settingService.RegisterGuid, out var myGuid))
                        {
                            result = await _elbenorApi.CheckRegistration(myGuid);
                            if (result.Success && !string.IsNullOrEmpty(result.Message))
                            {
                                // The success message carries credentials as "user|password". Only
                                // an exact two-part split is stored. With any other shape the
                                // credentials stay unchanged, but the cache below is still
                                // cleared.
                                var token = result.Message.Split('|');
                                if (token.Length == 2)
                                {
                                    _settingService.Username = token[0];
                                    _settingService.Password = token[1];
                                    // Drops the memory-cache entry under this key so later calls
                                    // do not reuse a token cached for earlier credentials.
                                    _memoryCache!.Remove("AuthBearerToken");
                                }

                                // Wipes all locally stored content after a successful
                                // registration, so the next reads fetch data for the new account.
                                await ClearCache();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                    }
                }

                // Reports the push token and device id whenever credentials exist, including ones
                // stored just above. A failure is only traced and does not change the returned
                // result.
                if (!string.IsNullOrEmpty(_settingService.Username) && !string.IsNullOrEmpty(_settingService.Password))
                {
                    try
                    {
                        await _elbenorApi.UpdateUserInfo(new UserInfoDto { FcmToken = fcmToken, DeviceId = deviceId });
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex);
                    }
                }

                _memoryCache!.Set(RegistrationCheckedCacheKey, true, DateTimeOffset.Now.AddMinutes(CHECK_UPDATE_WAIT_TIME));
                return result;
            }
        }

        return new ResultDto { Success = false, State = ResultState.Error };
    }

    /// <summary>
    /// Adds a five-minute in-memory layer over GetTopMenuItemsRaw. forceRefreshData skips reading
    /// this cache but still stores the fresh list. A null list is never cached, so the next call
    /// tries again.
    /// </summary>
    public async Task<List<MenuItem>?> GetTopMenuItems(bool forceRefreshData = false)
    {
        List<MenuItem>? items = null;
        var hasCached = !forceRefreshData && _memoryCache!.TryGetValue(TopMenuItemsCacheKey, out items);

        if (hasCached)
            return items;

        items = await GetTopMenuItemsRaw(forceRefreshData);

        if (items != null)
            _memoryCache!.Set(TopMenuItemsCacheKey, items, DateTimeOffset.Now.AddMinutes(5));

        return items;
    }

    /// <summary>
    /// Starts from the local sub-items, unless forced. The newest LastChange among them decides
    /// freshness. An empty or skipped local list leaves lastUpdate at MinValue, which is always
    /// stale.
    /// </summary>
    public async Task<List<MenuItem>?> GetSubMenuItems(int menuId, bool forceRefreshData = false)
    {
        var result = null as List<MenuItem>;
        var lastUpdate = DateTime.MinValue;
        if (!forceRefreshData)
        {
            result = await _dataController.GetSubMenuItems(menuId);
        }

        if (result != null && result.Count > 0)
        {
            lastUpdate = result.Max(item => item.LastChange);
        }

        // Being stale alone is not enough. Offline, the local list is returned as is, or null when
        // forced.
        if (DateTime.Now.Subtract(lastUpdate).TotalMinutes > CHECK_UPDATE_WAIT_TIME && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            List<MenuItemDto>? menuItemsDto = null;
            var error = false;
            try
            {
                menuItemsDto = await _elbenorApi.GetSubMenuItems(menuId);
            }
            catch (Exception ex)
            {
                error = true;
                Trace.WriteLine(ex);
            }

            if (menuItemsDto != null && menuItemsDto.Count > 0)
            {
                result = Globals.AutoMapper?.Map<List<MenuItemDto>, List<MenuItem>>(menuItemsDto);
                // Replaces the stored children of menuId in the background and returns the mapped
                // list without waiting.
                UpgradeMenuInBackground(result, menuId);
            }
            else if (lastUpdate == DateTime.MinValue && !error)
            {
                DeleteSubMenuInBackground(menuId);
            }
        }

        return result;
    }

    /// <summary>
    /// Refreshes when the item is missing locally or older than the window. If the API returns null
    /// or throws, the stale local item, or null, is returned.
    /// </summary>
    public async Task<MenuItem?> GetMenuItem(int menuId)
    {
        var result = await _dataController.GetMenuItem(menuId);
        if (result == null || DateTime.Now.Subtract(result.LastChange).TotalMinutes > CHECK_UPDATE_WAIT_TIME)
        {
            var current = Connectivity.Current.NetworkAccess;
            if (current == NetworkAccess.Internet)
            {
                try
                {
                    var menuItemDto = await _elbenorApi.GetMenuItem(menuId);
                    if (menuItemDto != null)
                    {
                        result = Globals.AutoMapper?.Map<MenuItemDto, MenuItem>(menuItemDto);
                        if (result != null)
                        {
                            // Not awaited, so the caller gets the server copy before it is saved.
                            Task.Run(async () =>
                            {
                                await _dataController.CreateOrUpdateMenuItem(result);
                            });
                        }
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Chooses the page type from the menu item's content type. A null item does nothing. An
    /// unknown type, where neither the local store nor the API gave one, shows an info toast. Any
    /// type other than Gallery or Map opens the standard page.
    /// </summary>
    public async Task NavigateToMenuItem(INavigation navigation, MenuItem? selectedMenuItem)
    {
        if (selectedMenuItem != null)
        {
            var contentType = await GetContentType(selectedMenuItem.ItemId);
            if (contentType != null)
            {
                try
                {
                    switch (contentType)
                    {
                        case ContentType.Gallery:
                            await navigation.PushAsync(new GalleryContentPage(selectedMenuItem));
                            break;
                        case ContentType.Map:
                            await navigation.PushAsync(new MapContentPage(selectedMenuItem));
                            break;
                        default:
                            await navigation.PushAsync(new StandardContentPage(selectedMenuItem));
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine(ex);
                    // Errors from building or pushing a page are shown to the user as an error
                    // toast with the exception text.
                    App.ShowToast(ex.Message, ToastDuration.Long, ToastType.Error);
                }
            }
            else
            {
                App.ShowToast("Die Navigation ist leider nicht möglich. Bitte überprüfen Sie Ihre Internetverbindung.", ToastDuration.Long, ToastType.Info);
            }
        }
    }

    /// <summary>
    /// Uses the same freshness rule as GetSubMenuItems, based on the newest event LastChange. On an
    /// API exception the local list, or null, is returned.
    /// </summary>
    public async Task<List<BaseEvent>?> GetEvents(int menuId, bool forceRefreshData = false)
    {
        var result = null as List<BaseEvent>;
        var lastUpdate = DateTime.MinValue;
        if (!forceRefreshData)
        {
            result = await _dataController.GetEvents(menuId);
        }

        if (result != null && result.Count > 0)
        {
            lastUpdate = result.Max(item => item.LastChange);
        }

        if (DateTime.Now.Subtract(lastUpdate).TotalMinutes > CHECK_UPDATE_WAIT_TIME && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                var events = await _elbenorApi.GetEvents(menuId);
                if (events != null && events.Count > 0)
                {
                    result = Globals.AutoMapper?.Map<List<BaseEventDto>, List<BaseEvent>>(events);
                    // In the background, first deletes all event links of this menu, then saves
                    // each event and relinks it. The delete comes first so events the server
                    // dropped lose their link.
                    Task.Run(async () =>
                    {
                        await _dataController.DeleteMenuItemEvents(menuId);
                        if (result != null && result.Count > 0)
                        {
                            foreach (var item in result)
                            {
                                await _dataController.CreateOrUpdateBaseEvent(item);
                                await _dataController.InsertMenuItemEvent(new MenuItemEvent { MenuItemId = menuId, EventId = item.EventId });
                            }
                        }
                    });
                }
                else
                {
                    // The server listed no events, so only the links are removed. The event rows
                    // themselves stay.
                    Task.Run(async () => { await _dataController.DeleteMenuItemEvents(menuId); });
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Decides freshness by LastDescriptionChange. A missing event, or one with no description
    /// date, gets a full fetch. When offline, that fetch returns null even if a local copy exists.
    /// </summary>
    public async Task<Event?> GetEvent(int eventId, bool forceRefreshData = false)
    {
        var result = null as Event;
        if (!forceRefreshData)
        {
            result = await _dataController.GetEvent(eventId);
        }

        if (result == null || result.LastDescriptionChange == null)
            return await GetAndUpdateEvent(eventId);

        // A stale description triggers a conditional request from its date. A null reply keeps the
        // local event.
        if (DateTime.Now.Subtract(result.LastDescriptionChange.Value).TotalMinutes > CHECK_UPDATE_WAIT_TIME)
        {
            var updatedEvent = await GetAndUpdateEvent(eventId, result.LastDescriptionChange.Value);
            if (updatedEvent != null)
                return updatedEvent;
        }

        return result;
    }

    /// <summary>
    /// With no lastChange it fetches the event outright. Otherwise it asks only for a version newer
    /// than lastChange. It returns null when offline, when the call throws, or when the server has
    /// nothing to return.
    /// </summary>
    public async Task<Event?> GetAndUpdateEvent(int eventId, DateTime? lastChange = null)
    {
        Event? result = null;
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                var eventDto = lastChange == null ? await _elbenorApi.GetEvent(eventId) : await _elbenorApi.GetEventIfNewer(eventId, lastChange.Value);
                if (eventDto != null)
                {
                    result = Globals.AutoMapper?.Map<EventDto, Event>(eventDto);
                    UpdateEventInBackground(result);
                }
                else
                {
                    // Only acts when lastChange was given, so a full fetch that returns null
                    // updates nothing. UpdateEventChangeOnly is passed just the id.
                    UpdateEventChangeInBackground(eventId, lastChange);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Replaces the local store with the server's complete content and shows progress through the
    /// loading overlay. Each section is truncated and refilled only if the server sent a non-empty
    /// list for it, so missing sections keep their old rows. Errors from GetCompleteContent are not
    /// caught here.
    /// </summary>
    public async Task DownloadContent()
    {
        App.ShowLoading(true, "Inhalt wird heruntergeladen...");
        var content = await _elbenorApi.GetCompleteContent();
        if (content != null)
        {
            App.ShowLoading(true, "Inhalt speichern...");
            var imageController = new ImageController();
            var imageUrls = new List<DownloadGalleryItem>();
            if (content.MenuItems?.Count > 0)
            {
                var menuItems = Globals.AutoMapper?.Map<List<MenuItemDto>, List<MenuItem>>(content.MenuItems);
                // Truncation happens after mapping but before the null check. If mapping yields
                // null, the menu table is left empty.
                await _dataController.TruncateMenu();
                if (menuItems != null && menuItems.Count > 0)
                {
                    foreach (var item in menuItems)
                    {
                        await _dataController.CreateOrUpdateMenuItem(item);
                    }
                }
            }

            if (content.ContentItems?.Count > 0)
            {
                var contentItems = Globals.AutoMapper?.Map<List<ContentItemDto>, List<ContentItem>>(content.ContentItems);
                await _dataController.TruncateContent();
                if (contentItems != null && contentItems.Count > 0)
                {
                    foreach (var item in contentItems)
                    {
                        if (item.Location != null)
                        {
                            // Copies the nested location's id into the foreign-key field before
                            // saving.
                            item.LocationId = item.Location.LocationId;
                        }

                        if (item.ContentType == ContentType.Gallery && !string.IsNullOrEmpty(item.Content))
                        {
                            // Gallery content is stored as a JSON list of images. Each image adds
                            // three download entries (small thumbnail, large thumbnail, full size)
                            // that share one ImageNumber, and these feed the precache loop below.
                            var galleryItems = JsonConvert.DeserializeObject<List<InfoImage>>(item.Content);
                            if (galleryItems?.Count > 0)
                            {
                                var imageNumber = 1;
                                var imageCount = galleryItems.Count;
                                foreach (var galleryItem in galleryItems)
                                {
                                    imageUrls.Add(new DownloadGalleryItem
                                    {
                                        Gallery = item.Title,
                                        ImageCount = imageCount,
                                        ImageNumber = imageNumber,
                                        Url = imageController.GetMinThumbnailUrl(galleryItem.ImageUrl!)
                                    });
                                    imageUrls.Add(new DownloadGalleryItem
                                    {
                                        Gallery = item.Title,
                                        ImageCount = imageCount,
                                        ImageNumber = imageNumber,
                                        Url = imageController.GetMaxThumbnailUrl(galleryItem.ImageUrl!)
                                    });
                                    imageUrls.Add(new DownloadGalleryItem
                                    {
                                        Gallery = item.Title,
                                        ImageCount = imageCount,
                                        ImageNumber = imageNumber,
                                        Url = imageController.GetFullsizeImageUrl(galleryItem.ImageUrl!)
                                    });
                                    imageNumber++;
                                }
                            }
                        }

                        await _dataController.CreateOrUpdateContentItem(item);
                    }
                }
            }

            if (content.Locations?.Count > 0)
            {
                var locations = Globals.AutoMapper?.Map<List<LocationDto>, List<Location>>(content.Locations);
                await _dataController.TruncateLocations();
                if (locations != null && locations.Count > 0)
                {
                    foreach (var item in locations)
                    {
                        await _dataController.CreateOrUpdateLocation(item);
                    }
                }
            }

            if (content.Events?.Count > 0)
            {
                var events = Globals.AutoMapper?.Map<List<EventDto>, List<Event>>(content.Events);
                await _dataController.TruncateEvents();
                if (events != null && events.Count > 0)
                {
                    foreach (var item in events)
                    {
                        await _dataController.CreateOrUpdateEvent(item);
                    }
                }
            }

            //download slider images
            App.ShowLoading(true, "Lade Slider Bilder...");
            // Slider images are fetched after the store is filled and before the gallery precache.
            await UpdateSliderImages();

            //precache gallery images
            var currentImageNumber = 0;
            // The progress text only changes when ImageNumber differs from the previous entry, so
            // the three URLs of one image produce one message. For example, numbers 1,1,1,2,2,2
            // update the text twice.
            foreach (var galleryImage in imageUrls)
            {
                if (currentImageNumber != galleryImage.ImageNumber)
                {
                    currentImageNumber = galleryImage.ImageNumber;
                    App.ShowLoading(true, $"Lade Galerie '{galleryImage.Gallery}' (Bild {galleryImage.ImageNumber} von {galleryImage.ImageCount}) ...");
                }
                try
                {
                    // ReSharper disable once MethodHasAsyncOverloadWithCancellation
                    await ImageService.Instance.LoadUrl(galleryImage.Url).DownloadOnlyAsync(ServiceHelper.GetService<IImageService>());
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }
        // Hides the overlay in every case that reaches here, including when the server returned no
        // content.
        App.ShowLoading(false, "Lade...");
    }

    /// <summary>
    /// Returns the local content item with its location attached, refreshing it when missing or
    /// older than the window. forceRefreshData skips the local read, so it always falls to a full
    /// fetch.
    /// </summary>
    public async Task<ContentItem?> GetContent(int menuId, bool forceRefreshData = false)
    {
        var result = null as ContentItem;
        if (!forceRefreshData)
        {
            result = await _dataController.GetContent(menuId);
        }

        if (result == null)
            return await GetAndUpdateContent(menuId);

        if (result != null && result.LocationId > 0)
        {
            result.Location = await _dataController.GetLocation(result.LocationId);
        }

        if (DateTime.Now.Subtract(result.LastChange).TotalMinutes > CHECK_UPDATE_WAIT_TIME)
        {
            // Empty content is given the earliest possible date, so the conditional request below
            // compares against MinValue and does not use the date of a blank row.
            if (string.IsNullOrWhiteSpace(result.Content))
            {
                result.LastChange = DateTime.MinValue;
            }

            // A null reply, whether not newer, offline or failed, keeps the local item.
            var contentItem = await GetAndUpdateContent(menuId, result.LastChange);
            if (contentItem != null)
                return contentItem;
        }
        
        return result;
    }

    /// <summary>
    /// A full or conditional fetch, mirroring GetAndUpdateEvent. The mapped item is saved in the
    /// background together with its location.
    /// </summary>
    public async Task<ContentItem?> GetAndUpdateContent(int menuId, DateTime? lastChange = null)
    {
        ContentItem? contentItem = null;
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                var content = lastChange == null ? await _elbenorApi.GetContent(menuId) : await _elbenorApi.GetContentIfNewer(menuId, lastChange.Value);
                if (content != null)
                {
                    contentItem = Globals.AutoMapper?.Map<ContentItemDto, ContentItem>(content);
                    UpgradeContentInBackground(contentItem);
                }
                else
                {
                    // Only acts for conditional requests (lastChange given), passing just the menu
                    // id to UpdateContentItemChangeOnly.
                    UpdateContentChangeInBackground(menuId, lastChange);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        return contentItem;
    }

    /// <summary>
    /// Returns null when neither the store nor the API knows the type, or when either call throws.
    /// NavigateToMenuItem treats that as a navigation failure.
    /// </summary>
    public async Task<ContentType?> GetContentType(int menuId)
    {
        var contentType = null as ContentType?;
        try
        {
            contentType = await _dataController.GetContentType(menuId);
            //the local lookup also works offline; when the item is not cached yet, ask the online service if connected
            if (contentType == null && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                contentType = await _elbenorApi.GetContentType(menuId);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
        }
        return contentType;
    }

    /// <summary>
    /// Local first, then online. Unlike the other getters, the API result is returned as a DTO and
    /// never saved.
    /// </summary>
    public async Task<BaseContentItemDto?> GetBaseContent(int menuItemId, bool forceRefreshData = false)
    {
        BaseContentItemDto? result = null;
        try
        {
            if (!forceRefreshData)
            {
                result = await _dataController.GetBaseContent(menuItemId);
            }

            if (result == null && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                result = await _elbenorApi.GetBaseContent(menuItemId);
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
        }

        return result;
    }

    /// <summary>
    /// Same freshness pattern as GetContent, keyed on the location's LastChange.
    /// </summary>
    public async Task<Location?> GetLocation(int locationId, bool forceRefreshData = false)
    {
        var location = null as Location;
        if (!forceRefreshData)
        {
            location = await _dataController.GetLocation(locationId);
        }

        if (location == null)
            return await GetAndUpdateLocation(locationId);

        if (DateTime.Now.Subtract(location.LastChange).TotalMinutes > CHECK_UPDATE_WAIT_TIME)
        {
            var updatedLocation = await GetAndUpdateLocation(locationId, location.LastChange);
            if (updatedLocation != null)
                return updatedLocation;
        }
        
        return location;
    }

    /// <summary>
    /// Full or conditional fetch of one location. A non-null result is stored in the background,
    /// and a null conditional result goes to UpdateLocationChangeOnly.
    /// </summary>
    public async Task<Location?> GetAndUpdateLocation(int locationId, DateTime? lastChange = null)
    {
        Location? location = null;
        if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                var locationDto = lastChange == null ? await _elbenorApi.GetLocation(locationId) : await _elbenorApi.GetLocationIfNewer(locationId, lastChange.Value);
                if (locationDto != null)
                {
                    location = Globals.AutoMapper?.Map<LocationDto, Location>(locationDto);
                    UpdateLocationInBackground(location);
                }
                else
                {
                    UpdateLocationChangeInBackground(locationId, lastChange);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        return location;
    }

    /// <summary>
    /// Keeps the Slider folder under app data in sync with the server. It sends the current file
    /// count, the display height from GetMaximumDisplaySize and the last update time, and it
    /// replaces all files only when the server returns at least one URL. Any exception, including
    /// file errors, is ignored.
    /// </summary>
    public async Task UpdateSliderImages()
    {
        try
        {
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                var sliderDirectoryPath = $"{FileSystem.AppDataDirectory}/Slider";
                if (!Directory.Exists(sliderDirectoryPath))
                {
                    Directory.CreateDirectory(sliderDirectoryPath);
                }

                // Only .jpg and .png files count, matched case-insensitively.
                var images = Directory.GetFiles(sliderDirectoryPath).Where(s => s.EndsWith(".jpg", true, CultureInfo.InvariantCulture) || s.EndsWith(".png", true, CultureInfo.InvariantCulture)).ToList();
                var imageCount = images.Count;
                var height = DeviceInformation.GetMaximumDisplaySize(out _, false);
                var imageUrls = await _elbenorApi.GetSliderImages(imageCount, height, _settingService.LastSliderUpdate);
                if (imageUrls?.Count > 0)
                {
                    // Old files are deleted before the downloads. If the downloads then fail, the
                    // folder can end up with fewer images or none.
                    foreach (var imageFile in images)
                    {
                        File.Delete(imageFile);
                    }

                    foreach (var url in imageUrls)
                    {
                        if (!string.IsNullOrEmpty(url))
                        {
                            // The file name is the text between the last '/' and the last '?', or
                            // the end of the URL. For example, "a/b/pic.jpg?v=2" gives start 4 and
                            // length 7, which is "pic.jpg".
                            var start = url.LastIndexOf("/", StringComparison.Ordinal) + 1;
                            var length = url.Contains("?") ? url.LastIndexOf("?", StringComparison.Ordinal) - start : url.Length - start;
                            var fileName = Path.Combine(sliderDirectoryPath, url.Substring(start, length));
                            var imageBytes = await DownloadImageAsync(url);
                            if (imageBytes != null)
                            {
                                await File.WriteAllBytesAsync(fileName, imageBytes);
                            }
                        }
                    }

                    // Recorded even if some downloads returned null.
                    _settingService.LastSliderUpdate = DateTime.Now;
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }

    /// <summary>
    /// Removes link rows first, then events, locations, content and menus, along with the cached
    /// top menu. The registration flag in the memory cache is left alone.
    /// </summary>
    public async Task ClearCache()
    {
        _memoryCache!.Remove(TopMenuItemsCacheKey);
        await _dataController.TruncateMenuItemEvents();
        await _dataController.TruncateEvents();
        await _dataController.TruncateLocations();
        await _dataController.TruncateContent();
        await _dataController.TruncateMenu();
    }

    #region Helper Methods

    /// <summary>
    /// Picks a random downloaded slider image path. The returned string becomes a file ImageSource
    /// through its implicit conversion. The bundled "topimage.jpg" is the fallback when the folder
    /// is missing, empty or unreadable.
    /// </summary>
    public static ImageSource GetRandomSliderImage()
    {
        // images aus slider lesen
        try
        {
            var sliderDirectoryPath = $"{FileSystem.AppDataDirectory}/Slider";
            if (Directory.Exists(sliderDirectoryPath))
            {
                var images = Directory.GetFiles(sliderDirectoryPath).Where(s => s.EndsWith(".jpg", true, CultureInfo.InvariantCulture) || s.EndsWith(".png", true, CultureInfo.InvariantCulture)).ToList();
                if (images.Count > 0)
                {
                    // Seeded from the current microsecond, so calls within the same microsecond
                    // pick the same image.
                    var rand = new Random(DateTime.Now.Microsecond);
                    // Next(n) returns 0 to n-1, which is always a valid index here.
                    var number = rand.Next(images.Count);
                    return images[number];
                }
            }
        }
        catch (Exception ex)
        {
            Trace.WriteLine(ex);
        }

        return "topimage.jpg";
    }

    /// <summary>
    /// Wraps HTML body content in a full page with a responsive image class. In dark theme it adds
    /// light text on a black background and inverts inline hex colours. Null content shows a German
    /// fallback paragraph, and InvertColors passes null through.
    /// </summary>
    public static HtmlWebViewSource CreateContent(string? content = null)
    {
        var html = new StringBuilder();
        html.Append("<html>");
        html.Append("<head>");
        html.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale= 1\">");
        html.Append("<style>");
        html.Append(".img-responsive {display: block;max-width: none;width: 100%;height: auto;}");
        if (Application.Current != null && Application.Current.RequestedTheme == AppTheme.Dark)
        {
            html.Append("body {color: white; background-color: black;} a {color: #58a6ff;}");
            content = InvertColors(content);
        }
        html.Append("</style>");
        html.Append("</head>");
        html.Append("<body>");
        html.Append(content ?? "<p>Der Inhalt konnte nicht geladen werden.</p>");
        html.Append("</body>");
        html.Append("</html>");

        return new HtmlWebViewSource { Html = html.ToString() };
    }

    /// <summary>
    /// Returns the content with every #RGB or #RRGGBB colour replaced by Functions.InvertHexColor's
    /// result. Null or empty input comes back unchanged.
    /// </summary>
    public static string? InvertColors(string? content)
    {
        if (!string.IsNullOrEmpty(content))
        {
            var find = new HashSet<string>();
            // The six-digit branch comes first, so "#abcdef" matches whole. In "#abcd", only
            // "#abc" matches.
            var hexRegex = new Regex("#([A-Fa-f0-9]{6}|[A-Fa-f0-9]{3})");//hex colors

            var matches = hexRegex.EnumerateMatches(content);
            // Collects distinct matches only to learn whether any exist before running the
            // replace.
            while (matches.MoveNext())
            {
                var value = content.Substring(matches.Current.Index, matches.Current.Length);
                find.Add(value);
            }

            if (find.Count > 0)
            {
                // One pass over the matches, so a colour is never inverted twice and a short code
                // does not replace the start of a longer one.
                content = hexRegex.Replace(content, match => Functions.InvertHexColor(match.Value));
            }
        }

        return content;
    }

    #endregion

    #region API calls caching methods

    /// <summary>
    /// Cache-free source for GetTopMenuItems, following the same staleness rule as GetSubMenuItems
    /// but never deleting on an empty reply. Top-level items are stored under parent id 0.
    /// </summary>
    private async Task<List<MenuItem>?> GetTopMenuItemsRaw(bool forceRefreshData = false)
    {
        var result = null as List<MenuItem>;
        var lastUpdate = DateTime.MinValue;
        if (!forceRefreshData)
        {
            result = await _dataController.GetTopMenuItems();
        }

        if (result != null && result.Count > 0)
        {
            lastUpdate = result.Max(item => item.LastChange);
        }

        if (DateTime.Now.Subtract(lastUpdate).TotalMinutes > CHECK_UPDATE_WAIT_TIME && Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
        {
            try
            {
                var menuItemsDto = await _elbenorApi.GetTopMenuItems();
                if (menuItemsDto != null && menuItemsDto.Count > 0)
                {
                    result = Globals.AutoMapper?.Map<List<MenuItemDto>, List<MenuItem>>(menuItemsDto);
                    UpgradeMenuInBackground(result, 0);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
            }
        }

        return result;
    }

    /// <summary>
    /// Replaces a menu level in the store: first deletes the stored children of parentMenuId, then
    /// saves each item. A null or empty list leaves that level empty. Errors are swallowed, so a
    /// failed save after the delete leaves the level empty or partly saved.
    /// </summary>
    private void UpgradeMenuInBackground(List<MenuItem>? result, int parentMenuId)
    {
        Task.Run(async () =>
        {
            try
            {
                await _dataController.DeleteSubMenuItems(parentMenuId);
                if (result != null && result.Count > 0)
                {
                    foreach (var item in result)
                    {
                        await _dataController.CreateOrUpdateMenuItem(item);
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
        });
    }

    /// <summary>
    /// Background removal of the stored children of one menu, used when the server lists none.
    /// </summary>
    private void DeleteSubMenuInBackground(int menuId)
    {
        Task.Run(async () =>
        {
            try
            {
                await _dataController.DeleteSubMenuItems(menuId);
            }
            catch (Exception)
            {
                // ignored
            }
        });
    }

    /// <summary>
    /// Does nothing for full fetches (null lastChange). Otherwise it calls
    /// UpdateContentItemChangeOnly for the menu id when the server reported nothing newer.
    /// </summary>
    private void UpdateContentChangeInBackground(int menuId, DateTime? lastChange)
    {
        if (lastChange != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _dataController.UpdateContentItemChangeOnly(menuId);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Saves the location first and sets LocationId from it, so the stored content row refers to
    /// the saved location.
    /// </summary>
    private void UpgradeContentInBackground(ContentItem? contentItem)
    {
        if (contentItem != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    if (contentItem.Location != null)
                    {
                        contentItem.LocationId = contentItem.Location!.LocationId;
                        await _dataController.CreateOrUpdateLocation(contentItem.Location);
                    }
                    await _dataController.CreateOrUpdateContentItem(contentItem);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Location counterpart of UpdateContentChangeInBackground, and skipped for full fetches.
    /// </summary>
    private void UpdateLocationChangeInBackground(int locationId, DateTime? lastChange)
    {
        if (lastChange != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _dataController.UpdateLocationChangeOnly(locationId);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Saves a fetched location without waiting. Null does nothing.
    /// </summary>
    private void UpdateLocationInBackground(Location? location)
    {
        if (location != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _dataController.CreateOrUpdateLocation(location);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Event counterpart of UpdateContentChangeInBackground, and skipped for full fetches.
    /// </summary>
    private void UpdateEventChangeInBackground(int eventId, DateTime? lastChange)
    {
        if (lastChange != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _dataController.UpdateEventChangeOnly(eventId);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Saves a fetched event without waiting. Null does nothing.
    /// </summary>
    private void UpdateEventInBackground(Event? result)
    {
        if (result != null)
        {
            Task.Run(async () =>
            {
                try
                {
                    await _dataController.CreateOrUpdateEvent(result);
                }
                catch (Exception)
                {
                    // ignored
                }
            });
        }
    }

    /// <summary>
    /// Returns the body bytes only for HTTP 200. Any other status, a timeout after 15 seconds, or
    /// any exception returns null. Each call creates and disposes its own HttpClient.
    /// </summary>
    private static async Task<byte[]?> DownloadImageAsync(string imageUrl)
    {
        using var httpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        try
        {
            using (var httpResponse = await httpClient.GetAsync(imageUrl))
            {
                if (httpResponse.StatusCode == HttpStatusCode.OK)
                {
                    return await httpResponse.Content.ReadAsByteArrayAsync();
                }
                return null;
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    #endregion
}
