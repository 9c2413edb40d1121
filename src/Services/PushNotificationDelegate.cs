using Elbenor.Controller;
using Elbenor.Helper;
using Shiny.Push;

namespace Elbenor.Services;

/// <summary>
/// Receives the push events: a new token is stored for the next login or registration check, a
/// received message is reported back to the server, and an opened message shows its related item.
/// </summary>
public class PushNotificationDelegate : IPushDelegate
{
    public Task OnNewToken(string token)
    {
        SettingService.SetPushToken(token);
        return Task.CompletedTask;
    }

    public async Task OnReceived(PushNotification notification)
    {
        await new MessageController().GetMessageFromNotificationData(notification.Data);
    }

    public async Task OnEntry(PushNotification notification)
    {
        var message = await new MessageController().GetMessageFromNotificationData(notification.Data);

        // Messages without a related item only open the app.
        if (message.RelatedItem > 0)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                var contentController = ServiceHelper.GetService<IContentController>();
                var menuItem = await contentController.GetMenuItem(message.RelatedItem);
                await contentController.NavigateToMenuItem(ServiceHelper.Navigation, menuItem);
            });
        }
    }
}
