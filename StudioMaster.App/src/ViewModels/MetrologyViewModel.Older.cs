/*
 * Keeps the before and after analysis reports, formats each into fixed display strings and derives
 * after-minus-before deltas once both exist. The QC list is rebuilt from the after report only, so
 * UpdateAfterMetrics must run before UpdateQcChecks has any effect. Live meter frames arrive
 * through ApplyLiveMeters and are eased back toward their floors by repeated DecayLiveMeters calls
 * between frames. The vectorscope uses one fixed array that the engine fills in place and that
 * this model publishes by reference.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Models;
using StudioMaster.Core.QualityControl;

namespace StudioMaster.App.ViewModels;

public sealed partial class MetrologyViewModel : ObservableObject
{
    private readonly ILocalizationService _localization;   // Stored for on-demand QC re-evaluation when target changes

    // аудитные жесткие референсы (до/после и дельты обработки)
    private AnalysisReport? _beforeReport;
    /// <summary>
    /// Shown code assigns these only through UpdateBeforeMetrics and UpdateAfterMetrics and never
    /// clears them, so deltas and QC keep using the last reports given.
    /// </summary>
    private AnalysisReport? _afterReport;

    public MetrologyViewModel(ILocalizationService localization)
    {
        _localization = localization;
    }

    // аудитные жесткие референсы (до/после и дельты обработки)
    public AnalysisReport? BeforeReport => _beforeReport;
    public AnalysisReport? AfterReport => _afterReport;

    public ObservableCollection<QcCheckViewModel> QcChecks { get; } = new();

    // live-расчеты метрик и vectorscope
    [ObservableProperty]
    private double _livePeakLeftDb = -60.0;

    [ObservableProperty]
    private double _livePeakRightDb = -60.0;

    [ObservableProperty]
    private double _liveCorrelation = 1.0;

    [ObservableProperty]
    private double _liveMomentaryLufs = -70.0;

    [ObservableProperty]
    private double _liveTruePeakDb = -120.0;

    [ObservableProperty]
    private double _liveCompGrDb;

    [ObservableProperty]
    private double _liveLimiterGrDb;

    [ObservableProperty]
    private float[]? _vectorscopeSamples;

    /// <summary>
    /// Fixed at 256 floats and never reallocated, so VectorscopeScratchBuffer and
    /// VectorscopeSamples always point at this same array.
    /// </summary>
    private readonly float[] _vectorscopeBuffer = new float[256];

    [ObservableProperty]
    private int _vectorscopePointCount;

    /// <summary>
    /// Because the array reference stays the same, setting VectorscopeSamples again raises no
    /// change notification; this counter is what tells the view that the contents changed.
    /// </summary>
    [ObservableProperty]
    private int _vectorscopeFrameTick;

    // Persisted loudness match delta from the last A/B comparison
    [ObservableProperty]
    private string _loudnessMatchText = "Match: 0.0 dB";

    // жесткие таблицы ДО (Source)
    [ObservableProperty]
    private string _beforeLufsText = "—";

    [ObservableProperty]
    private string _afterLufsText = "—";

    [ObservableProperty]
    private string _beforeTruePeakText = "—";

    [ObservableProperty]
    private string _afterTruePeakText = "—";

    [ObservableProperty]
    private string _beforeLraText = "—";

    [ObservableProperty]
    private string _afterLraText = "—";

    [ObservableProperty]
    private string _beforeCrestText = "—";

    [ObservableProperty]
    private string _afterCrestText = "—";

    [ObservableProperty]
    private string _beforeCorrText = "—";

    [ObservableProperty]
    private string _afterCorrText = "—";

    [ObservableProperty]
    private string _beforeClipText = "—";

    [ObservableProperty]
    private string _afterClipText = "—";

    [ObservableProperty]
    private string _deltaLufsText = "—";

    [ObservableProperty]
    private string _deltaTruePeakText = "—";

    [ObservableProperty]
    private string _deltaCrestText = "—";

    [ObservableProperty]
    private string _deltaCorrText = "—";

    /// <summary>
    /// The producer writes points into this array and then calls ApplyLiveMeters with how many are
    /// valid.
    /// </summary>
    public float[] VectorscopeScratchBuffer => _vectorscopeBuffer;

    // запись полотна ДО обработки
    public void UpdateBeforeMetrics(AnalysisReport report)
    {
        ArgumentNullException.ThrowIfNull(report);
        _beforeReport = report;

        BeforeLufsText = $"{report.IntegratedLufs:F1} LUFS";
        BeforeTruePeakText = $"{report.TruePeakDbtp:F2} dBTP";
        BeforeLraText = $"{report.LoudnessRangeLu:F1} LU";
        BeforeCrestText = $"{report.CrestFactorDb:F1} dB";
        // The three format sections cover positive, negative and zero, so 0.5 shows "+0.50", -0.25
        // shows "-0.25" and 0 shows "0.00".
        BeforeCorrText = $"{report.StereoCorrelation:+0.00;-0.00;0.00}";
        BeforeClipText = $"{report.ClippedSamples}";

        // Called from both update paths, so deltas appear whichever report arrives second.
        UpdateDeltaMetrics();
    }

    // запись полотна ПОСЛЕ обработки и расчет аудиторских разниц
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

        // With no match value, LoudnessMatchText keeps whatever the last comparison wrote.
        if (loudnessMatchDeltaDb is { } matchDelta)
        {
            LoudnessMatchText = $"A/B Match: {matchDelta:+0.0;-0.0;0.0} dB";
        }

        UpdateDeltaMetrics();
    }

    public void UpdateDeltaMetrics()
    {
        // Until both reports exist, all four delta strings read "—".
        if (_beforeReport == null || _afterReport == null)
        {
            DeltaLufsText = DeltaTruePeakText = DeltaCrestText = DeltaCorrText = "—";
            return;
        }

        // Deltas are after minus before, so positive means processing raised the value; before
        // -14.2 and after -9.8 LUFS give "+4.4 LU".
        var deltaLufs = _afterReport.IntegratedLufs - _beforeReport.IntegratedLufs;
        var deltaPeak = _afterReport.TruePeakDbtp - _beforeReport.TruePeakDbtp;
        var deltaCrest = _afterReport.CrestFactorDb - _beforeReport.CrestFactorDb;
        var deltaCorr = _afterReport.StereoCorrelation - _beforeReport.StereoCorrelation;

        DeltaLufsText = $"{deltaLufs:+0.0;-0.0;0.0} LU";
        DeltaTruePeakText = $"{deltaPeak:+0.00;-0.00;0.00} dB";
        DeltaCrestText = $"{deltaCrest:+0.0;-0.0;0.0} dB";
        DeltaCorrText = $"{deltaCorr:+0.00;-0.00;0.00}";
    }

    // переоценка таблицы технического контроля от локализации и параметров
    public void UpdateQcChecks(uint targetSampleRate, BitDepth exportBitDepth)
    {
        // Without an after report, the existing QC list is left untouched rather than emptied.
        if (_afterReport == null) return;

        var qcResult = QcEvaluator.Evaluate(_afterReport, targetSampleRate, exportBitDepth, _localization);
        // Rebuilt from scratch on each call, so repeated calls with new export settings replace
        // the rows instead of appending.
        QcChecks.Clear();
        foreach (var check in qcResult.Checks)
        {
            QcChecks.Add(new QcCheckViewModel(check));
        }
    }

    // почесовая трансляция метриков из аудио-движка в UI
    public void ApplyLiveMeters(LiveMeters m, int vectorscopePoints)
    {
        LivePeakLeftDb = m.PeakLeftDb;
        LivePeakRightDb = m.PeakRightDb;
        LiveMomentaryLufs = m.MomentaryLufs;
        LiveCompGrDb = m.CompGrDb;
        LiveLimiterGrDb = m.LimiterGrDb;
        LiveCorrelation = m.StereoCorrelation;
        LiveTruePeakDb = m.LiveTruePeakDb;
        // The count tells the view how many leading entries of the 256-float buffer are valid for
        // this frame.
        VectorscopePointCount = vectorscopePoints;
        if (vectorscopePoints > 0)
        {
            if (!ReferenceEquals(VectorscopeSamples, _vectorscopeBuffer))
            {
                // Property identity check: first arrival or buffer replacement after idle clear.
                VectorscopeSamples = _vectorscopeBuffer;
            }
            VectorscopeFrameTick++;   // always — scope consumers redraw on every new frame
        }
        else if (VectorscopeSamples != null)
        {
            // No scope points this frame — propagate explicit idle empty state.
            VectorscopeSamples = null;
        }
    }

    // gradual meter decay to ensure peak hold stays readable (graphically continuous motion)
    public void DecayLiveMeters()
    {
        // Peaks fall 2.5 dB per call down to the -60 floor; a -10 dB peak reaches it after 20
        // calls.
        LivePeakLeftDb = Math.Max(-60.0, LivePeakLeftDb - 2.5);
        LivePeakRightDb = Math.Max(-60.0, LivePeakRightDb - 2.5);
        // Gain reduction drops 0.4 dB per call toward 0, so 2.0 dB clears in 5 calls; correlation
        // and momentary LUFS are not decayed and keep their last values.
        LiveCompGrDb = Math.Max(0.0, LiveCompGrDb - 0.4);
        LiveLimiterGrDb = Math.Max(0.0, LiveLimiterGrDb - 0.4);
        LiveTruePeakDb = Math.Max(-120.0, LiveTruePeakDb - 3.0);
        // Only the count is zeroed; VectorscopeSamples stays set until the next ApplyLiveMeters
        // call with zero points clears it.
        if (VectorscopePointCount > 0) { VectorscopePointCount = 0; }
    }
}
