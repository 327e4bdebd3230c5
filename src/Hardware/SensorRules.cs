/*
 * Picks the sensors the app shows from LibreHardwareMonitor's sensor names: the preferred names
 * for each reading in order, the main CPU and GPU groups, and whether a GPU is the CPU's
 * integrated graphics. Only sensors that hold a value are picked.
 */
namespace BrileBex.Hardware;

public static class SensorRules
{
    public static readonly string[] CpuTempNames = ["Core (Tctl/Tdie)", "CPU Package", "Core (Tctl)", "Core (Tdie)", "Package", "Core Max", "Core Average"];
    public static readonly string[] GpuTempNames = ["GPU Core", "GPU Temperature", "GPU Hot Spot"];
    public static readonly string[] CpuLoadNames = ["CPU Total"];
    public static readonly string[] GpuLoadNames = ["GPU Core", "D3D 3D", "GPU Total"];
    public static readonly string[] CpuPowerNames = ["CPU Package", "Package"];
    public static readonly string[] GpuPowerNames = ["GPU Package", "GPU Power", "GPU Core"];

    /// <summary>
    /// The first of <paramref name="names"/> (case-insensitive) that a sensor of this kind holds a
    /// value under; without such a name, the first sensor of the kind that has a value.
    /// </summary>
    public static SensorReading? Pick(IEnumerable<SensorReading> sensors, SensorKind kind, string[] names)
    {
        var candidates = sensors.Where(s => s.Kind == kind && s.Value != null).ToList();
        foreach (var name in names)
            if (candidates.FirstOrDefault(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) is { } hit)
                return hit;
        return candidates.FirstOrDefault();
    }

    public static double? Value(SensorGroup? group, SensorKind kind, string[] names)
        => group is null ? null : Pick(group.Sensors, kind, names)?.Value;

    public static SensorGroup? MainCpu(IEnumerable<SensorGroup> groups)
        => groups.FirstOrDefault(g => g.Kind == HardwareKind.Cpu);

    /// <summary>A discrete GPU wins over an integrated one; otherwise the first GPU.</summary>
    public static SensorGroup? MainGpu(IEnumerable<SensorGroup> groups)
    {
        var gpus = groups.Where(g => g.Kind == HardwareKind.Gpu).ToList();
        return gpus.FirstOrDefault(g => !IsIntegratedGpu(g.HardwareName)) ?? gpus.FirstOrDefault();
    }

    /// <summary>
    /// Intel graphics other than Arc, and AMD's "Radeon … Graphics" APU names (no RX model), are
    /// the CPU's integrated graphics.
    /// </summary>
    public static bool IsIntegratedGpu(string? name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        if (name.Contains("Intel", StringComparison.OrdinalIgnoreCase))
            return !name.Contains("Arc", StringComparison.OrdinalIgnoreCase);
        return name.Contains("Radeon", StringComparison.OrdinalIgnoreCase)
            && name.TrimEnd().EndsWith("Graphics", StringComparison.OrdinalIgnoreCase)
            && !name.Contains("RX ", StringComparison.OrdinalIgnoreCase);
    }
}
