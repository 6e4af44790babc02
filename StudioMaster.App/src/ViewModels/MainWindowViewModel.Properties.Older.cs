/*
 * Declares the window's processing settings as fields that the CommunityToolkit source generator
 * turns into public properties, each named by dropping the underscore and capitalizing, so
 * _compRatio becomes CompRatio. The generated setters compare the new value with the stored one
 * using the default equality comparer, and raise PropertyChanging and PropertyChanged only when it
 * differs. With no initializers, the fields default to false, zero and the first SaturationMode
 * value.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject
{
    [ObservableProperty] private bool _eqAntiCramping;
    [ObservableProperty] private bool _eqLinearPhase;
    [ObservableProperty] private bool _soloSelectedBand;

    [ObservableProperty] private bool _compressorEnabled;
    [ObservableProperty] private double _compThresholdDb;
    [ObservableProperty] private double _compRatio;
    [ObservableProperty] private double _compAttackMs;
    [ObservableProperty] private double _compReleaseMs;
    [ObservableProperty] private double _compKneeDb;
    [ObservableProperty] private double _compSidechainHpfHz;
    [ObservableProperty] private double _compMakeupDb;
    [ObservableProperty] private double _compMix;
    [ObservableProperty] private bool _compAutoRelease;
    [ObservableProperty] private double _compDetectorRms;
    [ObservableProperty] private double _compStereoLink;

    [ObservableProperty] private bool _stereoEnabled;
    [ObservableProperty] private double _monoMakerHz;
    [ObservableProperty] private double _stereoWidth;

    [ObservableProperty] private double _unmaskAmount;
    [ObservableProperty] private double _deharshAmount;

    [ObservableProperty] private bool _saturationEnabled;
    [ObservableProperty] private StudioMaster.Core.Models.SaturationMode _saturationMode;
    [ObservableProperty] private double _saturationDriveDb;
    [ObservableProperty] private double _saturationMix;

    [ObservableProperty] private bool _preClipperEnabled;
    [ObservableProperty] private double _preClipperThresholdDb;
    [ObservableProperty] private double _preClipperKneeDb;
    [ObservableProperty] private double _preClipperMix;

    [ObservableProperty] private bool _limiterEnabled;
    [ObservableProperty] private bool _useTargetLufsLock;
    [ObservableProperty] private double _limiterTargetLufs;
    [ObservableProperty] private double _limiterCeilingDbtp;
    [ObservableProperty] private double _limiterDriveDb;
    [ObservableProperty] private double _limiterReleaseMs;
    [ObservableProperty] private double _limiterLookaheadMs;
}
