/*
 * Builds everything the stability certificate page shows from one finished test run's
 * CertificateData, with all values fixed in the constructor. The constructor derives the peak
 * temperatures, the error counts per component and the verdict first, because the verdict
 * sentence, the test rows and the error summary all read those values. The temperature cards are
 * built before the verdict, since a hot card turns a clean pass into PassedHot. After construction
 * the object is read-only: hardware specs, chart inputs and the QR bitmap are computed once here,
 * and the shop contact details are constants.
 */
using System.Globalization;
using BrileBex.Hardware;
using BrileBex.Services;
using BrileBex.StressTest;
using Avalonia.Media.Imaging;
using QRCoder;

namespace BrileBex.ViewModels;

/// <summary>
/// View model of the stability certificate page (RTL).
/// </summary>
public sealed class CertificateViewModel
{
    /// <summary>
    /// Every property is assigned here and never changes afterwards, so the page can bind once
    /// without change notification.
    /// </summary>
    public CertificateViewModel(CertificateData d)
    {
        Data = d;
        Number = d.Number;
        // The date comes from Fmt.PersianDate, and the time is formatted as HH:mm and then
        // converted to Persian digits, so both parts share one script.
        DateText = Fmt.PersianDate(d.IssuedAt) + "، ساعت " + Fmt.Fa(d.IssuedAt.ToString("HH:mm"));
        // A blank or whitespace-only name becomes null rather than an empty string, which turns
        // HasCustomerName off and hides the row.
        CustomerName = string.IsNullOrWhiteSpace(d.CustomerName) ? null : d.CustomerName.Trim();
        OrderNumber = string.IsNullOrWhiteSpace(d.OrderNumber) ? null : d.OrderNumber.Trim();

        var gpu = d.GpuStage;
        var system = d.SystemStage;
        // Each temperature card shows the highest reading from either stage, because the CPU and
        // the GPU are loaded in both stages.
        var cpuTemp = StageStats.Max(gpu.Stats.CpuMaxTemp, system.Stats.CpuMaxTemp);
        var gpuTemp = StageStats.Max(gpu.Stats.GpuMaxTemp, system.Stats.GpuMaxTemp);
        // An explicit GPU name wins; otherwise the first GPU in the specs is used, and if neither
        // exists the card has an empty device line.
        var gpuName = d.GpuName ?? d.Specs?.Gpus.FirstOrDefault()?.Name;

        GpuFromChip = d.GpuTempFromChip;
        CpuTemp = Card("بیشترین دمای پردازنده زیر فشار",
            HardwareKind.Cpu, cpuTemp, d.CpuName ?? d.Specs?.Cpu.Name);
        // For integrated graphics the card uses the CPU thresholds and only the GPU stage's peak,
        // because that stage is the one whose label says the graphics were stressed.
        GpuTemp = GpuFromChip
            ? Card("بیشترین دما در تست گرافیک داخلی", HardwareKind.Cpu, gpu.Stats.GpuMaxTemp, gpuName) with
            {
                // The iGPU shares the die, so its peak is the chip temperature measured during
                // that stage — the stage label below makes clear what was being stressed.
                Note = "دمای تراشه\u200Cی پردازنده؛ گرافیک داخلی حسگر دمای جدا ندارد"
            }
            : Card("بیشترین دمای گرافیک زیر فشار", HardwareKind.Gpu, gpuTemp, gpuName);

        var cpuErrors = system.CpuErrors;
        var memErrors = system.MemoryErrors;
        var gpuErrors = gpu.GpuErrors + system.GpuErrors; // the iGPU runs in the system stage
        var cleanRun = gpu.Completed && system.Completed;
        // Failed takes precedence over heat: any stage that did not complete, or any error at all,
        // fails the run. Example: both stages completed, 0 errors, a CPU peak of 92 °C against the
        // CPU hot limit of 90 gives PassedHot, while the same run with one memory error gives
        // Failed.
        Verdict = !cleanRun || cpuErrors + memErrors + gpuErrors > 0 ? CertificateVerdict.Failed
            : CpuTemp.IsHot || GpuTemp.IsHot ? CertificateVerdict.PassedHot
            : CertificateVerdict.Passed;

        // Both durations are formatted once and reused in the verdict sentence, the test rows and
        // the chart caption.
        var gpuDuration = Fmt.Duration(gpu.Duration);
        var systemDuration = Fmt.Duration(system.Duration);
        (VerdictTitle, VerdictText) = Verdict switch
        {
            CertificateVerdict.Passed => (
                "سیستم در تست پایداری سالم بود",
                $"این سیستم {gpuDuration} تست فشار گرافیک و {systemDuration} تست هم\u200Cزمان پردازنده، رم و گرافیک را بدون هیچ خطای محاسباتی و بدون قطعی کامل کرد."),
            CertificateVerdict.PassedHot => (
                "سیستم پایدار بود، اما دما بالا رفت",
                "هر دو تست بدون خطا کامل شد، ولی دمای " + HotParts() + " از حد توصیه\u200Cشده بالاتر رفت." +
                " بررسی خنک\u200Cکننده و جریان هوای کیس پیشنهاد می\u200Cشود."),
            _ when cpuErrors + memErrors + gpuErrors == 0 => (
                "تست پایداری کامل نشد",
                "تست پیش از پایان متوقف شد. خطای محاسباتی دیده نشد، ولی پایداری سیستم بدون تست کامل تأیید نمی\u200Cشود؛ تست را دوباره تا پایان اجرا کنید."),
            _ => (
                "در تست پایداری خطا دیده شد",
                "در طول تست خطای محاسباتی دیده شد (پردازنده: " + Fmt.Fa(cpuErrors) +
                "، رم: " + Fmt.Fa(memErrors) + "، گرافیک: " + Fmt.Fa(gpuErrors) +
                "). این معمولاً نشانه\u200Cی ناپایداری (اورکلاک، ولتاژ، دمای بالا یا قطعه\u200Cی معیوب) است و سیستم باید توسط کارشناس آیرا بررسی شود."),
        };

        // Each row's pass flag looks only at its own stage's errors, so a GPU error in the system
        // stage marks the system row and not the GPU row. Details drops metrics that were never
        // read, and drops the tested-memory line when no bytes were tested.
        Tests =
        [
            new(
                "تست فشار گرافیک",
                GpuFromChip ? "گرافیک داخلی پردازنده با تمام توان" : "گرافیک با تمام توان",
                gpuDuration,
                gpu.GpuErrors == 0 ? "بدون خطا" : Fmt.Fa(gpu.GpuErrors) + " خطا",
                gpu.GpuErrors == 0,
                Details(
                    (GpuFromChip ? "بیشترین دمای تراشه" : "بیشترین دمای گرافیک", Metric(SensorKind.Temperature, gpu.Stats.GpuMaxTemp)),
                    ("میانگین بار گرافیک", Metric(SensorKind.Load, gpu.Stats.GpuAvgLoad)),
                    ("بیشترین توان گرافیک", Metric(SensorKind.Power, gpu.Stats.GpuMaxPower)))),
            new(
                "تست کلی سیستم",
                "پردازنده، رم و گرافیک با هم",
                systemDuration,
                system.TotalErrors == 0 ? "بدون خطا" : Fmt.Fa(system.TotalErrors) + " خطا",
                system.TotalErrors == 0,
                Details(
                    ("بیشترین دمای پردازنده", Metric(SensorKind.Temperature, system.Stats.CpuMaxTemp)),
                    ("میانگین بار پردازنده", Metric(SensorKind.Load, system.Stats.CpuAvgLoad)),
                    ("بیشترین توان پردازنده", Metric(SensorKind.Power, system.Stats.CpuMaxPower)),
                    ("رم بررسی\u200Cشده", system.MemoryTestedBytes > 0 ? Fmt.LatinBytes((ulong)system.MemoryTestedBytes) : null))),
        ];
        // The counts use invariant formatting, so they show Latin digits whatever the current
        // culture is, unlike the Fa-formatted counts in the verdict text.
        ErrorSummary =
        [
            new("خطای محاسبه\u200Cی پردازنده", cpuErrors.ToString(CultureInfo.InvariantCulture)),
            new("خطای رم", memErrors.ToString(CultureInfo.InvariantCulture)),
            new("خطای گرافیک", gpuErrors.ToString(CultureInfo.InvariantCulture)),
        ];
        HasNoErrors = cpuErrors + memErrors + gpuErrors == 0;

        Samples = d.Samples;
        // The floor of one second keeps the chart span positive even when both stage durations are
        // zero.
        ChartTotalSeconds = Math.Max(1, (gpu.Duration + system.Duration).TotalSeconds);
        ChartSplitSeconds = d.StageSplitSeconds;
        ChartCaption = "نمودار دما در طول " + Fmt.Duration(gpu.Duration + system.Duration) + " تست";

        Specs = BuildSpecs(d.Specs);
        // The QR encodes the shop link with the "certificate" campaign tag and is rendered once
        // per view model.
        Qr = MakeQr(AppInfo.WithUtm("https://shop.example", "certificate"));
    }

