/*
 * Connects the window's controls to the main view model, routes keyboard shortcuts, keeps the
 * guided-tour spotlight aligned, and runs the open, save and export flows. Waveform, split-view
 * and spectrum EQ events are forwarded to the view model's seek, loop and EQ methods. The lazily
 * created dialog service supplies paths to those methods. Key handling checks, in order, the pro
 * modal, the active tour, a focused text box, Ctrl combinations, snapshot digits and then bare
 * keys. Paid flows check a pro feature before showing any dialog, and session and export work
 * reports exceptions through the status message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using StudioMaster.App.Controls;
using StudioMaster.Core.Licensing;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Models;
using StudioMaster.App.Services;
using StudioMaster.App.GuidedTours;

namespace StudioMaster.App.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Remembers which view model's Tour.TargetChanged is subscribed, so that exact instance can be
    /// unsubscribed when DataContext is replaced.
    /// </summary>
    private MainWindowViewModel? _boundVm;
    private StudioFileDialogService? _dialogs;
    /// <summary>
    /// Created on first access using this window's StorageProvider, then reused for every later
    /// dialog.
    /// </summary>
    private StudioFileDialogService Dialogs => _dialogs ??= new StudioFileDialogService(StorageProvider);
    public MainWindow()
    {
        InitializeComponent();
        // The code-built templates of the other partials, handed to the lists that show them.
        LanguageComboBox.ItemTemplate = LanguageItemTemplate;
        RecentFilesList.ItemTemplate = RecentFileItemTemplate;
        AudioDeviceComboBox.ItemTemplate = AudioOutputDeviceTemplate;
        TourMenuList.ItemTemplate = TourMenuItemTemplate;
        GenreComboBox.ItemTemplate = GenreProfileTemplate;
        PlatformPresetList.ItemTemplate = PlatformPresetTemplate;
        PlatformPresetList.ItemsPanel = EightColumnItemsPanel;
        CharacterComboBox.ItemTemplate = CharacterProfileTemplate;
        AutoMasterNotesList.ItemTemplate = new FuncDataTemplate<string>((_, _) => ItemTemplates.BuildDetailLine());
        SourceWarningsList.ItemTemplate = new FuncDataTemplate<string>((_, _) => ItemTemplates.BuildWarningNote());
        AiIssuesList.ItemTemplate = new FuncDataTemplate<string>((_, _) => ItemTemplates.BuildBulletLine());
        UserPresetComboBox.ItemTemplate = new FuncDataTemplate<object>((_, _) => ItemTemplates.BuildRackPresetName());
        QcChecksList.ItemTemplate = new FuncDataTemplate<QcCheckViewModel>((_, _) => ItemTemplates.BuildQcCheckCard());
        EqBandsList.ItemTemplate = EqBandTemplate;
        EqBandsList.ItemsPanel = EqBandsPanelTemplate;
        // Registered on the window itself, so a drop anywhere inside it reaches OnFileDrop.
        AddHandler(DragDrop.DropEvent, OnFileDrop);
        TitleBarDragArea.PointerPressed += OnTitleBarPointerPressed;
        TitleBarDragArea.DoubleTapped += (_, _) => ToggleMaximizeRestore();
        // Each handler reads DataContext when the event fires rather than capturing it, so a
        // replaced view model gets later events and a null DataContext makes them no-ops.
        WaveformView.SeekRequested += (_, ratio) =>
        {
            (DataContext as MainWindowViewModel)?.SeekRatio(ratio);
        };
        WaveformView.LoopRangeChanged += (_, range) =>
        {
            (DataContext as MainWindowViewModel)?.SetLoopRange(range.Start, range.End);
        };
        SpectrumEqView.BandSelected += (_, idx) =>
        {
            (DataContext as MainWindowViewModel)?.SelectEqBandByIndex(idx);
        };
        SpectrumEqView.BandMoved += (_, move) =>
        {
            (DataContext as MainWindowViewModel)?.MoveEqBand(move.Index, move.Freq, move.Gain);
        };
        SpectrumEqView.BandQAdjusted += (_, adj) =>
        {
            (DataContext as MainWindowViewModel)?.AdjustEqBandQ(adj.Index, adj.Q);
        };
        SpectrumEqView.BandAddRequested += (_, add) =>
        {
            (DataContext as MainWindowViewModel)?.AddEqBandAt(add.Freq, add.Gain);
        };
        // Both split-view waveforms call the same seek and loop methods as the main waveform, so
        // every view drives one shared playhead and loop range.
        SplitBeforeWaveform.SeekRequested += (_, ratio) => (DataContext as MainWindowViewModel)?.SeekRatio(ratio);
        SplitBeforeWaveform.LoopRangeChanged += (_, range) =>
        {
            (DataContext as MainWindowViewModel)?.SetLoopRange(range.Start, range.End);
        };
        SplitAfterWaveform.SeekRequested += (_, ratio) => (DataContext as MainWindowViewModel)?.SeekRatio(ratio);
        SplitAfterWaveform.LoopRangeChanged += (_, range) =>
        {
            (DataContext as MainWindowViewModel)?.SetLoopRange(range.Start, range.End);
        };
        // The curtain view forwards only seeks; it has no loop-range subscription.
        SplitCurtainView.SeekRequested += (_, ratio) => (DataContext as MainWindowViewModel)?.SeekRatio(ratio);
        DataContextChanged += OnMainWindowDataContextChanged;
        // Resizing moves controls, so the spotlight and card are recomputed after each size
        // change.
        SizeChanged += (_, _) => ScheduleTourSpotlightUpdate();
        KeyDown += OnMainWindowKeyDown;
        Activated += (_, _) => (DataContext as MainWindowViewModel)?.SyncSharedExternalState();
    }

    private void OnMainWindowDataContextChanged(object? sender, EventArgs e)
    {
        // Unsubscribing first keeps a previous view model's tour from still scheduling spotlight
        // updates on this window.
        if (_boundVm is not null)
        {
            _boundVm.Tour.TargetChanged -= OnTourTargetChanged;
        }

        _boundVm = DataContext as MainWindowViewModel;
        if (_boundVm is not null)
        {
            _boundVm.Tour.TargetChanged += OnTourTargetChanged;
        }
    }

    private void OnTourTargetChanged(object? sender, EventArgs e)
    {
        ScheduleTourSpotlightUpdate();
    }

    private void OnMainWindowKeyDown(object? sender, KeyEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        // While the pro modal is open, only Escape does anything here; every other key returns
        // without firing shortcuts and is left unhandled.
        if (vm.Licensing.IsProModalOpen)
        {
            if (e.Key == Key.Escape)
            {
                vm.Licensing.CloseProModalCommand.Execute(null);
                e.Handled = true;
            }
            return;
        }

        // While a tour runs, Right or Enter advances, Left goes back when possible, and Escape
        // closes. Left is marked handled even on the first step, and other keys do nothing.
        if (vm.Tour.IsActive)
        {
            if (e.Key == Key.Right || e.Key == Key.Enter)
            {
                vm.Tour.NextStep();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                if (vm.Tour.CanGoPrevious)
                {
                    vm.Tour.PreviousStep();
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                vm.Tour.Close();
                e.Handled = true;
            }
            return;
        }

        // Skips shortcuts while a text box has focus, so typed letters, digits and space stay in
        // the field.
        if (FocusManager?.GetFocusedElement() is TextBox)
        {
            return;
        }

        // Meta counts as Ctrl, so Cmd-based combinations behave the same as Ctrl ones.
        bool ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        bool shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

        // Marked handled even when nothing can be undone, so Ctrl+Z never falls through to the
        // bare-key switch.
        if (ctrl && e.Key == Key.Z && !shift)
        {
            if (vm.CanUndo)
            {
                vm.UndoRackCommand.Execute(null);
            }
            e.Handled = true;
        }
        else if ((ctrl && e.Key == Key.Y) || (ctrl && shift && e.Key == Key.Z))
        {
            // Redo is reached through either Ctrl+Y or Ctrl+Shift+Z.
            if (vm.CanRedo)
            {
                vm.RedoRackCommand.Execute(null);
            }
            e.Handled = true;
        }
        else if (ctrl && e.Key == Key.O)
        {
            // Reuses the button handlers with this window as sender, so the shortcut and the
            // button follow the same path, including the pro check for saving.
            OnOpenFileClick(this, new RoutedEventArgs());
            e.Handled = true;
        }
        else if (ctrl && e.Key == Key.S)
        {
            OnSaveSessionClick(this, new RoutedEventArgs());
            e.Handled = true;
        }
        else if (!ctrl)
        {
            // Digits 1–4, with no modifier or with Shift alone, select snapshot slots passed as
            // zero-based strings. For example, the 3 key or NumPad3 sends "2".
            if (e.KeyModifiers == KeyModifiers.None || e.KeyModifiers == KeyModifiers.Shift)
            {
                switch (e.Key)
                {
                    case Key.D1:
                    case Key.NumPad1:
                        vm.SwitchSnapshotSlotCommand.Execute("0");
                        e.Handled = true;
                        return;
                    case Key.D2:
                    case Key.NumPad2:
                        vm.SwitchSnapshotSlotCommand.Execute("1");
                        e.Handled = true;
                        return;
                    case Key.D3:
                    case Key.NumPad3:
                        vm.SwitchSnapshotSlotCommand.Execute("2");
                        e.Handled = true;
                        return;
                    case Key.D4:
                    case Key.NumPad4:
                        vm.SwitchSnapshotSlotCommand.Execute("3");
                        e.Handled = true;
                        return;
                }
            }
        }

        // Reached only when no earlier branch returned. Any modifier stops here, so Shift+Space or
        // Shift+L do nothing.
        if (e.KeyModifiers != KeyModifiers.None)
        {
            return;
        }

        // Each bare key is marked handled even when there is no audio or reference, so it never
        // triggers a focused control's default action.
        switch (e.Key)
        {
            case Key.Space:
                if (vm.HasAudio)
                {
                    vm.TogglePlayPauseCommand.Execute(null);
                }
                e.Handled = true;
                break;
            case Key.B:
                if (vm.HasAudio)
                {
                    vm.ToggleAbModeCommand.Execute(null);
                }
                e.Handled = true;
                break;
            case Key.C:
                if (vm.HasReference)
                {
                    vm.IsListeningReference = !vm.IsListeningReference;
                }
                e.Handled = true;
                break;
            case Key.L:
                if (vm.HasAudio)
                {
                    vm.LoopEnabled = !vm.LoopEnabled;
                }
                e.Handled = true;
                break;
        }
    }

    public void ScheduleTourSpotlightUpdate()
    {
        // Posting at Render priority defers the work until after layout, so control bounds reflect
        // the new tour step or window size.
        Dispatcher.UIThread.Post(UpdateTourSpotlight, DispatcherPriority.Render);
    }

    public void UpdateTourSpotlight()
    {
        // With no view model or no active tour, the cutout is cleared to an empty rect.
        if (DataContext is not MainWindowViewModel vm || !vm.Tour.IsActive)
        {
            TourBackdrop.TargetRect = default;
            return;
        }

        double w = RootShellBorder.Bounds.Width;
        double h = RootShellBorder.Bounds.Height;
        // Below 200 pixels in either dimension nothing is updated, so the previous cutout and card
        // position stay as they were.
        if (w < 200 || h < 200) return;

        Rect rect = default;
        // The target is looked up by name. A missing, hidden or 2-pixel-or-smaller control leaves
        // rect at default, which gives no cutout while the card is still placed.
        if (!string.IsNullOrWhiteSpace(vm.Tour.TargetName))
        {
            var ctrl = this.FindControl<Control>(vm.Tour.TargetName);
            if (ctrl is not null && ctrl.IsEffectivelyVisible)
            {
                // Translating into the overlay root's coordinates makes the rect line up with the
                // backdrop drawn there rather than with the control's parent.
                var pt = ctrl.TranslatePoint(new Point(0, 0), GuidedTourOverlayRoot);
                if (pt != null && ctrl.Bounds.Width > 2 && ctrl.Bounds.Height > 2)
                {
                    rect = new Rect(pt.Value, ctrl.Bounds.Size);
                }
            }
        }

        TourBackdrop.TargetRect = rect;

        // Position tooltip card using layout helper
        TourTooltipCard.Measure(new Size(390, double.PositiveInfinity));
        // The card is measured at 390 wide, and the size passed on is never below 390 by 215. For
        // example, a desired 300×180 becomes 390×215, while 390×260 stays 390×260.
        double cardW = Math.Max(390, TourTooltipCard.DesiredSize.Width);
        double cardH = Math.Max(215, TourTooltipCard.DesiredSize.Height);

        var pos = GuidedTourSpotlightLayout.ComputeCardPosition(rect, w, h, cardW, cardH, 16, 14);
        Canvas.SetLeft(TourTooltipCard, pos.X);
        Canvas.SetTop(TourTooltipCard, pos.Y);
    }

    private void OnTourMenuItemClick(object? sender, RoutedEventArgs e)
    {
        // The button's Tag carries the tour profile id, and the menu flyout is hidden before the
        // tour starts.
        if (sender is Button button && button.Tag is string profileId && DataContext is MainWindowViewModel vm)
        {
            GuidedTourMenuButton.Flyout?.Hide();
            vm.Tour.Start(profileId);
        }
    }

    private async void OnRecentFileClick(object? sender, RoutedEventArgs e)
    {
        if (sender is Button button && button.Tag is string path && DataContext is MainWindowViewModel vm)
        {
            SessionMenuButton.Flyout?.Hide();
            // A recent entry whose file has been moved or deleted is not loaded. Instead, a
            // localized load-failed status showing the path is set.
            if (File.Exists(path))
            {
                await vm.LoadAudioFileAsync(path);
            }
            else
            {
                vm.StatusMessage = vm.Loc.Format("Status.LoadFailed", path);
            }
        }
    }

    private async void OnImportOnnxPackClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        SessionMenuButton.Flyout?.Hide();
        // The dialog starts in the last remembered folder, and a picked file updates that folder
        // before the pack is imported.
        string? picked = await Dialogs.OpenOnnxModelFileAsync(vm.Loc["Header.OnnxTitle"], vm.LastOpenedFolder);
        if (picked is not null)
        {
            vm.RememberFolder(picked);
            vm.ImportOnnxStemPack(picked);
        }
    }

    /// <summary>
    /// Any exception from the action becomes the status message instead of propagating out of the
    /// async void handlers that call this.
    /// </summary>
    private static async Task RunSafeUiAsync(MainWindowViewModel vm, Func<Task> action)
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            vm.StatusMessage = ex.Message;
        }
    }

    private async void OnOpenSessionClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        SessionMenuButton.Flyout?.Hide();
        // A cancelled dialog returns null, and nothing is remembered or loaded.
        await RunSafeUiAsync(vm, async () =>
        {
            string? path = await Dialogs.OpenSessionFileAsync(vm.Loc["Dialog.OpenSession"], vm.LastOpenedFolder);
            if (path is not null)
            {
                vm.RememberFolder(path);
                await vm.LoadSessionProjectAsync(path);
            }
        });
    }

    private async void OnSaveSessionClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        SessionMenuButton.Flyout?.Hide();

        // The pro check runs before the dialog, so a failed check never shows the save picker.
        if (!vm.TryCheckProFeature(ProFeature.UnlimitedSessionSave))
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            // The suggestion comes from the loaded track name. For example, "Song.wav" suggests
            // "Song.smproj", while no audio or a blank name falls back to the default session
            // name.
            string? loadedName = vm.HasAudio ? Path.GetFileNameWithoutExtension(vm.LoadedFileName) : null;
            string suggestion = string.IsNullOrWhiteSpace(loadedName)
                ? "StudioMaster_Session.smproj"
                : loadedName + ".smproj";

            string? path = await Dialogs.SaveSessionFileAsync(vm.Loc["Dialog.SaveSession"], suggestion, vm.LastOpenedFolder);
            if (path is not null)
            {
                vm.RememberFolder(path);
                await vm.SaveSessionProjectAsync(path);
            }
        });
    }

    private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        var point = e.GetCurrentPoint(this);
        // Only a left press starts a window drag; other buttons are ignored.
        if (!point.Properties.IsLeftButtonPressed)
        {
            return;
        }

        // Presses that land inside a button, combo box or slider in the title bar go to that
        // control instead of moving the window.
        if (e.Source is Control sourceControl && IsInsideInteractiveControl(sourceControl))
        {
            return;
        }

        BeginMoveDrag(e);
    }

    /// <summary>
    /// Walks the Parent chain upward from the pressed control and returns true at the first Button,
    /// ComboBox or Slider ancestor, or false after the root.
    /// </summary>
    private static bool IsInsideInteractiveControl(Control control)
    {
        Control? current = control;
        while (current is not null)
        {
            if (current is Button || current is ComboBox || current is Slider)
            {
                return true;
            }

            current = current.Parent as Control;
        }

        return false;
    }

    private void OnMinimizeClick(object? sender, RoutedEventArgs e)
    {
        WindowState = WindowState.Minimized;
    }

    private void OnMaximizeRestoreClick(object? sender, RoutedEventArgs e)
    {
        ToggleMaximizeRestore();
    }

    private void ToggleMaximizeRestore()
    {
        WindowState = WindowState == WindowState.Maximized
            ? WindowState.Normal
            : WindowState.Maximized;
    }

    private void OnCloseClick(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void OnFileDrop(object? sender, DragEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        var files = e.DataTransfer.TryGetFiles();
        if (files is null)
        {
            return;
        }

        // Keeps only dropped items that have a local path, are supported audio and still exist on
        // disk. Everything else is silently dropped.
        IEnumerable<string> paths = files
            .Select(i => i.TryGetLocalPath())
            .Where(p => StudioFileDialogService.IsSupportedAudioFile(p!) && File.Exists(p))
            .Cast<string>();
        List<string> dropped = paths.ToList();

        // A drop with no usable files changes nothing, not even the remembered folder.
        if (dropped.Count == 0)
        {
            return;
        }

        // The remembered folder is taken from the first usable file only.
        vm.RememberFolder(dropped[0]);

        // Several files, or any drop while album batch mode is on, switch to the album view and
        // queue all files. For example, 3 files go to the album and 1 file outside album mode
        // loads directly.
        if (vm.IsAlbumBatchMode || dropped.Count > 1)
        {
            vm.ShowAlbumBatchViewCommand.Execute(null);
            vm.Album.AddAudioFiles(dropped);
            return;
        }

        await vm.LoadAudioFileAsync(dropped[0]);
    }

    private async void OnOpenFileClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        string? path = await Dialogs.OpenAudioFileAsync(vm.Loc["Dialog.OpenAudio"], vm.LastOpenedFolder);
        if (path is not null)
        {
            vm.RememberFolder(path);
            await vm.LoadAudioFileAsync(path);
        }
    }

    private async void OnExportSingleClick(object? sender, RoutedEventArgs e)
    {
        // Export first requires CanExport, then the single-master pro feature, and only then the
        // save dialog.
        if (DataContext is not MainWindowViewModel vm || !vm.CanExport)
        {
            return;
        }

        if (!vm.TryCheckProFeature(ProFeature.LosslessMasterExport))
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            // The suggested name follows the chosen format. For example, "Mix.wav" with FLAC
            // selected suggests "Mix_Master.flac", while any other format suggests
            // "Mix_Master.wav".
            string extension = vm.ExportFormat == ExportFormat.Flac ? "flac" : "wav";
            string suggestion = Path.GetFileNameWithoutExtension(vm.LoadedFileName) + "_Master." + extension;
            string? path = await Dialogs.SaveMasterFileAsync(vm.Loc["Dialog.ExportMaster"], suggestion, vm.ExportFormat, vm.LastOpenedFolder);
            if (path is not null)
            {
                vm.RememberFolder(path);
                await vm.ExportSingleMasterAsync(path);
            }
        });
    }

    private async void OnExportPackClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm || !vm.CanExport)
        {
            return;
        }

        if (!vm.TryCheckProFeature(ProFeature.DistributionPackExport))
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            // The distribution pack goes to a chosen folder rather than a file, and that folder
            // becomes the remembered folder before the export starts.
            string? path = await Dialogs.PickFolderAsync(vm.Loc["Dialog.ExportPack"], vm.LastOpenedFolder);
            if (path is not null)
            {
                vm.RememberFolder(path);
                await vm.ExportDistributionPackAsync(path);
            }
        });
    }
}
