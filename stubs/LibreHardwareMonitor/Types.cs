/*
 * Stand-in for LibreHardwareMonitorLib, used off Windows where the package is not taken: the
 * interfaces, identifier and enums the LibreHardwareMonitor provider calls, in the library's
 * shapes, so the provider compiles unchanged against either.
 */
namespace LibreHardwareMonitor.Hardware;

public enum HardwareType
{
    Motherboard,
    Cpu,
    Memory,
    GpuNvidia,
    GpuAmd,
    GpuIntel,
    Storage,
    Network,
}

public enum SensorType
{
    Power,
    Clock,
    Temperature,
    Load,
    Fan,
    Data,
    SmallData,
    Throughput,
}

public interface IHardware
{
    HardwareType HardwareType { get; }
    Identifier Identifier { get; }
    string Name { get; set; }
    ISensor[] Sensors { get; }
    IHardware[] SubHardware { get; }
    void Update();
}

public interface ISensor
{
    Identifier Identifier { get; }
    string Name { get; set; }
    SensorType SensorType { get; }
    float? Value { get; }
}

/// <summary>A hardware or sensor path such as "/ram/load/0".</summary>
public class Identifier(params string[] identifiers)
{
    private readonly string _identifier = "/" + string.Join('/', identifiers);

    public override string ToString() => _identifier;
}
