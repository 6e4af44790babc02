/*
 * Tracks an offline trial period and a count of free Stem Cut uses in two sealed JSON copies,
 * reconciling them on every read. Refresh and TryConsumeStemCutTrial take the same lock and call
 * LoadOrInitLocked, which reads both copies, merges them and rewrites them. They then turn the
 * result into a TrialStateSnapshot and store it in Current. The merge keeps the earliest
 * first-seen time and the highest last-seen time and use count. If either copy fails its checks,
 * both copies are replaced with an exhausted state. SaveLocked re-seals the state and writes the
 * same JSON to both paths.
 */
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;
using StudioMaster.Core.Projects;

namespace StudioMaster.Core.Licensing;

/// <summary>
/// Offline 14-day trial + Stem Cut uses. Primary: trial_state.json in the app data directory;
/// mirror: %LocalAppData%\LufsForge\.trial_mirror
/// (either copy tampered => trial denied).
/// </summary>
public sealed class OfflineTrialStateService : ITrialStateService
{
    public const int TrialCleanDays = 14;
    public const int StemCutFreeLimit = 10;

    private const string FileName = "trial_state.json";
    private const string MirrorFileName = ".trial_mirror";
    /// <summary>
    /// The seal keeps the first 16 of SHA-256's 32 bytes, which gives 32 hex characters.
    /// </summary>
    private const int SealBytes = 16;
    private const string Pepper = "lf-trial-seal-v1";

    private static readonly JsonSerializerOptions JsonOpts = new() { WriteIndented = true };
    /// <summary>
    /// Files are written without a BOM, and ReadTrialFile strips a leading BOM anyway.
    /// </summary>
    private static readonly System.Text.Encoding Utf8NoBom = new System.Text.UTF8Encoding(false);

    private sealed class TrialStateDto
    {
        /// <summary>
        /// A version of zero or below makes ReadTrialFile report the file as tampered.
        /// </summary>
        [JsonPropertyName("v")] public int Version { get; set; } = 1;
        [JsonPropertyName("first_seen_utc")] public long FirstSeenUtc { get; set; }
        [JsonPropertyName("last_seen_utc")] public long LastSeenUtc { get; set; }
        [JsonPropertyName("stem_cut_uses")] public int StemCutUses { get; set; }
        /// <summary>
        /// SaveLocked always sets Sig before serializing, so a null Sig only comes from a file
        /// written elsewhere.
        /// </summary>
        [JsonPropertyName("sig"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? Sig { get; set; }
    }

    /// <summary>
    /// Per-file seal: truncated SHA-256 over the peppered, pipe-separated trial fields.
    /// </summary>
    public static string ComputeSeal(int version, long firstSeenUtc, long lastSeenUtc, int stemCutUses)
    {
        // The invariant culture keeps the numbers in plain ASCII digits, so the seal is the same
        // on any machine. For example, fields 1, 1000, 2000 and 3 give the Pepper value followed
        // by "|1|1000|2000|3".
        var raw = string.Create(System.Globalization.CultureInfo.InvariantCulture,
            $"{Pepper}|{version}|{firstSeenUtc}|{lastSeenUtc}|{stemCutUses}");
        var hash = SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(raw));
        return Convert.ToHexString(hash.AsSpan(0, SealBytes)).ToLowerInvariant();
    }

    /// <summary>
    /// Missing covers an absent, unreadable or blank file. Tampered covers bad JSON, out-of-range
    /// fields or a seal mismatch.
    /// </summary>
    private enum ParseOutcome
    {
        Missing,
        Valid,
        ValidLegacyUnsigned,
        Tampered
    }

    private readonly string _storageDir;
    private readonly string _filePath;
    private readonly string _mirrorPath;
    private readonly Func<DateTimeOffset> _clock;
    /// <summary>
    /// The lock serializes each load, modify and save sequence, but only among threads that use
    /// this instance.
    /// </summary>
    private readonly object _gate = new();

    public OfflineTrialStateService(string? storageDirectory = null, Func<DateTimeOffset>? clock = null)
    {
        _storageDir = storageDirectory ?? UserPresetStore.GetDefaultAppDataDirectory();
        _filePath = Path.Combine(_storageDir, FileName);
        _mirrorPath = ResolveMirrorPath(_storageDir);
        _clock = clock ?? (() => DateTimeOffset.UtcNow);
        // Construction already reads and may write both files.
        Current = Refresh();
    }

    public TrialStateSnapshot Current { get; private set; }

