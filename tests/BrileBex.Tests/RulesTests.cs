/*
 * The rules the pages rest on: which sensor and which component are shown, where a temperature
 * turns warm or hot, and how numbers, dates, durations and sizes are written.
 */
using BrileBex.Hardware;
using BrileBex.Services;
using BrileBex.ViewModels;
using Xunit;

namespace BrileBex.Tests;

public class RulesTests
{
    private static SensorReading Temp(string name, double? value) => new(name, name, SensorKind.Temperature, value);

    [Fact]
    public void Pick_takes_the_first_preferred_name_with_a_value_then_any_reading()
    {
        // Core Max has 70 and Core Average has 60. CPU Package has no value, and the last reading
        // is a load.
        var sensors = new[] { Temp("Core Max", 70), Temp("CPU Package", null), Temp("Core Average", 60), new("l", "CPU Total", SensorKind.Load, 12) };

        // CPU Package is skipped because its value is null, even though it is a CPU temperature
        // name.
        Assert.Equal("Core Max", SensorRules.Pick(sensors, SensorKind.Temperature, SensorRules.CpuTempNames)!.Name);
        // The lower-case "core average" still matches, so names match regardless of case. The
        // preferred list's order wins over the sensors' order, which puts Core Max first.
        Assert.Equal("Core Average", SensorRules.Pick(sensors, SensorKind.Temperature, ["core average", "Core Max"])!.Name);
        // Tdie matches nothing, so Pick falls back to the first temperature that has a value,
        // which is Core Max.
        Assert.Equal("Core Max", SensorRules.Pick(sensors, SensorKind.Temperature, ["Tdie"])!.Name);
        // There is no fallback to a reading without a value, so the result is null.
        Assert.Null(SensorRules.Pick([Temp("CPU Package", null)], SensorKind.Temperature, SensorRules.CpuTempNames));
        Assert.Null(SensorRules.Value(null, SensorKind.Load, SensorRules.CpuLoadNames));
    }

    [Fact]
    public void MainGpu_prefers_a_discrete_card_over_integrated_graphics()
    {
        SensorGroup Gpu(string name) => new(name, name, HardwareKind.Gpu, []);
        var igpu = Gpu("Intel(R) UHD Graphics 770");
        var card = Gpu("AMD Radeon RX 7800 XT");

        // The discrete card wins even though it comes second in the list.
        Assert.Same(card, SensorRules.MainGpu([igpu, card]));
        // Integrated graphics are taken when no discrete card is present, and the CPU group is
        // ignored.
        Assert.Same(igpu, SensorRules.MainGpu([igpu, new("c", "CPU", HardwareKind.Cpu, [])]));
        Assert.Null(SensorRules.MainCpu([igpu, card]));

        Assert.True(SensorRules.IsIntegratedGpu("AMD Radeon(TM) Graphics"));
        Assert.True(SensorRules.IsIntegratedGpu("AMD Radeon 780M Graphics"));
        Assert.False(SensorRules.IsIntegratedGpu("Intel(R) Arc(TM) A770 Graphics"));
        Assert.False(SensorRules.IsIntegratedGpu("NVIDIA GeForce RTX 4070"));
        Assert.False(SensorRules.IsIntegratedGpu(card.HardwareName));
    }

    /// <summary>
    /// CPU Package reads 74.9 as normal and 75 as warm, so each limit counts as reached at its own
    /// value. For the GPU, 88 is hot on GPU Core but normal on GPU Hot Spot, so the limits depend
    /// on the sensor's name.
    /// </summary>
    [Theory]
    [InlineData(HardwareKind.Cpu, "CPU Package", 74.9, HeatStatus.Normal)]
    [InlineData(HardwareKind.Cpu, "CPU Package", 75, HeatStatus.Warm)]
    [InlineData(HardwareKind.Cpu, "CPU Package", 90, HeatStatus.Hot)]
    [InlineData(HardwareKind.Gpu, "GPU Core", 88, HeatStatus.Hot)]
    [InlineData(HardwareKind.Gpu, "GPU Hot Spot", 88, HeatStatus.Normal)]
    [InlineData(HardwareKind.Storage, "Temperature", 70, HeatStatus.Hot)]
    public void Classify_uses_inclusive_limits_per_hardware_and_sensor(HardwareKind hw, string name, double value, HeatStatus expected)
        => Assert.Equal(expected, Thresholds.Classify(hw, SensorKind.Temperature, name, value));

    [Fact]
    public void Classify_gives_none_for_other_kinds_and_missing_values()
    {
        // A load of 99 is not classified at all, because only temperatures get a heat status.
        Assert.Equal(HeatStatus.None, Thresholds.Classify(HardwareKind.Cpu, SensorKind.Load, "CPU Total", 99));
        Assert.Equal(HeatStatus.None, Thresholds.Classify(HardwareKind.Cpu, SensorKind.Temperature, "CPU Package", null));
    }

    [Fact]
    public void Fmt_writes_persian_digits_durations_dates_and_sizes()
    {
        Assert.Equal("۱۲۳۴۵۶۷۸۹۰", Fmt.Fa(1234567890L));
        // Two decimals are kept, and the Persian decimal separator is used.
        Assert.Equal("۳٫۶۰", Fmt.Fa(3.6, 2));
        Assert.Equal("۱۲:۰۵:۰۹", Fmt.Fa("12:05:09"));
        Assert.Equal("۱۰ دقیقه", Fmt.Duration(TimeSpan.FromMinutes(10)));
        Assert.Equal("۱۲ ثانیه", Fmt.Duration(TimeSpan.FromSeconds(12)));
        Assert.Equal("۱ دقیقه و ۵ ثانیه", Fmt.Duration(TimeSpan.FromSeconds(65)));
        // 599 seconds is 9 minutes 59 seconds, written with the minutes zero-padded.
        Assert.Equal("۰۹:۵۹", Fmt.Clock(TimeSpan.FromSeconds(599)));
        Assert.Equal("۲۴ آذر ۱۴۰۵", Fmt.PersianDate(new DateTime(2026, 12, 15)));
        Assert.Equal("۱۶ گیگابایت", Fmt.Bytes(16UL << 30, isDecimal: false));
        Assert.Equal("۱ ترابایت", Fmt.Bytes(1_000_204_886_016, isDecimal: true));
        Assert.Equal("16 GB", Fmt.LatinBytes(16UL << 30));
        // 1,000,204,886,016 bytes rounds to 1 TB in decimal units, but in binary units it is 931.5
        // GiB.
        Assert.Equal("931.5 GiB", Fmt.LatinBytes(1_000_204_886_016, binary: true));
        // 1,258,291 bytes per second divided by 1,048,576 is about 1.2, so MB/s here counts 2^20
        // bytes.
        Assert.Equal(("1.2", "MB/s"), Fmt.Metric(SensorKind.Throughput, 1_258_291));
        // 71.6 is rounded to a whole degree, giving 72.
        Assert.Equal("72 °C", Fmt.MetricText(SensorKind.Temperature, 71.6));
    }
}
