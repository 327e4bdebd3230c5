/*
 * Checks the GPU stress renderer's check-frame rule: a read-back equal to the reference passes, and
 * one changed byte fails and counts as an error on the engine.
 */
using BrileBex.StressTest;
using Xunit;

namespace BrileBex.Tests;

public class GpuStressRendererTests
{
    [Fact]
    public void A_check_frame_with_one_changed_byte_counts_an_error()
    {
        var engine = new GpuStressEngine();
        var reference = Enumerable.Range(0, 64 * 64 * 4).Select(i => (byte)(i * 31)).ToArray();
        var pixels = (byte[])reference.Clone();

        Assert.True(GpuStressRenderer.CheckPixels(engine, reference, pixels));
        pixels[1234] ^= 1;
        Assert.False(GpuStressRenderer.CheckPixels(engine, reference, pixels));

        Assert.Equal(2, engine.Checks);
        Assert.Equal(1, engine.Errors);
    }
}
