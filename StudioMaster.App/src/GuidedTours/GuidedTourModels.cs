/*
 * Immutable records describe a guided tour: a definition carries an id, display texts and a list
 * of steps, and each step names a target element with its texts and optional split-view and
 * rack-tab settings. Each constructor sets every property in one tuple assignment, while init
 * setters still allow with-expressions.
 */
namespace StudioMaster.App.GuidedTours;

/// <summary>
/// Definisce la struttura di un singolo passo del tour guidato.
/// </summary>
public sealed record GuidedTourStep
{
    /// <summary>
    /// Parameter and property names differ: elementName fills TargetName and requiresSplitView
    /// fills SplitMode; omitted optional arguments leave those properties null.
    /// </summary>
    public GuidedTourStep(string elementName, string title, string description, string proTip, bool? requiresSplitView = null, int? rackTabIndex = null) =>
        (TargetName, Title, Description, ProTip, SplitMode, RackTabIndex) = (elementName, title, description, proTip, requiresSplitView, rackTabIndex);

    public string TargetName { get; init; }
    public string Title { get; init; }
    public string Description { get; init; }
    public string ProTip { get; init; }
    public bool? SplitMode { get; init; }
    public int? RackTabIndex { get; init; }
}

/// <summary>
/// Definisce l'intera scaletta di un tour guidato tematico.
/// </summary>
public sealed record GuidedTourDefinition
{
    /// <summary>
    /// The badgeText argument is stored in DurationTag, and steps is kept as passed, without a null
    /// check.
    /// </summary>
    public GuidedTourDefinition(string id, string title, string subtitle, string badgeText, IReadOnlyList<GuidedTourStep> steps) =>
        (Id, Title, Subtitle, DurationTag, Steps) = (id, title, subtitle, badgeText, steps);

    public string Id { get; init; }
    public string Title { get; init; }
    public string Subtitle { get; init; }
    public string DurationTag { get; init; }
    public IReadOnlyList<GuidedTourStep> Steps { get; init; }
}
