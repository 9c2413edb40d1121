/*
 * The two lengths of time a toast can be shown for.
 */
namespace Elbenor.Enums
{
    public enum ToastDuration
    {
        Short,
        Long
    }
}
