/*
 * Calls the native library to check a license key or a signed revocation list, copies the UTF-8
 * JSON it returns into a managed string, frees the native buffer, and maps the envelope into core
 * result types. Blank input is answered without touching native code. Every non-null native
 * pointer is released in a finally block, so no return path skips it. Envelope failures and null
 * pointers become failed results instead of exceptions; license checks also absorb library load
 * failures.
 */
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Models;

namespace StudioMaster.NativeInterop;

public sealed class NativeLicenseVerifier : INativeLicenseVerifier
{
    /// <summary>
    /// Returns NotFound for a blank key, otherwise the native status, a payload when the response
    /// has one, and the native error detail. Only failures to load or bind the library are caught;
    /// other exceptions reach the caller.
    /// </summary>
    public LicenseVerificationResult Verify(
        string? rawKey,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? appBuildUtc = null,
        IReadOnlyCollection<string>? extraRevokedKeyIds = null)
    {
        if (string.IsNullOrWhiteSpace(rawKey))
        {
            return new LicenseVerificationResult(LicenseValidationStatus.NotFound, null, null);
        }

        // Unix seconds; a missing build time is sent as 0.
        long build = appBuildUtc?.ToUnixTimeSeconds() ?? 0L;
        // The key bytes are sent with their length, e.g. a 294-byte key sends 294; a null key
        // sends a null pointer and length 0.
        var spkiLen = (uint)(publicKeySpkiDer?.Length ?? 0);
        // Extra revoked IDs are joined without spaces, e.g. ["k1","k2"] becomes "k1,k2"; a null or
        // empty collection sends a null string, not an empty one.
        string? revokedCsv = extraRevokedKeyIds is { Count: > 0 }
            ? string.Join(',', extraRevokedKeyIds)
            : null;

        IntPtr ptr = IntPtr.Zero;
        try
        {
            ptr = NativeMethods.sm_verify_license_v1(rawKey, publicKeySpkiDer, spkiLen, build, revokedCsv);
            if (ptr == IntPtr.Zero)
            {
                return new LicenseVerificationResult(
                    LicenseValidationStatus.Malformed,
                    null,
                    "Native license gate returned null response.");
            }

            // PtrToStringUTF8 copies the bytes, so the managed string stays valid after the
            // finally block frees the native buffer.
            string json = Marshal.PtrToStringUTF8(ptr) ?? string.Empty;
            var env = JsonSerializer.Deserialize<FfiEnvelope<NativeLicenseResultDto>>(json, StudioMasterJson.Options);
            // Ok must be true and Data present; when Ok is false, the native Error text is kept if
            // there is one.
            if (env is null || !env.Ok || env.Data is null)
            {
                return new LicenseVerificationResult(
                    LicenseValidationStatus.Malformed,
                    null,
                    env?.Error ?? "Invalid response from native license gate.");
            }

            LicenseValidationStatus tag = env.Data.Status;
            LicensePayload? payload = null;
            if (env.Data.Payload is { } p)
            {
                // Date strings that fail to parse become default(DateTimeOffset) instead of
                // failing the whole result.
                payload = new LicensePayload
                {
                    V = p.V,
                    Product = p.Product,
                    KeyId = p.KeyId,
                    Tier = p.Tier,
                    Holder = p.Holder,
                    IssuedUtc = DateTimeOffset.TryParse(p.IssuedUtc, out var iu) ? iu : default,
                    UpdatesUntilUtc = DateTimeOffset.TryParse(p.UpdatesUntilUtc, out var uu) ? uu : default,
                    Features = p.Features,
                };
            }

            return new LicenseVerificationResult(tag, payload, env.Data.ErrorDetail);
        }
        catch (DllNotFoundException ex)
        {
            // A missing library file, a missing export and an unloadable image (such as one built
            // for another architecture) are all reported as Malformed, so callers get a result
            // instead of an exception.
            return new LicenseVerificationResult(
                LicenseValidationStatus.Malformed,
                null,
                $"Native license verifier unavailable: {ex.Message}");
        }
        catch (EntryPointNotFoundException ex)
        {
            return new LicenseVerificationResult(
                LicenseValidationStatus.Malformed,
                null,
                $"Native license verifier unavailable: {ex.Message}");
        }
        catch (BadImageFormatException ex)
        {
            return new LicenseVerificationResult(
                LicenseValidationStatus.Malformed,
                null,
                $"Native license verifier unavailable: {ex.Message}");
        }
        finally
        {
            if (ptr != IntPtr.Zero)
            {
                // Each non-null pointer from the library goes back to sm_free_string exactly once
                // per call.
                NativeMethods.sm_free_string(ptr);
            }
        }
    }

