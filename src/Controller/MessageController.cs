/*
 * Turns push notification data into a Message and, when the device has internet, reports the given
 * state for that message to the server. Only keys present in the dictionary are copied, so missing
 * keys leave the Message defaults in place. A failed report is traced and ignored, so the Message
 * is returned either way.
 */
using Elbenor.Dto;
using Elbenor.Enums;
using Elbenor.Helper;
using Elbenor.Models;
using Elbenor.Services;
using Microsoft.Maui.Networking;
using System.Diagnostics;

namespace Elbenor.Controller
{
    public class MessageController
    {
        /// <summary>
        /// Resolved through the service helper when the controller is created, not passed in.
        /// </summary>
        private readonly IElbenorApi _elbenorApi = ServiceHelper.GetService<IElbenorApi>();

        public async Task<Message> GetMessageFromNotificationData(IDictionary<string, string> data, MessageState state = MessageState.Received)
        {
            var message = new Message();
            if (data.TryGetValue("id", out var id))
            {
                message.MessageId = Convert.ToInt32(id ?? "");
            }
            if (data.TryGetValue("title", out var title))
            {
                message.Title = title ?? "";
            }
            if (data.TryGetValue("body", out var body))
            {
                message.Content = body ?? "";
            }
            if (data.TryGetValue("Type", out var type))
            {
                // Only the exact text Security selects the security type; any other value,
                // including an empty one, means News.
                message.MessageType = (type ?? "") == nameof(MessageType.Security) ? MessageType.Security : MessageType.News;
            }
            if (data.TryGetValue("openItem", out var openItemId))
            {
                message.RelatedItem = Convert.ToInt32(openItemId ?? "");
            }
            if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
            {
                try
                {
                    await _elbenorApi.SendMessageResponse(new MessageResponseDto { MessageId = message.MessageId, State = state });
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception);
                }
            }
            return message;
        }
    }
}
