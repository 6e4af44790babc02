/*
 * Contract for checking a raw licence key and a signed revocation list. Optional arguments supply
 * the public key, the build time, extra revoked key ids, the current time and the lowest accepted
 * list version.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace StudioMaster.Core.Licensing;

/// <summary>Native detached-signature verifier abstraction (SPKI bytes in, Ed25519 + LUF2 binary blob).</summary>
public interface INativeLicenseVerifier
{
    LicenseVerificationResult Verify(
        string? rawKey,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? appBuildUtc = null,
        IReadOnlyCollection<string>? extraRevokedKeyIds = null);

    RevocationVerificationResult VerifyRevocationList(
        string? rawList,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? nowUtc = null,
        long minAcceptedVersionMs = 0);
}
