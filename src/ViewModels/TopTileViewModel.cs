/*
 * Fills one dashboard tile from sensor readings. Each Set method takes a SensorGroup, or a set of
 * them, picks the relevant sensors and writes the tile's text, bar percentage, captions and heat
 * status in one pass. All writes go through the base Set, so only values that change raise
 * notifications. Status also re-raises the three Is* flags that the view binds to.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BrileBex.Hardware;
using BrileBex.Services;

namespace BrileBex.ViewModels;

public sealed class TopTileViewModel : ViewModelBase
{
    private string _value, _unit, _sideText;
    private double _percent;
    private bool _showBar, _showDownArrow;
    private string _leftCaption, _rightCaption;
    private HeatStatus _status;

    public TopTileViewModel(string title, string icon)
    {
        Title = title;
        Icon = icon;
        // The em dash is the placeholder shown until a Set call supplies a reading, and the other
        // strings start empty rather than null.
        _value = "—"; _unit = ""; _sideText = ""; _leftCaption = ""; _rightCaption = "";
    }

    public string Title { get; }
    public string Icon { get; }
    public string Value { get => _value; set => Set(ref _value, value); }
    public string Unit { get => _unit; set => Set(ref _unit, value); }
    public string SideText { get => _sideText; set => Set(ref _sideText, value); }
    public double Percent { get => _percent; set => Set(ref _percent, value); }
    public bool ShowBar { get => _showBar; set => Set(ref _showBar, value); }
    public bool ShowDownArrow { get => _showDownArrow; set => Set(ref _showDownArrow, value); }
    public string LeftCaption { get => _leftCaption; set => Set(ref _leftCaption, value); }
    public string RightCaption { get => _rightCaption; set => Set(ref _rightCaption, value); }

    public HeatStatus Status
    {
        get => _status;
        set
        {
            // Set returns false when the status is unchanged, so the derived flags are re-raised
            // only on a real change. Without these Raise calls the Is* properties would never
            // notify, because they have no setter.
            if (!Set(ref _status, value)) return;
            Raise(nameof(IsNormal)); Raise(nameof(IsWarm)); Raise(nameof(IsHot));
        }
    }
    public bool IsNormal => Status == HeatStatus.Normal;
    public bool IsWarm => Status == HeatStatus.Warm;
    public bool IsHot => Status == HeatStatus.Hot;

    /// <summary>
    /// Formats with fixed decimals in the invariant culture, so 37.6 with 0 decimals gives "38" and
    /// the separator is a dot whatever the user's locale.
    /// </summary>
    private static string N(double v, int decimals) => v.ToString("F" + decimals, CultureInfo.InvariantCulture);

    /// <summary>
    /// یک قطعه (CPU/GPU): دما + بار + زمینه‌ی وضعیت.
    /// </summary>
    public void SetChip(SensorGroup? g, HardwareKind kind, string[] tempNames, string[] loadNames)
    {
        var temp = g is null ? null : SensorRules.Pick(g.Sensors, SensorKind.Temperature, tempNames);
        var load = g is null ? null : SensorRules.Pick(g.Sensors, SensorKind.Load, loadNames);

        Value = temp?.Value is double t ? N(t, 0) : "—";
        Unit = temp is null ? "" : "°C";
        // Classification is delegated to Thresholds with the hardware kind and sensor name
        // alongside the value. No temperature sensor means None.
        Status = temp is null ? HeatStatus.None : Thresholds.Classify(kind, SensorKind.Temperature, temp.Name, temp.Value);
        SideText = load?.Value is double l ? N(l, 0) + "%" : "";
        ShowBar = load is not null;
        // Percent falls back to 0 without a load reading, but ShowBar is then false, so the empty
        // bar is hidden.
        Percent = load?.Value ?? 0;
        RightCaption = g?.HardwareName ?? "یافت نشد";
        // An explanation appears only when the hardware was found but has no temperature sensor:
        // integrated GPUs get a no-separate-sensor note, and anything else gets an
        // administrator-rights note.
        LeftCaption = (g is not null && temp is null)
            ? (kind == HardwareKind.Gpu && SensorRules.IsIntegratedGpu(g.HardwareName)
                ? "گرافیک داخلی: حسگر دمای جدا ندارد"
                : "دما: نیاز به دسترسی مدیر")
            : "";
    }

    public void SetMemory(SensorGroup? g, ulong totalBytesFromSpecs)
    {
        // Used از خود LHM می‌آید (هماهنگ با بار), Total از Win32 تا اعداد مجزا به هم قاطی نشوند.
        var usedGb = g?.Sensors.FirstOrDefault(s => s.Kind == SensorKind.Data && s.Name.Contains("Used", StringComparison.OrdinalIgnoreCase))?.Value;
        var availGb = g?.Sensors.FirstOrDefault(s => s.Kind == SensorKind.Data && s.Name.Contains("Available", StringComparison.OrdinalIgnoreCase))?.Value;
        var load = g is null ? null : SensorRules.Pick(g.Sensors, SensorKind.Load, ["Memory"]);

        // Prefers the spec byte count divided by 1024³, so 17179869184 bytes gives 16.0. If that
        // count is 0, it uses used plus available, and stays null if either is missing.
        double? totalGb = totalBytesFromSpecs > 0 ? totalBytesFromSpecs / 1073741824.0
            : (usedGb is double u && availGb is double a ? u + a : null);

        Value = usedGb is double used ? N(used, 1) : "—";
        Unit = totalGb is double tg ? "/ " + N(Math.Round(tg), 0) + " GB" : "GB";
        // The load sensor wins. Otherwise it computes used/total×100, so 6.4 of 16 GB gives 40. A
        // zero or missing total leaves it null.
        var pct = load?.Value ?? (usedGb is double uu && totalGb is double tt && tt > 0 ? uu / tt * 100 : null);
        ShowBar = pct is not null;
        Percent = pct ?? 0;
        RightCaption = pct is double p0 ? N(p0, 0) + "% used" : "";
        LeftCaption = "";
        SideText = "";
        // Memory status comes from the fill percentage, not temperature. The arms are checked
        // top-down, so 95 must precede 85.
        Status = pct switch
        {
            null => HeatStatus.None,
            >= 95 => HeatStatus.Hot,
            >= 85 => HeatStatus.Warm,
            _ => HeatStatus.Normal
        };
    }

    public void SetNetwork(IEnumerable<SensorGroup> adapters)
    {
        // بزرگ‌ترین آداپتر فعال — یعنی همان چیزی که در کار کردن با سیستم واقعاً حساب می‌آید.
        double down = 0, up = 0;
        bool any = false;
        // Keeps the adapter with the highest download plus upload. Missing sensors count as 0, and
        // the strict comparison lets an earlier adapter win ties.
        foreach (var a in adapters)
        {
            var d = a.Sensors.FirstOrDefault(s => s.Kind == SensorKind.Throughput && s.Name.Contains("Download", StringComparison.OrdinalIgnoreCase))?.Value ?? 0;
            var u = a.Sensors.FirstOrDefault(s => s.Kind == SensorKind.Throughput && s.Name.Contains("Upload", StringComparison.OrdinalIgnoreCase))?.Value ?? 0;
            // Any adapter at all sets this, even an idle one, so an adapter that is present shows
            // 0 rather than the not-found caption.
            any = true;
            if (d + u > down + up) { down = d; up = u; }
        }

        // The empty path resets only the value, unit, arrow and captions.
        if (!any) { Value = "—"; Unit = ""; ShowDownArrow = false; LeftCaption = ""; RightCaption = "یافت نشد"; return; }

        // Download becomes the main value and upload goes into the left caption.
        var (dv, du) = Fmt.Metric(SensorKind.Throughput, down);
        var (uv, uu) = Fmt.Metric(SensorKind.Throughput, up);
        Value = dv; Unit = du;
        ShowDownArrow = true;
        LeftCaption = "Up " + uv + " " + uu;
        RightCaption = "";
        SideText = "";
        ShowBar = false;
        Status = HeatStatus.None;
    }
}
