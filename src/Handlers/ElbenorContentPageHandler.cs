/*
 * Appends a named entry to the shared MAUI page mapper, whose action body is empty.
 */
using Microsoft.Maui.Handlers;

namespace Elbenor.Handlers;

public class ElbenorContentPageHandler
{
    public static void AppendMapping()
    {
        PageHandler.Mapper.AppendToMapping("ElbenorContentPage", (handler, view) =>
        {
        });
    }
}
