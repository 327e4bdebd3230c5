/*
 * The Windows sensor source. LibreHardwareMonitor reads the real sensors: every hardware and its
 * sub-hardware is updated on each read and reported as one group, its sensor types mapped to the
 * app's kinds. Temperatures and most sensors need administrator rights and the PawnIO driver, so
 * a warning says so when the app runs without them. The specs come from WMI and the registry.
 */
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using LibreHardwareMonitor.Hardware;
using Microsoft.Win32;

namespace BrileBex.Hardware;

public sealed class LibreHardwareMonitorProvider : IHardwareProvider
{
    private readonly Computer _computer = new()
    {
        IsCpuEnabled = true,
        IsGpuEnabled = true,
        IsMemoryEnabled = true,
        IsMotherboardEnabled = true,
        IsStorageEnabled = true,
        IsNetworkEnabled = true,
    };

    public LibreHardwareMonitorProvider()
    {
        _computer.Open();
        // The guard only matters for LibreHardwareMonitor's stand-in off Windows, which needs no rights.
        Warning = OperatingSystem.IsWindows() && !IsAdministrator()
            ? "برنامه بدون دسترسی مدیر اجرا شده و دما و بیشتر حسگرها خوانده نمی‌شوند. برنامه را با دسترسی مدیر اجرا کنید و درایور PawnIO را نصب کنید."
            : "";
    }

    public bool IsSimulated => false;

    public string Warning { get; }

    public IReadOnlyList<SensorGroup> ReadSensors()
    {
        var groups = new List<SensorGroup>();
        foreach (var hardware in _computer.Hardware)
        {
            // The library's memory also lists committed virtual memory, under the same sensor names
            // as the physical "Total Memory": only the physical one is shown.
            if (hardware.HardwareType == HardwareType.Memory && hardware.Name == "Virtual Memory") continue;
            // The board's own sensors sit on its SuperIO chip, a sub-hardware: one group per
            // top-level hardware keeps them under the board's name.
            var sensors = new List<SensorReading>();
            Read(hardware, sensors);
            groups.Add(new SensorGroup(hardware.Identifier.ToString(), hardware.Name, Kind(hardware.HardwareType), sensors));
        }
        return groups;
    }

    private static void Read(IHardware hardware, List<SensorReading> sensors)
    {
        hardware.Update();
        foreach (var sensor in hardware.Sensors)
            if (Kind(sensor.SensorType) is { } kind)
                // SmallData is in MB and Data in GB; the app reads every Data sensor as GB.
                sensors.Add(new SensorReading(sensor.Identifier.ToString(), sensor.Name, kind,
                    sensor.SensorType == SensorType.SmallData ? sensor.Value / 1024.0 : sensor.Value));
        foreach (var sub in hardware.SubHardware)
            Read(sub, sensors);
    }

    private static HardwareKind Kind(HardwareType type) => type switch
    {
        HardwareType.Cpu => HardwareKind.Cpu,
        HardwareType.GpuNvidia or HardwareType.GpuAmd or HardwareType.GpuIntel => HardwareKind.Gpu,
        HardwareType.Memory => HardwareKind.Memory,
        HardwareType.Motherboard => HardwareKind.Motherboard,
        HardwareType.Storage => HardwareKind.Storage,
        HardwareType.Network => HardwareKind.Network,
        _ => HardwareKind.Other,
    };

    /// <summary>Sensor types the app has no column for (voltages, currents, ...) give null.</summary>
    private static SensorKind? Kind(SensorType type) => type switch
    {
        SensorType.Temperature => SensorKind.Temperature,
        SensorType.Load => SensorKind.Load,
        SensorType.Clock => SensorKind.Clock,
        SensorType.Fan => SensorKind.Fan,
        SensorType.Power => SensorKind.Power,
        SensorType.Data or SensorType.SmallData => SensorKind.Data,
        SensorType.Throughput => SensorKind.Throughput,
        _ => null,
    };

    [SupportedOSPlatform("windows")]
    private static bool IsAdministrator()
    {
        using var identity = WindowsIdentity.GetCurrent();
        return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
    }

