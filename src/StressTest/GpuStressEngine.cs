/*
 * Holds the GPU pass's frame, check and error counters, plus renderer details that the rendering
 * side fills through internal setters and methods. The counters change only through Interlocked,
 * so another thread can read them while frames are counted. Reset zeroes them without touching
 * IsActive.
 */
namespace BrileBex.StressTest;

/// <summary>
/// Stress pattern state and counters for the GPU stress pass.
/// </summary>
public sealed class GpuStressEngine
{
    private long _frames;
    private long _checks;
    private long _errors;
    private bool _isActive;

    /// <summary>Fires when the pattern is switched on.</summary>
    public event Action? Activated;

    public bool IsActive
    {
        get => _isActive;
        set
        {
            // Repeated assignments are ignored, so Activated fires only on a false-to-true change,
            // synchronously on the setter's thread.
            if (_isActive == value) return;
            _isActive = value;
            if (value) Activated?.Invoke();
        }
    }

    public long Frames => Interlocked.Read(ref _frames);
    public long Checks => Interlocked.Read(ref _checks);
    public long Errors => Interlocked.Read(ref _errors);

    public string Renderer { get; internal set; }
    /// <summary>Reason the GL visualizer could not start, null if it runs.</summary>
    public string? InitError { get; internal set; }
    /// <summary>Software/virtual GPU detected.</summary>
    public bool IsVirtualGpu { get; internal set; }
    /// <summary>Iterations per pixel per frame.</summary>
    public int Iterations { get; internal set; }
    /// <summary>ALU passes per iteration.</summary>
    public int Passes { get; internal set; }
    /// <summary>Frame time in milliseconds.</summary>
    public double FrameMs { get; internal set; }

    /// <summary>
    /// Case-insensitive substring match against known software and virtual adapter names; a null
    /// renderer returns false.
    /// </summary>
    public static bool IsVirtualRenderer(string? renderer)
        => renderer != null && new[] { "SVGA3D", "VMware", "llvmpipe", "softpipe", "SwiftShader", "Basic Render", "VirtualBox", "Parallels", "QXL", "virgl", "Hyper-V" }
            .Any(v => renderer.Contains(v, StringComparison.OrdinalIgnoreCase));

    public void Reset()
    {
        Interlocked.Exchange(ref _frames, 0);
        Interlocked.Exchange(ref _checks, 0);
        Interlocked.Exchange(ref _errors, 0);
    }

    internal void AddFrame() => Interlocked.Increment(ref _frames);

    internal void AddCheck(bool ok)
    {
        Interlocked.Increment(ref _checks);
        // Every check is counted but only failed ones add an error, so Errors stays at or below
        // Checks.
        if (!ok) Interlocked.Increment(ref _errors);
    }
}
