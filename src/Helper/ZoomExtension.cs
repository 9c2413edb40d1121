/*
 * Clamps a double into [min, max]; for example, 5 with 0..3 gives 3.
 */
namespace Elbenor.Helper;

public static class ZoomExtension
{
    public static double Clamp(this double self, double min, double max)
    {
        return Math.Min(max, Math.Max(self, min));
    }
}
