/*
 * Each click handler reads the view model from DataContext and quietly returns if it is missing or
 * the action is not currently allowed. It then opens a dialog inside RunSafeUiAsync. Every dialog
 * starts in vm.LastOpenedFolder, and the chosen path is passed to RememberFolder before the file
 * is loaded, queued or exported.
 */
using System.Collections.Concurrent;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using StudioMaster.App.Controls;
using StudioMaster.App.Services;
using StudioMaster.App.ViewModels;
using StudioMaster.Core.Licensing;

namespace StudioMaster.App.Views;

public partial class MainWindow : Window
{
    private async void OnOpenReferenceClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm)
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            var path = await Dialogs.OpenAudioFileAsync(
                vm.Loc["Dialog.OpenReference"],
                vm.LastOpenedFolder);
            if (path is not null)
            {
                vm.RememberFolder(path);
                // The path is remembered before loading, so it is kept even if the load does not
                // finish.
                await vm.LoadReferenceFileAsync(path);
            }
        });
    }

    private async void OnAlbumAddTracksClick(object? sender, RoutedEventArgs e)
    {
        // Returns before any dialog opens, so no picker appears while the queue cannot be edited.
        if (DataContext is not MainWindowViewModel vm || !vm.Album.CanEditQueue)
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            var paths = await Dialogs.OpenMultipleAudioFilesAsync(
                vm.Loc["Dialog.AddAlbumTracks"],
                vm.LastOpenedFolder);
            if (paths.Count > 0)
            {
                // Only the first picked path goes to RememberFolder, so several files still store
                // one folder.
                vm.RememberFolder(paths[0]);
                vm.Album.AddAudioFiles(paths);
            }
        });
    }

    private async void OnExportAlbumClick(object? sender, RoutedEventArgs e)
    {
        if (DataContext is not MainWindowViewModel vm || !vm.Album.CanExportAlbum)
        {
            return;
        }
        // The paid-feature check comes after CanExportAlbum and before the folder picker.
        if (!vm.TryCheckProFeature(ProFeature.AlbumBatchExport))
        {
            return;
        }

        await RunSafeUiAsync(vm, async () =>
        {
            var folder = await Dialogs.PickFolderAsync(
                vm.Loc["Dialog.ExportAlbum"],
                vm.LastOpenedFolder);
            if (folder is not null)
            {
                // Unlike the other two handlers, this passes RememberFolder a folder rather than a
                // file path.
                vm.RememberFolder(folder);
                await vm.Album.ExportAlbumAsync(folder);
            }
        });
    }
}
