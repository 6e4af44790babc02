/*
 * Exposes localized strings through an indexer and a Format passthrough. The newest instance is
 * also stored in the static Current property for code that has no injected reference. When the
 * service reports a language change, it raises PropertyChanged for "Item" and "Item[]", the names
 * that bindings use to re-read indexer values.
 */
using System.ComponentModel;
using StudioMaster.Core.Localization;

namespace StudioMaster.App.Localization;

/// <summary>
/// Thin wrapper attorno a <see cref="ILocalizationService"/> che espone una
/// chiave d'indice (<c>[ "KEY" ]</c>) riusabile da code-behind senza dover
/// passare per converter XAML. Notifica PropertyChanged quando la lingua
/// cambia (chiavi "Item" e "Item[]") cosi' eventuali binding logici si aggiornano.
/// </summary>
public sealed class LocalizationProxy : INotifyPropertyChanged
{
    private readonly ILocalizationService _service;

    public LocalizationProxy(ILocalizationService service)
    {
        _service = service;
        // Each construction replaces Current, so static callers always reach the most recently
        // created instance.
        Current = this;
        _service.LanguageChanged += OnLanguageChanged;
    }

    public static LocalizationProxy? Current { get; private set; }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Servizio sottostante. Esposto per chiamate dirette con argomenti
    /// formattati (<see cref="ILocalizationService.Format"/>) o introspezione
    /// della lingua corrente.
    /// </summary>
    public ILocalizationService Service => _service;

    /// <summary>
    /// Each read asks the service directly, so the value always reflects the active language.
    /// </summary>
    public string this[string key] => _service.GetString(key);

    public string Format(string key, params object[] args) => _service.Format(key, args);

    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
    }
}
