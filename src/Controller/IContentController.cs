/*
 * Declares the operations the app uses for login, registration checks, content download and
 * reading menus, content, locations and events, plus navigation, slider images and cache clearing.
 * Most readers take an optional forceRefreshData flag that defaults to false, and the two
 * GetAndUpdate methods take an optional lastChange time that defaults to null. Login returns a
 * pair of a flag and a text, and lookups that may find nothing return nullable results.
 */
using Elbenor.Controller;
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Models;
using Elbenor.Services;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Networking;
using Refit;
using Location = Elbenor.Models.Location;
using MenuItem = Elbenor.Models.MenuItem;

namespace Elbenor.Controller
{
    public interface IContentController
    {
        Task<Tuple<bool, string>> CheckLogin(string benutzername, string passwort, string fcmToken, string deviceId);

        Task<bool> CheckIfLoginStillExists();

        Task DownloadContent();

        Task<ResultDto> CheckRegistration(string fcmToken, string deviceId);

        Task<List<MenuItem>> GetTopMenuItems(bool forceRefreshData = false);

        Task<List<MenuItem>> GetSubMenuItems(int menuId, bool forceRefreshData = false);

        Task<MenuItem?> GetMenuItem(int menuId);

        Task<ContentItem?> GetContent(int menuId, bool forceRefreshData = false);

        Task<ContentType?> GetContentType(int menuId);

        Task<BaseContentItemDto?> GetBaseContent(int menuItemId, bool forceRefreshData = false);

        Task<ContentItem?> GetAndUpdateContent(int menuId, DateTime? lastChange = null);

        Task<Location?> GetLocation(int locationId, bool forceRefreshData = false);

        Task<List<BaseEvent>?> GetEvents(int menuId, bool forceRefreshData = false);

        Task<Event?> GetEvent(int eventId, bool forceRefreshData = false);

        Task<Event?> GetAndUpdateEvent(int eventId, DateTime? lastChange = null);

        Task NavigateToMenuItem(INavigation navigation, MenuItem selectedMenuItem);

        Task UpdateSliderImages();

        Task ClearCache();
    }

}
