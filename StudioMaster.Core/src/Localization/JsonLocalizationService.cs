/*
 * Holds one flat string catalog per language code. Catalogs are filled first from embedded JSON
 * resources, then from optional user JSON files, and a later file with the same code replaces the
 * earlier one. The constructor picks the starting language and sets the process cultures;
 * SetLanguage later switches both and raises LanguageChanged. GetString looks a key up in the
 * current catalog, then in the English catalog, and otherwise returns the key itself. Format
 * passes that template through string.Format using the current culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace StudioMaster.Core.Localization;

public sealed class JsonLocalizationService : ILocalizationService
{
    private const string MetaCodeKey = "_meta.code";
    private const string MetaNativeNameKey = "_meta.native_name";
    private const string MetaEnglishNameKey = "_meta.english_name";
    private const string FallbackLanguage = "en";
    /// <summary>
    /// Language codes match regardless of case, and RegisterLocaleJson stores them already
    /// lowercased.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _catalogs =
        new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, LanguageDescriptor> _descriptors =
        new(StringComparer.OrdinalIgnoreCase);

    public JsonLocalizationService(string? initialLanguage = null, string? externalLocalesDir = null)
    {
        // Embedded locales load before external ones, so a user file with the same code overrides
        // the bundled catalog.
        LoadEmbeddedLocales();

        if (!string.IsNullOrWhiteSpace(externalLocalesDir) &&
            Directory.Exists(externalLocalesDir))
        {
            LoadExternalLocales(externalLocalesDir);
        }

        // An explicit language is trimmed and lowercased. Otherwise the OS UI language is used,
        // and DetectSystemLanguage yields "fr" when no catalog matches it.
        var selected = string.IsNullOrWhiteSpace(initialLanguage)
            ? DetectSystemLanguage()
            : initialLanguage.Trim().ToLowerInvariant();

        // An unknown code falls back to "fr" if that catalog is loaded, otherwise to "en". "en" is
        // chosen even without an English catalog, in which case GetString returns the keys
        // themselves.
        if (!_catalogs.ContainsKey(selected))
        {
            selected = _catalogs.ContainsKey("fr") ? "fr" : FallbackLanguage;
        }

        CurrentLanguage = selected;
        ApplyCultureForLanguage(selected);
    }

    /// <summary>
    /// Sets the current and default thread cultures (formatting and UI) to match the
    /// selected language so formatted numbers use that language's conventions.
    /// If the culture cannot be created, the existing culture is kept.
    /// </summary>
    private static void ApplyCultureForLanguage(string lang)
    {
        // Only French and Spanish map to their own cultures. Every other code, including
        // externally added languages, formats numbers as en-US.
        var code = lang.ToLowerInvariant() switch
        {
            "fr" => "fr-FR",
            "es" => "es-ES",
            _ => "en-US",
        };
        try
        {
            var ci = CultureInfo.GetCultureInfo(code);
            CultureInfo.CurrentCulture = ci;
            CultureInfo.CurrentUICulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
        }
        catch
        {
            // Keep the process default culture when the requested one is unavailable.
        }
    }

    public string CurrentLanguage { get; private set; }

    public LanguageDescriptor CurrentDescriptor
    {
        // A descriptor is built on the fly only when the current code has none, as when the
        // constructor settles on "en" without an English catalog.
        get => _descriptors.TryGetValue(CurrentLanguage, out var info)
            ? info
            : new LanguageDescriptor(CurrentLanguage, CurrentLanguage.ToUpperInvariant(), CurrentLanguage);
    }

    /// <summary>
    /// French sorts first, English second and the rest alphabetically by code. A new list is built
    /// on each access.
    /// </summary>
    public IReadOnlyList<LanguageDescriptor> AvailableLanguages =>
        _descriptors.Values
            .OrderBy(d => d.Code.Equals("fr", StringComparison.OrdinalIgnoreCase) ? 0
                : d.Code.Equals(FallbackLanguage, StringComparison.OrdinalIgnoreCase) ? 1 : 2)
            .ThenBy(d => d.Code, StringComparer.OrdinalIgnoreCase)
            .ToList();

    public event EventHandler? LanguageChanged;

    public string GetString(string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return string.Empty;
        }

        // An empty string in the catalog counts as missing, so an untranslated entry falls through
        // to English.
        if (_catalogs.TryGetValue(CurrentLanguage, out var catalog) &&
            catalog.TryGetValue(key, out var value) &&
            !string.IsNullOrEmpty(value))
        {
            return value;
        }

        // The English step is skipped when English is already current, because it was just
        // checked.
        if (!string.Equals(CurrentLanguage, FallbackLanguage, StringComparison.OrdinalIgnoreCase) &&
            _catalogs.TryGetValue(FallbackLanguage, out var fallback) &&
            fallback.TryGetValue(key, out var fallbackValue) &&
            !string.IsNullOrEmpty(fallbackValue))
        {
            return fallbackValue;
        }

        // Returning the key makes a missing entry show as its key instead of empty text.
        return key;
    }

    public string Format(string key, params object[] args)
    {
        var raw = GetString(key);
        try
        {
            // A template with a malformed placeholder, or an index beyond the supplied arguments,
            // throws FormatException, and the raw template is then shown unformatted.
            return string.Format(CultureInfo.CurrentCulture, raw, args);
        }
        catch (FormatException)
        {
            return raw;
        }
    }

    public bool SetLanguage(string languageCode)
    {
        if (string.IsNullOrWhiteSpace(languageCode))
        {
            return false;
        }

        // This uses the same normalization as the constructor, so "FR " matches the "fr" catalog.
        var code = languageCode.Trim().ToLowerInvariant();
        if (!_catalogs.ContainsKey(code))
        {
            return false;
        }

        // Re-selecting the current language returns true without re-applying the culture or
        // raising the event.
        if (string.Equals(CurrentLanguage, code, StringComparison.OrdinalIgnoreCase))
        {
            return true;
        }

        // The culture is applied before LanguageChanged fires, so handlers that re-render already
        // see numbers in the new culture.
        CurrentLanguage = code;
        ApplyCultureForLanguage(code);
        LanguageChanged?.Invoke(this, EventArgs.Empty);
        return true;
    }

    /// <summary>
    /// Loads <c>*.json</c> files from an external directory (user-drop-in locales).
    /// Each file becomes one new language. Returns the count of languages added.
    /// Safe to call multiple times; conflicting codes overwrite the earlier entry.
    /// </summary>
    public int LoadExternalLocales(string directoryPath)
    {
        if (string.IsNullOrWhiteSpace(directoryPath) || !Directory.Exists(directoryPath))
        {
            return 0;
        }

        int added = 0;
        // Only top-level files are read. Each file name without its extension is the code used
        // when the file lacks _meta.code.
        foreach (var file in Directory.GetFiles(directoryPath, "*.json", SearchOption.TopDirectoryOnly))
        {
            try
            {
                var json = File.ReadAllText(file);
                var fallbackCode = Path.GetFileNameWithoutExtension(file);
                if (RegisterLocaleJson(json, fallbackCode))
                {
                    added++;
                }
            }
            catch
            {
                // Skip malformed or unreadable files.
            }
        }

        return added;
    }

    public IReadOnlyCollection<string> GetKeys(string languageCode)
    {
        // An unknown code gives an empty collection. The returned keys exclude the _meta entries,
        // which stay stored in each catalog.
        if (!_catalogs.TryGetValue(languageCode, out var catalog))
        {
            return Array.Empty<string>();
        }

        return catalog.Keys.Where(k => !k.StartsWith("_meta.", StringComparison.Ordinal)).ToList();
    }

    private void LoadEmbeddedLocales()
    {
        var assembly = typeof(JsonLocalizationService).Assembly;
        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            if (!resourceName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // Only resources whose names contain ".Localization.Locales." are treated as catalogs;
            // other embedded JSON is ignored.
            if (!resourceName.Contains(".Localization.Locales.", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            using var stream = assembly.GetManifestResourceStream(resourceName);
            if (stream is null)
            {
                continue;
            }

            using var reader = new StreamReader(stream);
            var json = reader.ReadToEnd();
            var segments = resourceName.Split('.');
            // The segment before ".json" is the fallback code, so a resource ending in
            // "Locales.es.json" yields "es".
            var fallbackCode = segments.Length >= 2 ? segments[^2] : FallbackLanguage;
            RegisterLocaleJson(json, fallbackCode);
        }
    }

    /// <summary>
    /// Generic locale registrar: deserializes a flat key→string JSON object and stores it keyed
    /// either by <c>_meta.code</c> (if present) or by <paramref name="fallbackCode"/>.
    /// Reads optional <c>_meta.native_name</c> and <c>_meta.english_name</c> for descriptors.
    /// Returns false if the JSON is empty.
    /// </summary>
    private bool RegisterLocaleJson(string json, string fallbackCode)
    {
        // Every value must be a JSON string, since any other value type makes Deserialize throw.
        // LoadExternalLocales catches that per file.
        var dict = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
        if (dict is null || dict.Count == 0)
        {
            return false;
        }

        // A declared _meta.code wins over the fallback code, so a file can register under a code
        // unrelated to its name.
        var code = dict.TryGetValue(MetaCodeKey, out var metaCode) && !string.IsNullOrWhiteSpace(metaCode)
            ? metaCode.Trim().ToLowerInvariant()
            : fallbackCode.Trim().ToLowerInvariant();

        var nativeName = dict.TryGetValue(MetaNativeNameKey, out var n) && !string.IsNullOrWhiteSpace(n)
            ? n.Trim()
            : code.ToUpperInvariant();

        var englishName = dict.TryGetValue(MetaEnglishNameKey, out var e) && !string.IsNullOrWhiteSpace(e)
            ? e.Trim()
            : nativeName;

        // The copy compares keys ordinally, so message keys are case-sensitive while language
        // codes are not.
        _catalogs[code] = new Dictionary<string, string>(dict, StringComparer.Ordinal);
        _descriptors[code] = new LanguageDescriptor(code, nativeName, englishName);
        return true;
    }

    private string DetectSystemLanguage()
    {
        var culture = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
        // Only the two-letter language part is used, so an "es-MX" UI culture maps to the "es"
        // catalog.
        return _catalogs.ContainsKey(culture) ? culture : "fr";
    }
}
