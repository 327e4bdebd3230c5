/*
 * Turns a collected SystemSpecs into Persian display sections (processor, graphics, memory,
 * motherboard, disks, system), spreads those sections over columns by their Weight, and separately
 * builds an English plain-text summary. Build and ToColumns are meant to be used together: Build's
 * output feeds ToColumns. ToText reads SystemSpecs directly and shares no state with them.
 */
using System.Text;
using BrileBex.Hardware;
using BrileBex.Services;

namespace BrileBex.ViewModels;

/// <summary>یک دسته مشخصات: عنوان، آیکن، خلاصه و آیتم‌ها</summary>
public sealed record SpecSection(
    string Title,
    string Icon,
    string Summary,
    IReadOnlyList<SpecItem> Items)
{
    /// <summary>وزن تقریبی بصری برای تعادل ستون‌ها (تعداد سطر نسبت به باقی دسته‌ها)</summary>
    public int Weight => 3 + Items.Sum(i => i.Rows.Count + (i.HasHeader ? 2 : 0));
}

/// <summary>
/// مدل نمایش مشترک — یک منبع برای محتوای فارسی و مقادیر.
/// </summary>
public static class SpecsBuilder
{
    public static IReadOnlyList<SpecSection> Build(SystemSpecs s)
    {
        var sections = new List<SpecSection>();
        // A processor base clock of zero or less becomes an empty value, so Rows drops that row.
        // For example, 3600 MHz is shown as 3.60 GHz.
        sections.Add(new SpecSection("پردازنده", "IconCpu", s.Cpu.Name, new[]
        {
            new SpecItem(null, Rows(
                ("مدل", s.Cpu.Name),
                ("هسته / رشته", $"{Fmt.Fa(s.Cpu.Cores)} هسته / {Fmt.Fa(s.Cpu.Threads)} رشته"),
                ("فرکانس پایه", s.Cpu.MaxClockMHz > 0 ? $"{Fmt.Fa(s.Cpu.MaxClockMHz / 1000.0, 2)} گیگاهرتز" : ""),
                ("سوکت", s.Cpu.Socket)))
        }));

        // With no GPUs, the summary shows the fallback text and the section has no items.
        sections.Add(new SpecSection("کارت گرافیک", "IconGpu",
            s.Gpus.Count > 0 ? s.Gpus[0].Name : "یافت نشد",
            s.Gpus.Select(g => new SpecItem(g.Name, Rows(
                ("حافظه گرافیکی", Fmt.Bytes(g.MemoryBytes, isDecimal: false)),
                ("نسخه درایور", g.DriverVersion))))
            .ToList()));

        var mem = s.Memory;
        var first = mem.Modules.FirstOrDefault();
        // The summary describes only the first module's type and speed. With no modules, it shows
        // just the total size.
        var ramSummary = Fmt.Bytes(mem.TotalBytes, isDecimal: false) + (first == null
            ? ""
            : $" {first.Type} · {Fmt.Fa(first.SpeedMTs)} مگاترنسفر");
        var ramItems = new List<SpecItem> { new(null, Rows(
            ("ظرفیت کل", Fmt.Bytes(mem.TotalBytes, isDecimal: false)),
            ("تعداد ماژول", Fmt.Fa(mem.Modules.Count)))) };
        ramItems.AddRange(mem.Modules.Select(mod => new SpecItem(
            $"اسلات {mod.Slot}",
            Rows(
                ("ظرفیت", Fmt.Bytes(mod.CapacityBytes, isDecimal: false)),
                ("نوع و سرعت", $"{mod.Type} · {Fmt.Fa(mod.SpeedMTs)} مگاترنسفر".Trim(' ', '·')),
                ("سازنده", mod.Manufacturer),
                ("پارت‌نامبر", mod.PartNumber)))));
        sections.Add(new SpecSection("حافظه رم", "IconRam", ramSummary, ramItems));

        sections.Add(new SpecSection("مادربرد", "IconBoard", s.Motherboard.Product, new[]
        {
            new SpecItem(null, Rows(
                ("سازنده", s.Motherboard.Manufacturer),
                ("مدل", s.Motherboard.Product),
                ("نسخه بایوس", s.Motherboard.BiosVersion)))
        }));

        sections.Add(new SpecSection("دیسک‌ها", "IconDisk", $"{Fmt.Fa(s.Disks.Count)} دیسک",
            s.Disks.Select(d => new SpecItem(d.Model, Rows(
                ("ظرفیت", Fmt.Bytes(d.SizeBytes, isDecimal: true)),
                ("نوع", string.Join(" · ",
                    new[] { d.MediaType, d.BusType }.Where(x => x.Length > 0)))))).ToList()));

        sections.Add(new SpecSection("سیستم‌عامل", "IconWindows", s.Os.Name, new[]
        {
            new SpecItem(null, Rows(
                ("نسخه", s.Os.Name),
                ("ویرایش", s.Os.Version),
                ("بیلد", s.Os.Build),
                ("معماری", s.Os.Architecture),
                ("نام کامپیوتر", s.Os.ComputerName)))
        }));

        return sections;
    }

