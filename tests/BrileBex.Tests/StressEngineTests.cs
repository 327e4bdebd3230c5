/*
 * The CPU and memory stress engines: workers count finished blocks and passes with no errors on a
 * sound machine, and Stop ends them and releases what they held.
 */
using BrileBex.StressTest;
using Xunit;

namespace BrileBex.Tests;

public class StressEngineTests
{
    [Fact]
    public async Task CpuStress_counts_blocks_without_errors_and_stops()
    {
        await CpuStress.PrepareAsync();
        var cpu = new CpuStress();
        cpu.Start(2);
        Assert.Equal(2, cpu.ThreadCount);
        for (var i = 0; i < 100 && cpu.Blocks < 2; i++) await Task.Delay(100);
        cpu.Stop();

        Assert.True(cpu.Blocks >= 2);
        Assert.Equal(0, cpu.Errors);
        Assert.False(cpu.IsRunning);
        var blocks = cpu.Blocks;
        await Task.Delay(300);
        Assert.Equal(blocks, cpu.Blocks);
    }

    [Fact]
    public async Task MemoryStress_verifies_passes_without_errors_and_releases_its_memory()
    {
        var memory = new MemoryStress();
        memory.Start(256L << 20, 2);
        Assert.Equal(256L << 20, memory.TestedBytes);
        for (var i = 0; i < 100 && memory.Passes < 2; i++) await Task.Delay(100);
        memory.Stop();

        Assert.True(memory.Passes >= 2);
        Assert.Equal(0, memory.Errors);
        Assert.Equal(0, memory.TestedBytes);
    }
}