    public CertificateData Data { get; }

    /// <summary>Serial number shown on the report and the exported file name.</summary>
    public string Number { get; }

    /// <summary>Persian date plus Persian-digit time.</summary>
    public string DateText { get; }

    /// <summary>Customer the report was prepared for. Null for an anonymous certificate.</summary>
    public string? CustomerName { get; }

    /// <summary>Sales-order number. Null when the certificate is not tied to an order.</summary>
    public string? OrderNumber { get; }

    public bool HasCustomerName => CustomerName != null;

    public bool HasOrderNumber => OrderNumber != null;

    public CertificateVerdict Verdict { get; }

    public bool IsPassed => Verdict == CertificateVerdict.Passed;
    public bool IsPassedHot => Verdict == CertificateVerdict.PassedHot;
    public bool IsFailed => Verdict == CertificateVerdict.Failed;

    public string VerdictTitle { get; }
    public string VerdictText { get; }

    /// <summary>True when the GPU temperature comes from the CPU chip, i.e. the GPU under test is
    /// the CPU's integrated graphics.</summary>
    public bool GpuFromChip { get; }

    /// <summary>Legend above the load chart. With integrated graphics it reads "one chip" — both
    /// series are the same die.</summary>
    public string CpuLegend => GpuFromChip ? "تراشه\u200Cی پردازنده و گرافیک داخلی" : "پردازنده";
    /// <summary>
    /// With integrated graphics both chart series come from the same die, so the separate GPU
    /// legend is hidden.
    /// </summary>
    public bool ShowGpuLegend => !GpuFromChip;

