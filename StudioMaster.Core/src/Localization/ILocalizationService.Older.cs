/*
 * Switches the interface language. Strings are looked up or formatted by key, SetLanguage reports
 * whether a switch succeeded, LanguageChanged lets listeners react, and extra locales can be
 * loaded from a directory.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace StudioMaster.Core.Localization;

public interface ILocalizationService
{
    string CurrentLanguage { get; }

    LanguageDescriptor CurrentDescriptor { get; }

    IReadOnlyList<LanguageDescriptor> AvailableLanguages { get; }

    event EventHandler LanguageChanged;

    string GetString(string key);

    string Format(string key, params object[] args);

    bool SetLanguage(string languageCode);

    int LoadExternalLocales(string directoryPath);

    IReadOnlyCollection<string> GetKeys(string languageCode);
}
