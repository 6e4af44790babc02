/*
 * Holds main-screen view-model helpers: setters that route status text, busy, compare and tab
 * state into observable properties, and two debounce tick handlers that stop their timer before
 * acting so the work runs once per quiet period.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;

namespace StudioMaster.App.ViewModels;

public sealed partial class MainWindowViewModel : ObservableObject, IDisposable
{
    private void SetStatus(string msg) => StatusMessage = msg;
    /// <summary>
    /// A null argument leaves that setting untouched; any split value, true or false, also clears
    /// album batch mode.
    /// </summary>
    private void SetUiState(bool? splitMode, int? tabIndex)
    {
        if (splitMode.HasValue)
        {
            IsAlbumBatchMode = false;
            IsSplitCompareMode = splitMode.Value;
        }

        if (tabIndex.HasValue)
        {
            SelectedRackTabIndex = tabIndex.Value;
        }
    }
    private void SetCompareView(string msg) => StatusMessage = msg;
    private void SetAlbumStatus(string msg) => StatusMessage = msg;
    private void SetBusy(bool busy) => IsBusy = busy;
    private async void OnAnalysisDebounceTimerTick(object? sender, EventArgs e)
    {
        _analysisDebounceTimer.Stop();
        await RunPreviewAnalysisAsync();
    }

    private void OnHistoryDebounceTimerTick(object? sender, EventArgs e)
    {
        _historyDebounceTimer.Stop();
        // History listeners are notified only when RecordState reports that it stored an entry.
        if (_history.RecordState(BuildParams())) NotifyHistoryStateChanged();
    }
}
