/*
 * Builds the main window's view model by creating every service it needs in one place and passing
 * them all to its constructor. Preferences are loaded first, because the stored language picks the
 * translation set and the stored instance id and opt-out feed telemetry. Cached revocations are
 * applied to the license service before the feature gate and telemetry read the unlock state. A
 * network refresh then runs in the background and may apply more revocations later. A failure to
 * create the native engine is not thrown: the engine is passed as null, together with the error
 * message.
 */
using System;
using System.IO;
using System.Linq;
using StudioMaster.App.Services;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Projects;
using StudioMaster.NativeInterop;

namespace StudioMaster.App.Composition;

public static class AppCompositionRoot
{
    // Where the desktop client polls for fresh revoked fingerprints; absence is treated as a clean "no update".
    private static readonly Uri DefaultRevocationFeedUri =
        new("https://releases.studio-updates.example/revocations.smrev");
    public static MainWindowViewModel CreateMainWindowViewModel()
    {
        // This never throws here; on failure nativeEngine is null and nativeInitError holds the
        // exception message for the view model.
        var nativeEngine = CreateNativeEngine(out var nativeInitError);
        var repository = new FileSessionProjectRepository();
        var presetStore = new UserPresetStore();
        var prefsRepo = new UserPreferencesStore();
        var preferences = prefsRepo.Load();
        // The locales JSON ships next to the user preset data so translators can drop fixes in
        // without rebuilding/redeploying the app.
        var localesDir = Path.Combine(UserPresetStore.GetDefaultAppDataDirectory(), "locales");
        // Uses the language read from preferences at this point; the locales folder sits under the
        // same app-data directory that the preset store uses.
        var localization = new JsonLocalizationService(preferences.Language, localesDir);
        var nativeVerifier = new NativeLicenseVerifier();
        var licenseService = new OfflineLicenseService(nativeVerifier: nativeVerifier);

        // Pull any cached revocations BEFORE running the network sync, so a fingerprint already burned
        // offline-published takes effect on the next app start even when the network is down.
        var revSync = new RevocationSyncService(nativeVerifier: nativeVerifier);
        // Reads from local storage only, and an empty set leaves the license service untouched.
        var cached = revSync.LoadCached();
        if (cached.RevokedFingerprints.Count > 0) licenseService.ApplyRevokedFingerprints(cached.RevokedFingerprints);
        // Licensing is enforced: the revocation feed is always refreshed and the gate runs in enforce mode.
        var enforceLicensing = true;
        // Started without awaiting, so construction continues at once, and fingerprints from the
        // feed may be applied after the gate and telemetry below have already read the license
        // state.
        if (enforceLicensing) _ = SyncRevocationsAsync(revSync, licenseService);
        var gateMode = LicenseGateMode.Enforced;
        var featureGate = new LicenseFeatureGate(licenseService, gateMode);
        // Offline trial state handed to the main window.
        var offlineTrial = new OfflineTrialStateService();
        var browserLauncher = new OsExternalLinkOpener();

        if (string.IsNullOrWhiteSpace(preferences.AnonymousInstanceId))
        {
            // A fresh id is 32 lowercase hex digits with no hyphens. It is saved at once so later
            // runs can reuse it; a failed save is ignored, leaving the id in memory for this run
            // only.
            preferences.AnonymousInstanceId = Guid.NewGuid().ToString("N");
            try { prefsRepo.Save(preferences); } catch { }
        }

        // `--ui-audit` opens the app without creating a PostHog session. Everything else gets the
        // real client, started once the gate state is known.
        var uiAuditMode = Environment.GetCommandLineArgs().Any(a =>
            string.Equals(a, "--ui-audit", StringComparison.OrdinalIgnoreCase));
        IAppTelemetryService telemetry = uiAuditMode
            ? new NullAppTelemetryService()
            : new PostHogAppTelemetryService(preferences.AnonymousInstanceId, preferences.TelemetryOptOut,
                optOut =>
                {
                    // Persist the opt-out as soon as the user toggles it, so a crash before the next
                    // explicit Save still keeps the choice on disk.
                    var p = prefsRepo.Load();
                    p.TelemetryOptOut = optOut;
                    prefsRepo.Save(p);
                });
        if (!uiAuditMode)
            telemetry.Start(BuildMetadata.AppVersion, featureGate.IsProUnlocked ? "pro" : "free");

        return new MainWindowViewModel(nativeEngine, repository, presetStore, prefsRepo, localization, licenseService, featureGate, browserLauncher, nativeInitError, telemetry, offlineTrial);
    }

    /// <summary>
    /// Fire-and-forget revocation sync. The UI runs even if this fails — the cached feed (or the
    /// empty set on first run) keeps the gate working until the next refresh.
    /// </summary>
    private static async System.Threading.Tasks.Task SyncRevocationsAsync(RevocationSyncService revSync, OfflineLicenseService licenseService)
    {
        try
        {
            // With ConfigureAwait(false), the fingerprints below may be applied on a thread-pool
            // thread rather than the UI thread.
            var result = await revSync.SyncOpportunisticAsync(DefaultRevocationFeedUri).ConfigureAwait(false);
            // Nothing is applied unless the feed reports an update with at least one fingerprint;
            // any exception, whether from the fetch or from applying, is swallowed by the catch
            // below.
            if (result.Updated && result.RevokedFingerprints.Count > 0)
                licenseService.ApplyRevokedFingerprints(result.RevokedFingerprints);
        }
        catch { /* Best effort — never block startup on a flaky network. */ }
    }

    private static StudioMasterEngine? CreateNativeEngine(out string? initError)
    {
        try
        {
            initError = null;
            return new StudioMasterEngine();
        }
        catch (Exception ex)
        {
            initError = ex.Message;
            return null;
        }
    }
}
