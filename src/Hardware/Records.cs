/*
 * Immutable records carrying hardware report data: board identity, disk details, and sensor
 * readings grouped under their device.
 */
using System.Collections.Generic;

namespace BrileBex.Hardware;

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
