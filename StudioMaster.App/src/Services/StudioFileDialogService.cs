/*
 * Wraps the storage provider's pickers so that each dialog returns plain local paths instead of
 * storage items. Every picker first turns a remembered folder into a start location, then maps the
 * selection to a path, returning null or an empty list on cancel or for non-local items. Audio
 * pickers filter by a shared pattern list and add an all-files choice, while the session, model
 * and export dialogs offer only their own types. A static extension check lets callers test
 * dropped or typed paths against the same audio formats.
 */
using Avalonia.Platform.Storage;
using StudioMaster.Core.Models;

namespace StudioMaster.App.Services;

/// <summary>
/// Wrapper attorno all'API moderna ``StorageProvider`` di Avalonia.
/// Consolida i pattern di file-picker che altrimenti verrebbero duplicati
/// nei code-behind.
/// </summary>
public sealed class StudioFileDialogService
{
    /// <summary>
    /// Glob patterns for the picker filters. They must stay in step with the extension set below,
    /// which checks paths by extension instead.
    /// </summary>
    public static readonly string[] AudioPatterns =
    {
        "*.wav", "*.flac", "*.mp3", "*.aiff", "*.aif", "*.ogg", "*.m4a",
    };

    /// <summary>
    /// Case-insensitive, so "SONG.WAV" and "song.wav" both match.
    /// </summary>
    private static readonly HashSet<string> SupportedAudioExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".wav", ".flac", ".mp3", ".aiff", ".aif", ".ogg", ".m4a",
    };

    private readonly IStorageProvider _provider;

    public StudioFileDialogService(IStorageProvider storageProvider)
    {
        _provider = storageProvider;
    }

    public static bool IsSupportedAudioFile(string? path)
    {
        // Path.GetExtension returns the last dot segment with its dot. For example,
        // "mix.final.FLAC" gives ".FLAC", which matches. A path with no extension never matches.
        return !string.IsNullOrWhiteSpace(path) && SupportedAudioExtensions.Contains(Path.GetExtension(path));
    }

    /// <summary>
    /// Apre una singola selezione di file audio. Restituisce <c>null</c>
    /// se l'utente ha annullato.
    /// </summary>
    public async Task<string?> OpenAudioFileAsync(string title, string? lastFolder)
    {
        // The start folder is awaited before the options are built. When no folder resolves, the
        // platform chooses where the dialog opens.
        var result = await _provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Audio (WAV, FLAC, MP3, AIFF, OGG, M4A)") { Patterns = AudioPatterns },
                FilePickerFileTypes.All,
            },
        });
        // An empty result means the user cancelled. TryGetLocalPath can also give null when the
        // chosen item has no local file path.
        return result.Count > 0 ? result[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// Apre una selezione multipla di file audio.
    /// Restituisce lista vuota se annullato o nessun path locale.
    /// </summary>
    public async Task<IReadOnlyList<string>> OpenMultipleAudioFilesAsync(string title, string? lastFolder)
    {
        var results = await _provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = true,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Audio (WAV, FLAC, MP3, AIFF, OGG, M4A)") { Patterns = AudioPatterns },
                FilePickerFileTypes.All,
            },
        });
        // OfType drops items that have no local path, so the list can be shorter than the
        // selection, or empty.
        return results.Select(f => f.TryGetLocalPath()).OfType<string>().ToList();
    }

    /// <summary>
    /// Apre la selezione di un file sessione (.smproj).
    /// </summary>
    public async Task<string?> OpenSessionFileAsync(string title, string? lastFolder)
    {
        var result = await _provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter = new[]
            {
                new FilePickerFileType("Session LufsForge")
                {
                    // Only session files are offered here, with no all-files fallback.
                    Patterns = new[] { "*.smproj" },
                },
            },
        });
        return result.Count > 0 ? result[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// Apre la selezione di un modello <c>.onnx</c>.
    /// </summary>
    public async Task<string?> OpenOnnxModelFileAsync(string title, string? lastFolder)
    {
        var result = await _provider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeFilter = new[]
            {
                new FilePickerFileType("ONNX Neural Stem Pack")
                {
                    Patterns = new[] { "*.onnx" },
                },
            },
        });
        return result.Count > 0 ? result[0].TryGetLocalPath() : null;
    }

    /// <summary>
    /// Dialog di salvataggio della sessione LufsForge.
    /// </summary>
    public async Task<string?> SaveSessionFileAsync(string title, string suggestedFileName, string? lastFolder)
    {
        var result = await _provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = "smproj",
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeChoices = new[]
            {
                new FilePickerFileType("Session LufsForge")
                {
                    Patterns = new[] { "*.smproj" },
                },
            },
        });
        // The save picker returns a single item, or null on cancel, hence the null-conditional.
        return result?.TryGetLocalPath();
    }

    /// <summary>
    /// Dialog di salvataggio per il master esportato.
    /// Privilegia una estensione in base a <paramref name="format"/>.
    /// </summary>
    public async Task<string?> SaveMasterFileAsync(
        string title,
        string suggestedFileName,
        ExportFormat format,
        string? lastFolder)
    {
        // Only Flac selects FLAC, and every other format falls back to WAV. This sets both the
        // default extension and which type is listed first. For example, Flac gives "flac" with
        // FLAC then WAV, and any other format gives "wav" with WAV then FLAC.
        var ext = format == ExportFormat.Flac ? "flac" : "wav";
        var wavType = new FilePickerFileType("WAV Lossless") { Patterns = new[] { "*.wav" } };
        var flacType = new FilePickerFileType("FLAC Lossless") { Patterns = new[] { "*.flac" } };
        var result = await _provider.SaveFilePickerAsync(new FilePickerSaveOptions
        {
            Title = title,
            SuggestedFileName = suggestedFileName,
            DefaultExtension = ext,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
            FileTypeChoices = format == ExportFormat.Flac
                ? new[] { flacType, wavType }
                : new[] { wavType, flacType },
        });
        return result?.TryGetLocalPath();
    }

    /// <summary>
    /// Folder picker riusabile.
    /// </summary>
    public async Task<string?> PickFolderAsync(string title, string? lastFolder)
    {
        var result = await _provider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = title,
            AllowMultiple = false,
            SuggestedStartLocation = await ResolveStartFolderAsync(lastFolder),
        });
        // Single selection, so only the first folder is read.
        return result.Count > 0 ? result[0].TryGetLocalPath() : null;
    }

    private async Task<IStorageFolder?> ResolveStartFolderAsync(string? lastFolder)
    {
        // Blank or nonexistent folders are rejected before the provider is asked, so a stale
        // remembered path gives no start location.
        if (string.IsNullOrWhiteSpace(lastFolder) || !Directory.Exists(lastFolder))
            return null;
        try
        {
            // Provider errors become null, so a folder that fails to resolve never stops the
            // dialog from opening.
            return await _provider.TryGetFolderFromPathAsync(lastFolder);
        }
        catch
        {
            return null;
        }
    }
}
