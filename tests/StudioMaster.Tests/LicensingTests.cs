/*
 * Exercises the licensing and trial code from the outside. Keys go to LicenseCrypto.Verify and to
 * an OfflineLicenseService built with the native verifier. Trial counters are driven through
 * OfflineTrialStateService, at times with an injected folder and clock, and LicenseBatchIssuer
 * output is parsed back and checked. Stores write under the temporary folders TestEnvironment sets
 * up, so the license and trial files inspected here live there. Several checks read back state
 * that an earlier step persisted, so the steps must run in the order written.
 */
using System.Security.Cryptography;
using System.Text.Json;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Projects;
using StudioMaster.NativeInterop;
using Xunit;

namespace StudioMaster.Tests;

/// <summary>
/// Every key here is refused: the bogus key carries a zero signature and the batch keys are signed
/// by a throwaway key the product does not trust. Nothing is ever activated.
/// </summary>
public class LicensingTests
{
    /// <summary>
    /// Built in the same shape the batch keys are read back in further down: the prefix, a
    /// base64url JSON payload, a dot, then a base64url signature.
    /// </summary>
    private static readonly string BogusKey = LicenseCrypto.KeyPrefix
        + LicenseCrypto.Base64UrlEncode("""{"v":1,"product":"studiomaster","keyId":"PB-2026-00001","tier":"pro","issuedUtc":"2026-01-01T00:00:00Z","updatesUntilUtc":"2099-01-01T00:00:00Z"}"""u8)
        + "." + LicenseCrypto.Base64UrlEncode(new byte[64]);

    // The service the app builds: default app data folder and the native verifier.
    private static OfflineLicenseService AppLicenseService() => new(nativeVerifier: new NativeLicenseVerifier());

    [Fact]
    public void ALicenceKeyIsRefusedAndTheAppStaysInEvaluation()
    {
        // A line break and spaces inserted into the key do not turn it into a format error, so
        // Verify discards that whitespace and the key still reaches the signature check; text
        // holding only whitespace reports None rather than a format error.
        Assert.Equal(LicenseValidationStatus.InvalidSignature, LicenseCrypto.Verify(BogusKey.Insert(20, "\r\n  "), LicenseCrypto.DefaultPublicKeySpki).Status);
        Assert.Equal(LicenseValidationStatus.None, LicenseCrypto.Verify(" ", LicenseCrypto.DefaultPublicKeySpki).Status);

        var service = AppLicenseService();
        // Neither a well-formed key nor an empty one may move the service out of Evaluation, both
        // in the returned status and in CurrentStatus.
        foreach (var key in new[] { BogusKey, "" })
        {
            var status = service.ActivateKey(key);
            Assert.Equal((false, LicenseEdition.Evaluation), (status.IsActivated, status.Edition));
            Assert.Equal((false, LicenseEdition.Evaluation), (service.CurrentStatus.IsActivated, service.CurrentStatus.Edition));
        }

        var file = Path.Combine(UserPresetStore.GetDefaultAppDataDirectory(), "license.smlic");
        // The refused activations must not have written a license file to the default app data
        // folder.
        Assert.False(File.Exists(file));
        // A key placed on disk by hand goes through the same check on ReloadFromDisk and leaves an
        // error message; ClearLicense then removes the file.
        File.WriteAllText(file, BogusKey);
        service.ReloadFromDisk();
        Assert.Equal((false, LicenseEdition.Evaluation), (service.CurrentStatus.IsActivated, service.CurrentStatus.Edition));
        Assert.NotNull(service.CurrentStatus.ErrorMessage);
        service.ClearLicense();
        Assert.False(File.Exists(file));
    }

