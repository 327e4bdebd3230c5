/*
 * One component row of the sensors page, built from a SensorGroup and updated in place by Apply on
 * every read. The summary shows five metric cells (temperature, load, clock, power, fan), a warning
 * line while a temperature is hot, and the expandable details: one section per sensor kind, laid
 * out in up to three columns balanced by row count. The rows keep their view models while the
 * group's sensor set stays the same, so only the changed values notify.
 */
using System.Windows.Input;
using BrileBex.Hardware;
using BrileBex.Services;

namespace BrileBex.ViewModels;

public sealed class SensorGroupViewModel : ViewModelBase
{
    private static readonly (SensorKind Kind, string Title)[] SectionOrder =
    [
        (SensorKind.Temperature, "دما"), (SensorKind.Load, "میزان استفاده"), (SensorKind.Clock, "فرکانس"),
        (SensorKind.Power, "توان"), (SensorKind.Fan, "فن"), (SensorKind.Throughput, "سرعت انتقال"), (SensorKind.Data, "داده"),
    ];

    private readonly Dictionary<string, SensorRowViewModel> _rows = new();
    private string _sensorSet = "";
    private bool _isExpanded;
    private string _subtitle = "";
    private MetricCellViewModel? _metric1, _metric2, _metric3, _metric4, _metric5;
    private string? _warningText;
    private IReadOnlyList<IReadOnlyList<SensorSectionViewModel>> _details = [];

    public SensorGroupViewModel(SensorGroup group)
    {
        Kind = group.Kind;
        Name = group.HardwareName;
        ToggleCommand = new RelayCommand(() => { if (IsExpandable) IsExpanded = !IsExpanded; });
    }

    public HardwareKind Kind { get; }
    public string Name { get; }

    /// <summary>Processors first, then graphics, memory, board, storage, network and the rest.</summary>
    public int SortKey => (int)Kind;

    public string Icon => Kind switch
    {
        HardwareKind.Cpu => "IconCpu",
        HardwareKind.Gpu => "IconGpu",
        HardwareKind.Memory => "IconRam",
        HardwareKind.Motherboard => "IconBoard",
        HardwareKind.Storage => "IconDisk",
        HardwareKind.Network => "IconNetwork",
        _ => "IconChip",
    };

    public string Subtitle { get => _subtitle; private set => Set(ref _subtitle, value); }
    public MetricCellViewModel? Metric1 { get => _metric1; private set => Set(ref _metric1, value); }
    public MetricCellViewModel? Metric2 { get => _metric2; private set => Set(ref _metric2, value); }
    public MetricCellViewModel? Metric3 { get => _metric3; private set => Set(ref _metric3, value); }
    public MetricCellViewModel? Metric4 { get => _metric4; private set => Set(ref _metric4, value); }
    public MetricCellViewModel? Metric5 { get => _metric5; private set => Set(ref _metric5, value); }

    public bool IsExpanded { get => _isExpanded; set => Set(ref _isExpanded, value); }
    public bool IsExpandable => _rows.Count > 0;
    public ICommand ToggleCommand { get; }

    public string? WarningText
    {
        get => _warningText;
        private set { if (Set(ref _warningText, value)) Raise(nameof(HasWarning)); }
    }
    public bool HasWarning => WarningText != null;

    /// <summary>Columns of sections, side by side in the expanded row.</summary>
    public IReadOnlyList<IReadOnlyList<SensorSectionViewModel>> Details { get => _details; private set => Set(ref _details, value); }

