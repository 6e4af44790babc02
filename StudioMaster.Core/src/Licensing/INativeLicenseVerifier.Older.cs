/*
 * Verifies licence keys and revocation lists. Each check can take a caller-supplied SPKI DER
 * public key, a reference time, extra revoked key ids or a minimum accepted list version.
 */
using System;
using System.Collections.Generic;

namespace StudioMaster.Core.Licensing;

public interface INativeLicenseVerifier
{
    LicenseVerificationResult Verify(
        string rawKey,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? appBuildUtc = null,
        IReadOnlyCollection<string>? extraRevokedKeyIds = null);

    RevocationVerificationResult VerifyRevocationList(
        string rawList,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? nowUtc = null,
        long minAcceptedVersionMs = 0);
}
