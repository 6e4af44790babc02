/*
 * Connects the license service and the feature gate to the UI. TryCheckProFeature asks the gate
 * about a feature; when access is refused, it shows the localized reason in the status bar and
 * opens the upgrade modal. Activation and removal call the license service, then copy its summary
 * into LicenseSummaryText and raise a change for IsProUnlocked, which is read from the gate rather
 * than stored. The checkout command opens the purchase page, and if it cannot, it shows the
 * address in the status bar instead.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using StudioMaster.Core.Abstractions;
using StudioMaster.Core.Licensing;
using StudioMaster.Core.Localization;

namespace StudioMaster.App.ViewModels;

/// <summary>ViewModel du panneau Licence / pro modal purchase.</summary>
public sealed partial class LicensingViewModel : ObservableObject
{
    /// <summary>Page de checkout.</summary>
    public const string DefaultCheckoutUrl = "https://checkout.example/product#pricing";

    private readonly ILicenseService _licenseService;
    private readonly ILicenseFeatureGate _featureGate;
    private readonly ILocalizationService _localization;
    private readonly IExternalLinkOpener _linkOpener;
    private readonly Action<string> _setStatus;

    public LicensingViewModel(
        ILicenseService licenseService,
        ILicenseFeatureGate featureGate,
        ILocalizationService localization,
        IExternalLinkOpener linkOpener,
        Action<string> setStatus)
    {
        _licenseService = licenseService;
        _featureGate = featureGate;
        _localization = localization;
        _linkOpener = linkOpener;
        _setStatus = setStatus;
        // Sets the backing field directly, so no change notification fires during construction.
        _licenseSummaryText = _licenseService.CurrentStatus.SummaryText;
    }

    [ObservableProperty]
    private string _licenseKeyInput = string.Empty;

    [ObservableProperty]
    private string _licenseSummaryText;

    [ObservableProperty]
    private bool _isProModalOpen;

    [ObservableProperty]
    private string _proModalReason = string.Empty;

    public bool IsProUnlocked => _featureGate.IsProUnlocked;

    /// <summary>
    /// Vérifie l'accès à une fonctionnalité Pro. Si verrouillée, ouvre la modale et retourne false.
    /// </summary>
    public bool TryCheckProFeature(ProFeature feature)
    {
        var decision = _featureGate.Evaluate(feature);
        if (!decision.IsAllowed)
        {
            // The refusal reason is a localization key on the decision, turned into text here and
            // reused for both the status bar and the modal.
            var reason = _localization.GetString(decision.ReasonKey);
            _setStatus(reason);
            ProModalReason = reason; // Renvoie la raison dans la modale pour l'affichage riche
            IsProModalOpen = true;
            return false;
        }
        return true;
    }

    [RelayCommand]
    private void ActivateLicense()
    {
        var status = _licenseService.ActivateKey(LicenseKeyInput);
        LicenseSummaryText = status.SummaryText;
        // IsProUnlocked has no backing field, so bindings refresh only because of this explicit
        // notification.
        OnPropertyChanged(nameof(IsProUnlocked));
        // On success the status shows the summary; on failure it shows the service error, or the
        // generic gate message when that error is null.
        _setStatus(status.IsActivated ? status.SummaryText : status.ErrorMessage ?? _localization.GetString("ProGate.Generic"));
        if (status.IsActivated)
        {
            // On failure the typed key stays in the input; only a successful activation clears it
            // and closes the modal.
            LicenseKeyInput = string.Empty;
            IsProModalOpen = false;
        }
    }

    [RelayCommand]
    private void ClearLicense()
    {
        _licenseService.ClearLicense();
        // After clearing, the summary is read again from CurrentStatus.
        LicenseSummaryText = _licenseService.CurrentStatus.SummaryText;
        OnPropertyChanged(nameof(IsProUnlocked));
        _setStatus(LicenseSummaryText);
    }

    [RelayCommand]
    private void OpenProModal()
    {
        // When opened by hand, the modal shows a generic subtitle in place of a feature's refusal
        // reason.
        ProModalReason = _localization.GetString("ProModal.Subtitle");
        IsProModalOpen = true;
    }

    [RelayCommand]
    private void CloseProModal() => IsProModalOpen = false;

    [RelayCommand]
    private void OpenCheckoutUrl()
    {
        // If the page cannot be opened, its address goes into the status bar so it stays visible.
        if (!_linkOpener.TryOpenUrl(DefaultCheckoutUrl))
        {
            _setStatus(DefaultCheckoutUrl);
        }
    }
}
