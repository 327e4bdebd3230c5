/*
 * Asks Windows to keep the system and display awake during a run; on other systems Set does
 * nothing.
 */
using System.Runtime.InteropServices;

namespace BrileBex.StressTest;

/// <summary>
/// Keeps the system and the display from going idle while the stress test runs.
/// </summary>
internal static class KeepAwake
{
    private const uint EsContinuous = 0x80000000, EsSystemRequired = 0x1, EsDisplayRequired = 0x2;

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    public static void Set(bool on)
    {
        if (!OperatingSystem.IsWindows()) return;
        // Passing the continuous flag alone clears the earlier system and display requirements. A
        // failed call is logged, not thrown.
        try { SetThreadExecutionState(on ? EsContinuous | EsSystemRequired | EsDisplayRequired : EsContinuous); }
        catch (Exception ex) { Console.Error.WriteLine($"SetThreadExecutionState failed: {ex.Message}"); }
    }
}