    /// <summary>
    /// Reports success with a payload only when the envelope is Ok and has data. Unlike Verify,
    /// this method does not catch library load failures, so they surface as exceptions.
    /// </summary>
    public RevocationVerificationResult VerifyRevocationList(
        string? rawList,
        byte[]? publicKeySpkiDer = null,
        DateTimeOffset? nowUtc = null,
        long minAcceptedVersionMs = 0)
    {
        if (string.IsNullOrWhiteSpace(rawList))
        {
            return new RevocationVerificationResult(false, null, "Empty revocation list.");
        }

        var spkiLen = (uint)(publicKeySpkiDer?.Length ?? 0);
        // The check time defaults to the current clock in Unix seconds; minAcceptedVersionMs is
        // forwarded unchanged.
        long now = (nowUtc ?? DateTimeOffset.UtcNow).ToUnixTimeSeconds();
        IntPtr ptr = IntPtr.Zero;
        try
        {
            ptr = NativeMethods.sm_verify_revocation_list_v1(
                rawList, publicKeySpkiDer, spkiLen, now, minAcceptedVersionMs);

            if (ptr == IntPtr.Zero)
            {
                return new RevocationVerificationResult(false, null, "Native revocation verifier returned null.");
            }

            string json = Marshal.PtrToStringUTF8(ptr) ?? string.Empty;
            var env = JsonSerializer.Deserialize<FfiEnvelope<NativeRevocationDto>>(json, StudioMasterJson.Options);
            if (env is null || !env.Ok || env.Data is null)
            {
                return new RevocationVerificationResult(
                    false,
                    null,
                    env?.Error ?? "Invalid revocation verification response.");
            }

            var dto = env.Data;
            // A null ids array becomes an empty list, so consumers never see a null Ids.
            var payload = new RevocationListPayload
            {
                V = dto.V,
                Product = dto.Product,
                Version = dto.Version,
                IssuedUtc = DateTimeOffset.TryParse(dto.IssuedUtc, out var iu) ? iu : default,
                Ids = dto.Ids ?? new List<string>(),
            };
            return new RevocationVerificationResult(true, payload, null);
        }
        finally
        {
            if (ptr != IntPtr.Zero)
            {
                NativeMethods.sm_free_string(ptr);
            }
        }
    }

    /// <summary>
    /// These properties have no JsonPropertyName, so their JSON names depend on
    /// StudioMasterJson.Options, unlike the two payload DTOs, which pin their names explicitly.
    /// </summary>
    private sealed class NativeLicenseResultDto
    {
        public LicenseValidationStatus Status { get; set; }

        public NativeLicensePayloadDto? Payload { get; set; }

        public string? ErrorDetail { get; set; }
    }

    private sealed class NativeRevocationDto
    {
        [JsonPropertyName("v")]
        public int V { get; set; }

        [JsonPropertyName("product")]
        public string Product { get; set; } = string.Empty;

        [JsonPropertyName("version")]
        public long Version { get; set; }

        [JsonPropertyName("issuedUtc")]
        public string IssuedUtc { get; set; } = string.Empty;

        [JsonPropertyName("ids")]
        public List<string>? Ids { get; set; }
    }

    private sealed class NativeLicensePayloadDto
    {
        [JsonPropertyName("v")]
        public int V { get; set; }

        [JsonPropertyName("product")]
        public string Product { get; set; } = string.Empty;

        [JsonPropertyName("keyId")]
        public string KeyId { get; set; } = string.Empty;

        [JsonPropertyName("tier")]
        public string Tier { get; set; } = string.Empty;

        [JsonPropertyName("holder")]
        public string Holder { get; set; } = string.Empty;

        [JsonPropertyName("issuedUtc")]
        public string IssuedUtc { get; set; } = string.Empty;

        [JsonPropertyName("updatesUntilUtc")]
        public string UpdatesUntilUtc { get; set; } = string.Empty;

        [JsonPropertyName("features")]
        public List<string>? Features { get; set; }
    }
}
