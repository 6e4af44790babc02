/*
 * Wraps Avalonia's IStorageProvider to show native open, save and folder pickers for audio,
 * session (.smproj), ONNX model and master files, and turns each pick into a local filesystem path
 * or null. Every picker first passes the caller's last-used folder through
 * ResolveStartFolderAsync, which yields null when that folder cannot be used, so the platform
 * chooses its own start location. Single-pick methods return the first local path, or null when
 * cancelled, and the multi-pick method drops items that have no local path. IsSupportedAudioFile
 * is static and checks a path's extension without opening any dialog.
 */
using Avalonia.Platform.Storage;
using StudioMaster.Core.Models;
using StudioMaster.Core.Services;

namespace StudioMaster.App.Services;

/// <summary>
/// Avalonia-backed file dialog service. Uses IStorageProvider (modern API since 11.0).
/// </summary>
public sealed class StudioFileDialogService
{
    /// <summary>
    /// Glob patterns for the audio picker filter; they name the same formats as
    /// SupportedAudioExtensions, which holds them in the dotted form that Path.GetExtension
    /// returns.
    /// </summary>
    public static readonly string[] AudioPatterns =
    [
        "*.wav", "*.flac", "*.mp3", "*.aiff", "*.aif", "*.ogg", "*.m4a"
    ];

    /// <summary>
    /// Compared case-insensitively, so "Take1.WAV" and "take1.wav" are both accepted.
    /// </summary>
    private static readonly HashSet<string> SupportedAudioExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".wav", ".flac", ".mp3", ".aiff", ".aif", ".ogg", ".m4a"
    };

    private readonly IStorageProvider _storageProvider;

    public StudioFileDialogService(IStorageProvider storageProvider)
    {
        _storageProvider = storageProvider;
    }

    public static bool IsSupportedAudioFile(string? path)
    {
        // Path.GetExtension keeps the leading dot, so "mix.FLAC" gives ".FLAC", which the
        // case-insensitive set matches; a path with no extension is never found in the set.
        return !string.IsNullOrWhiteSpace(path) &&
               SupportedAudioExtensions.Contains(Path.GetExtension(path));
    }

    public async Task<string?> OpenAudioFileAsync(string title, string? lastFolder)
    {
        var files = await _storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter =
            [
                new FilePickerFileType("Audio (WAV, FLAC, MP3, AIFF, OGG, M4A)")
                {
                    // FilePickerFileTypes.All is offered after this filter, so the user can still
                    // return a non-audio file; IsSupportedAudioFile can check the result.
                    Patterns = AudioPatterns
                },
                FilePickerFileTypes.All
            ]
        });

        // TryGetLocalPath gives null for an item with no local path, so null here means either a
        // cancelled dialog or a non-local pick.
        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    public async Task<IReadOnlyList<string>> OpenMultipleAudioFilesAsync(string title, string? lastFolder)
    {
        var files = await _storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = true,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter =
            [
                new FilePickerFileType("Audio (WAV, FLAC, MP3, AIFF, OGG, M4A)")
                {
                    Patterns = AudioPatterns
                },
                FilePickerFileTypes.All
            ]
        });

        // OfType<string> removes the null paths, so the list holds only usable local paths and is
        // empty when the dialog is cancelled.
        return files.Select(f => f.TryGetLocalPath())
                    .OfType<string>()
                    .ToList();
    }

    public async Task<string?> OpenSessionFileAsync(string title, string? lastFolder)
    {
        var files = await _storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter =
            [
                new FilePickerFileType("Session LufsForge")
                {
                    // Only .smproj is offered here, with no all-files choice, unlike the audio
                    // pickers.
                    Patterns = ["*.smproj"]
                }
            ]
        });

        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    public async Task<string?> SaveSessionFileAsync(
        string title, string suggestedFileName, string? lastFolder)
    {
        var file = await _storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = "smproj",
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeChoices =
            [
                new FilePickerFileType("Session LufsForge")
                {
                    Patterns = ["*.smproj"]
                }
            ]
        });

        // A null file means the save dialog was cancelled.
        return file?.TryGetLocalPath();
    }

    public async Task<string?> OpenOnnxModelFileAsync(string title, string? lastFolder)
    {
        var files = await _storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter =
            [
                new FilePickerFileType("ONNX Neural Stem Pack")
                {
                    Patterns = ["*.onnx"]
                }
            ]
        });

        return files.Count > 0 ? files[0].TryGetLocalPath() : null;
    }

    public async Task<string?> SaveMasterFileAsync(
        string title, string suggestedFileName, ExportFormat format, string? lastFolder)
    {
        // Every format other than Flac falls back to the wav extension. Both types stay selectable
        // in the dialog, so the returned path may not match the format.
        var ext = format == ExportFormat.Flac ? "flac" : "wav";
        var file = await _storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = ext,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeChoices =
            [
                new FilePickerFileType("WAV Lossless") { Patterns = ["*.wav"] },
                new FilePickerFileType("FLAC Lossless") { Patterns = ["*.flac"] }
            ]
        });

        return file?.TryGetLocalPath();
    }

    public async Task<string?> PickFolderAsync(string title, string? lastFolder)
    {
        var folders = await _storageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder)
        });

        return folders.Count > 0 ? folders[0].TryGetLocalPath() : null;
    }

    private async Task<IStorageFolder?> ResolveStartFolderAsync(string? lastFolder)
    {
        // Checking that the folder exists first means the provider is only asked for folders that
        // are on disk.
        if (string.IsNullOrWhiteSpace(lastFolder) || !Directory.Exists(lastFolder))
            return null;

        try
        {
            // Any exception from the provider is swallowed and turned into null, so a stale
            // remembered folder never stops the dialog from opening.
            return await _storageProvider.TryGetFolderFromPathAsync(lastFolder);
        }
        catch
        {
            return null;
        }
    }
}
