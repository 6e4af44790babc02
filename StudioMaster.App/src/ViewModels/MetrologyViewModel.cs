/*
 * Formats before and after analysis reports into readout strings and a delta row, turns the after
 * report into quality-check rows, and mirrors polled live meter snapshots. Each Update method
 * stores its report first, then reformats its side and recomputes the deltas, so either side can
 * arrive first. ApplyLiveMeters and DecayLiveMeters share the live properties: polling pushes
 * values in, and decay walks them down to the floors that IsIdle tests. The vectorscope buffer is
 * owned here and is filled in place by whoever receives VectorscopeScratchBuffer.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.QualityControl;

namespace StudioMaster.App.ViewModels;

/// <summary>Metrology tab: QC list, star, LED meters and before/after reports.</summary>
public sealed partial class MetrologyViewModel : ObservableObject
{
    /// <summary>
    /// Only used to pass to QcEvaluator, so check labels follow the current language.
    /// </summary>
    private readonly ILocalizationService _localization;
    /// <summary>
    /// Kept so RefreshFormattedMetrics and UpdateDeltaMetrics can reformat without new analysis;
    /// null until UpdateBeforeMetrics runs.
    /// </summary>
    private AnalysisReport? _beforeReport;
    private AnalysisReport? _afterReport;

    public ObservableCollection<QcCheckViewModel> QcChecks { get; } = new();

    [ObservableProperty]
    private double _livePeakLeftDb = -60.0;

    [ObservableProperty]
    private double _livePeakRightDb = -60.0;

    [ObservableProperty]
    private double _liveCorrelation = 1.0;

    [ObservableProperty]
    private double _liveMomentaryLufs = -70.0;

    [ObservableProperty]
    private double _liveCompGrDb;

    [ObservableProperty]
    private double _liveLimiterGrDb;

    [ObservableProperty]
    private double _liveTruePeakDb = -120.0;

    /// <summary>
    /// Either null or the same _vectorscopeBuffer instance; it is set to null when a snapshot
    /// carries no points.
    /// </summary>
    [ObservableProperty]
    private float[]? _vectorscopeSamples;

    [ObservableProperty]
    private int _vectorscopePointCount;

    /// <summary>
    /// Incremented once per snapshot with points; since the array reference rarely changes, this is
    /// the only notification that new data is in the buffer.
    /// </summary>
    [ObservableProperty]
    private int _vectorscopeFrameTick;

    /// <summary>
    /// Fixed at 256 floats and never reallocated, so VectorscopeSamples keeps one stable reference.
    /// </summary>
    private readonly float[] _vectorscopeBuffer = new float[256];

    [ObservableProperty]
    private string _loudnessMatchText = "A/B Match: 0.0 dB";

    [ObservableProperty]
    private string _beforeLufsText = "-";

    [ObservableProperty]
    private string _afterLufsText = "-";

    [ObservableProperty]
    private string _beforeTruePeakText = "-";

    [ObservableProperty]
    private string _afterTruePeakText = "-";

    [ObservableProperty]
    private string _beforeLraText = "-";

    [ObservableProperty]
    private string _afterLraText = "-";

    [ObservableProperty]
    private string _beforeCrestText = "-";

    [ObservableProperty]
    private string _afterCrestText = "-";

    [ObservableProperty]
    private string _beforeCorrText = "-";

    [ObservableProperty]
    private string _afterCorrText = "-";

    [ObservableProperty]
    private string _beforeClipText = "-";

    [ObservableProperty]
    private string _afterClipText = "-";

    [ObservableProperty]
    private string _deltaLufsText = "-";

    [ObservableProperty]
    private string _deltaTruePeakText = "-";

    [ObservableProperty]
    private string _deltaCrestText = "-";

    [ObservableProperty]
    private string _deltaCorrText = "-";

    public MetrologyViewModel(ILocalizationService localization)
    {
        _localization = localization;
    }

    /// <summary>Last analysis for the original (before) file.</summary>
    public AnalysisReport? BeforeReport => _beforeReport;

    /// <summary>Last analysis for the processed (after) file.</summary>
    public AnalysisReport? AfterReport => _afterReport;

    /// <summary>Scratch buffer for vectorscope XY; reused each playback poll (allocation-free hot path).</summary>
    public float[] VectorscopeScratchBuffer => _vectorscopeBuffer;

    /// <summary>
    /// The thresholds sit just inside the floors that DecayLiveMeters clamps to (-60, 0, -70), so
    /// fully decayed meters count as idle. True peak and correlation are not tested.
    /// </summary>
    public bool IsIdle =>
        LivePeakLeftDb <= -59.9 &&
        LivePeakRightDb <= -59.9 &&
        LiveCompGrDb <= 0.01 &&
        LiveLimiterGrDb <= 0.01 &&
        LiveMomentaryLufs <= -69.9 &&
        VectorscopePointCount == 0;

    /// <summary>Updates LUFS readouts after the display format changes without rerunning the analyzer.</summary>
    public void RefreshFormattedMetrics()
    {
        // Reapplying a stored report also recomputes the deltas. UpdateAfterMetrics is called
        // without a match delta, so LoudnessMatchText keeps its last value.
        if (_beforeReport is not null)
        {
            UpdateBeforeMetrics(_beforeReport);
        }

        if (_afterReport is not null)
        {
            UpdateAfterMetrics(_afterReport);
        }

        // The values are unchanged; raising PropertyChanged makes the bindings read and reformat
        // them.
        OnPropertyChanged(nameof(LiveMomentaryLufs));
        OnPropertyChanged(nameof(LiveCompGrDb));
        OnPropertyChanged(nameof(LiveLimiterGrDb));
        OnPropertyChanged(nameof(LiveCorrelation));
    }

    /// <summary>Applies the analysis of the original file (the before side).</summary>
    public void UpdateBeforeMetrics(AnalysisReport report)
    {
        // The report is stored before formatting, so UpdateDeltaMetrics sees it as the current
        // before side.
        ArgumentNullException.ThrowIfNull(report);
        _beforeReport = report;

        BeforeLufsText = $"{report.IntegratedLufs:F1} LUFS";
        BeforeTruePeakText = $"{report.TruePeakDbtp:F2} dBTP";
        BeforeLraText = $"{report.LoudnessRangeLu:F1} LU";
        BeforeCrestText = $"{report.CrestFactorDb:F1} dB";
        // The three-section format gives an explicit sign and a bare zero, for example 0.5 gives
        // "+0.50", -0.3 gives "-0.30" and 0 gives "0.00".
        BeforeCorrText = $"{report.StereoCorrelation:+0.00;-0.00;0.00}";
        BeforeClipText = $"{report.ClippedSamples}";

        UpdateDeltaMetrics();
    }

    /// <summary>Applies the analysis of the processed file (the after side); optionally shows the loudness-match gain applied.</summary>
    public void UpdateAfterMetrics(AnalysisReport report, double? loudnessMatchDeltaDb = null)
    {
        ArgumentNullException.ThrowIfNull(report);
        _afterReport = report;

        AfterLufsText = $"{report.IntegratedLufs:F1} LUFS";
        AfterTruePeakText = $"{report.TruePeakDbtp:F2} dBTP";
        AfterLraText = $"{report.LoudnessRangeLu:F1} LU";
        AfterCrestText = $"{report.CrestFactorDb:F1} dB";
        AfterCorrText = $"{report.StereoCorrelation:+0.00;-0.00;0.00}";
        AfterClipText = $"{report.ClippedSamples}";

        // When no delta is passed, the previous match text stays as it is rather than being reset.
        if (loudnessMatchDeltaDb is not null)
        {
            LoudnessMatchText = $"A/B Match: {loudnessMatchDeltaDb:+0.0;-0.0;0.0} dB";
        }

        UpdateDeltaMetrics();
    }

    /// <summary>Recomputes the delta row (after − before); clears it when either side is missing.</summary>
    public void UpdateDeltaMetrics()
    {
        // If either report is missing, all four deltas are shown as "-". Loudness range and clip
        // counts never get a delta.
        if (_beforeReport is null || _afterReport is null)
        {
            DeltaLufsText = DeltaTruePeakText = DeltaCrestText = DeltaCorrText = "-";
            return;
        }

        // Each delta is after minus before. For example, before -14.2 LUFS and after -9.0 LUFS
        // gives 5.2, shown as "+5.2 LU".
        var lufs = _afterReport.IntegratedLufs - _beforeReport.IntegratedLufs;
        var truePeak = _afterReport.TruePeakDbtp - _beforeReport.TruePeakDbtp;
        var crest = _afterReport.CrestFactorDb - _beforeReport.CrestFactorDb;
        var corr = _afterReport.StereoCorrelation - _beforeReport.StereoCorrelation;

        DeltaLufsText = $"{lufs:+0.0;-0.0;0.0} LU";
        DeltaTruePeakText = $"{truePeak:+0.00;-0.00;0.00} dB";
        DeltaCrestText = $"{crest:+0.0;-0.0;0.0} dB";
        DeltaCorrText = $"{corr:+0.00;-0.00;0.00}";
    }


    /// <summary>Rebuilds the QC checklist rows from the current after analysis + export settings.</summary>
    public void UpdateQcChecks(uint targetSampleRate, BitDepth exportBitDepth)
    {
        // Without an after report, the existing rows are left untouched.
        if (_afterReport is null)
        {
            return;
        }

        var result = QcEvaluator.Evaluate(_afterReport, targetSampleRate, exportBitDepth, _localization);
        // The rows are replaced, not merged, so the list holds only the latest evaluation.
        QcChecks.Clear();
        foreach (var item in result.Checks)
        {
            QcChecks.Add(new QcCheckViewModel(item));
        }
    }

    /// <summary>Applies one polled live meter snapshot to the metrology state.</summary>
    public void ApplyLiveMeters(LiveMeters m, int vectorscopePoints)
    {
        LivePeakLeftDb = m.PeakLeftDb;
        LivePeakRightDb = m.PeakRightDb;
        LiveMomentaryLufs = m.MomentaryLufs;
        LiveCompGrDb = m.CompGrDb;
        LiveLimiterGrDb = m.LimiterGrDb;
        LiveCorrelation = m.StereoCorrelation;
        LiveTruePeakDb = m.LiveTruePeakDb;

        // The count is set even when it is zero, which is one of the conditions IsIdle checks.
        VectorscopePointCount = vectorscopePoints;

        if (vectorscopePoints > 0)
        {
            // same reference as before → no change notification; the tick tells the
            // control to redraw over the data the backend just refilled in place.
            if (!ReferenceEquals(VectorscopeSamples, _vectorscopeBuffer))
            {
                // This is assigned only once per switch from null, because the same array is
                // reused each time.
                VectorscopeSamples = _vectorscopeBuffer;
            }

            VectorscopeFrameTick++;
        }
        else if (VectorscopeSamples is not null)
        {
            VectorscopeSamples = null;
        }
    }

    /// <summary>Decays the meter visuals toward their rest state when no playback is active.</summary>
    public void DecayLiveMeters()
    {
        // Each call lowers a peak by 2.5 dB down to -60. A peak at -10 reaches the floor after 20
        // calls.
        LivePeakLeftDb = Math.Max(-60.0, LivePeakLeftDb - 2.5);
        LivePeakRightDb = Math.Max(-60.0, LivePeakRightDb - 2.5);
        LiveCompGrDb = Math.Max(0.0, LiveCompGrDb - 0.4);
        LiveLimiterGrDb = Math.Max(0.0, LiveLimiterGrDb - 0.4);
        // True peak falls faster but to a deeper floor, so from 0 dBTP it takes 40 calls to reach
        // -120.
        LiveTruePeakDb = Math.Max(-120.0, LiveTruePeakDb - 3.0);

        // This guard keeps a reading already below -70 from being raised to -70 by the Math.Max
        // clamp.
        if (LiveMomentaryLufs > -70.0)
        {
            LiveMomentaryLufs = Math.Max(-70.0, LiveMomentaryLufs - 4.0);
        }

        if (VectorscopePointCount > 0)
        {
            // Only the point count is cleared. VectorscopeSamples keeps its reference until the
            // next ApplyLiveMeters call with zero points.
            VectorscopePointCount = 0;
        }
    }
}
