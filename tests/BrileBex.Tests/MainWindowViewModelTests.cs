/*
 * The main window's view model on the simulated provider, joined as the app joins them: start-up
 * fills the components, tiles and spec columns, page changes are refused during a stress test, and
 * a whole simulated stress run ends on its certificate.
 */
using Avalonia.Headless.XUnit;
using BrileBex.Hardware;
using BrileBex.ViewModels;
using Xunit;

namespace BrileBex.Tests;

public class MainWindowViewModelTests
{
    [AvaloniaFact]
    public async Task StartAsync_fills_components_tiles_and_spec_columns()
    {
        // The simulated provider is given directly, so nothing here depends on this machine's
        // hardware.
        using var vm = new MainWindowViewModel(new SimulatedHardwareProvider());
        // StartAsync has to be awaited before the checks, because it is what fills the components,
        // tiles and spec columns that the checks read.
        await vm.StartAsync();

        Assert.True(vm.IsSimulated);
        Assert.True(vm.HasWarning);
        Assert.Equal([HardwareKind.Cpu, HardwareKind.Gpu, HardwareKind.Memory, HardwareKind.Motherboard, HardwareKind.Storage],
            vm.Components.Select(c => c.Kind));
        Assert.Equal(4, vm.Tiles.Count);
        Assert.All(vm.Tiles, t => Assert.NotEqual("—", t.Value));
        Assert.False(vm.SpecsLoading);
        Assert.Equal(2, vm.SpecColumns.Count);
        Assert.Equal(6, vm.SpecColumns.Sum(c => c.Count));
        Assert.Contains("CPU: Intel Core i7-13700K", vm.SpecsAsText);
    }

    [AvaloniaFact]
    public async Task Pages_do_not_change_while_a_stress_test_runs()
    {
        using var vm = new MainWindowViewModel(new SimulatedHardwareProvider());
        await vm.StartAsync();
        // The page is passed here as the string "3" and later as the int 1, so the command is
        // expected to accept either form.
        vm.ShowPageCommand.Execute("3");
        Assert.True(vm.IsStressPage);

        vm.Stress.StartCommand.Execute(null);
        // While a run is going, the request for page 1 is refused and the stress page stays
        // selected.
        vm.ShowPageCommand.Execute("1");
        Assert.True(vm.IsStressPage);

        // Cancelling returns the stress page to setup, and from then on page changes are allowed
        // again.
        vm.Stress.CancelCommand.Execute(null);
        Assert.True(vm.Stress.IsSetup);
        vm.ShowPageCommand.Execute(1);
        Assert.True(vm.IsSpecsPage);
    }

    /// <summary>
    /// The 90-second limit covers the loop's 60 one-second waits plus start-up and the checks that
    /// follow.
    /// </summary>
    [AvaloniaFact(Timeout = 90_000)]
    public async Task A_simulated_stress_run_ends_on_its_certificate()
    {
        using var vm = new MainWindowViewModel(new SimulatedHardwareProvider());
        await vm.StartAsync();
        var stress = vm.Stress;
        stress.CustomerName = "علی رضایی";
        stress.OrderNumber = "98765";
        stress.StartCommand.Execute(null);
        Assert.Equal(StressStage.Gpu, stress.Stage);

        // The sensor timer is the test's clock: each simulated stage lasts 12 seconds.
        var seen = new HashSet<StressStage>();
        // The loop also stops on failure, so when a run fails, FailureText is reported in the next
        // assert's message instead of the test waiting out all 60 seconds.
        for (var waited = 0; waited < 60 && !stress.IsDone && !stress.IsFailed; waited++)
        {
            // The stage is sampled once a second, and each stage lasts 12 seconds, so the System
            // stage is seen while it runs even though it is over by the end.
            seen.Add(stress.Stage);
            await Task.Delay(1000);
        }

        Assert.True(stress.IsDone, stress.FailureText);
        Assert.Contains(StressStage.System, seen);
        var certificate = stress.Certificate!;
        Assert.True(certificate.Data.GpuStage.Completed && certificate.Data.SystemStage.Completed);
        Assert.Equal(0, certificate.Data.SystemStage.TotalErrors);
        Assert.True(certificate.Data.SystemStage.MemoryTestedBytes > 0);
        Assert.Equal("علی رضایی", certificate.CustomerName);
        Assert.NotEmpty(certificate.Samples);
        Assert.All(stress.Steps, s => Assert.True(s.IsDone));
    }
}
