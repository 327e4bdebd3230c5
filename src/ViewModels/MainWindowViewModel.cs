/*
 * Drives the main window: the four summary tiles, the sensor list, the hardware spec columns, the
 * page switching and a rotating banner. StartAsync must be called once to start things: it begins
 * loading banners, does one sensor read, starts the one-second sensor timer and then reads the
 * specs on a background thread. Each sensor read is done off the UI thread and then applied to the
 * component list and the tiles, and is also passed to the stress test view model. The specs are
 * stored in _specs, which the stress view model and the memory tile read after the specs load.
 * Dispose stops both timers before it releases the stress engine and the provider.
 */
using System.Collections.ObjectModel;
using BrileBex.Hardware;
using BrileBex.Services;
using Avalonia.Threading;

namespace BrileBex.ViewModels;

public sealed class MainWindowViewModel : ViewModelBase, IDisposable
{
    readonly IHardwareProvider _provider;
    readonly DispatcherTimer _sensorTimer;
    readonly DispatcherTimer _bannerTimer;
    readonly BannerService _bannerService = new();
    readonly Dictionary<string, SensorGroupViewModel> _groups = new();
    IReadOnlyList<BannerItem> _banners = Array.Empty<BannerItem>();
    int _bannerIndex;
    /// <summary>
    /// Stops sensor reads from overlapping when a read takes longer than the one-second tick
    /// interval.
    /// </summary>
    bool _reading;
    /// <summary>
    /// Null until the background specs read finishes; stays null if that read throws.
    /// </summary>
    SystemSpecs? _specs;

    public MainWindowViewModel() : this(HardwareProviderFactory.Create()) { }

