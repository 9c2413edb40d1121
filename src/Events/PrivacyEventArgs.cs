/*
 * Carries a single accepted flag and does not derive from EventArgs.
 */
namespace Elbenor.Events;

public class PrivacyEventArgs
{
    public bool Accepted { get; set; }
}
