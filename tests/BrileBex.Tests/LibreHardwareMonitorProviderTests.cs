/*
 * Reads this machine's sensors through the LibreHardwareMonitor provider (off Windows on the
 * library's stand-in) and checks the CPU load reaches the sensor rules and the memory readings
 * fill the memory tile.
 */
using BrileBex.Hardware;
using BrileBex.ViewModels;
using Xunit;

namespace BrileBex.Tests;

public class LibreHardwareMonitorProviderTests
{
    [Fact]
    public void Reads_this_machines_cpu_load_and_memory_under_the_library_names()
    {
        using var provider = new LibreHardwareMonitorProvider();
        var groups = provider.ReadSensors();

        var cpu = SensorRules.MainCpu(groups);
        Assert.Equal("CPU Total", SensorRules.Pick(cpu!.Sensors, SensorKind.Load, SensorRules.CpuLoadNames)?.Name);
        Assert.InRange(SensorRules.Value(cpu, SensorKind.Load, SensorRules.CpuLoadNames)!.Value, 0, 100);

        var tile = new TopTileViewModel("حافظه", "IconRam");
        tile.SetMemory(groups.FirstOrDefault(g => g.Kind == HardwareKind.Memory), 0);
        Assert.NotEqual("—", tile.Value);
        Assert.True(tile.ShowBar);
    }
}
