/*
 * One entry of the guided-tour menu: the tour's id, title and subtitle, and a badge that shows the
 * duration tag until the tour is completed, then a check mark.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using StudioMaster.App.GuidedTours;

namespace StudioMaster.App.ViewModels;

public sealed partial class TourMenuItemViewModel : ObservableObject
{
    private readonly string _durationTag;

    public TourMenuItemViewModel(GuidedTourDefinition tour, bool isCompleted)
    {
        Id = tour.Id;
        Title = tour.Title;
        Description = tour.Subtitle;
        _durationTag = tour.DurationTag;
        _isCompleted = isCompleted;
    }

    public string Id { get; }
    public string Title { get; }
    public string Description { get; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Badge))]
    private bool _isCompleted;

    public string Badge => IsCompleted ? "✓" : _durationTag;
}
