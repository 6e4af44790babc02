/*
 * Exposes build facts read once from assembly attributes when the type initializes: the display
 * version, the build timestamp and the public key bytes used for licence checks. Each value is
 * computed a single time and then shared for the life of the process. A missing or unreadable
 * attribute does not throw; the resolver falls back to another source, a fixed value or null.
 */
using System;
using System.Linq;
using System.Reflection;

namespace StudioMaster.Core.Licensing;

public static class BuildMetadata
{
    private static readonly DateTimeOffset FallbackBuildUtc =
        new(2026, 12, 10, 0, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Current app semantic version, taken from the assembly's InformationalVersion
    /// (without any build-metadata suffix), else from the assembly version.
    /// Falls back to 2.3.1 when neither is available.
    /// </summary>
    public static string AppVersion { get; } = ResolveAppVersion();

    /// <summary>
    /// UTC timestamp of the current application build, read from the
    /// StudioMasterBuildUtc assembly metadata attribute.
    /// Falls back to 2026-12-10 UTC when the attribute is missing or unparsable.
    /// </summary>
    public static DateTimeOffset AppBuildUtc { get; } = ResolveBuildUtc();

    /// <summary>
    /// Raw SPKI DER bytes of the compiled public key (null when absent or invalid),
    /// read from the StudioMasterPublicKeySpkiB64 assembly metadata attribute.
    /// </summary>
    public static byte[]? CompiledPublicKeySpkiDer { get; } = ResolvePublicKeySpki();

    public const bool IsSignedRelease = true;

    private static string ResolveAppVersion()
    {
        // Strip a build-metadata suffix that may be appended (e.g. 2.3.1+abcdef).
        var informational = typeof(BuildMetadata).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        if (!string.IsNullOrWhiteSpace(informational))
        {
            // The string is cut at the first '+', so "1.4.0+build7" becomes "1.4.0". A '+' at
            // index 0 leaves the string whole, so the result is never empty.
            var plus = informational.IndexOf('+', StringComparison.Ordinal);
            return plus > 0 ? informational[..plus] : informational;
        }

        var assemblyVersion = typeof(BuildMetadata).Assembly.GetName().Version;
        // The assembly version drops its revision part and keeps major.minor.build.
        return assemblyVersion is null ? "2.3.1" : $"{assemblyVersion.Major}.{assemblyVersion.Minor}.{assemblyVersion.Build}";
    }

    private static byte[]? ResolvePublicKeySpki()
    {
        // Reads the StudioMasterPublicKeySpkiB64 assembly metadata attribute
        // (absent for builds without a compiled key).
        var attr = typeof(BuildMetadata).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => string.Equals(a.Key, "StudioMasterPublicKeySpkiB64", StringComparison.Ordinal))
            ?.Value;

        if (string.IsNullOrWhiteSpace(attr))
        {
            return null;
        }

        try
        {
            // Invalid Base64 throws FormatException and gives null. Decoded bytes are kept only
            // when LicenseCrypto.IsValidP256Spki accepts them.
            var der = Convert.FromBase64String(attr.Trim());
            return LicenseCrypto.IsValidP256Spki(der) ? der : null;
        }
        catch (FormatException)
        {
            return null;
        }
    }

    private static DateTimeOffset ResolveBuildUtc()
    {
        var attr = typeof(BuildMetadata).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => string.Equals(a.Key, "StudioMasterBuildUtc", StringComparison.Ordinal))
            ?.Value;

        // A timestamp without an offset is read as UTC, and any offset is converted, so the parsed
        // value has zero offset. Invariant culture keeps parsing independent of the culture set by
        // the localization service.
        if (string.IsNullOrWhiteSpace(attr) ||
            !DateTimeOffset.TryParse(
                attr,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal | System.Globalization.DateTimeStyles.AdjustToUniversal,
                out var parsed))
        {
            return FallbackBuildUtc;
        }

        return parsed;
    }
}
