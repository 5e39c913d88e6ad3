/*
 * Holds Check, which takes a condition and returns without acting on it.
 */
namespace TelemetryClient.Util
{
    internal static class Invariants
    {
        internal static void Check(bool condition)
        {
        }
    }
}
