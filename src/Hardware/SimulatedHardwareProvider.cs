/*
 * The development-mode sensor source used where LibreHardwareMonitor can't run. It reports the
 * same groups and sensor names LibreHardwareMonitor does (CPU, a discrete GPU, memory,
 * motherboard, storage and network) so every tile, row, rule and the stress test have data. What
 * .NET can read on any system comes from this machine: the CPU load is this process's share of
 * processor time, memory figures come from the GC's view of the machine, and the specs carry the
 * real thread count, memory total, OS and computer name. Everything else moves plausibly, with
 * temperatures, clocks and power following the load.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BrileBex.Hardware;

public sealed class SimulatedHardwareProvider : IHardwareProvider
{
    private const string CpuName = "Intel Core i7-13700K";
    private const string GpuName = "NVIDIA GeForce RTX 4070";

    private readonly Random _random = new();
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan _lastCpuTime = Process.GetCurrentProcess().TotalProcessorTime;
    private TimeSpan _lastWall = TimeSpan.Zero;
    private double _cpuTemp = 38, _gpuTemp = 34, _gpuLoad = 4, _boardTemp = 31, _diskTemp = 36;
    private double _dataRead, _dataWritten, _uploaded, _downloaded;

    public bool IsSimulated => true;

    public string Warning => "حسگرهای واقعی روی این سیستم در دسترس نیستند؛ داده‌ها شبیه‌سازی‌شده‌اند (حالت توسعه).";

    public SystemSpecs GetSpecs()
    {
        var threads = Environment.ProcessorCount;
        var total = TotalMemoryBytes();
        var half = total / 2;
        return new SystemSpecs(
            new CpuInfo(CpuName, Math.Max(1, threads / 2), threads, 3400, "LGA1700"),
            [new GpuInfo(GpuName, 12UL << 30, "560.94")],
            new MemoryInfo(total,
            [
                new MemoryModule("DIMM_A1", half, "DDR5", 5600, "Kingston", "KF556C40-16"),
                new MemoryModule("DIMM_B1", total - half, "DDR5", 5600, "Kingston", "KF556C40-16"),
            ]),
            new MotherboardInfo("ASUSTeK COMPUTER INC.", "PRIME B760-PLUS", "1820"),
            [new DiskInfo("Samsung SSD 980 PRO 1TB", 1_000_204_886_016, "SSD", "NVMe")],
            new OsInfo(RuntimeInformation.OSDescription, Environment.OSVersion.Version.ToString(),
                Environment.OSVersion.Version.Build.ToString(), RuntimeInformation.OSArchitecture.ToString(),
                Environment.MachineName));
    }

    public IReadOnlyList<SensorGroup> ReadSensors()
    {
        var wall = _clock.Elapsed;
        var cpuTime = Process.GetCurrentProcess().TotalProcessorTime;
        var seconds = Math.Max(0.001, (wall - _lastWall).TotalSeconds);
        // This process's processor time over the wall time of every logical processor.
        var cpuLoad = Math.Clamp((cpuTime - _lastCpuTime).TotalSeconds / (seconds * Environment.ProcessorCount) * 100, 0, 100);
        _lastCpuTime = cpuTime;
        _lastWall = wall;

        _gpuLoad = Math.Clamp(_gpuLoad + Noise(3), 1, 30);
        // Each temperature moves a fifth of the way towards the value its load calls for.
        _cpuTemp += (36 + cpuLoad * 0.5 - _cpuTemp) * 0.2 + Noise(0.4);
        _gpuTemp += (33 + _gpuLoad * 0.45 - _gpuTemp) * 0.2 + Noise(0.3);
        _boardTemp += (30 + cpuLoad * 0.08 - _boardTemp) * 0.1 + Noise(0.1);
        _diskTemp += (36 - _diskTemp) * 0.05 + Noise(0.1);

        var readRate = Math.Max(0, 2e6 + Noise(1.5e6));
        var writeRate = Math.Max(0, 1e6 + Noise(8e5));
        var downRate = Math.Max(0, 6e5 + Noise(4e5));
        var upRate = Math.Max(0, 9e4 + Noise(6e4));
        _dataRead += readRate * seconds / 1e9;
        _dataWritten += writeRate * seconds / 1e9;
        _downloaded += downRate * seconds / 1e9;
        _uploaded += upRate * seconds / 1e9;

        // The GC reports the machine's memory load as of its last collection, so a cheap gen-0
        // collection makes that figure current.
        GC.Collect(0);
        var mem = GC.GetGCMemoryInfo();
        var totalGb = mem.TotalAvailableMemoryBytes / 1073741824.0;
        var usedGb = Math.Min(totalGb, mem.MemoryLoadBytes / 1073741824.0);
        var cpuClock = 3400 + cpuLoad * 18 + Noise(40);

        var cpuSensors = new List<SensorReading>
        {
            new("/intelcpu/0/load/0", "CPU Total", SensorKind.Load, cpuLoad),
            new("/intelcpu/0/temperature/0", "CPU Package", SensorKind.Temperature, _cpuTemp),
            new("/intelcpu/0/temperature/1", "Core Max", SensorKind.Temperature, _cpuTemp + 2 + Noise(0.5)),
            new("/intelcpu/0/temperature/2", "Core Average", SensorKind.Temperature, _cpuTemp - 1 + Noise(0.5)),
            new("/intelcpu/0/power/0", "CPU Package", SensorKind.Power, 18 + cpuLoad * 1.6 + Noise(1)),
            new("/intelcpu/0/power/1", "CPU Cores", SensorKind.Power, 12 + cpuLoad * 1.4 + Noise(1)),
            new("/intelcpu/0/clock/0", "Bus Speed", SensorKind.Clock, 100),
        };
        for (var core = 1; core <= Math.Min(8, Environment.ProcessorCount); core++)
            cpuSensors.Add(new($"/intelcpu/0/clock/{core}", $"CPU Core #{core}", SensorKind.Clock, cpuClock + Noise(60)));

        return
        [
            new("/intelcpu/0", CpuName, HardwareKind.Cpu, cpuSensors),
            new("/gpu-nvidia/0", GpuName, HardwareKind.Gpu,
            [
                new("/gpu-nvidia/0/temperature/0", "GPU Core", SensorKind.Temperature, _gpuTemp),
                new("/gpu-nvidia/0/temperature/2", "GPU Hot Spot", SensorKind.Temperature, _gpuTemp + 9 + Noise(0.5)),
                new("/gpu-nvidia/0/load/0", "GPU Core", SensorKind.Load, _gpuLoad),
                new("/gpu-nvidia/0/load/1", "GPU Memory Controller", SensorKind.Load, _gpuLoad * 0.6),
                new("/gpu-nvidia/0/clock/0", "GPU Core", SensorKind.Clock, 210 + _gpuLoad * 80),
                new("/gpu-nvidia/0/clock/4", "GPU Memory", SensorKind.Clock, 405 + _gpuLoad * 150),
                new("/gpu-nvidia/0/power/0", "GPU Package", SensorKind.Power, 12 + _gpuLoad * 1.9),
                new("/gpu-nvidia/0/fan/1", "GPU Fan 1", SensorKind.Fan, _gpuTemp < 50 ? 0 : 900 + (_gpuTemp - 50) * 40),
                new("/gpu-nvidia/0/smalldata/1", "GPU Memory Used", SensorKind.Data, (900 + _gpuLoad * 40) / 1024),
            ]),
            new("/ram", "Generic Memory", HardwareKind.Memory,
            [
                new("/ram/load/0", "Memory", SensorKind.Load, totalGb > 0 ? usedGb / totalGb * 100 : null),
                new("/ram/data/0", "Memory Used", SensorKind.Data, usedGb),
                new("/ram/data/1", "Memory Available", SensorKind.Data, totalGb - usedGb),
            ]),
            new("/motherboard", "ASUS PRIME B760-PLUS", HardwareKind.Motherboard,
            [
                new("/lpc/nct6798d/0/temperature/0", "Motherboard", SensorKind.Temperature, _boardTemp),
                new("/lpc/nct6798d/0/temperature/1", "CPU Socket", SensorKind.Temperature, _boardTemp + 4),
                new("/lpc/nct6798d/0/fan/0", "CPU Fan", SensorKind.Fan, 650 + cpuLoad * 9 + Noise(15)),
                new("/lpc/nct6798d/0/fan/1", "Chassis Fan #1", SensorKind.Fan, 780 + Noise(10)),
            ]),
            new("/nvme/0", "Samsung SSD 980 PRO 1TB", HardwareKind.Storage,
            [
                new("/nvme/0/temperature/0", "Composite Temperature", SensorKind.Temperature, _diskTemp),
                new("/nvme/0/load/0", "Used Space", SensorKind.Load, 41.7),
                new("/nvme/0/load/1", "Total Activity", SensorKind.Load, Math.Clamp(readRate / 4e7 * 100, 0, 100)),
                new("/nvme/0/throughput/0", "Read Rate", SensorKind.Throughput, readRate),
                new("/nvme/0/throughput/1", "Write Rate", SensorKind.Throughput, writeRate),
                new("/nvme/0/data/0", "Data Read", SensorKind.Data, 10412 + _dataRead),
                new("/nvme/0/data/1", "Data Written", SensorKind.Data, 8873 + _dataWritten),
            ]),
            new("/nic/0", "Ethernet", HardwareKind.Network,
            [
                new("/nic/0/throughput/0", "Upload Speed", SensorKind.Throughput, upRate),
                new("/nic/0/throughput/1", "Download Speed", SensorKind.Throughput, downRate),
                new("/nic/0/load/0", "Network Utilization", SensorKind.Load, (upRate + downRate) / 1.25e8 * 100),
                new("/nic/0/data/0", "Data Uploaded", SensorKind.Data, _uploaded),
                new("/nic/0/data/1", "Data Downloaded", SensorKind.Data, _downloaded),
            ]),
        ];
    }

    public void Dispose() { }

    private double Noise(double size) => (_random.NextDouble() * 2 - 1) * size;

    private static ulong TotalMemoryBytes() => (ulong)Math.Max(0, GC.GetGCMemoryInfo().TotalAvailableMemoryBytes);
}
