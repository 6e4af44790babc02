/*
 * Holds four per-stem gain values and an enable flag that mirror a StemRebalanceConfig, and calls
 * the supplied callback whenever the user changes one of them. The _suppress flag is set around
 * bulk updates and the automatic enable step, so the generated change hooks neither notify nor
 * auto-enable during them. Reset then notifies once at the end, while LoadFrom never does. It also
 * counts the ONNX packs the model manager reports as usable, and can install a local file as a
 * pack.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Models;

namespace StudioMaster.App.ViewModels;

/// <summary>
/// Bridges the mixer UI and StemRebalanceConfig.
/// </summary>
public sealed partial class StemRebalanceViewModel : ObservableObject
{
    private readonly Action _onChanged;
    private readonly StemModelManager _modelManager;
    /// <summary>
    /// While true, the property hooks neither call _onChanged nor auto-enable.
    /// </summary>
    private bool _suppress;

    [ObservableProperty]
    private bool _enabled;

    [ObservableProperty]
    private double _vocalsDb;

    [ObservableProperty]
    private double _drumsDb;

    [ObservableProperty]
    private double _bassDb;

    [ObservableProperty]
    private double _otherDb;

    [ObservableProperty]
    private int _installedOnnxPackCount;

    public StemRebalanceViewModel(Action onChanged, StemModelManager? modelManager = null)
    {
        _onChanged = onChanged;
        // Without an injected manager a default one is created, and the installed pack count is
        // taken immediately.
        _modelManager = modelManager ?? new StemModelManager();
        RefreshOnnxStatus();
    }

    /// <summary>Moving any stem off 0 dB implicitly turns the effect on.</summary>
    private void AutoEnableOnNonZero(double value)
    {
        if (_suppress)
            return;
        // With a 0.05 dB threshold, moving VocalsDb to 0.03 leaves the effect off, while 0.1 turns
        // it on.
        if (!Enabled && Math.Abs(value) > 0.05)
        {
            // Enabled is set under suppression so OnEnabledChanged stays silent, and the calling
            // slider hook then raises the single notification.
            _suppress = true;
            Enabled = true;
            _suppress = false;
        }
    }

    public void RefreshOnnxStatus()
    {
        var states = _modelManager.InspectCatalog();
        // Only packs whose status is InstalledUsable are counted.
        InstalledOnnxPackCount = states.Count(s => s.Status == StemModelPackStatus.InstalledUsable);
    }

    /// <summary>
    /// Installs user-supplied ONNX weights from a local file and refreshes the
    /// installed pack count.
    /// </summary>
    public InstalledStemModelState ImportCustomOnnxPack(string sourceFilePath)
    {
        string fileName = Path.GetFileName(sourceFilePath);
        // If the file name matches a catalog pack's FileName, reuse that pack's
        // metadata; otherwise describe it as a user-imported pack.
        StemModelPack? existing = StemModelManager.OfficialCatalog.FirstOrDefault(
            p => string.Equals(p.FileName, fileName, StringComparison.OrdinalIgnoreCase));
        // Size is whole megabytes rounded down with a floor of 1: a 500 KB file gives 0 and then
        // 1, and a 5.5 MB file gives 5.
        var pack = existing ?? new StemModelPack(
            Id: Path.GetFileNameWithoutExtension(fileName),
            DisplayName: fileName,
            FileName: fileName,
            ApproximateSizeMb: Math.Max(1L, new FileInfo(sourceFilePath).Length / (1024 * 1024)),
            DownloadUrl: string.Empty,
            Sha256: string.Empty,
            Description: "User-imported ONNX model");

        var state = _modelManager.InstallFromLocalFile(pack, sourceFilePath);
        // The count is refreshed so the UI reflects the newly installed pack.
        RefreshOnnxStatus();
        return state;
    }

    [RelayCommand]
    private void Reset()
    {
        // Suppression keeps zeroing the sliders from notifying several times, and a single
        // callback follows.
        _suppress = true;
        Enabled = false;
        VocalsDb = 0;
        DrumsDb = 0;
        BassDb = 0;
        OtherDb = 0;
        _suppress = false;
        _onChanged();
    }

    /// <summary>
    /// Restores these sliders from a stored <see cref="StemRebalanceConfig"/>
    /// without raising the change callback.
    /// </summary>
    public void LoadFrom(StemRebalanceConfig? cfg)
    {
        // A null config is treated as a default instance.
        cfg ??= new StemRebalanceConfig();
        _suppress = true;
        Enabled = cfg.Enabled;
        VocalsDb = cfg.VocalsDb;
        DrumsDb = cfg.DrumsDb;
        BassDb = cfg.BassDb;
        OtherDb = cfg.OtherDb;
        _suppress = false;
        // Intentionally no _onChanged() here.
    }

    /// <summary>
    /// Builds a new config from the current values on each call.
    /// </summary>
    public StemRebalanceConfig ToConfig() => new()
    {
        Enabled = Enabled,
        VocalsDb = VocalsDb,
        DrumsDb = DrumsDb,
        BassDb = BassDb,
        OtherDb = OtherDb
    };

    partial void OnEnabledChanged(bool value)
    {
        if (!_suppress)
            _onChanged();
    }

    /// <summary>
    /// Auto-enable runs before the notification check, and the drums, bass and other hooks below
    /// repeat the same pattern.
    /// </summary>
    partial void OnVocalsDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
            _onChanged();
    }

    partial void OnDrumsDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
            _onChanged();
    }

    partial void OnBassDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
            _onChanged();
    }

    partial void OnOtherDbChanged(double value)
    {
        AutoEnableOnNonZero(value);
        if (!_suppress)
            _onChanged();
    }
}