    public void Apply(SensorGroup group)
    {
        var sensors = group.Sensors;
        // A changed sensor set rebuilds the sections; otherwise the existing rows take the new values.
        var set = string.Join("|", sensors.Select(s => s.Id));
        if (set != _sensorSet)
        {
            _sensorSet = set;
            _rows.Clear();
            foreach (var s in sensors) _rows[s.Id] = new SensorRowViewModel(s.Name, s.Kind);
            Details = Layout(SectionOrder
                .Select(o => new SensorSectionViewModel(o.Title, sensors.Where(s => s.Kind == o.Kind).Select(s => _rows[s.Id]).ToList()))
                .Where(sec => sec.Rows.Count > 0).ToList());
            Raise(nameof(IsExpandable));
            Subtitle = KindName(Kind) + " · " + sensors.Count + " sensors";
        }
        foreach (var s in sensors) _rows[s.Id].Update(Kind, s.Value);

        var temp = SensorRules.Pick(sensors, SensorKind.Temperature, Kind switch
        {
            HardwareKind.Cpu => SensorRules.CpuTempNames,
            HardwareKind.Gpu => SensorRules.GpuTempNames,
            _ => [],
        });
        var load = SensorRules.Pick(sensors, SensorKind.Load, Kind switch
        {
            HardwareKind.Cpu => SensorRules.CpuLoadNames,
            HardwareKind.Gpu => SensorRules.GpuLoadNames,
            HardwareKind.Memory => ["Memory"],
            HardwareKind.Storage => ["Used Space"],
            _ => [],
        });
        var power = SensorRules.Pick(sensors, SensorKind.Power, Kind switch
        {
            HardwareKind.Cpu => SensorRules.CpuPowerNames,
            HardwareKind.Gpu => SensorRules.GpuPowerNames,
            _ => [],
        });
        // A GPU's clock is its core clock; otherwise clock and fan show the fastest one, the figure
        // a person compares.
        var clock = Kind == HardwareKind.Gpu
            ? SensorRules.Pick(sensors, SensorKind.Clock, ["GPU Core"])
            : sensors.Where(s => s.Kind == SensorKind.Clock && s.Value != null && !s.Name.Contains("Bus")).MaxBy(s => s.Value);
        var fan = sensors.Where(s => s.Kind == SensorKind.Fan && s.Value != null).MaxBy(s => s.Value);

        var (_, hot) = temp is null ? (0, 100) : Thresholds.For(Kind, temp.Name);
        Metric1 = Cell(Metric1, temp, hot);
        Metric2 = Cell(Metric2, load, 100);
        Metric3 = Cell(Metric3, clock, Kind == HardwareKind.Gpu ? 3000 : 6000);
        Metric4 = Cell(Metric4, power, Kind == HardwareKind.Gpu ? 450 : 250);
        Metric5 = Cell(Metric5, fan, 3000);

        var hottest = sensors
            .Where(s => Thresholds.Classify(Kind, s.Kind, s.Name, s.Value) == HeatStatus.Hot)
            .MaxBy(s => s.Value);
        WarningText = hottest is null ? null
            : $"دمای {hottest.Name} به {Fmt.MetricText(SensorKind.Temperature, hottest.Value!.Value)} رسیده و از حد مجاز بالاتر است.";
    }

    /// <summary>The cell keeps its instance while the reading exists, so only its texts notify.</summary>
    private static MetricCellViewModel? Cell(MetricCellViewModel? cell, SensorReading? reading, double full)
    {
        if (reading?.Value is not { } v) return null;
        cell ??= new MetricCellViewModel();
        cell.Label = Fmt.MetricText(reading.Kind, v);
        cell.ActiveSegments = (int)Math.Round(Math.Clamp(v / full, 0, 1) * MetricCellViewModel.Segments);
        return cell;
    }

    /// <summary>Each section goes to the column with the fewest rows so far, at most three columns.</summary>
    private static IReadOnlyList<IReadOnlyList<SensorSectionViewModel>> Layout(List<SensorSectionViewModel> sections)
    {
        var count = Math.Min(3, sections.Count);
        var columns = Enumerable.Range(0, count).Select(_ => new List<SensorSectionViewModel>()).ToList();
        foreach (var section in sections)
            columns.MinBy(c => c.Sum(s => s.Rows.Count + 2))!.Add(section);
        return columns;
    }

    private static string KindName(HardwareKind kind) => kind switch
    {
        HardwareKind.Cpu => "Processor",
        HardwareKind.Gpu => "Graphics",
        HardwareKind.Memory => "Memory",
        HardwareKind.Motherboard => "Motherboard",
        HardwareKind.Storage => "Storage",
        HardwareKind.Network => "Network",
        _ => "Device",
    };
}

public sealed class SensorSectionViewModel(string title, IReadOnlyList<SensorRowViewModel> rows)
{
    public string Title { get; } = title;
    public IReadOnlyList<SensorRowViewModel> Rows { get; } = rows;
}

/// <summary>One sensor in the details: its value text, heat colour and, for loads, a bar.</summary>
public sealed class SensorRowViewModel(string label, SensorKind kind) : ViewModelBase
{
    private string _value = "—";
    private double _percent;
    private HeatStatus _status;

    public string Label { get; } = label;
    public string Value { get => _value; private set => Set(ref _value, value); }
    public bool HasPercent => kind == SensorKind.Load;
    public double Percent { get => _percent; private set => Set(ref _percent, value); }
    public bool IsNormal => _status == HeatStatus.Normal;
    public bool IsWarm => _status == HeatStatus.Warm;
    public bool IsHot => _status == HeatStatus.Hot;

    public void Update(HardwareKind hw, double? value)
    {
        Value = value is { } v ? Fmt.MetricText(kind, v) : "—";
        Percent = kind == SensorKind.Load ? Math.Clamp(value ?? 0, 0, 100) : 0;
        var status = Thresholds.Classify(hw, kind, Label, value);
        if (status == _status) return;
        _status = status;
        Raise(nameof(IsNormal)); Raise(nameof(IsWarm)); Raise(nameof(IsHot));
    }
}

/// <summary>A summary cell: the reading's text and how many of the bar's segments it lights.</summary>
public sealed class MetricCellViewModel : ViewModelBase
{
    public const int Segments = 10;
    private string _label = "";
    private int _activeSegments;

    public string Label { get => _label; set => Set(ref _label, value); }
    public int ActiveSegments { get => _activeSegments; set => Set(ref _activeSegments, value); }
}
