/*
 * Stand-in for LibreHardwareMonitorLib, used off Windows where the package is not taken. On Linux
 * it reports this machine's processor (name from /proc/cpuinfo, total and per-core load from
 * /proc/stat) and memory (load, used and available from /proc/meminfo) under the sensor names
 * LibreHardwareMonitor uses. Nothing it cannot read is reported: no temperatures, clocks, power,
 * GPU, board, disks or network. Disabled groups report nothing.
 */
namespace LibreHardwareMonitor.Hardware;

public class Computer
{
    public bool IsCpuEnabled { get; set; }
    public bool IsGpuEnabled { get; set; }
    public bool IsMemoryEnabled { get; set; }
    public bool IsMotherboardEnabled { get; set; }
    public bool IsStorageEnabled { get; set; }
    public bool IsNetworkEnabled { get; set; }

    public IList<IHardware> Hardware { get; } = new List<IHardware>();

    public void Open()
    {
        if (IsCpuEnabled && File.Exists("/proc/stat")) Hardware.Add(new ProcCpu());
        if (IsMemoryEnabled && File.Exists("/proc/meminfo")) Hardware.Add(new ProcMemory());
    }

    public void Close() => Hardware.Clear();
}

internal sealed class StandInSensor(Identifier identifier, string name, SensorType type) : ISensor
{
    public Identifier Identifier { get; } = identifier;
    public string Name { get; set; } = name;
    public SensorType SensorType { get; } = type;
    public float? Value { get; set; }
}

internal sealed class ProcCpu : IHardware
{
    // Busy and total jiffies per /proc/stat "cpu" line as of the last update. They start at zero,
    // so the first reading is the load since boot.
    private readonly long[] _busy, _total;

    public ProcCpu()
    {
        Name = File.ReadLines("/proc/cpuinfo").FirstOrDefault(l => l.StartsWith("model name"))?.Split(':', 2)[1].Trim() ?? "CPU";
        var cores = File.ReadLines("/proc/stat").Count(l => l.StartsWith("cpu")) - 1;
        Sensors = [new StandInSensor(new("cpu", "0", "load", "0"), "CPU Total", SensorType.Load),
            ..Enumerable.Range(1, cores).Select(n => new StandInSensor(new("cpu", "0", "load", n.ToString()), $"CPU Core #{n}", SensorType.Load))];
        _busy = new long[Sensors.Length];
        _total = new long[Sensors.Length];
    }

    public HardwareType HardwareType => HardwareType.Cpu;
    public Identifier Identifier { get; } = new("cpu", "0");
    public string Name { get; set; }
    public ISensor[] Sensors { get; }
    public IHardware[] SubHardware => [];

    public void Update()
    {
        // "cpu" (all processors) comes first, then "cpu0", "cpu1", ...; fields: user nice system
        // idle iowait irq softirq steal ...
        var lines = File.ReadLines("/proc/stat").Where(l => l.StartsWith("cpu")).Take(Sensors.Length).ToList();
        for (var i = 0; i < lines.Count; i++)
        {
            var fields = lines[i].Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Take(8).Select(long.Parse).ToArray();
            var total = fields.Sum();
            var busy = total - fields[3] - fields[4];
            if (total > _total[i])
                ((StandInSensor)Sensors[i]).Value = (float)(100.0 * (busy - _busy[i]) / (total - _total[i]));
            _busy[i] = busy;
            _total[i] = total;
        }
    }
}

internal sealed class ProcMemory : IHardware
{
    public HardwareType HardwareType => HardwareType.Memory;
    public Identifier Identifier { get; } = new("ram");
    public string Name { get; set; } = "Generic Memory";
    public ISensor[] Sensors { get; } =
    [
        new StandInSensor(new("ram", "load", "0"), "Memory", SensorType.Load),
        new StandInSensor(new("ram", "data", "0"), "Memory Used", SensorType.Data),
        new StandInSensor(new("ram", "data", "1"), "Memory Available", SensorType.Data),
    ];
    public IHardware[] SubHardware => [];

    public void Update()
    {
        // Lines such as "MemTotal:       16318480 kB"; used is what is not available.
        var kb = File.ReadLines("/proc/meminfo").Select(l => l.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(f => f.Length >= 2).ToDictionary(f => f[0].TrimEnd(':'), f => long.Parse(f[1]));
        var total = kb["MemTotal"] / 1048576f;
        var available = kb["MemAvailable"] / 1048576f;
        ((StandInSensor)Sensors[0]).Value = (total - available) / total * 100;
        ((StandInSensor)Sensors[1]).Value = total - available;
        ((StandInSensor)Sensors[2]).Value = available;
    }
}
