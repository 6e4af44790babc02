/*
 * Contract for key-based string lookup, switching the active language and loading extra locale
 * catalogs. SetLanguage changes CurrentLanguage and CurrentDescriptor and raises LanguageChanged,
 * so UI code re-reads its strings through GetString or Format. LoadExternalLocales returns an int,
 * and the catalogs it loads join AvailableLanguages. GetKeys returns the keys for one language so
 * callers can compare languages for completeness.
 */
namespace StudioMaster.Core.Localization;

/// <summary>Cross-platform string lookup used by every UI label, tooltip, and error message.</summary>
public interface ILocalizationService
{
    /// <summary>BCP-47 code currently active (e.g. "en", "ru", "zh-Hans", "ja", "fr-FR").</summary>
    string CurrentLanguage { get; }

    /// <summary>Display metadata for the active language (native name, RTL flag, pluralization revision).</summary>
    LanguageDescriptor CurrentDescriptor { get; }

    /// <summary>All languages bundled in this build (built-in + externally loaded .json catalogs).</summary>
    IReadOnlyList<LanguageDescriptor> AvailableLanguages { get; }

    /// <summary>
    /// The plain EventHandler carries no language data, so handlers read CurrentLanguage
    /// themselves.
    /// </summary>
    event EventHandler? LanguageChanged;

    /// <summary>Returns the localized string for <paramref name="key"/>; falls back to English, then to the key itself.</summary>
    string GetString(string key);

    /// <summary>Returns the localized format string for <paramref name="key"/> formatted with <paramref name="args"/> using the current culture.</summary>
    string Format(string key, params object[] args);

    /// <summary>Switch the active language. Raises <see cref="LanguageChanged"/> on success.</summary>
    bool SetLanguage(string languageCode);

    /// <summary>Re-scan a folder for additional <c>*.json</c> locale catalogs. Used by translators &amp; QA workflows.</summary>
    int LoadExternalLocales(string directoryPath);

    /// <summary>Returns known keys for one language (used by QA scripts to verify completeness).</summary>
    IReadOnlyCollection<string> GetKeys(string languageCode);
}
