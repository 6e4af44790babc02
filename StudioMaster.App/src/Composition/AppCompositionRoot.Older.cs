/*
 * Builds the main window view model from the native engine, the session, preset and preference
 * stores, localization and the offline licence service. Saved revocations are applied before the
 * view model exists. A detached task later applies any newer list to the same licence service. A
 * failed engine start becomes a null engine plus a message instead of an exception.
 */
using StudioMaster.App.Services;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;
using StudioMaster.Core.Projects;
using StudioMaster.NativeInterop;

namespace StudioMaster.App.Composition;

public static class AppCompositionRoot
{
    // Revocation list feed published for the app.
    private static readonly Uri DefaultRevocationFeedUri = new("https://releases.vendor.example/revocations.smrev");

    public static MainWindowViewModel CreateMainWindowViewModel()
    {
        // May return null, in which case initError carries the exception message and is handed on
        // to the view model.
        var engine = CreateNativeEngine(out var initError);
        var repository = new FileSessionProjectRepository();
        var userPresetStore = new UserPresetStore();
        var preferencesStore = new UserPreferencesStore();
        var prefs = preferencesStore.Load();
        var locDir = Path.Combine(UserPresetStore.GetDefaultAppDataDirectory(), "locales");
        // Preferences must load first, since their Language value picks the locale that is read
        // from the locales folder under the app data directory.
        var localization = new JsonLocalizationService(prefs.Language, locDir);

        // The licence service and the revocation sync service share this one verifier instance.
        var nativeVerifier = new NativeLicenseVerifier();
        var licenseService = new OfflineLicenseService(nativeVerifier: nativeVerifier);

        // Restore the persisted CRL (works offline) and try to refresh it in the background.
        var revSync = new RevocationSyncService(nativeVerifier: nativeVerifier);
        var revCache = revSync.LoadCached();
        if (revCache.RevokedFingerprints.Count > 0)
        {
            licenseService.ApplyRevokedFingerprints(revCache.RevokedFingerprints);
        }
        _ = SyncRevocationsAsync(revSync, licenseService); // fire-and-forget, never blocks startup

        var gate = new LicenseFeatureGate(licenseService);
        var linkOpener = new OsExternalLinkOpener();
        return new MainWindowViewModel(engine, repository, userPresetStore, preferencesStore, localization, licenseService, gate, linkOpener, initError);
    }

    private static async Task SyncRevocationsAsync(RevocationSyncService revSync, OfflineLicenseService licenseService)
    {
        try
        {
            // ConfigureAwait(false) lets the continuation run on a pool thread, so
            // ApplyRevokedFingerprints may be called off the UI thread.
            var fresh = await revSync.SyncOpportunisticAsync(DefaultRevocationFeedUri).ConfigureAwait(false);
            // The new list is applied only when the sync reports an update with at least one
            // fingerprint; otherwise any list applied at startup stays in force.
            if (fresh.Updated && fresh.RevokedFingerprints.Count > 0)
            {
                licenseService.ApplyRevokedFingerprints(fresh.RevokedFingerprints);
            }
        }
        catch
        {
            // Best effort: never surfaces an error, the app stays usable.
        }
    }

    private static StudioMasterEngine? CreateNativeEngine(out string? initError)
    {
        try
        {
            initError = null;
            return new StudioMasterEngine();
        }
        catch (Exception exception)
        {
            initError = exception.Message;
            return null;
        }
    }
}