    /// <summary>توزیع بین ستون‌ها با تعادل ارتفاع (حریصانه — همیشه به کوتاه‌ترین ستون)</summary>
    public static IReadOnlyList<IReadOnlyList<SpecSection>> ToColumns(IReadOnlyList<SpecSection> sections, int count)
    {
        var cols = Enumerable.Range(0, count).Select(_ => new List<SpecSection>()).ToList();
        var heights = new int[count];
        foreach (var sec in sections)
        {
            // IndexOf returns the first minimum, so ties go to the lowest-index column. For
            // example, weights 7, 6 and 12 in two columns give [7] and [6, 12]. The count must be
            // positive.
            int target = Array.IndexOf(heights, heights.Min());
            cols[target].Add(sec);
            heights[target] += sec.Weight;
        }
        return cols;
    }

    /// <summary>
    /// Only rows whose value is null, empty or whitespace are removed. The label is never checked,
    /// which is why callers can pass "" for a missing value.
    /// </summary>
    private static IReadOnlyList<SpecRow> Rows(params (string Label, string Value)[] rows) =>
        rows.Where(r => !string.IsNullOrWhiteSpace(r.Value))
            .Select(r => new SpecRow(r.Label, r.Value))
            .ToList();

    /// <summary>خروجی متنی ساده برای کپی / ذخیره</summary>
    public static string ToText(SystemSpecs s)
    {
        // Unlike Build, this output does not filter out empty values and prints raw numbers. Its
        // size values use integer division, so fractions are cut off and anything smaller than the
        // divisor prints as 0.
        var sb = new StringBuilder();
        sb.AppendLine($"BrileBex {AppInfo.Version} — store.example");
        sb.AppendLine($"OS: {s.Os.Name} {s.Os.Version} (build {s.Os.Build}, {s.Os.Architecture})");
        sb.AppendLine($"CPU: {s.Cpu.Name} ({s.Cpu.Cores}C/{s.Cpu.Threads}T)");
        foreach (var g in s.Gpus)
            sb.AppendLine($"GPU: {g.Name} ({g.MemoryBytes / 1048576} MB, driver {g.DriverVersion})");
        sb.AppendLine($"RAM: {s.Memory.TotalBytes / 1073741824} GB");
        foreach (var m in s.Memory.Modules)
            sb.AppendLine($"  {m.Slot}: {m.CapacityBytes / 1073741824} GB {m.Type}-{m.SpeedMTs} {m.Manufacturer} {m.PartNumber}");
        sb.AppendLine($"Motherboard: {s.Motherboard.Manufacturer} {s.Motherboard.Product} (BIOS {s.Motherboard.BiosVersion})");
        foreach (var d in s.Disks)
            sb.AppendLine($"Disk: {d.Model} ({d.SizeBytes / 1000000000} GB {d.MediaType} {d.BusType})");
        return sb.ToString();
    }
}
