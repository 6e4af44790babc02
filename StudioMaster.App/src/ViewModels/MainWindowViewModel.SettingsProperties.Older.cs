/*
 * Holds every user-adjustable mastering and export setting as a bindable property on one view
 * model, covering stereo, saturation, pre-clipper, limiter, export format, codec preview,
 * monitoring, tags and extra exports. The CommunityToolkit source generator supplies the property
 * bodies, so a write raises change notifications for bound views only when the value actually
 * differs. There are no methods or ordering rules here: each property is independent state that
 * any reader or binding can read or set at any time.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Audio;
using StudioMaster.Core.Analysis;
using StudioMaster.Core.Export;
using StudioMaster.Core.Models;
using StudioMaster.NativeInterop;
using StudioMaster.App.Views;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Properties without an initializer start at their type default, 0.0 for the doubles and false
    /// for the flags, so saturation, pre-clipper and limiter begin disabled. The class must stay
    /// partial because the generated implementations are emitted into another part of it.
    /// </summary>
    [ObservableProperty] public partial double MonoMakerHz { get; set; }
    [ObservableProperty] public partial double StereoWidth { get; set; }
    [ObservableProperty] public partial bool SaturationEnabled { get; set; }
    [ObservableProperty] public partial SaturationMode SaturationMode { get; set; }
    [ObservableProperty] public partial double SaturationDriveDb { get; set; }
    [ObservableProperty] public partial double SaturationMix { get; set; }
    [ObservableProperty] public partial bool PreClipperEnabled { get; set; }
    [ObservableProperty] public partial double PreClipperThresholdDb { get; set; }
    [ObservableProperty] public partial double PreClipperKneeDb { get; set; }
    [ObservableProperty] public partial double PreClipperMix { get; set; }
    [ObservableProperty] public partial bool LimiterEnabled { get; set; }
    /// <summary>
    /// The loudness lock starts enabled, with a target of -14.0 paired with it in the next
    /// property.
    /// </summary>
    [ObservableProperty] public partial bool UseTargetLufsLock { get; set; } = true;
    [ObservableProperty] public partial double LimiterTargetLufs { get; set; } = -14.0;
    [ObservableProperty] public partial double LimiterCeilingDbtp { get; set; }
    [ObservableProperty] public partial double LimiterDriveDb { get; set; }
    [ObservableProperty] public partial double LimiterReleaseMs { get; set; }
    [ObservableProperty] public partial double LimiterLookaheadMs { get; set; } = 5.0;
    /// <summary>
    /// Because the type is uint, a negative factor cannot be stored; it starts at 4.
    /// </summary>
    [ObservableProperty] public partial uint LimiterOversampling { get; set; } = 4;
    [ObservableProperty] public partial LimiterStyle LimiterStyle { get; set; } = LimiterStyle.Modern;
    [ObservableProperty] public partial double LimiterStereoLink { get; set; } = 100.0;
    /// <summary>
    /// The sample rate is kept as text rather than a number, starting as "Auto", so whatever
    /// consumes it must interpret the string.
    /// </summary>
    [ObservableProperty] public partial string SelectedSampleRateOption { get; set; } = "Auto";
    [ObservableProperty] public partial BitDepth ExportBitDepth { get; set; } = BitDepth.Bits24;
    [ObservableProperty] public partial DitherMode DitherMode { get; set; } = DitherMode.Tpdf;
    [ObservableProperty] public partial ExportFormat ExportFormat { get; set; } = ExportFormat.Wav;
    [ObservableProperty] public partial CodecSimulationMode CodecSimulation { get; set; } = CodecSimulationMode.Off;
    [ObservableProperty] public partial bool CodecDeltaOnly { get; set; }
    [ObservableProperty] public partial MonitorMode MonitorMode { get; set; } = MonitorMode.Stereo;
    /// <summary>
    /// The tag strings are initialized so bindings never receive null from the start.
    /// </summary>
    [ObservableProperty] public partial string MetaTitle { get; set; } = "";
    [ObservableProperty] public partial string MetaArtist { get; set; } = "";
    [ObservableProperty] public partial string MetaAlbum { get; set; } = "";
    [ObservableProperty] public partial string MetaYear { get; set; } = "";
    [ObservableProperty] public partial string MetaIsrc { get; set; } = "";
    /// <summary>
    /// Both extra exports stay off until the user enables them.
    /// </summary>
    [ObservableProperty] public partial bool AlsoExportPromoMp3 { get; set; }
    [ObservableProperty] public partial bool AlsoExportQcReport { get; set; }
}
