/*
 * Chooses the sensor source: LibreHardwareMonitor on Windows, the simulated provider elsewhere.
 */
namespace BrileBex.Hardware;

public static class HardwareProviderFactory
{
    public static IHardwareProvider Create()
        => OperatingSystem.IsWindows() ? new LibreHardwareMonitorProvider() : new SimulatedHardwareProvider();
}