    public TrialStateSnapshot Refresh()
    {
        lock (_gate)
        {
            var now = _clock().ToUnixTimeSeconds();
            var dto = LoadOrInitLocked(now);
            Current = ToSnapshot(dto, now);
            return Current;
        }
    }

    public bool TryConsumeStemCutTrial(bool isProUnlocked, out TrialStateSnapshot updated)
    {
        // The Pro path never increments the counter, but it still refreshes the state and persists
        // it.
        if (isProUnlocked)
        {
            updated = Refresh();
            return true;
        }

        lock (_gate)
        {
            var now = _clock().ToUnixTimeSeconds();
            var dto = LoadOrInitLocked(now);
            // At the limit (10 uses), the request is denied and the count is left unchanged.
            if (dto.StemCutUses >= StemCutFreeLimit)
            {
                Current = ToSnapshot(dto, now);
                updated = Current;
                return false;
            }

            dto.StemCutUses++;
            if (now > dto.LastSeenUtc)
                dto.LastSeenUtc = now;
            SaveLocked(dto);
            Current = ToSnapshot(dto, now);
            updated = Current;
            return true;
        }
    }

    private static string ResolveMirrorPath(string storageDir)
    {
        var defaultAppData = UserPresetStore.GetDefaultAppDataDirectory();
        // Paths are compared as normalized full paths, ignoring case and trailing separators, so
        // only the default directory puts the mirror under LocalApplicationData.
        if (string.Equals(
                Path.GetFullPath(storageDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                Path.GetFullPath(defaultAppData).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar),
                StringComparison.OrdinalIgnoreCase))
        {
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (!string.IsNullOrWhiteSpace(local))
                return Path.Combine(local, "LufsForge", MirrorFileName);
        }

        // Tests / custom roots: keep mirror under the same storage root.
        return Path.Combine(storageDir, MirrorFileName);
    }

    private static (ParseOutcome Outcome, TrialStateDto? Dto) ReadTrialFile(string path)
    {
        if (!File.Exists(path))
            return (ParseOutcome.Missing, null);

        string? json;
        try
        {
            json = File.ReadAllText(path, System.Text.Encoding.UTF8);
        }
        catch (IOException)
        {
            // Read failures count as Missing, not Tampered, so a file that is locked or unreadable
            // does not deny the trial, and the other copy can still supply the state.
            return (ParseOutcome.Missing, null);
        }
        catch (UnauthorizedAccessException)
        {
            return (ParseOutcome.Missing, null);
        }

        var trimmed = json.TrimStart('\uFEFF').Trim();
        if (string.IsNullOrEmpty(trimmed))
            return (ParseOutcome.Missing, null);

        try
        {
            var dto = JsonSerializer.Deserialize<TrialStateDto>(trimmed);
            // Any of these out-of-range values makes the result Tampered, even when a seal is
            // present.
            if (dto is null || dto.Version <= 0 || dto.FirstSeenUtc <= 0 || dto.StemCutUses < 0)
                return (ParseOutcome.Tampered, null);

            var expected = ComputeSeal(dto.Version, dto.FirstSeenUtc, dto.LastSeenUtc, dto.StemCutUses);
            if (!string.IsNullOrWhiteSpace(dto.Sig))
            {
                // Sig is trimmed and compared case-insensitively against the recomputed seal.
                return string.Equals(dto.Sig.Trim(), expected, StringComparison.OrdinalIgnoreCase)
                    ? (ParseOutcome.Valid, dto)
                    : (ParseOutcome.Tampered, null);
            }

            // Legacy file written before rows were independently sealed; accept once, then re-save sealed.
            return (ParseOutcome.ValidLegacyUnsigned, dto);
        }
        catch
        {
            // Malformed JSON or a type mismatch in it ends up here.
            return (ParseOutcome.Tampered, null);
        }
    }