    public MainWindowViewModel(IHardwareProvider provider)
    {
        _provider = provider;
        _warning = provider.Warning;

        // The lambda reads _specs each time it is called, so the stress view model sees the specs
        // once they load and null before that.
        Stress = new StressTestViewModel(provider.IsSimulated, () => _specs);
        NetworkTile = new TopTileViewModel("شبکه", "IconNetwork");
        MemoryTile = new TopTileViewModel("حافظه", "IconRam");
        CpuTile = new TopTileViewModel("پردازنده", "IconCpu");
        GpuTile = new TopTileViewModel("کارت گرافیک", "IconGpu");
        Tiles = [NetworkTile, MemoryTile, CpuTile, GpuTile];

        OpenShopCommand = new RelayCommand(() => Fmt.OpenUrl(AppInfo.WithUtm("https://shop.example", "header")));
        OpenBannerCommand = new RelayCommand(() =>
        {
            if (Banner is { } b) Fmt.OpenUrl(AppInfo.WithUtm(b.Url, b.Campaign));
        });
        // Page changes are ignored while a stress test runs. The parameter goes through
        // Convert.ToInt32, so a string such as "3" from the view works as well as an integer.
        ShowPageCommand = new RelayCommand(p =>
        {
            if (!Stress.IsRunning) SelectedPage = Convert.ToInt32(p);
        });

        _sensorTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        // DispatcherTimer ticks run on the UI thread, so the _reading check and the property
        // updates after the await happen on that thread.
        _sensorTimer.Tick += async (_, _) => await RefreshSensorsAsync();
        _bannerTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(20) };
        _bannerTimer.Tick += (_, _) => RotateBanner();
    }

    /// <summary>Populated once the deferred specs read finishes.</summary>
    public ObservableCollection<IReadOnlyList<SpecSection>> SpecColumns { get; } = new();
    public ObservableCollection<SensorGroupViewModel> Components { get; } = new();
    public IReadOnlyList<TopTileViewModel> Tiles { get; }

    public string AppName => AppInfo.Name;
    public string AppNameEn => AppInfo.AppNameEn;
    public string Tagline => AppInfo.Tagline;
    public string ShopName => AppInfo.ShopName;
    public string VersionText => "نسخه " + AppInfo.Version;

    public bool IsSimulated => _provider.IsSimulated;

    string? _warning;
    public string? Warning { get => _warning; private set { Set(ref _warning, value); Raise(nameof(HasWarning)); } }
    public bool HasWarning => !string.IsNullOrEmpty(Warning);

    int _selectedPage;
    public int SelectedPage
    {
        get => _selectedPage;
        set
        {
            // Set returns false when the value has not changed, which skips re-raising the four
            // page flags.
            if (!Set(ref _selectedPage, value)) return;
            Raise(nameof(IsSensorsPage)); Raise(nameof(IsSpecsPage)); Raise(nameof(IsAboutPage)); Raise(nameof(IsStressPage));
        }
    }
    public bool IsSensorsPage => SelectedPage == 0;
    public bool IsSpecsPage => SelectedPage == 1;
    public bool IsAboutPage => SelectedPage == 2;
    public bool IsStressPage => SelectedPage == 3;

    public StressTestViewModel Stress { get; }

    public TopTileViewModel NetworkTile { get; }
    public TopTileViewModel MemoryTile { get; }
    public TopTileViewModel CpuTile { get; }
    public TopTileViewModel GpuTile { get; }

    bool _specsLoading = true;
    public bool SpecsLoading { get => _specsLoading; private set => Set(ref _specsLoading, value); }

    string _lastUpdate = "";
    public string LastUpdate { get => _lastUpdate; private set => Set(ref _lastUpdate, value); }

    bool _blink;
    public bool Blink { get => _blink; private set => Set(ref _blink, value); }

    public BannerItem? Banner { get => _banner; private set { Set(ref _banner, value); Raise(nameof(HasBanner)); } }
    BannerItem? _banner;
    public bool HasBanner => Banner != null;

    public System.Windows.Input.ICommand OpenShopCommand { get; }
    public System.Windows.Input.ICommand OpenBannerCommand { get; }
    public System.Windows.Input.ICommand ShowPageCommand { get; }

    public string SpecsAsText => _specs == null ? "" : SpecsBuilder.ToText(_specs);

    public async Task StartAsync()
    {
        // Banners load without being awaited, so a slow banner source does not delay the first
        // sensor read.
        _ = LoadBannersAsync();
        // The first read runs before the timer starts, so the panel fills at once instead of one
        // second later.
        await RefreshSensorsAsync();
        _sensorTimer.Start();

        try
        {
            // Reading the specs can be slow, so it runs on the thread pool; the await brings the
            // collection updates back to the UI context.
            var specs = await Task.Run(_provider.GetSpecs);
            _specs = specs;
            foreach (var column in SpecsBuilder.ToColumns(SpecsBuilder.Build(specs), 2))
                SpecColumns.Add(column);
        }
        catch (Exception ex)
        {
            // A failed specs read replaces any warning from the provider; the live sensors keep
            // running.
            Warning = "خواندن مشخصات سیستم ناموفق بود: " + ex.Message;
        }
        finally
        {
            // The loading flag is cleared whether the read succeeded or failed, so the spinner
            // never stays on.
            SpecsLoading = false;
        }
    }

    async Task RefreshSensorsAsync()
    {
        // If a read is still in progress, this tick is skipped rather than queued.
        if (_reading) return;
        _reading = true;
        try
        {
            var groups = await Task.Run(_provider.ReadSensors);
            ApplySensors(groups);
            // The stress engine piggy-backs on this 1 Hz read so the report and the live panel
            // can never disagree about what was measured.
            Stress.OnSensors(groups);
            LastUpdate = "به\u200Cروزرسانی: " + Fmt.Fa(DateTime.Now.ToString("HH:mm:ss"));
            // Toggles on each successful read only, so the indicator stops blinking when reads
            // start failing.
            Blink = !Blink;
        }
        catch (Exception ex)
        {
            // A single bad read must not kill the refresh loop, but it must not be
            // invisible either. Surface it where a developer will actually look.
            Console.Error.WriteLine($"Sensor read failed: {ex}");
        }
        finally
        {
            _reading = false;
        }
    }

    void ApplySensors(IReadOnlyList<SensorGroup> groups)
    {
        foreach (var group in groups)
        {
            // Network groups are left out of the component list but still reach UpdateTiles, which
            // reads the full list.
            if (group.Kind == HardwareKind.Network) continue;
            if (!_groups.TryGetValue(group.Id, out var vm))
            {
                vm = new SensorGroupViewModel(group);
                _groups[group.Id] = vm;
                // Keep a stable order by sort key.
                var insertAt = 0;
                while (insertAt < Components.Count && Components[insertAt].SortKey <= vm.SortKey) insertAt++;
                Components.Insert(insertAt, vm);
            }
            // A new group is created from its first reading and then updated with that same
            // reading, like groups that already exist.
            vm.Apply(group);
        }
        UpdateTiles(groups);
    }

    void UpdateTiles(IReadOnlyList<SensorGroup> groups)
    {
        CpuTile.SetChip(SensorRules.MainCpu(groups), HardwareKind.Cpu, SensorRules.CpuTempNames, SensorRules.CpuLoadNames);
        GpuTile.SetChip(SensorRules.MainGpu(groups), HardwareKind.Gpu, SensorRules.GpuTempNames, SensorRules.GpuLoadNames);
        // Until the specs load, the total passed to the memory tile is zero.
        MemoryTile.SetMemory(groups.FirstOrDefault(g => g.Kind == HardwareKind.Memory),
            _specs?.Memory.TotalBytes ?? 0);
        NetworkTile.SetNetwork(groups.Where(g => g.Kind == HardwareKind.Network));
    }

    // ------------------------------------------------------------------

    async Task LoadBannersAsync()
    {
        _banners = await _bannerService.LoadAsync();
        if (_banners.Count == 0) return;
        Banner = _banners[0];
        // Rotation starts only when there is more than one banner; a single banner stays fixed.
        if (_banners.Count > 1) _bannerTimer.Start();
    }

    void RotateBanner()
    {
        if (_banners.Count == 0) return;
        // The index wraps with modulo, so after the first banner the next tick shows index 1 and
        // the last banner leads back to index 0.
        _bannerIndex = (_bannerIndex + 1) % _banners.Count;
        Banner = _banners[_bannerIndex];
    }

    public void Dispose()
    {
        // The timers stop first, so no later tick tries to read from the provider after it is
        // disposed.
        _sensorTimer.Stop();
        _bannerTimer.Stop();
        Stress.Dispose();
        _provider.Dispose();
    }
}
