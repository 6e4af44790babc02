namespace StudioMaster.App.GuidedTours;

/// <summary>
/// Definizione di un singolo step di un guided tour.
/// </summary>
public sealed record GuidedTourStep(
    string TargetName,
    string Title,
    string Description,
    string ProTip,
    bool? SplitMode = null,
    int? RackTabIndex = null);
