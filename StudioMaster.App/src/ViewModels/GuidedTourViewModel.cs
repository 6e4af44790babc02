/*
 * Runs a step-by-step guided tour. Start picks a tour from the catalog for the current language
 * and resets to step zero. NextStep and PreviousStep move the index, and every move goes through
 * ApplyCurrentStep, which switches views through the injected callback, copies the step texts into
 * bindable properties and raises TargetChanged so the view can reposition its popup. _activeTour
 * and _stepIndex are the shared state; a null _activeTour means no tour is running, and the step
 * commands then do nothing. Finishing the last step records the tour id in the preferences and
 * flags its menu entry, while Start and Close set the welcome flag the first time.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.App.GuidedTours;
using StudioMaster.App.Localization;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Projects;

namespace StudioMaster.App.ViewModels;

public sealed partial class GuidedTourViewModel : ObservableObject
{
    private readonly IUserPreferencesRepository _prefsRepo;
    private readonly UserPreferences _prefs;
    private readonly Action<bool?, int?> _navigateView;
    private readonly Action<string> _setStatus;

    private GuidedTourDefinition? _activeTour;
    private int _stepIndex;

    public GuidedTourViewModel(
        IUserPreferencesRepository prefsRepo,
        Action<bool?, int?> navigateView,
        Action<string> setStatus)
    {
        _prefsRepo = prefsRepo;
        _navigateView = navigateView;
        _setStatus = setStatus;
        // Preferences are loaded once, and this same instance is changed and saved afterwards;
        // this class never reloads them.
        _prefs = _prefsRepo.Load();

        // Fills the menu right away; RefreshCatalog can be called again after a language change to
        // rebuild it.
        RefreshCatalog();
    }

    // Catalogue
    public ObservableCollection<TourMenuItemViewModel> MenuItems { get; } = new();

    // Propriétés bindables pour l'UI
    [ObservableProperty] private bool _isActive;
    [ObservableProperty] private string _tourTitle = string.Empty;
    [ObservableProperty] private string _stepTitle = string.Empty;
    [ObservableProperty] private string _stepDescription = string.Empty;
    [ObservableProperty] private string _stepProTip = string.Empty;
    [ObservableProperty] private string _stepBadge = string.Empty;
    [ObservableProperty] private string _targetName = string.Empty;
    [ObservableProperty] private bool _canGoPrevious;
    [ObservableProperty] private string _nextButtonText = "Suivant →";

    // Événement déclenché pour forcer une remesure du layout de la cible
    public event EventHandler? TargetChanged;

    public void RefreshCatalog()
    {
        // Falls back to "fr" when no localization proxy is available.
        var lang = LocalizationProxy.Current?.Service.CurrentLanguage ?? "fr";
        // The menu is rebuilt from scratch, so each completion flag is read again from the saved
        // CompletedTours list, comparing ids while ignoring case.
        MenuItems.Clear();
        var catalog = GuidedTourCatalog.GetCatalog(lang);
        foreach (var tour in catalog)
        {
            bool isCompleted = _prefs.CompletedTours.Contains(tour.Id, StringComparer.OrdinalIgnoreCase);
            MenuItems.Add(new TourMenuItemViewModel(tour, isCompleted));
        }

        // If tour is active and language changed, refresh the current step
        if (IsActive && _activeTour != null)
        {
            // Fetches the running tour again by id in the new language and keeps the old
            // definition if none is found; _stepIndex is left as it was, so the same step is shown
            // again in the new language.
            _activeTour = GuidedTourCatalog.GetById(_activeTour.Id, lang) ?? _activeTour;
            ApplyCurrentStep();
        }
    }

    public bool ShouldShowWelcomeTour => !_prefs.HasSeenWelcomeTour;

    [RelayCommand]
    public void Start(string tourId)
    {
        var lang = LocalizationProxy.Current?.Service.CurrentLanguage ?? "fr";
        var catalog = GuidedTourCatalog.GetCatalog(lang);
        // A null id falls back to quickstart, and when GetById returns null the first catalog
        // entry is used.
        var tour = GuidedTourCatalog.GetById(tourId ?? "quickstart", lang) ?? catalog[0];
        _activeTour = tour;
        _stepIndex = 0;
        // Each tour starts from the console on the first rack tab, whatever the last one left.
        _navigateView(false, 0);

        // Marquer la première ouverture du guide
        if (!_prefs.HasSeenWelcomeTour)
        {
            _prefs.HasSeenWelcomeTour = true;
            _prefsRepo.Save(_prefs);
        }

        IsActive = true;
        ApplyCurrentStep();
    }

    [RelayCommand]
    public void NextStep()
    {
        if (_activeTour == null) return;

        // Example with 4 steps: index 2 advances to 3; at index 3 the test 4 < 4 fails, so the
        // tour is marked completed and then closed.
        if (_stepIndex + 1 < _activeTour.Steps.Count)
        {
            _stepIndex++;
            ApplyCurrentStep();
        }
        else
        {
            MarkCompleted(_activeTour.Id);
            Close();
        }
    }

    [RelayCommand]
    public void PreviousStep()
    {
        // Does nothing on the first step, which is the same rule that sets CanGoPrevious.
        if (_activeTour == null || _stepIndex <= 0) return;
        _stepIndex--;
        ApplyCurrentStep();
    }

    [RelayCommand]
    public void Close()
    {
        // _stepIndex is not reset here; Start sets it back to 0 before the next tour.
        IsActive = false;
        _activeTour = null;

        // Toujours marquer le message d'accueil comme vu si l'utilisateur l'a fermé
        if (!_prefs.HasSeenWelcomeTour)
        {
            _prefs.HasSeenWelcomeTour = true;
            _prefsRepo.Save(_prefs);
        }

        TargetChanged?.Invoke(this, EventArgs.Empty);
    }

    private void ApplyCurrentStep()
    {
        // These guards keep an out-of-range index from throwing, for example when a language
        // refresh brings a definition with fewer steps.
        if (_activeTour == null || _stepIndex < 0 || _stepIndex >= _activeTour.Steps.Count) return;

        var step = _activeTour.Steps[_stepIndex];

        // 1. Naviguer les vues principales et modes de rack
        _navigateView(step.SplitMode, step.RackTabIndex);

        // 2. Mettre à jour les textes
        TourTitle = _activeTour.Title;
        StepTitle = step.Title;
        StepDescription = step.Description;
        StepProTip = step.ProTip;
        // The badge is 1-based: index 0 of 5 steps reads as step 1 of 5. The French literal is
        // used only when no localization proxy exists.
        StepBadge = LocalizationProxy.Current?.Format("Tour.StepFormat", _stepIndex + 1, _activeTour.Steps.Count) ?? $"ÉTAPE {_stepIndex + 1} / {_activeTour.Steps.Count}";
        TargetName = step.TargetName;
        CanGoPrevious = _stepIndex > 0;

        // On the last step the button shows the finish label, because NextStep completes the tour
        // from that index.
        NextButtonText = _stepIndex + 1 == _activeTour.Steps.Count
            ? (LocalizationProxy.Current?["Tour.Finish"] ?? "Terminer ✓")
            : (LocalizationProxy.Current?["Tour.Next"] ?? "Suivant →");

        // 3. Notifier la vue de remesurer et de déplacer le popup
        TargetChanged?.Invoke(this, EventArgs.Empty);
    }

    private void MarkCompleted(string tourId)
    {
        // The save happens only for a new id, so finishing the same tour twice writes nothing.
        if (!_prefs.CompletedTours.Contains(tourId, StringComparer.OrdinalIgnoreCase))
        {
            _prefs.CompletedTours.Add(tourId);
            _prefsRepo.Save(_prefs);
        }

        // Mettre à jour le badge dans le menu catalogue
        var menu = MenuItems.FirstOrDefault(t => string.Equals(t.Id, tourId, StringComparison.OrdinalIgnoreCase));
        if (menu != null)
        {
            menu.IsCompleted = true;
        }

        // NextStep calls MarkCompleted before Close, so _activeTour is still set and its title is
        // used; the id is only a fallback.
        var tourTitle = _activeTour?.Title ?? tourId;
        var statusMsg = LocalizationProxy.Current?.Format("Status.TourFinished", tourTitle) ?? "Guide terminé : " + tourTitle;
        _setStatus(statusMsg);
    }
}
