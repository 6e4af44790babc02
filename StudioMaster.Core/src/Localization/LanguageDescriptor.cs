/*
 * Describes one loaded language, with its uppercased code as a short badge.
 */
namespace StudioMaster.Core.Localization;

public sealed record LanguageDescriptor(
    string Code,
    string NativeName,
    string EnglishName)
{
    public string ShortBadge => Code.ToUpperInvariant();
}
