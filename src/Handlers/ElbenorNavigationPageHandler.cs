/*
 * Offers an AppendMapping hook whose body registers nothing.
 */
namespace Elbenor.Handlers;

public class ElbenorNavigationPageHandler
{
    public static void AppendMapping()
    {
    }
}
