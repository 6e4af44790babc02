/*
 * Exposes licence state to the UI as observable properties and commands, backed by a licence
 * service, a feature gate and a localization service. Each licence change (activate, clear, reload
 * from disk) follows the same steps: it rebuilds the localized summary from the service's current
 * status, raises change notification for IsProUnlocked, and reports through the injected status
 * callback. The Pro modal is driven by IsProModalOpen, ProModalReason and the inline feedback
 * fields. Opening the modal always resets the feedback, and a failed activation leaves it open
 * with an error.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;

namespace StudioMaster.App.ViewModels;

/// <summary>
/// Handles licensing UI state and interactions (activation, clear, Pro feature prompts).
/// </summary>
public sealed partial class LicensingViewModel : ObservableObject
{
    public const string DefaultCheckoutUrl = "https://www.vendor.example/product/#pricing";
    public const string DefaultCheckoutUrlEn = "https://www.vendor.example/en/product/#pricing";

    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureGate _featureGate;
    private readonly ILocalizationService _localization;
    private readonly IExternalLinkOpener _linkOpener;
    private readonly Action<string> _setStatus;
    /// <summary>
    /// Receives the current unlocked value after licence changes; when null, no one is notified.
    /// </summary>
    private readonly Action<bool>? _onProStatusChanged;

    [ObservableProperty]
    private string _licenseKeyInput = string.Empty;

    [ObservableProperty]
    private string _licenseSummaryText;

    [ObservableProperty]
    private bool _isProModalOpen;

    [ObservableProperty]
    private string _proModalReason = string.Empty;

    [ObservableProperty]
    private string _modalFeedbackMessage = string.Empty;

    [ObservableProperty]
    private bool _isModalFeedbackError;

    public LicensingViewModel(
        ILicenseService licenseService,
        ILicenseFeatureGate featureGate,
        ILocalizationService localization,
        IExternalLinkOpener linkOpener,
        Action<string> setStatus,
        Action<bool>? onProStatusChanged = null)
    {
        _licenseService = licenseService;
        _featureGate = featureGate;
        _localization = localization;
        _linkOpener = linkOpener;
        _setStatus = setStatus;
        _onProStatusChanged = onProStatusChanged;

        // Sets the backing field directly, so no change notification is raised during
        // construction.
        _licenseSummaryText = _licenseService.CurrentStatus.GetLocalizedSummary(_localization.CurrentLanguage);
    }

    /// <summary>
    /// A message that is empty or only whitespace counts as no feedback.
    /// </summary>
    public bool HasModalFeedback => !string.IsNullOrWhiteSpace(ModalFeedbackMessage);

    partial void OnModalFeedbackMessageChanged(string value)
    {
        // HasModalFeedback is computed, so bindings only refresh because this generated hook
        // raises its notification.
        OnPropertyChanged(nameof(HasModalFeedback));
    }

    /// <summary>
    /// Read straight from the gate and not observable on its own, so each method that changes the
    /// licence raises OnPropertyChanged for it by hand.
    /// </summary>
    public bool IsProUnlocked => _featureGate.IsProUnlocked;

    public void RefreshLocalization()
    {
        LicenseSummaryText = _licenseService.CurrentStatus.GetLocalizedSummary(_localization.CurrentLanguage);
    }

    /// <summary>
    /// Re-reads the persisted license state from disk
    /// and refreshes all display bindings and Pro gate state.
    /// </summary>
    public void RefreshFromDisk()
    {
        // Captured before the reload so the callback fires only on a real transition: if it was
        // false and is true after reloading, the callback gets true; if nothing changed, there is
        // no call.
        var previousProUnlocked = IsProUnlocked;
        _licenseService.ReloadFromDisk();
        LicenseSummaryText = _licenseService.CurrentStatus.GetLocalizedSummary(_localization.CurrentLanguage);
        OnPropertyChanged(nameof(IsProUnlocked));
        if (previousProUnlocked != IsProUnlocked)
        {
            _onProStatusChanged?.Invoke(IsProUnlocked);
        }
    }

    public bool TryCheckProFeature(ProFeature feature)
    {
        var decision = _featureGate.Evaluate(feature);
        // When access is denied, the localized reason goes to both the status bar and the modal,
        // and stale feedback is cleared; returning false tells the caller not to run the feature.
        if (!decision.IsAllowed)
        {
            var message = _localization.GetString(decision.ReasonKey);
            _setStatus(message);
            ProModalReason = message;
            ModalFeedbackMessage = string.Empty;
            IsModalFeedbackError = false;
            IsProModalOpen = true;
            return false;
        }

        return true;
    }

    [RelayCommand]
    private void ActivateLicense()
    {
        // The summary and the gate notification are refreshed whether activation succeeds or
        // fails.
        var status = _licenseService.ActivateKey(LicenseKeyInput);
        LicenseSummaryText = _licenseService.CurrentStatus.GetLocalizedSummary(_localization.CurrentLanguage);
        OnPropertyChanged(nameof(IsProUnlocked));

        if (status.IsActivated)
        {
            ModalFeedbackMessage = string.Empty;
            IsModalFeedbackError = false;
            _setStatus(LicenseSummaryText);
            LicenseKeyInput = string.Empty;
            IsProModalOpen = false;
            // Unlike RefreshFromDisk, this fires on every successful activation, even if Pro was
            // already unlocked.
            _onProStatusChanged?.Invoke(IsProUnlocked);
            return;
        }

        // Keep modal open and show inline validation so users can retry immediately.
        var errorMessage = string.IsNullOrWhiteSpace(status.ErrorMessage)
            ? _localization.GetString("ProGate.InvalidKey")
            : status.ErrorMessage!;

        ModalFeedbackMessage = errorMessage;
        IsModalFeedbackError = true;
        _setStatus(errorMessage);
    }

    [RelayCommand]
    private void ClearLicense()
    {
        _licenseService.ClearLicense();
        LicenseSummaryText = _licenseService.CurrentStatus.GetLocalizedSummary(_localization.CurrentLanguage);
        ModalFeedbackMessage = string.Empty;
        IsModalFeedbackError = false;
        OnPropertyChanged(nameof(IsProUnlocked));
        // Fires unconditionally, whatever the previous unlocked state was.
        _onProStatusChanged?.Invoke(IsProUnlocked);
        _setStatus(LicenseSummaryText);
    }

    [RelayCommand]
    private void OpenProModal()
    {
        // Manual opening shows a generic subtitle instead of a gate denial reason.
        ProModalReason = _localization.GetString("ProModal.Subtitle");
        ModalFeedbackMessage = string.Empty;
        IsModalFeedbackError = false;
        IsProModalOpen = true;
    }

    [RelayCommand]
    private void CloseProModal()
    {
        IsProModalOpen = false;
    }

    [RelayCommand]
    private void OpenCheckoutUrl()
    {
        // Only a language of "fr", in any letter case, selects the first constant; every other
        // language, including null, gets the English page.
        var url = string.Equals(_localization.CurrentLanguage, "fr", StringComparison.OrdinalIgnoreCase)
            ? DefaultCheckoutUrl
            : DefaultCheckoutUrlEn;

        if (!_linkOpener.TryOpenUrl(url))
        {
            // If the link cannot be opened, the URL is shown through the status callback instead.
            _setStatus(url);
        }
    }
}
