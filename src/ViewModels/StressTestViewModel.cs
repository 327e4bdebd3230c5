/*
 * Runs a two-stage stress test as a state machine: Setup, then Gpu, then System, ending in Done or
 * Failed. There is no timer of its own, because each OnSensors call acts as the clock. Each call
 * refreshes the live readouts and, while running, records a sample, feeds the current stage's
 * statistics, checks that the GPU is still rendering, sums errors and moves to the next stage once
 * its duration has passed. Start resets all per-run state and activates the GPU engine.
 * BeginSystemStage snapshots the GPU counters and adds CPU and memory load, and Finish turns the
 * counters into per-stage results and a certificate. Abort and Finish share StopEngines, and the
 * Stage setter re-raises every dependent property and step indicator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileBex.Hardware;
using BrileBex.Services;
using BrileBex.StressTest;

namespace BrileBex.ViewModels;

/// <summary>هدایت تست پایداری: تنظیمات ← گرافیک ← کل سیستم ← گواهی.</summary>
public sealed class StressTestViewModel : ViewModelBase, IDisposable
{
    /// <summary>
    /// In simulated mode each stage lasts 12 seconds, the GPU liveness check is skipped, the start
    /// blocker never applies and memory stress is capped at 256 MB.
    /// </summary>
    private readonly bool _simulated;
    /// <summary>
    /// Called on demand each time it is needed rather than cached, and the result may be null.
    /// </summary>
    private readonly Func<SystemSpecs?> _specs;

    private StressStage _stage;
    /// <summary>
    /// _testStart is the x origin of samples, _stageStart measures the current stage only, and
    /// _lastGpuFrameAt is when the GPU frame counter last moved.
    /// </summary>
    private DateTime _testStart, _stageStart, _lastGpuFrameAt;
    /// <summary>
    /// Gpu.Errors and Gpu.Checks keep counting across both stages, so these snapshots taken at
    /// system start let Finish split them per stage.
    /// </summary>
    private long _lastGpuFrames, _gpuErrorsAtSystemStart, _gpuChecksAtSystemStart;
    private string? _cpuName, _gpuName;
    private bool _tempsReadable, _gpuTempFromChip;
    private string? _gpuNote;
    private double _progress;
    private long _errorCount;
    private int _samplesVersion;
    private string? _failureText;
    private CertificateViewModel? _certificate;

    private readonly CpuStress _cpu = new();
    private readonly MemoryStress _memory = new();
    /// <summary>
    /// Replaced with fresh instances on every Start rather than cleared.
    /// </summary>
    private StageResult _gpuStage = new();
    private StageResult _systemStage = new();
    /// <summary>
    /// Mutated in place and exposed as Samples; SamplesVersion is bumped after every change so
    /// observers can tell the list changed.
    /// </summary>
    private readonly List<StressSample> _samples = [];

    public StressTestViewModel(bool simulated, Func<SystemSpecs?> specs)
    {
        _simulated = simulated;
        _specs = specs;

        // UpdateSteps addresses these by index 0, 1 and 2, so the order and count must stay fixed.
        Steps =
        [
            new StepViewModel("۱", "تست گرافیک", Fmt.Duration(GpuDuration) + "، فشار کامل روی گرافیک"),
            new StepViewModel("۲", "تست کلی سیستم", Fmt.Duration(SystemDuration) + "، پردازنده، رم و گرافیک با هم"),
            new StepViewModel("۳", "گواهی آیرا", "A4 رنگی، آماده‌ی چاپ"),
        ];

        StartCommand = new RelayCommand(Start);
        // Cancelling passes no message, so Abort returns to Setup instead of Failed.
        CancelCommand = new RelayCommand(() => Abort(null));
        NewTestCommand = new RelayCommand(NewTest);
    }

    public GpuStressEngine Gpu { get; } = new();

    /// <summary>در حالت نمایشی هر مرحله ۱۲ ثانیه است.</summary>
    public TimeSpan GpuDuration => _simulated ? TimeSpan.FromSeconds(12) : TimeSpan.FromMinutes(10);
    /// <summary>
    /// Both stages last 10 minutes, giving ChartTotalSeconds 1200 and ChartSplitSeconds 600; in
    /// simulated mode these are 24 and 12.
    /// </summary>
    public TimeSpan SystemDuration => _simulated ? TimeSpan.FromSeconds(12) : TimeSpan.FromMinutes(10);
    public string TotalDurationText => Fmt.Duration(GpuDuration + SystemDuration);

    public bool IsSimulated => _simulated;
    public IReadOnlyList<StepViewModel> Steps { get; }

    public RelayCommand StartCommand { get; }
    public RelayCommand CancelCommand { get; }
    public RelayCommand NewTestCommand { get; }

    /// <summary>درخواست بالا آوردن پنجره در هنگام تست.</summary>
    public event Action? ActivateRequested;

    // ----- تنظیمات -----

    public string CustomerName { get => _customerName; set => Set(ref _customerName, value); }
    private string _customerName = "";
    public string OrderNumber { get => _orderNumber; set => Set(ref _orderNumber, value); }
    private string _orderNumber = "";

    /// <summary>اگر دمای پردازنده خوانده نشود تست معنایی ندارد و اجازه‌ی شروع داده نمی‌شود.</summary>
    public bool TempsReadable
    {
        get => _tempsReadable;
        // Set reports whether the value changed, so CanStart and the blocker text are re-raised
        // only on a real change.
        private set { if (Set(ref _tempsReadable, value)) RaiseStart(); }
    }

    /// <summary>گرافیک داخلی دما جدا ندارد و دمای تراشه‌ی پردازنده می‌آید؛ متن‌های مربوط عوض می‌شوند.</summary>
    public bool GpuTempFromChip
    {
        get => _gpuTempFromChip;
        private set
        {
            // The four GPU-related labels all derive from this flag and are re-raised together
            // only when it flips.
            if (!Set(ref _gpuTempFromChip, value)) return;
            Raise(nameof(GpuTempTitle));
            Raise(nameof(GpuPeakTitle));
            Raise(nameof(CpuLegend));
            Raise(nameof(ShowGpuLegend));
        }
    }
    public string GpuTempTitle => GpuTempFromChip ? "دمای تراشه (گرافیک داخلی)" : "دمای گرافیک";
    public string GpuPeakTitle => GpuTempFromChip ? "بیشترین دما در تست گرافیک" : "بیشترین دمای گرافیک";
    public string CpuLegend => GpuTempFromChip ? "تراشه‌ی پردازنده و گرافیک داخلی" : "پردازنده";
    public bool ShowGpuLegend => !GpuTempFromChip;

    /// <summary>توضیح کوتاه درباره‌ی دمای گرافیک (وقتی داخلی است یا دما خوانده نمی‌شود).</summary>
    public string? GpuNote
    {
        get => _gpuNote;
        private set { if (Set(ref _gpuNote, value)) Raise(nameof(HasGpuNote)); }
    }
    public bool HasGpuNote => GpuNote != null;

    // ----- زنده -----

    public string CpuTempNow { get => _cpuTempNow; private set => Set(ref _cpuTempNow, value); }
    private string _cpuTempNow = "—";
    public string GpuTempNow { get => _gpuTempNow; private set => Set(ref _gpuTempNow, value); }
    private string _gpuTempNow = "—";
    public string CpuTempPeak { get => _cpuTempPeak; private set => Set(ref _cpuTempPeak, value); }
    private string _cpuTempPeak = "—";
    public string GpuTempPeak { get => _gpuTempPeak; private set => Set(ref _gpuTempPeak, value); }
    private string _gpuTempPeak = "—";
    public double Progress { get => _progress; private set => Set(ref _progress, value); }
    public string RemainingText { get => _remainingText; private set => Set(ref _remainingText, value); }
    private string _remainingText = "";

    /// <summary>خطای گرافیک، و در مرحله‌ی دوم خطای پردازنده و رم هم.</summary>
    public long ErrorCount
    {
        get => _errorCount;
        // ErrorText and HasErrors are computed from ErrorCount, so they are raised alongside it.
        private set { if (Set(ref _errorCount, value)) { Raise(nameof(ErrorText)); Raise(nameof(HasErrors)); } }
    }
    public bool HasErrors => ErrorCount > 0;
    public string ErrorText => ErrorCount == 0 ? "بدون خطا" : Fmt.Fa(ErrorCount) + " خطا";

    public IReadOnlyList<StressSample> Samples => _samples;
    public int SamplesVersion { get => _samplesVersion; private set => Set(ref _samplesVersion, value); }

    /// <summary>محور افقی زنده‌ی نمودار: کل تست.</summary>
    public double ChartTotalSeconds => (GpuDuration + SystemDuration).TotalSeconds;
    /// <summary>جایی که مرحله‌ی گرافیک به پایان می‌رسد (خط راهنما).</summary>
    public double ChartSplitSeconds => GpuDuration.TotalSeconds;

    public StressStage Stage
    {
        get => _stage;
        private set
        {
            // Every computed property that depends on Stage is raised here, followed by the start
            // state and the step indicators.
            if (!Set(ref _stage, value)) return;
            foreach (var p in new[] { nameof(IsSetup), nameof(IsRunning), nameof(IsDone), nameof(IsFailed), nameof(StageTitle), nameof(StageHint) })
                Raise(p);
            RaiseStart();
            UpdateSteps();
        }
    }

    public bool IsSetup => Stage == StressStage.Setup;
    public bool IsRunning => Stage is StressStage.Gpu or StressStage.System;
    public bool IsDone => Stage == StressStage.Done;
    public bool IsFailed => Stage == StressStage.Failed;

    public string StageTitle => Stage switch
    {
        StressStage.Gpu => "مرحله‌ی ۱ از ۲: تست فشار گرافیک",
        StressStage.System => "مرحله‌ی ۲ از ۲: تست کلی سیستم (پردازنده، رم و گرافیک)",
        _ => "",
    };

    public string StageHint => Stage switch
    {
        StressStage.Gpu => "گرافیک با تمام توان کار می‌کند و هر چند ثانیه درستی محاسباتش بررسی می‌شود. تا پایان تست با سیستم کار نکنید و برنامه را کوچک (Minimize) نکنید.",
        StressStage.System => $"همه‌ی {Fmt.Fa(Environment.ProcessorCount)} رشته‌ی پردازنده ({CpuStress.InstructionSet})، بخشی از رم و گرافیک هم‌زمان زیر فشارند و نتیجه‌ی محاسبات مدام چک می‌شود.",
        _ => "",
    };

    /// <summary>
    /// Starting requires both the Setup stage and no blocker; the blocker only appears outside
    /// simulated mode.
    /// </summary>
    public bool CanStart => Stage == StressStage.Setup && StartBlocker == null;

    /// <summary>اگر غیرفعال باشد، متن دکمه خودش دلیل را می‌گوید (دکمه‌ی بی‌حرکت بدون توضیح گیج‌کننده است).</summary>
    public string? StartBlocker =>
        !_simulated && !TempsReadable
            ? "دمای پردازنده خوانده نمی‌شود و گواهی بدون دما معنایی ندارد. برنامه را با دسترسی مدیر اجرا کنید و درایور PawnIO را نصب کنید."
            : null;

    public bool HasStartBlocker => StartBlocker != null;

    public string? FailureText { get => _failureText; private set => Set(ref _failureText, value); }
    public CertificateViewModel? Certificate { get => _certificate; private set => Set(ref _certificate, value); }

    // ----- حلقه‌ی سنسورها -----

    public void OnSensors(IReadOnlyList<SensorGroup> groups)
    {
        // Runs on every sensor refresh. When a group is missing, the last known hardware name is
        // kept, so a momentary gap does not blank the name shown on the certificate.
        var cpu = SensorRules.MainCpu(groups);
        var gpu = SensorRules.MainGpu(groups);
        _cpuName = cpu?.HardwareName ?? _cpuName;
        _gpuName = gpu?.HardwareName ?? _gpuName;

        var t = SensorRules.Value(cpu, SensorKind.Temperature, SensorRules.CpuTempNames);
        var g = SensorRules.Value(gpu, SensorKind.Temperature, SensorRules.GpuTempNames);

        // The source of the GPU temperature is decided only outside a running test, so it cannot
        // switch mid-run. It uses the chip reading only when the GPU is integrated, has no
        // temperature of its own and a CPU temperature exists.
        var integrated = IsIntegratedOnly(gpu);
        if (!IsRunning)
            GpuTempFromChip = integrated && g == null && t != null;

        var gpuTemp = GpuTempFromChip ? t : g;

        // Readability depends on the CPU temperature alone; a missing GPU temperature only
        // produces a note.
        TempsReadable = t.HasValue;
        GpuNote = GpuTempFromChip
            ? "این سیستم کارت گرافیک جدا ندارد و گرافیک داخلی پردازنده تست می‌شود. گرافیک داخلی حسگر دمای جدا ندارد؛ چون روی همان تراشه‌ی پردازنده است، دمای تراشه برای آن ثبت می‌شود."
            : (g == null && TempsReadable
                ? "دمای گرافیک خوانده نمی‌شود. تست انجام می‌شود، ولی دمای گرافیک روی گواهی «خوانده نشد» می‌آید."
                : null);
        CpuTempNow = Temp(t);
        GpuTempNow = Temp(gpuTemp);

        if (!IsRunning) return;

        var now = DateTime.Now;
        // When the chip temperature stands in for the GPU, the GPU temperature is stored as null,
        // matching the hidden GPU legend.
        _samples.Add(new StressSample(
            (now - _testStart).TotalSeconds,
            t, GpuTempFromChip ? null : g,
            SensorRules.Value(cpu, SensorKind.Load, SensorRules.CpuLoadNames),
            SensorRules.Value(gpu, SensorKind.Load, SensorRules.GpuLoadNames)));
        SamplesVersion++;

        var stage = Stage == StressStage.Gpu ? _gpuStage : _systemStage;
        // Statistics go to the stage now running; the chip temperature is passed separately only
        // when it stands in for the GPU.
        stage.Stats.Add(cpu, gpu, GpuTempFromChip ? t : null);

        // اگر گرافیک دیگر تصویر نمی‌سازد (مثلاً برنامه کوچک شده)، تست متوقف می‌شود.
        if (!CheckGpuAlive(now)) return;

        // GPU errors are cumulative from the first stage onward, while CPU and memory errors count
        // only in the System stage, where those engines run.
        ErrorCount = Gpu.Errors + (Stage == StressStage.System ? _cpu.Errors + _memory.Errors : 0);
        // Peaks are taken over both stages, so the system stage can only raise the value shown
        // after the GPU stage.
        CpuTempPeak = Temp(StageStats.Max(_gpuStage.Stats.CpuMaxTemp, _systemStage.Stats.CpuMaxTemp));
        GpuTempPeak = Temp(StageStats.Max(_gpuStage.Stats.GpuMaxTemp, _systemStage.Stats.GpuMaxTemp));

        var elapsed = now - _stageStart;
        // Stage changes happen on the first sensor tick at or past the duration, so a stage
        // overruns by up to one sensor interval. After Finish the stage is Done, and UpdateClock
        // then shows 100% with nothing remaining.
        if (Stage == StressStage.Gpu && elapsed >= GpuDuration)
            BeginSystemStage(now);
        else if (Stage == StressStage.System && elapsed >= SystemDuration)
            Finish(now);

        UpdateClock(now);
    }

    // ----- اجرا -----

    private void Start()
    {
        // Guarded here as well, since the command itself does not check CanStart.
        if (!CanStart) return;

        _gpuStage = new StageResult();
        _systemStage = new StageResult();
        _samples.Clear();
        SamplesVersion++;
        CpuTempPeak = GpuTempPeak = "—";
        ErrorCount = 0;
        Certificate = null;
        FailureText = null;
        // Kept on until StopEngines turns it off, which covers both finishing and aborting.
        KeepAwake.Set(true);
        // Started without waiting, ahead of the CPU stage, which begins only after the GPU
        // duration.
        CpuStress.PrepareAsync();

        // All three timestamps start together, so the stall timer counts from the start. A GPU
        // that never renders a frame is caught after 25 seconds with the "did not start" message.
        _testStart = _stageStart = _lastGpuFrameAt = DateTime.Now;
        _lastGpuFrames = 0;
        Gpu.Reset();
        Gpu.IsActive = true;
        // The stage is set last, after all resets, because its setter raises every dependent
        // property and refreshes the steps.
        Stage = StressStage.Gpu;
        UpdateClock(_testStart);
    }

    private void BeginSystemStage(DateTime now)
    {
        _gpuStage.Duration = now - _stageStart;
        _gpuStage.Completed = true;
        _gpuStage.GpuErrors = Gpu.Errors;
        _gpuStage.GpuChecks = Gpu.Checks;
        // Example: if Gpu.Errors is 2 here and 5 at Finish, the GPU stage records 2 and the system
        // stage 3.
        _gpuErrorsAtSystemStart = Gpu.Errors;
        _gpuChecksAtSystemStart = Gpu.Checks;

        // Passes the logical processor count, matching the thread count named in StageHint.
        _cpu.Start(Environment.ProcessorCount);
        // در حالت نمایشی فقط ۲۵۶ مگابایت از رم گرفته می‌شود.
        _memory.Start(_simulated ? 256L << 20 : MemoryStress.SuggestedBytes(), 2);
        // Resetting the stage start makes elapsed measure the system stage alone; UpdateClock adds
        // GpuDuration back in.
        _stageStart = now;
        Stage = StressStage.System;
    }

    private void Finish(DateTime now)
    {
        _systemStage.Duration = now - _stageStart;
        _systemStage.Completed = true;
        _systemStage.CpuErrors = _cpu.Errors;
        _systemStage.MemoryErrors = _memory.Errors;
        _systemStage.MemoryTestedBytes = _memory.TestedBytes;
        _systemStage.GpuErrors = Gpu.Errors - _gpuErrorsAtSystemStart;
        _systemStage.GpuChecks = Gpu.Checks - _gpuChecksAtSystemStart;
        // Engines stop before the certificate is built. The samples are copied with ToList, so a
        // later Start clearing the list leaves the certificate intact.
        StopEngines();

        ShowCertificate(new CertificateData(
            CertificateData.NewNumber(now), now, CustomerName, OrderNumber,
            _specs(), _cpuName, _gpuName, _gpuStage, _systemStage, _samples.ToList(), GpuDuration.TotalSeconds,
            GpuTempFromChip));
    }

    private bool IsIntegratedOnly(SensorGroup? gpu)
    {
        // A sensor group found for the GPU decides on its own. Otherwise every GPU in the specs
        // must be integrated, and a null or empty list counts as not integrated.
        if (gpu != null) return SensorRules.IsIntegratedGpu(gpu.HardwareName);
        var gpus = _specs()?.Gpus;
        return gpus is { Count: > 0 } && gpus.All(g => SensorRules.IsIntegratedGpu(g.Name));
    }

    public void ShowCertificate(CertificateData data)
    {
        // Public and unconditional: it sets Done whatever the current stage is.
        Certificate = new CertificateViewModel(data);
        Stage = StressStage.Done;
    }

    private bool CheckGpuAlive(DateTime now)
    {
        if (_simulated) return true;

        // A virtual GPU or an init error aborts at once. The message depends on whether there is
        // an init error, a basic render driver, or some other virtual adapter.
        if (Gpu.IsVirtualGpu || Gpu.InitError != null)
        {
            Abort(!Gpu.IsVirtualGpu
                ? "تست گرافیک روی این سیستم اجرا نشد. درایور گرافیک را به‌روز کنید. (" + Gpu.InitError + ")"
                : Gpu.Renderer?.Contains("Basic Render", StringComparison.OrdinalIgnoreCase) == true
                    ? "درایور گرافیک روی این سیستم نصب نیست (ویندوز با «Microsoft Basic Render Driver» کار می‌کند) و بدون آن گرافیک را نمی‌شود تست کرد. درایور گرافیک را نصب کنید (برای گرافیک داخلی پردازنده‌های AMD از سایت AMD، بخش Drivers) و دوباره تست بگیرید."
                    : "گرافیک واقعی پیدا نشد (ماشین مجازی یا درایور نرم‌افزاری). تست پایداری باید روی خود سیستم و با درایور گرافیک انجام شود.");
            return false;
        }

        var frames = Gpu.Frames;
        // Any change in the frame counter restarts the stall timer.
        if (frames != _lastGpuFrames)
        {
            _lastGpuFrames = frames;
            _lastGpuFrameAt = now;
            return true;
        }

        // Example: if frames last changed at 100 s, window activation is requested on every tick
        // from just after 103 s, and the test aborts on the first tick after 125 s.
        var stalled = now - _lastGpuFrameAt;
        if (stalled > TimeSpan.FromSeconds(25))
        {
            Abort(frames == 0
                ? "تست گرافیک شروع نشد: برنامه نتوانست با گرافیک تصویر بسازد. درایور گرافیک را به‌روز کنید و دوباره امتحان کنید."
                : "تست گرافیک متوقف شد؛ احتمالاً پنجره‌ی برنامه کوچک (Minimize) شد. در طول تست، آیرا پالس را باز نگه دارید و دوباره تست بگیرید.");
            return false;
        }

        if (stalled > TimeSpan.FromSeconds(3))
            ActivateRequested?.Invoke();
        return true;
    }

    private void NewTest()
    {
        // Engines are already stopped by Finish or Abort, so only the result and failure state are
        // cleared here.
        Certificate = null;
        FailureText = null;
        Stage = StressStage.Setup;
    }

    private void Abort(string? message)
    {
        // A null message means a user cancel and returns to Setup; a message shows the Failed
        // stage with that text.
        StopEngines();
        FailureText = message;
        Stage = message == null ? StressStage.Setup : StressStage.Failed;
    }

    private void StopEngines()
    {
        Gpu.IsActive = false;
        _cpu.Stop();
        _memory.Stop();
        KeepAwake.Set(false);
    }

    private void UpdateClock(DateTime now)
    {
        var total = GpuDuration + SystemDuration;
        // Example: 4 minutes into the System stage gives 10 + 4 = 14 of 20 minutes, so 70% with 6
        // minutes left. Every other stage counts as complete.
        var sofar = Stage switch
        {
            StressStage.Gpu => now - _stageStart,
            StressStage.System => GpuDuration + (now - _stageStart),
            _ => total,
        };
        // Clamped so the bar always stays within 0 to 100.
        Progress = Math.Clamp(sofar / total * 100, 0, 100);
        RemainingText = Fmt.Clock(total - sofar);
    }

    private void UpdateSteps()
    {
        // State codes are 0 for idle, 1 for active and 2 for done.
        void Apply(StepViewModel s, int state) { s.IsActive = state == 1; s.IsDone = state == 2; }
        // The Failed case reads the steps as they were before this change. A failure during the
        // GPU stage gives (1, 0, 0), and one during the System stage gives (2, 1, 0).
        var (a, b, c) = Stage switch
        {
            StressStage.Gpu => (1, 0, 0),
            StressStage.System => (2, 1, 0),
            StressStage.Done => (2, 2, 2),
            StressStage.Failed => (Steps[0].IsDone ? 2 : 1, Steps[1].IsActive ? 1 : 0, 0),
            _ => (0, 0, 0),
        };
        Apply(Steps[0], a); Apply(Steps[1], b); Apply(Steps[2], c);
    }

    private void RaiseStart()
    {
        // These three are raised together because they share the same inputs: the stage, simulated
        // mode and whether temperatures are readable.
        Raise(nameof(CanStart));
        Raise(nameof(StartBlocker));
        Raise(nameof(HasStartBlocker));
    }

    /// <summary>
    /// A missing reading shows as a dash, the same as the initial and reset values.
    /// </summary>
    private static string Temp(double? v) => v == null ? "—" : Fmt.MetricText(SensorKind.Temperature, v.Value);

    /// <summary>
    /// Disposing stops any running load and releases keep-awake.
    /// </summary>
    public void Dispose() => StopEngines();
}