    /// <summary>
    /// The first three keys fail on shape alone (an unknown prefix, a third dot-separated part, a
    /// '=' padding character), so Verify reports InvalidFormat before any signature work; the last
    /// one parses and fails only on its signature.
    /// </summary>
    [Theory]
    [InlineData("XX1-YWJj.YWJj", LicenseValidationStatus.InvalidFormat)]
    [InlineData("LF1-YWJj.YWJj.YWJj", LicenseValidationStatus.InvalidFormat)]
    [InlineData("LF1-YWJj.YWJ=", LicenseValidationStatus.InvalidFormat)]
    [InlineData("SM1-YWJj.YWJj", LicenseValidationStatus.InvalidSignature)] // legacy prefix read; 3-byte signature
    public void MalformedKeysAreRefusedBeforeTheSignatureCheck(string key, LicenseValidationStatus expected)
        => Assert.Equal(expected, LicenseCrypto.Verify(key, LicenseCrypto.DefaultPublicKeySpki).Status);

    [Fact]
    public void TrialCountsStemCutsUpToTheFreeLimit()
    {
        var trial = new OfflineTrialStateService();
        // A fresh service starts with 14 trial days and 10 stem cuts left.
        Assert.Equal(new TrialStateSnapshot(14, 10, 10), trial.Current);
        // With Pro unlocked the call succeeds without spending a use, so 10 remain.
        Assert.True(trial.TryConsumeStemCutTrial(isProUnlocked: true, out var pro));
        Assert.Equal(10, pro.StemCutTrialsRemaining);
        for (var i = 0; i < 10; i++)
            Assert.True(trial.TryConsumeStemCutTrial(false, out _));
        // The eleventh free cut is refused, and the count stays at 0 rather than going below it.
        Assert.False(trial.TryConsumeStemCutTrial(false, out var spent));
        Assert.Equal(0, spent.StemCutTrialsRemaining);

        // A new service reads the spent count back from disk, and a mirror copy exists under the
        // XDG data folder that TestEnvironment set.
        Assert.Equal(0, new OfflineTrialStateService().Current.StemCutTrialsRemaining);
        Assert.True(File.Exists(Path.Combine(TestEnvironment.Root, ".local", "share", "LufsForge", ".trial_mirror")));
    }

    [Fact]
    public void TrialSurvivesDeletionAndClockRollbackAndATamperedFileEndsIt()
    {
        var dir = TestEnvironment.NewDir();
        var now = DateTimeOffset.UtcNow;
        // The lambda captures the local now, so moving it later changes the time the service sees.
        var trial = new OfflineTrialStateService(dir, () => now);
        Assert.True(trial.TryConsumeStemCutTrial(false, out _));
        now = now.AddDays(3);
        // Three days on, 14 − 3 = 11 days are left.
        Assert.Equal(11, trial.Refresh().TrialDaysRemaining);
        now = now.AddDays(-3);
        var file = Path.Combine(dir, "trial_state.json");
        // Rolling the clock back and deleting the state file still yields 11 days and 9 cuts, so
        // neither restores the trial; Refresh also writes the file again, which the next step
        // reads.
        File.Delete(file);
        Assert.Equal(new TrialStateSnapshot(11, 9, 10), trial.Refresh());

        var json = File.ReadAllText(file);
        // Lowering the use count by hand is detected: the trial ends with 0 days and 0 cuts, and
        // further cuts are refused.
        File.WriteAllText(file, json.Replace("\"stem_cut_uses\": 1", "\"stem_cut_uses\": 0"));
        Assert.NotEqual(json, File.ReadAllText(file));
        Assert.Equal(new TrialStateSnapshot(0, 0, 10), trial.Refresh());
        Assert.False(trial.TryConsumeStemCutTrial(false, out _));
    }

