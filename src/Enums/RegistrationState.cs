/*
 * Integer-backed registration states, running from Open through Finished.
 */
namespace Elbenor.Enums
{
    public enum RegistrationState : int
    {
        Open = 0,
        Accepted = 1,
        Declined = 2,
        Finished = 3
    }
}