    [SupportedOSPlatform("windows")]
    public SystemSpecs GetSpecs()
    {
        var cpu = Query("SELECT Name, NumberOfCores, NumberOfLogicalProcessors, MaxClockSpeed, SocketDesignation FROM Win32_Processor")[0];
        var board = Query("SELECT Manufacturer, Product FROM Win32_BaseBoard")[0];
        var bios = Query("SELECT SMBIOSBIOSVersion FROM Win32_BIOS")[0];
        var total = Query("SELECT TotalPhysicalMemory FROM Win32_ComputerSystem")[0];
        return new SystemSpecs(
            new CpuInfo(Text(cpu, "Name"), Convert.ToInt32(cpu["NumberOfCores"]), Convert.ToInt32(cpu["NumberOfLogicalProcessors"]),
                Convert.ToInt32(cpu["MaxClockSpeed"]), Text(cpu, "SocketDesignation")),
            Query("SELECT Name, AdapterRAM, DriverVersion FROM Win32_VideoController")
                .Select(g => new GpuInfo(Text(g, "Name"), GpuMemory(Text(g, "Name"), Convert.ToUInt64(g["AdapterRAM"])), Text(g, "DriverVersion")))
                .ToList(),
            new MemoryInfo(Convert.ToUInt64(total["TotalPhysicalMemory"]),
                Query("SELECT DeviceLocator, Capacity, SMBIOSMemoryType, ConfiguredClockSpeed, Speed, Manufacturer, PartNumber FROM Win32_PhysicalMemory")
                    .Select(m => new MemoryModule(Text(m, "DeviceLocator"), Convert.ToUInt64(m["Capacity"]),
                        Convert.ToInt32(m["SMBIOSMemoryType"]) switch { 24 => "DDR3", 26 => "DDR4", 34 => "DDR5", _ => "" },
                        // The configured speed is what the modules run at; older firmware leaves it 0.
                        Convert.ToInt32(m["ConfiguredClockSpeed"]) is > 0 and var speed ? speed : Convert.ToInt32(m["Speed"]),
                        Text(m, "Manufacturer"), Text(m, "PartNumber")))
                    .ToList()),
            new MotherboardInfo(Text(board, "Manufacturer"), Text(board, "Product"), Text(bios, "SMBIOSBIOSVersion")),
            Query("SELECT FriendlyName, Size, MediaType, BusType FROM MSFT_PhysicalDisk", @"root\Microsoft\Windows\Storage")
                .Select(d => new DiskInfo(Text(d, "FriendlyName"), Convert.ToUInt64(d["Size"]),
                    Convert.ToInt32(d["MediaType"]) switch { 3 => "HDD", 4 => "SSD", _ => "" },
                    Convert.ToInt32(d["BusType"]) switch { 7 => "USB", 8 => "RAID", 10 => "SAS", 11 => "SATA", 17 => "NVMe", _ => "" }))
                .ToList(),
            Os());
    }

    [SupportedOSPlatform("windows")]
    private static List<ManagementBaseObject> Query(string query, string scope = @"root\cimv2")
    {
        using var searcher = new ManagementObjectSearcher(scope, query);
        return searcher.Get().Cast<ManagementBaseObject>().ToList();
    }

    /// <summary>WMI pads some strings (part numbers) with spaces; a missing value gives "".</summary>
    [SupportedOSPlatform("windows")]
    private static string Text(ManagementBaseObject o, string property) => o[property]?.ToString()?.Trim() ?? "";

    /// <summary>
    /// AdapterRAM is 32-bit and stops at 4 GB; the display driver's class key holds the real size
    /// under the adapter's name.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static ulong GpuMemory(string name, ulong adapterRam)
    {
        using var display = Registry.LocalMachine.OpenSubKey(@"SYSTEM\ControlSet001\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
        // Only the numbered adapter keys (0000, 0001, ...): the "Properties" key beside them is
        // closed to non-administrators.
        foreach (var sub in display?.GetSubKeyNames().Where(s => s.All(char.IsAsciiDigit)) ?? [])
        {
            using var key = display!.OpenSubKey(sub);
            if (Equals(key?.GetValue("DriverDesc"), name) && key?.GetValue("HardwareInformation.qwMemorySize") is long size)
                return (ulong)size;
        }
        return adapterRam;
    }

    [SupportedOSPlatform("windows")]
    private static OsInfo Os()
    {
        using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
        var name = key?.GetValue("ProductName") as string ?? "Windows";
        var build = key?.GetValue("CurrentBuild") as string ?? "";
        // Windows 11 still says "Windows 10" in ProductName; its builds start at 22000.
        if (int.TryParse(build, out var number) && number >= 22000)
            name = name.Replace("Windows 10", "Windows 11");
        if (key?.GetValue("UBR") is int ubr)
            build += "." + ubr;
        return new OsInfo(name, key?.GetValue("DisplayVersion") as string ?? "", build,
            RuntimeInformation.OSArchitecture.ToString(), Environment.MachineName);
    }

    public void Dispose() => _computer.Close();
}