    /// <summary>Which component ran hot, in Persian for the sentence under the verdict.</summary>
    string HotParts()
    {
        // This is only called for PassedHot, where at least one card is hot, so the last branch
        // means the GPU alone ran hot.
        var cpu = CpuTemp.IsHot;
        var gpu = GpuTemp.IsHot;
        return cpu && gpu ? "پردازنده و گرافیک" : cpu ? "پردازنده" : "گرافیک";
    }

    public TempCard CpuTemp { get; }
    public TempCard GpuTemp { get; }
    public IReadOnlyList<TestRow> Tests { get; }
    public IReadOnlyList<LabeledValue> Specs { get; }
    public IReadOnlyList<StressSample> Samples { get; }
    public double ChartTotalSeconds { get; }
    public double ChartSplitSeconds { get; }
    public string ChartCaption { get; }
    public IReadOnlyList<LabeledValue> ErrorSummary { get; }
    public bool HasNoErrors { get; }
    public Bitmap Qr { get; }

    public string ShopTitle => "فروشگاه آیرا";
    public string ShopSlogan => "مشاوره، فروش و اسمبل تخصصی سیستم";
    public string Website => "shop.example";
    public string SupportPhone => "0900 000 0000";
    public string OfficePhone => "021-0000 0000";
    public string Email => "info@shop.example";
    public string Address => "تهران، خیابان نمونه، پلاک ۱";
    public string FooterNote =>
        "این گواهی به\u200Cصورت خودکار با نرم\u200Cافزار " + AppInfo.Name + " نسخه\u200Cی " + AppInfo.Version +
        " تهیه شده است. تست\u200Cها با موتور داخلی " + AppInfo.Name +
        " اجرا و دماها با حسگرهای خود سیستم، ثانیه به ثانیه ثبت شده\u200Cاند.";

    public string SuggestedFileName => "Valbenix-Certificate-" + Number;

    // ---------------------------------------------------------------------