    private TrialStateDto LoadOrInitLocked(long now)
    {
        var (primaryOutcome, primary) = ReadTrialFile(_filePath);
        var (mirrorOutcome, mirror) = ReadTrialFile(_mirrorPath);

        // Any tampered copy => deny (trial exhausted).
        if (primaryOutcome == ParseOutcome.Tampered || mirrorOutcome == ParseOutcome.Tampered)
        {
            // FirstSeenUtc of 1 makes the elapsed time far exceed 14 days, and the use count sits
            // at the limit, so the snapshot shows 0 days and 0 uses. Saving this state seals it,
            // so later reads find a valid but exhausted state.
            var blocked = new TrialStateDto
            {
                Version = 1,
                FirstSeenUtc = 1,
                LastSeenUtc = Math.Max(1, now),
                StemCutUses = StemCutFreeLimit
            };
            SaveLocked(blocked);
            return blocked;
        }

        TrialStateDto? chosen;
        bool needsSave;

        // For example, primary (first 100, last 500, uses 2) and mirror (first 200, last 400, uses
        // 3) merge to 100/500/3. That differs from both copies, so both are rewritten.
        if (primary is not null && mirror is not null)
        {
            chosen = new TrialStateDto
            {
                Version = 1,
                FirstSeenUtc = Math.Min(primary.FirstSeenUtc, mirror.FirstSeenUtc),
                LastSeenUtc = Math.Max(primary.LastSeenUtc, mirror.LastSeenUtc),
                StemCutUses = Math.Max(primary.StemCutUses, mirror.StemCutUses)
            };
            needsSave = primaryOutcome == ParseOutcome.ValidLegacyUnsigned ||
                        mirrorOutcome == ParseOutcome.ValidLegacyUnsigned ||
                        chosen.FirstSeenUtc != primary.FirstSeenUtc ||
                        chosen.FirstSeenUtc != mirror.FirstSeenUtc ||
                        chosen.LastSeenUtc != primary.LastSeenUtc ||
                        chosen.LastSeenUtc != mirror.LastSeenUtc ||
                        chosen.StemCutUses != primary.StemCutUses ||
                        chosen.StemCutUses != mirror.StemCutUses;
        }
        else if (primary is not null)
        {
            // A lone copy is re-saved so that the missing copy is recreated from it.
            chosen = primary;
            needsSave = true;
        }
        else if (mirror is not null)
        {
            chosen = mirror;
            needsSave = true;
        }
        else
        {
            // When neither copy exists, a new trial starts at the current time.
            chosen = new TrialStateDto { Version = 1, FirstSeenUtc = now, LastSeenUtc = now, StemCutUses = 0 };
            needsSave = true;
        }

        if (chosen.FirstSeenUtc <= 0)
        {
            chosen.FirstSeenUtc = now;
            needsSave = true;
        }

        // Clock rollback guard: last_seen only moves forward.
        if (now > chosen.LastSeenUtc)
        {
            // If the clock moved backwards, LastSeenUtc keeps its later value, and ToSnapshot
            // measures elapsed time from that value, so turning the clock back does not add days.
            chosen.LastSeenUtc = now;
            needsSave = true;
        }

        if (needsSave)
            SaveLocked(chosen);

        return chosen;
    }

    private static void WriteAtomic(string path, string json)
    {
        try
        {
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(dir))
                Directory.CreateDirectory(dir);
            // The temporary file is written first and then moved over the target, so an
            // interrupted write leaves the previous file in place.
            var tmp = path + ".tmp";
            File.WriteAllText(tmp, json, Utf8NoBom);
            File.Move(tmp, path, overwrite: true);
        }
        catch
        {
            // Best-effort: failure to persist must not brick the app.
        }
    }

    private void SaveLocked(TrialStateDto dto)
    {
        // The seal is recomputed from the current fields, so every write is signed even after
        // in-place edits.
        dto.Sig = ComputeSeal(dto.Version, dto.FirstSeenUtc, dto.LastSeenUtc, dto.StemCutUses);
        var json = JsonSerializer.Serialize(dto, JsonOpts);
        WriteAtomic(_filePath, json);
        WriteAtomic(_mirrorPath, json);
    }

    private static TrialStateSnapshot ToSnapshot(TrialStateDto dto, long now)
    {
        // With 14 days (1,209,600 s) and 90,000 s elapsed, 1,119,600 s remain. Adding 86,399 and
        // dividing by 86,400 gives 13 days, which rounds any partial day up. With 0 s elapsed the
        // result is capped at 14.
        var effectiveNow = Math.Max(now, dto.LastSeenUtc);
        var elapsed = Math.Max(0, effectiveNow - dto.FirstSeenUtc);
        var trialSeconds = TrialCleanDays * 86_400L;
        var secondsLeft = Math.Max(0, trialSeconds - elapsed);
        var daysLeft = secondsLeft <= 0
            ? 0
            : (int)Math.Min(TrialCleanDays, (secondsLeft + 86_399L) / 86_400L);
        // Negative counts are clamped to 0, so remaining never exceeds the limit.
        var remaining = Math.Max(0, StemCutFreeLimit - Math.Max(0, dto.StemCutUses));
        return new TrialStateSnapshot(daysLeft, remaining, StemCutFreeLimit);
    }
}
