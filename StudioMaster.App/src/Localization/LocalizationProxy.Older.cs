/*
 * Serves the active language's strings through an indexer for XAML bindings. It turns the
 * localization service's LanguageChanged event into property-change notifications, so those
 * bindings read their strings again.
 */
using System.ComponentModel;
using StudioMaster.Core.Localization;

namespace StudioMaster.App.Localization;

/// <summary>
/// Proxy centralizzato per le stringhe localizzate, che notifica il cambio di lingua
/// all'intera applicazione tramite il data binding indicizzato di Avalonia (es. {Binding [Chiave], Source={x:Static loc:LocalizationProxy.Current}}).
/// </summary>
public sealed class LocalizationProxy : INotifyPropertyChanged
{
    private readonly ILocalizationService _service;

    public static LocalizationProxy Current { get; private set; } = null!;

    public LocalizationProxy(ILocalizationService service)
    {
        _service = service;
        // Current stays null until the first instance is built; building another instance replaces
        // it.
        Current = this;
        _service.LanguageChanged += OnLanguageChanged;
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    public ILocalizationService Service => _service;

    public string this[string key] => _service.GetString(key);

    public string Format(string key, params object[] args) => _service.Format(key, args);

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        // Notifica generale indicizzata per forzare l'aggiornamento dei binding legati a [Chiave]
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        // The change is raised under both "Item" and "Item[]", so bindings that listen for either
        // indexer name are refreshed.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}
