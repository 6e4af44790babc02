/*
 * Sends anonymous usage events as JSON posts to a capture endpoint. Start records the version and
 * tier, starts a 15-minute heartbeat timer and sends an open event, while SetOptOut stops or
 * restarts the timer and persists the choice. One lock guards the opt-out flag, the disposed flag,
 * the timer, the version and the tier, which are shared between callers and timer callbacks. Each
 * event copies those values under the lock, then posts on the thread pool and drops every failure.
 * Dispose stops the timer and frees the HTTP client only if this instance created it.
 */
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using StudioMaster.Core.Abstractions;

namespace StudioMaster.App.Services;

/// <summary>
/// Telemetria anonima del processo standalone LufsForge verso PostHog.
/// <para>
/// Heartbeat basato su Timer di .NET.
/// </para>
/// Outbound HTTPS-only verso eu.i.posthog.com. Nessun contenuto audio, path
/// o preset viene mai incluso: si decide esplicitamente cosa NON mandare
/// e si tiene il payload a un set minimo di feature flag / booleani /
/// codici tier.
/// </summary>
public sealed class PostHogAppTelemetryService : IAppTelemetryService, IDisposable
{
    // Project token del progetto PostHog (phc_), inviato nel payload di /capture/.
    private const string PublicProjectToken = "phc_YOUR_PROJECT_TOKEN";
    private static readonly Uri CaptureEndpoint = new("https://eu.i.posthog.com/capture/");
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromMinutes(15);

    private readonly HttpClient _http;
    private readonly bool _ownsHttpClient;
    private readonly string _distinctId;
    private readonly Action<bool> _persistOptOut;
    private readonly object _gate = new();
    private Timer? _timer;
    private bool _optedOut;
    private bool _disposed;
    private string _appVersion = "2.2.6";
    private string _tier = "free";

    public PostHogAppTelemetryService(
        string distinctId,
        bool initialOptOut,
        Action<bool> persistOptOut,
        HttpClient? httpClient = null)
    {
        // A blank id is replaced by a fresh 32-character hex GUID, so every event from this
        // instance still carries one distinct id.
        _distinctId = string.IsNullOrWhiteSpace(distinctId)
            ? Guid.NewGuid().ToString("N")
            : distinctId;
        _optedOut = initialOptOut;
        _persistOptOut = persistOptOut;
        // Remembered so that Dispose frees only a client created here, never one passed in by the
        // caller.
        _ownsHttpClient = httpClient is null;
        _http = httpClient ?? new HttpClient { Timeout = TimeSpan.FromSeconds(4) };
    }

    public bool IsOptedOut
    {
        get
        {
            lock (_gate)
                return _optedOut;
        }
    }

    public void SetOptOut(bool optOut)
    {
        lock (_gate)
        {
            _optedOut = optOut;
            // Opting out disposes the timer at once, and later sends also stop because
            // SendEventFireAndForget rechecks the flag.
            if (optOut)
            {
                _timer?.Dispose();
                _timer = null;
            }
            else if (!_disposed && _timer is null)
            {
                // Opting back in restarts the heartbeat only when no timer exists and the instance
                // is not disposed. It also sends one heartbeat straight away, because the timer's
                // first tick is 15 minutes out.
                _timer = new Timer(
                    _ => SendEventFireAndForget("app_heartbeat"),
                    null,
                    HeartbeatInterval,
                    HeartbeatInterval);
                SendEventFireAndForget("app_heartbeat");
            }
        }

        // Persistence runs outside the lock, so a slow or throwing callback never blocks or undoes
        // the in-memory change.
        try
        {
            _persistOptOut(optOut);
        }
        catch
        {
            // Persistenza settings best effort: il runtime continua comunque.
        }
    }

    public void Start(string appVersion, string tier)
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            // Blank arguments keep the previous values, starting from the field defaults.
            _appVersion = string.IsNullOrWhiteSpace(appVersion) ? _appVersion : appVersion;
            _tier = string.IsNullOrWhiteSpace(tier) ? _tier : tier;
            // Version and tier are recorded even while opted out, so a later opt-in reports them.
            if (_optedOut)
                return;
            // Disposing any existing timer first keeps repeated Start calls from stacking up
            // heartbeats.
            _timer?.Dispose();
            _timer = new Timer(
                _ => SendEventFireAndForget("app_heartbeat"),
                null,
                HeartbeatInterval,
                HeartbeatInterval);
        }

        SendEventFireAndForget("app_opened");
    }

    public void UpdateTier(string tier)
    {
        lock (_gate)
        {
            if (!string.IsNullOrWhiteSpace(tier))
                _tier = tier;
        }
    }

    private void SendEventFireAndForget(string eventName)
    {
        string version;
        string tier;
        lock (_gate)
        {
            // The flags are checked and the values copied under the lock, so the background task
            // sends a matching version and tier even if they change while it runs.
            if (_disposed || _optedOut)
                return;
            version = _appVersion;
            tier = _tier;
        }

        // The task is discarded, so this method returns at once to both timer callbacks and UI
        // callers.
        _ = Task.Run(async () =>
        {
            try
            {
                var os = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                    ? "windows"
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
                        ? "macos"
                        : "other";

                var payload = new Dictionary<string, object?>
                {
                    ["api_key"] = PublicProjectToken,
                    ["event"] = eventName,
                    ["distinct_id"] = _distinctId,
                    ["properties"] = new Dictionary<string, object?>
                    {
                        ["product"] = "lufsforge",
                        ["surface"] = "standalone",
                        ["app_version"] = version,
                        ["tier"] = tier,
                        ["os"] = os,
                        // JSON null esplicito: PostHog non deve risolvere l'IP dalla
                        // richiesta HTTP (che comunque vede lato client).
                        ["$ip"] = null,
                    },
                };
                var json = JsonSerializer.Serialize(payload);
                using var content = new StringContent(json, Encoding.UTF8, "application/json");
                using var _ = await _http.PostAsync(CaptureEndpoint, content).ConfigureAwait(false);
            }
            catch
            {
                // Rete non raggiungibile / API cambiata: telemetria best effort, nessuna UI.
            }
        });
    }

    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed)
                return;
            _disposed = true;
            _timer?.Dispose();
            _timer = null;
        }
        if (_ownsHttpClient)
            _http.Dispose();
    }
}
