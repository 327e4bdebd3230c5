/*
 * Draws a temperature-over-time chart for CPU and GPU samples straight onto the drawing context,
 * with no child controls. Any change to the samples, version counter, duration, phase split or
 * palette triggers a fresh Render. Render lays out the plot area, shades the first phase when a
 * split falls inside the run, then draws temperature gridlines and time labels. It ends by handing
 * each sensor series to Line, which thins the points to the plot width before stroking them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Controls.Shapes;
using Avalonia.Media;
using BrileBex.StressTest;

namespace BrileBex.Views;

/// <summary>
/// نمودار خطی دمای CPU و GPU بر حسب زمان (همان نمودارِ کارنامه، در قالبِ یک کنترل).
/// داده‌ها را خودش با DrawingContext می‌کشد؛ برچسب‌ها با «°» برای دما و «′» یا «s» برای زمان.
/// </summary>
public sealed class TempChart : Control
{
    /// <summary>
    /// The sample list the chart reads on every Render. A null value is treated as an empty list.
    /// </summary>
    public static readonly StyledProperty<IReadOnlyList<StressSample>?> SamplesProperty =
        AvaloniaProperty.Register<TempChart, IReadOnlyList<StressSample>?>(nameof(Samples));
    /// <summary>شمارندهٔ نسخهٔ داده‌ها — تغییرش نمودار را دوباره می‌کشد.</summary>
    public static readonly StyledProperty<int> VersionProperty =
        AvaloniaProperty.Register<TempChart, int>(nameof(Version));

    /// <summary>
    /// Run length that fixes the right edge of the time axis. Zero or a negative value makes Render
    /// fall back to the last sample's time, or 60 seconds if there are no samples.
    /// </summary>
    public static readonly StyledProperty<double> TotalSecondsProperty =
        AvaloniaProperty.Register<TempChart, double>(nameof(TotalSeconds));

    /// <summary>پایانِ تست گرافیک (ثانیه از شروع) — مارکر «تست گرافیک/ تست کلی سیستم».</summary>
    public static readonly StyledProperty<double> SplitSecondsProperty =
        AvaloniaProperty.Register<TempChart, double>(nameof(SplitSeconds));

    /// <summary>
    /// پالتِ روشن (نقرهٔ کارنامه) و تیره (زمینهٔ داشبورد): خطوطِ شبکه، متن‌ها و خودِ
    /// خط‌ها در تیره رنگِ دیگری می‌گیرند تا روی زمینهٔ تیره دیده شوند.
    /// </summary>
    public static readonly StyledProperty<bool> LightProperty =
        AvaloniaProperty.Register<TempChart, bool>(nameof(Light));

    public IReadOnlyList<StressSample>? Samples { get => GetValue(SamplesProperty); set => SetValue(SamplesProperty, value); }
    public int Version { get => GetValue(VersionProperty); set => SetValue(VersionProperty, value); }
    public double TotalSeconds { get => GetValue(TotalSecondsProperty); set => SetValue(TotalSecondsProperty, value); }
    public double SplitSeconds { get => GetValue(SplitSecondsProperty); set => SetValue(SplitSecondsProperty, value); }
    public bool Light { get => GetValue(LightProperty); set => SetValue(LightProperty, value); }

    /// <summary>
    /// Series colours, one pair per palette. Render picks the light or dark pair from Light.
    /// </summary>
    public static readonly Color CpuLight = Color.Parse("#2563EB");
    public static readonly Color GpuLight = Color.Parse("#E8590C");
    public static readonly Color CpuDark = Color.Parse("#60A5FA");
    public static readonly Color GpuDark = Color.Parse("#FFB900");

    static TempChart()
    {
        // Registers every chart property as render-affecting, so setting any of them redraws the
        // chart. Bumping Version redraws it even when Samples still holds the same list instance.
        AffectsRender<TempChart>(SamplesProperty, VersionProperty, TotalSecondsProperty, SplitSecondsProperty, LightProperty);
    }

    public override void Render(DrawingContext ctx)
    {
        double w = Bounds.Width, h = Bounds.Height;
        // Below 80×60 the chart draws nothing, not even gridlines.
        if (w < 80 || h < 60) return;

        bool light = Light;
        var axisPen = new Pen(new SolidColorBrush(Color.Parse(light ? "#E6E8EC" : "#2C2F36"), 1), 1);
        var textBrush = new SolidColorBrush(Color.Parse(light ? "#6B7280" : "#9A9EA8"));
        // پس‌زمینِ «تست گرافیک» (بازهٔ نخستِ نمودار): سفید روی نقرهٔ روشن، کمی روشن‌ترِ زمینه روی تیره.
        var caseBrush = new SolidColorBrush(Color.Parse(light ? "#F7F8FA" : "#1A1C20"), 1);
        var cpuPen = new Pen(new SolidColorBrush(light ? CpuLight : CpuDark, 1), 1.8, lineJoin: PenLineJoin.Round);
        var gpuPen = new Pen(new SolidColorBrush(light ? GpuLight : GpuDark, 1), 1.8, lineJoin: PenLineJoin.Round);
        // Uses the inherited text font family, so the labels follow the surrounding font.
        var face = GetValue(TextElement.FontFamilyProperty);
        var typeface = new Typeface(face);

        // ناحیهٔ رسم: ۳۴px فضای چپ (برچسب دما) و ۱۸px پایین (زمان).
        var plot = new Rect(34, 20, Math.Max(10, w - 34 - 8), Math.Max(10, h - 20 - 18));

        var samples = Samples ?? Array.Empty<StressSample>();
        // Example: with TotalSeconds at 0 and the last sample at 450 s, the x axis spans 0–450 s.
        double total = TotalSeconds > 0 ? TotalSeconds : (samples.Count > 0 ? samples[^1].Seconds : 60);

        // دامنهٔ محور دما: ۲۰ تا ۱۰۰؛ اگر دمایی بالای ۹۵° باشد سقف ۱۱۰ می‌شود.
        double hottest = samples.Select(s => Math.Max(s.CpuTemp ?? 0, s.GpuTemp ?? 0)).DefaultIfEmpty(0).Max();
        // Example: a hottest reading of 97 gives a 20–110 range; 90 gives 20–100. Missing readings
        // count as 0, so they never raise the ceiling.
        double lo = 20, hi = hottest > 95 ? 110 : 100;
        // Both mappings clamp, so values outside the range stick to the plot edge instead of
        // spilling past it. Y grows downward, so a higher temperature means a smaller y.
        double toX(double sec) => plot.Left + Math.Clamp(sec / total, 0, 1) * plot.Width;
        double toY(double temp) => plot.Bottom - Math.Clamp((temp - lo) / (hi - lo), 0, 1) * plot.Height;

        // ۱) پس‌زمینهٔ بازهٔ «تست گرافیک» و خطِ‌چینِ مرز؛ نامِ هر بازه بالای آن.
        if (SplitSeconds > 0 && SplitSeconds < total)
        {
            // The shading runs from the left edge to the split, and the dashed line rises 4 px
            // above the plot top.
            var splitX = toX(SplitSeconds);
            ctx.FillRectangle(caseBrush, new Rect(new Point(plot.Left, plot.Top), new Point(splitX, plot.Bottom)));
            ctx.DrawLine(new Pen(axisPen.Brush, 1, new DashStyle(new[] { 4.0, 3.0 }, 0)),
                new Point(splitX, plot.Top - 4), new Point(splitX, plot.Bottom));
            Label(ctx, "تست گرافیک", (plot.Left + splitX) / 2, 2, typeface, 10.5, textBrush, center: true, rtl: true);
            Label(ctx, "تست کلی سیستم", (splitX + plot.Right) / 2, 2, typeface, 10.5, textBrush, center: true, rtl: true);
        }

        // ۲) شبکه: خطوطِ هر ۲۰° با برچسبِ دما کنارِ محور.
        for (double t = lo; t <= hi + 0.1; t += 20)
        {
            double y = toY(t);
            ctx.DrawLine(axisPen, new Point(plot.Left, y), new Point(plot.Right, y));
            Label(ctx, $"{t:0}°", 2, y - 7, typeface, 10, textBrush);
        }

        // ۳) محور زمان: از ۵ دقیقه به بالا به دقیقه («′»)، کمتر از آن به ثانیه.
        bool minutes = total >= 300;
        double u = minutes ? 60.0 : 1.0;
        // Example: 900 s is 15 minutes, over 12, so labels fall every 5 minutes (0′, 5′, 10′,
        // 15′). 400 s gives steps of 2 (0′…6′). 120 s stays in seconds with step max(2, round(20))
        // = 20, so labels run 0s…120s.
        double step = minutes ? (total / 60 > 12 ? 5 : 2) : Math.Max(2, Math.Round(total / 6));
        for (double t = 0; t * u <= total + 0.1; t += step)
        {
            Label(ctx, minutes ? $"{t:0}′" : $"{t:0}s", toX(t * u), plot.Bottom + 2, typeface, 10, textBrush, center: true);
        }

        // ۴) خط‌ها.
        Line(ctx, samples, s => s.CpuTemp, cpuPen, toX, toY, plot.Width);
        // GPU is drawn after CPU, so it lies on top wherever the two lines overlap.
        Line(ctx, samples, s => s.GpuTemp, gpuPen, toX, toY, plot.Width);
    }

    /// <summary>
    /// نمونه‌ها را به اندازهٔ عرضِ نمودار گروه می‌کند (حداکثر یک نقطه به ازای هر پیکسل)
    /// و از هر گروه مقدارِ بیشینه را می‌کشد تا دمای اوج دیده شود.
    /// </summary>
    private static void Line(DrawingContext ctx, IReadOnlyList<StressSample> samples, Func<StressSample, double?> pick, Pen pen, Func<double, double> x, Func<double, double> y, double width)
    {
        // Example: 1000 samples over a 400 px plot give step = ceil(2.5) = 3, so each group of 3
        // samples yields one point.
        var pts = new List<Point>();
        int step = Math.Max(1, (int)Math.Ceiling(samples.Count / Math.Max(1.0, width)));
        for (int k = 0; k < samples.Count; k += step)
        {
            double? best = null;
            double bestT = samples[k].Seconds;
            for (int j = k; j < Math.Min(samples.Count, k + step); j++)
            {
                var v = pick(samples[j]);
                // Keeps the group's highest reading together with that sample's own time, so a
                // peak is plotted where it happened. Null readings are skipped.
                if (v.HasValue && (best == null || v.Value > best.Value)) { best = v.Value; bestT = samples[j].Seconds; }
            }
            // A group with no readings adds no point, so the line joins straight across the gap.
            if (best.HasValue) pts.Add(new Point(x(bestT), y(best.Value)));
        }
        // One point or none draws nothing, because a line needs two points.
        if (pts.Count < 2) return;
        var geo = new StreamGeometry();
        using (var g = geo.Open())
        {
            g.BeginFigure(pts[0], false);
            for (int i = 1; i < pts.Count; i++) g.LineTo(pts[i]);
            g.EndFigure(false);
        }
        ctx.DrawGeometry(null, pen, geo);
    }

    private static void Label(DrawingContext ctx, string s, double x, double y, Typeface typeface, double size, IBrush brush, bool center = false, bool rtl = false)
    {
        var t = new FormattedText(s, CultureInfo.InvariantCulture, rtl ? FlowDirection.RightToLeft : FlowDirection.LeftToRight,
            typeface, size, brush);
        // Centring shifts the text left by half its measured width. The y value is the top of the
        // text.
        ctx.DrawText(t, new Point(center ? x - t.Width / 2 : x, y));
    }
}
