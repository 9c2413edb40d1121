/*
 * Toast kinds that distinguish plain information, success and error.
 */
namespace Elbenor.Enums
{
    public enum ToastType
    {
        Info,
        Success,
        Error
    }
}
