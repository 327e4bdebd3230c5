/*
 * Immutable records carrying hardware report data: the system specs with processor, graphics,
 * memory and OS details, board identity, disk details, and sensor readings grouped under their
 * device.
 */
using System.Collections.Generic;

namespace BrileBex.Hardware;

public sealed record SystemSpecs(
    CpuInfo Cpu,
    IReadOnlyList<GpuInfo> Gpus,
    MemoryInfo Memory,
    MotherboardInfo Motherboard,
    IReadOnlyList<DiskInfo> Disks,
    OsInfo Os);

public sealed record CpuInfo(string Name, int Cores, int Threads, int MaxClockMHz, string Socket);

public sealed record GpuInfo(string Name, ulong MemoryBytes, string DriverVersion);

public sealed record MemoryInfo(ulong TotalBytes, IReadOnlyList<MemoryModule> Modules);

public sealed record MemoryModule(string Slot, ulong CapacityBytes, string Type, int SpeedMTs, string Manufacturer, string PartNumber);

public sealed record OsInfo(string Name, string Version, string Build, string Architecture, string ComputerName);

public sealed record MotherboardInfo(string Manufacturer, string Product, string BiosVersion);

public sealed record DiskInfo(string Model, ulong SizeBytes, string MediaType, string BusType);

/// <summary>
/// Value is nullable, so a sensor can exist without a current reading.
/// </summary>
public sealed record SensorReading(string Id, string Name, SensorKind Kind, double? Value);

public sealed record SensorGroup(
    string Id,
    string HardwareName,
    HardwareKind Kind,
    IReadOnlyList<SensorReading> Sensors);
