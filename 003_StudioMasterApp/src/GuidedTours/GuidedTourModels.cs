namespace StudioMaster.App.GuidedTours;

/// <summary>
/// Definisce la struttura di un singolo passo del tour guidato.
/// </summary>
public sealed record GuidedTourStep(
    string TargetName,
    string Title,
    string Description,
    string ProTip,
    bool? SplitMode = null,
    int? RackTabIndex = null
);

/// <summary>
/// Definisce l'intera scaletta di un tour guidato tematico.
/// </summary>
public sealed record GuidedTourDefinition(
    string Id,
    string Title,
    string Subtitle,
    string DurationTag,
    IReadOnlyList<GuidedTourStep> Steps
);
