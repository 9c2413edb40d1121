/*
 * Alert levels from the server; only Danger keeps a stored answer.
 */
namespace Elbenor.Enums
{
    public enum SecurityState : int
    {
        Safe = 0,
        Warning = 1,
        Danger = 2
    }
}