    static TempCard Card(string title, HardwareKind hw, double? value, string? device)
    {
        // A missing reading shows a dash with a "not read" label and HeatStatus.None, so it never
        // counts as hot for the verdict.
        if (value is not { } v)
            return new TempCard(title, "—", "", "خوانده نشد", HeatStatus.None, device ?? "");
        // The sensor name passed is empty, so a GPU card never matches the hot-spot or memory
        // rules and always uses the general GPU thresholds of 78 and 88.
        var status = Thresholds.Classify(hw, SensorKind.Temperature, "", v);
        var (text, unit) = Fmt.Metric(SensorKind.Temperature, v);
        return new TempCard(title, text, unit,
            status switch { HeatStatus.Normal => "عالی", HeatStatus.Warm => "قابل قبول", HeatStatus.Hot => "بالا", _ => "" },
            status, device ?? "");
    }

    /// <summary>
    /// A null value stays null, so Details can drop that row instead of showing a blank value.
    /// </summary>
    static string? Metric(SensorKind kind, double? value)
        => value is not { } v ? null : Fmt.MetricText(kind, v);

    /// <summary>
    /// Rows keep the order they are passed in, and only entries whose value is null are removed.
    /// </summary>
    static IReadOnlyList<LabeledValue> Details(params (string, string?)[] items)
        => items.Where(i => i.Item2 != null).Select(i => new LabeledValue(i.Item1, i.Item2!)).ToList();

    static IReadOnlyList<LabeledValue> BuildSpecs(SystemSpecs? s)
    {
        // Without specs the section shows a single placeholder row, so the page layout never has
        // an empty list.
        if (s == null) return [new LabeledValue("مشخصات", "—")];
        // OrderBy is stable, so discrete GPUs come first in their original order and integrated
        // GPUs follow.
        var gpus = s.Gpus
            .OrderBy(g => SensorRules.IsIntegratedGpu(g.Name) ? 1 : 0)
            .Select(g => g.Name.Trim());
        var mem = s.Memory.Modules.FirstOrDefault();
        var ram = Fmt.LatinBytes(s.Memory.TotalBytes);
        if (mem != null)
        {
            // TrimEnd removes the added space when the module type is empty, so the total is not
            // left with a trailing space.
            ram += (" " + mem.Type).TrimEnd();
            if (mem.SpeedMTs > 0) ram += $" {mem.SpeedMTs} MT/s";
            // The "count × size" suffix appears only when there are two or more modules and every
            // one matches the first module's capacity; mixed kits show just the total.
            if (s.Memory.Modules.Count > 1 && s.Memory.Modules.All(m => m.CapacityBytes == mem.CapacityBytes))
                ram += $" ({s.Memory.Modules.Count} × {Fmt.LatinBytes(mem.CapacityBytes)})";
        }
        // Disk sizes use binary units, while the RAM figures use Fmt.LatinBytes's default form.
        var disks = s.Disks.Select(d => d.Model.Trim() + " (" + Fmt.LatinBytes(d.SizeBytes, binary: true) + ")");
        // Trimming covers an empty name or version; the build number is added in parentheses only
        // when it is not blank.
        var os = (s.Os.Name + " " + s.Os.Version).Trim();
        if (!string.IsNullOrWhiteSpace(s.Os.Build)) os += " (build " + s.Os.Build + ")";
        return
        [
            new("پردازنده", s.Cpu.Name.Trim()),
            new("کارت گرافیک", string.Join(" + ", gpus)),
            new("حافظه رم", ram),
            new("مادربرد", (s.Motherboard.Manufacturer + " " + s.Motherboard.Product).Trim()),
            new("ذخیره\u200Cسازی", string.Join(" + ", disks)),
            new("سیستم\u200Cعامل", os),
        ];
    }

    static Bitmap MakeQr(string url)
    {
        // Error-correction level M is used, and GetGraphic(12) draws each QR module as 12 pixels,
        // which gives a sharp image for printing.
        using var gen = new QRCodeGenerator();
        using var data = gen.CreateQrCode(url, QRCodeGenerator.ECCLevel.M);
        var png = new PngByteQRCode(data).GetGraphic(12);
        using var stream = new MemoryStream(png);
        // The Bitmap decodes the PNG bytes from the stream while it is being constructed, before
        // the stream is disposed at the end of the method.
        return new Bitmap(stream);
    }
}
