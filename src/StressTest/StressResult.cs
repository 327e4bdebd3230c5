/*
 * Records per-stage stress results. StageStats accumulates sensor peaks and average loads from
 * repeated samples, and StageResult pairs those stats with the stage's duration, completion flag
 * and error counts.
 */
using BrileBex.Hardware;
using BrileBex.ViewModels;

namespace BrileBex.StressTest;

/// <summary>Maxima and average loads of the interesting values within one stage.</summary>
public sealed class StageStats
{
    public double? CpuMaxTemp { get; private set; }
    public double? GpuMaxTemp { get; private set; }
    public double? CpuMaxPower { get; private set; }
    public double? GpuMaxPower { get; private set; }
    private double _cpuLoadSum;
    private double _gpuLoadSum;
    private int _cpuLoadCount;
    private int _gpuLoadCount;
    public double? CpuAvgLoad => _cpuLoadCount > 0 ? _cpuLoadSum / _cpuLoadCount : null;
    public double? GpuAvgLoad => _gpuLoadCount > 0 ? _gpuLoadSum / _gpuLoadCount : null;

    public void Add(SensorGroup? cpu, SensorGroup? gpu, double? gpuTemp = null)
    {
        // Each peak keeps the larger of the old value and the new reading, ignoring missing
        // values. A supplied gpuTemp takes the place of the GPU group's temperature.
        CpuMaxTemp = Max(CpuMaxTemp, SensorRules.Value(cpu, SensorKind.Temperature, SensorRules.CpuTempNames));
        GpuMaxTemp = Max(GpuMaxTemp, gpuTemp ?? SensorRules.Value(gpu, SensorKind.Temperature, SensorRules.GpuTempNames));
        CpuMaxPower = Max(CpuMaxPower, SensorRules.Value(cpu, SensorKind.Power, SensorRules.CpuPowerNames));
        GpuMaxPower = Max(GpuMaxPower, SensorRules.Value(gpu, SensorKind.Power, SensorRules.GpuPowerNames));
        // Loads are averaged only over samples that had a value, so missing readings don't pull
        // the average down.
        if (SensorRules.Value(cpu, SensorKind.Load, SensorRules.CpuLoadNames) is { } cl) { _cpuLoadSum += cl; _cpuLoadCount++; }
        if (SensorRules.Value(gpu, SensorKind.Load, SensorRules.GpuLoadNames) is { } gl) { _gpuLoadSum += gl; _gpuLoadCount++; }
    }

    /// <summary>
    /// Null acts as absent: Max(null, 70) = 70, Max(65, 70) = 70, Max(null, null) = null.
    /// </summary>
    public static double? Max(double? a, double? b) => a is null ? b : b is null ? a : Math.Max(a.Value, b.Value);
}

public sealed class StageResult
{
    public TimeSpan Duration { get; set; }
    public bool Completed { get; set; }
    public long CpuErrors { get; set; }
    public long MemoryErrors { get; set; }
    public long GpuErrors { get; set; }
    public long GpuChecks { get; set; }
    public long MemoryTestedBytes { get; set; }
    /// <summary>
    /// GpuChecks counts checks rather than errors, so it is not part of the total.
    /// </summary>
    public long TotalErrors => CpuErrors + MemoryErrors + GpuErrors;
    public StageStats Stats { get; } = new();
}
