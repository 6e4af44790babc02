/*
 * Holds the license verdict as an immutable record and renders it as a status line in French,
 * Spanish or English. Snapshots that are not activated get a fixed evaluation line. Activated ones
 * combine the edition, a seat-count clause and either a lifetime tag or the updates-until date,
 * followed by the holder name.
 */
namespace StudioMaster.Core.Licensing;

/// <summary>
/// Immutable snapshot exposed by the license service. <c>IsActivated</c> is true
/// only for a valid, correctly signed license; <see cref="Edition"/> is only
/// meaningful for an active <c>.smlic</c>.
/// </summary>
/// <param name="IsActivated">True when a valid, unexpired, correctly signed license is on disk.</param>
/// <param name="ValidationStatus">Typed verdict behind <paramref name="IsActivated"/>.</param>
/// <param name="Edition">
/// Held edition for an activated license; reported as
/// <see cref="LicenseEdition.Evaluation"/> otherwise.
/// </param>
/// <param name="HolderDisplay">The display name captured at issuance.</param>
/// <param name="SummaryText">English one-liner suitable for log files and support tickets.</param>
/// <param name="IsPerpetual">True for a Lifetime key.</param>
/// <param name="UpdatesUntilUtc">Updates window boundary copied from the payload.</param>
/// <param name="ErrorMessage">Non-null when verification fails.</param>
/// <param name="Seats">
/// Number of seats bound to this license. Always 1 when <see cref="IsActivated"/> is false.
/// </param>
public sealed record LicenseStatus(
    bool IsActivated,
    LicenseValidationStatus ValidationStatus,
    LicenseEdition Edition,
    string? HolderDisplay,
    string SummaryText,
    bool IsPerpetual,
    DateTimeOffset? UpdatesUntilUtc = null,
    string? ErrorMessage = null,
    int Seats = 1)
{
    /// <summary>
    /// Localized one-liner for French, Spanish or (by default) English.
    /// </summary>
    public string GetLocalizedSummary(string languageCode)
    {
        // A null code falls back to English, and trimming plus lower-casing lets " FR" or "Fr"
        // match the "fr" branch; any other code, such as "de", takes the English default.
        var normalized = (languageCode ?? "en").Trim().ToLowerInvariant();

        if (!IsActivated)
        {
            return normalized switch
            {
                "fr" => "LufsForge · Évaluation Pro (100 % local, ES256 natif)",
                "es" => "LufsForge · Evaluación Pro (100 % local, ES256 nativo)",
                _ => "LufsForge · Pro Evaluation (100% Local, ES256 Native Gate)"
            };
        }

        // Lifetime is worked out here from the updates boundary, not from IsPerpetual: a boundary
        // in year 2099 or later counts as lifetime, and a null boundary never does.
        var perpetual = UpdatesUntilUtc is { } updatesUntil && updatesUntil.Year >= 2099;
        // Seats of 1 or less read as singular, while for example Seats 3 with "es" gives "3
        // equipos".
        var seatsClause = normalized switch
        {
            "fr" => Seats <= 1 ? "1 poste" : $"{Seats} postes",
            "es" => Seats <= 1 ? "1 equipo" : $"{Seats} equipos",
            _ => Seats <= 1 ? "1 seat" : $"{Seats} seats"
        };
        // Non-lifetime lines print the boundary as yyyy-MM-dd, and a null boundary interpolates as
        // an empty date.
        var edition = perpetual
            ? normalized switch { "fr" => $"{Edition} (À vie · {seatsClause})", "es" => $"{Edition} (De por vida · {seatsClause})", _ => $"{Edition} (Lifetime · {seatsClause})" }
            : normalized switch { "fr" => $"{Edition} ({seatsClause} · MAJ jusqu'au {UpdatesUntilUtc:yyyy-MM-dd})", "es" => $"{Edition} ({seatsClause} · act. hasta {UpdatesUntilUtc:yyyy-MM-dd})", _ => $"{Edition} ({seatsClause} · updates until {UpdatesUntilUtc:yyyy-MM-dd})" };
        return $"LufsForge {edition} · {HolderDisplay}";
    }
}
