/*
 * Backs the release history modal. It holds a version badge, an observable list of release entries
 * rebuilt from the catalog for a language code, and an open flag that the generated Open and Close
 * commands toggle. Opening always reloads the list in the service's current language before the
 * flag is set.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;
using StudioMaster.Core.ReleaseNotes;

namespace StudioMaster.App.ViewModels;

/// <summary>
/// ViewModel per il modal "What's New": elenca lo storico delle release
/// e permette di aprirlo/chiuderlo dal MainWindow.
/// </summary>
public sealed partial class WhatsNewViewModel : ObservableObject
{
    private readonly ILocalizationService _localization;

    [ObservableProperty]
    private bool _isOpen;

    public WhatsNewViewModel(ILocalizationService localization)
    {
        _localization = localization;
        // Fixed at construction: the letter "v" followed by the app version.
        CurrentVersionBadge = $"v{BuildMetadata.AppVersion}";

        Releases = new ObservableCollection<ReleaseNoteEntry>();
        RefreshLocalization(_localization.CurrentLanguage);
    }

    public string CurrentVersionBadge { get; }
    public ObservableCollection<ReleaseNoteEntry> Releases { get; }

    /// <summary>
    /// Ricostruisce l'elenco delle release nella lingua corrente.
    /// Invocato al cambio lingua runtime.
    /// </summary>
    public void RefreshLocalization(string languageCode)
    {
        // Clearing first stops entries from piling up when this runs again, which happens on every
        // open and on every language change.
        Releases.Clear();
        foreach (var entry in ReleaseNotesCatalog.GetForLanguage(languageCode))
            Releases.Add(entry);
    }

    [RelayCommand]
    private void Open()
    {
        // Se ha aperto il modal, ricarica le stringhe nella lingua corrente.
        RefreshLocalization(_localization.CurrentLanguage);
        IsOpen = true;
    }

    [RelayCommand]
    private void Close()
    {
        IsOpen = false;
    }
}
