/*
 * The user's answer to an alert; it resets to NoResponse outside danger.
 */
namespace Elbenor.Enums
{
    public enum SecurityResponseState : int
    {
        NoResponse = 0,
        Safe = 1,
        NotSafe = 2
    }
}
