/*
 * Maps a hardware kind and a sensor name to warm and hot temperature limits, and uses them to sort
 * a reading into Normal, Warm or Hot.
 */
using BrileBex.Hardware;

namespace BrileBex.ViewModels;

public static class Thresholds
{
    /// <returns>The warm threshold and the hot threshold, in the sensor's own unit.</returns>
    public static (double Warm, double Hot) For(HardwareKind hw, string sensorName) => hw switch
    {
        HardwareKind.Cpu => (75, 90),
        HardwareKind.Gpu when sensorName.Contains("Hot", StringComparison.OrdinalIgnoreCase) => (90, 100),
        HardwareKind.Gpu when sensorName.Contains("Memory", StringComparison.OrdinalIgnoreCase) => (90, 100),
        HardwareKind.Gpu => (78, 88),
        HardwareKind.Storage => (55, 70),
        HardwareKind.Memory => (55, 70),
        HardwareKind.Motherboard => (65, 85),
        _ => (70, 90),
    };

    public static HeatStatus Classify(HardwareKind hw, SensorKind kind, string name, double? value)
    {
        // Readings that are not temperatures, and missing readings, get None.
        if (kind != SensorKind.Temperature || value is not { } v) return HeatStatus.None;
        var (warm, hot) = For(hw, name);
        // Both limits are inclusive: a CPU at exactly 90 counts as Hot, and one at 75 counts as
        // Warm.
        return v >= hot ? HeatStatus.Hot : v >= warm ? HeatStatus.Warm : HeatStatus.Normal;
    }
}
