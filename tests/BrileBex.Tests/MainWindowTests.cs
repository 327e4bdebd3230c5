/*
 * The sensors and specs pages' jobs: component rows with their details from a provider reading,
 * and the copy-specs button putting the specs text on the clipboard.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using BrileBex.Hardware;
using BrileBex.Services;
using BrileBex.ViewModels;
using BrileBex.Views;
using Xunit;

namespace BrileBex.Tests;

public class MainWindowTests
{
    [Fact]
    public void A_component_row_shows_metrics_and_details_and_updates_in_place()
    {
        var groups = new SimulatedHardwareProvider().ReadSensors();
        var cpu = SensorRules.MainCpu(groups)!;
        var row = new SensorGroupViewModel(cpu);
        row.Apply(cpu);

        Assert.Equal("IconCpu", row.Icon);
        Assert.EndsWith("°C", row.Metric1!.Label);
        Assert.EndsWith("%", row.Metric2!.Label);
        Assert.NotNull(row.Metric3);
        Assert.EndsWith("W", row.Metric4!.Label);
        Assert.Null(row.Metric5);
        Assert.Equivalent(new[] { "دما", "میزان استفاده", "فرکانس", "توان" }, row.Details.SelectMany(c => c).Select(s => s.Title));
        Assert.False(row.HasWarning);

        row.ToggleCommand.Execute(null);
        Assert.True(row.IsExpanded);

        // The same sensors read hot: the rows keep their view models and turn hot, and the row warns.
        var load = row.Details.SelectMany(c => c).Single(s => s.Title == "میزان استفاده").Rows[0];
        var hot = cpu with { Sensors = cpu.Sensors.Select(s => s.Kind == SensorKind.Temperature ? s with { Value = 95 } : s).ToList() };
        row.Apply(hot);
        Assert.Same(load, row.Details.SelectMany(c => c).Single(s => s.Title == "میزان استفاده").Rows[0]);
        Assert.All(row.Details.SelectMany(c => c).Single(s => s.Title == "دما").Rows, r => Assert.True(r.IsHot));
        Assert.True(row.HasWarning);
        Assert.Equal(10, row.Metric1!.ActiveSegments);

        // A GPU row's clock is its core clock, not the faster memory clock.
        var gpu = SensorRules.MainGpu(groups)!;
        var gpuRow = new SensorGroupViewModel(gpu);
        gpuRow.Apply(gpu);
        var core = gpu.Sensors.Single(s => s.Kind == SensorKind.Clock && s.Name == "GPU Core");
        Assert.Equal(Fmt.MetricText(SensorKind.Clock, core.Value!.Value), gpuRow.Metric3!.Label);
    }

    [AvaloniaFact]
    public async Task Copy_specs_puts_the_specs_text_on_the_clipboard()
    {
        using var vm = new MainWindowViewModel(new SimulatedHardwareProvider());
        var window = new MainWindow { DataContext = vm };
        window.Show();
        await vm.StartAsync();

        var button = window.FindControl<Button>("CopySpecsButton")!;
        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        // The feedback shows for two seconds only, so it is read before anything else waits.
        Assert.Equal("کپی شد ✓", window.FindControl<TextBlock>("CopySpecsText")!.Text);
        Assert.Equal(vm.SpecsAsText, await window.Clipboard!.TryGetTextAsync());
        window.Close();
    }
}
