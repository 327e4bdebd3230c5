/*
 * Tests of the certificate: the verdict rules of CertificateViewModel, and both exporters writing
 * a valid file from the real CertificateView.
 */
using System.Text;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media.Imaging;
using BrileBex.Hardware;
using BrileBex.Services;
using BrileBex.StressTest;
using BrileBex.ViewModels;
using BrileBex.Views;
using Xunit;

namespace BrileBex.Tests;

public class CertificateTests
{
    /// <summary>
    /// A finished run of two stages, ten minutes each, with the given outcome of the system stage
    /// and the given GPU peak in the GPU stage.
    /// </summary>
    static CertificateData Run(bool systemCompleted = true, long memoryErrors = 0, double gpuPeak = 70)
    {
        var gpu = new StageResult { Duration = TimeSpan.FromMinutes(10), Completed = true };
        gpu.Stats.Add(Cpu(60), Gpu(gpuPeak));
        var system = new StageResult
        {
            Duration = TimeSpan.FromMinutes(10), Completed = systemCompleted,
            MemoryErrors = memoryErrors, MemoryTestedBytes = 8L << 30,
        };
        system.Stats.Add(Cpu(78), Gpu(65));
        var specs = new SystemSpecs(
            new CpuInfo("Test CPU 8-Core", 8, 16, 4800, "AM5"),
            [new GpuInfo("Test GPU 4070", 12UL << 30, "1.0")],
            new MemoryInfo(32UL << 30, [new("A1", 16UL << 30, "DDR5", 6000, "Maker", "P1"), new("B1", 16UL << 30, "DDR5", 6000, "Maker", "P1")]),
            new MotherboardInfo("Board Co", "B650", "1.0"),
            [new DiskInfo("Test SSD", 1UL << 40, "SSD", "NVMe")],
            new OsInfo("Windows 11 Pro", "23H2", "22631", "x64", "PC"));
        var samples = Enumerable.Range(0, 1200)
            .Select(s => new StressSample(s, 50 + 20 * Math.Sin(s / 100.0), 60 + s / 100.0, 90, 95)).ToList();
        return new CertificateData("AP-250101-TEST", new DateTime(2025, 1, 1, 14, 30, 0), "مشتری نمونه", "12345",
            specs, "Test CPU 8-Core", "Test GPU 4070", gpu, system, samples, 600);
    }

    static SensorGroup Cpu(double temp) => new("cpu", "Test CPU", HardwareKind.Cpu,
        [new("t", "CPU Package", SensorKind.Temperature, temp), new("l", "CPU Total", SensorKind.Load, 98), new("p", "CPU Package", SensorKind.Power, 142)]);

    static SensorGroup Gpu(double temp) => new("gpu", "Test GPU", HardwareKind.Gpu,
        [new("t", "GPU Core", SensorKind.Temperature, temp), new("l", "GPU Core", SensorKind.Load, 99), new("p", "GPU Package", SensorKind.Power, 210)]);

    [AvaloniaTheory]
    [InlineData(true, 0, 70.0, CertificateVerdict.Passed)]
    [InlineData(true, 0, 95.0, CertificateVerdict.PassedHot)]
    [InlineData(false, 0, 70.0, CertificateVerdict.Failed)]
    [InlineData(true, 1, 70.0, CertificateVerdict.Failed)]
    public void Verdict_follows_completion_errors_and_heat(bool completed, long memoryErrors, double gpuPeak, CertificateVerdict expected)
    {
        var vm = new CertificateViewModel(Run(completed, memoryErrors, gpuPeak));
        Assert.Equal(expected, vm.Verdict);
        // Only counted errors are reported as computational errors; a stage that did not complete
        // without them is not.
        Assert.Equal(memoryErrors > 0, vm.VerdictText.Contains("خطای محاسباتی دیده شد"));
    }

    /// <summary>
    /// The page as the done page shows it: a CertificateView with its view model, in a window.
    /// </summary>
    static CertificateView ShownPage()
    {
        var page = new CertificateView { DataContext = new CertificateViewModel(Run()) };
        new Window { Content = page, SizeToContent = SizeToContent.WidthAndHeight }.Show();
        return page;
    }

    [AvaloniaFact]
    public async Task Pdf_export_writes_one_a4_page()
    {
        using var stream = new MemoryStream();
        await CertificateExporter.SavePdfAsync(ShownPage(), stream, "certificate");
        var pdf = Encoding.Latin1.GetString(stream.ToArray());
        Assert.StartsWith("%PDF", pdf);
        Assert.Single(Regex.Matches(pdf, @"/Type /Page\b"));
        Assert.Contains("/MediaBox [0 0 595 842]", pdf);
    }

    [AvaloniaFact]
    public async Task Png_export_at_300_dpi_is_a4_sized()
    {
        using var stream = new MemoryStream();
        await CertificateExporter.SavePngAsync(ShownPage(), stream, 300);
        stream.Position = 0;
        using var png = new Bitmap(stream);
        Assert.Equal(new PixelSize(2481, 3509), png.PixelSize);
    }
}
