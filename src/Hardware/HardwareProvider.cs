/*
 * Declares the hardware and sensor categories and the contract every sensor source meets: report
 * specs, read grouped sensors, flag simulated data with a warning, and release resources on
 * Dispose.
 */
using LibreHardwareMonitor.Hardware;
using Microsoft.Win32;

namespace BrileBex.Hardware;

public enum HardwareKind
{
    Cpu,
    Gpu,
    Memory,
    Motherboard,
    Storage,
    Network,
    Other,
}

public enum SensorKind
{
    Temperature,
    Load,
    Clock,
    Fan,
    Power,
    Data,
    Throughput,
}

public interface IHardwareProvider : IDisposable
{
    bool IsSimulated { get; }
    string Warning { get; }
    SystemSpecs GetSpecs();
    IReadOnlyList<SensorGroup> ReadSensors();
}