    [Fact]
    public async Task BatchIssuerWritesManifestsWhoseKeysTheProductRefuses()
    {
        using var throwawayKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        // Keys are signed with a fresh P-256 key that the product's public key does not match.
        var signer = LicenseBatchIssuer.CreateLocalDigestSigner(throwawayKey);
        // Inputs are normalised: " pb-" becomes the reseller code PB, " Studio " becomes the tier
        // studio, and {SEQ} in the holder template becomes the sequence padded to five digits, as
        // the expected records show.
        var request = new LicenseBatchRequest(" pb-", 2, " Studio ", StartSequence: 41,
            IssuedUtc: new DateTimeOffset(2026, 1, 31, 0, 0, 0, TimeSpan.Zero), UpdateMonths: 1, HolderTemplate: "Customer {SEQ}");
        var records = await LicenseBatchIssuer.GenerateBatchAsync(request, signer);

        Assert.Equal(["PB-2026-00041", "PB-2026-00042"], records.Select(r => r.KeyId));
        // Updates run UpdateMonths after IssuedUtc; for an issue on a month's 31st, the expected
        // end falls on the last day of the following, shorter month.
        Assert.Equal(("studio", "Customer 00042", "PB", new DateTimeOffset(2026, 2, 28, 0, 0, 0, TimeSpan.Zero)),
            (records[1].Tier, records[1].Holder, records[1].ResellerCode, records[1].UpdatesUntilUtc));
        // The CSV joins its rows with Environment.NewLine, and its first row is the header.
        var csv = LicenseBatchIssuer.FormatResellerCsv(records).Split(Environment.NewLine);
        Assert.Equal("key_id,license_key,tier,updates_until_utc,reseller", csv[0]);
        Assert.Equal($"PB-2026-00041,{records[0].LicenseKey},studio,2026-02-28T00:00:00Z,PB", csv[1]);
        Assert.Equal(records.Select(r => r.LicenseKey), LicenseBatchIssuer.FormatSerialsTxt(records).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        var manifest = JsonDocument.Parse(LicenseBatchIssuer.FormatManifestJson(records)).RootElement;
        Assert.Equal(("PB-2026-00042", "Customer 00042"), (manifest[1].GetProperty("keyId").GetString(), manifest[1].GetProperty("holder").GetString()));

        // Skipping the four-character prefix and cutting at the first dot leaves the signed
        // payload, whose fields must appear in exactly this order.
        LicenseCrypto.TryBase64UrlDecode(records[0].LicenseKey[4..records[0].LicenseKey.IndexOf('.')], out var signed);
        Assert.Equal(["v", "product", "keyId", "tier", "holder", "issuedUtc", "updatesUntilUtc"], JsonDocument.Parse(signed).RootElement.EnumerateObject().Select(p => p.Name));
        var service = AppLicenseService();
        foreach (var record in records)
        {
            Assert.StartsWith(LicenseCrypto.KeyPrefix, record.LicenseKey);
            Assert.Equal(LicenseValidationStatus.InvalidSignature, LicenseCrypto.Verify(record.LicenseKey, LicenseCrypto.DefaultPublicKeySpki).Status);
            Assert.False(service.ActivateKey(record.LicenseKey).IsActivated);
            Assert.Equal(LicenseEdition.Evaluation, service.CurrentStatus.Edition);
        }
        // A revocation list signed with the same throwaway key is refused by the product key.
        var revocations = await LicenseBatchIssuer.SignRevocationListWithDigestSignerAsync(records.Select(r => r.KeyId), 1, request.IssuedUtc!.Value, signer);
        Assert.False(LicenseRevocation.Verify(revocations, LicenseCrypto.DefaultPublicKeySpki).IsValid);

        // An unknown tier and a reseller code of only hyphens are rejected as arguments, and a
        // signer returning bytes of the wrong size makes generation throw CryptographicException.
        await Assert.ThrowsAsync<ArgumentException>(() => LicenseBatchIssuer.GenerateBatchAsync(request with { Tier = "gold" }, signer));
        await Assert.ThrowsAsync<ArgumentException>(() => LicenseBatchIssuer.GenerateBatchAsync(request with { ResellerCode = "--" }, signer));
        await Assert.ThrowsAsync<CryptographicException>(() => LicenseBatchIssuer.GenerateBatchAsync(request, _ => Task.FromResult(new byte[70])));
    }
}
