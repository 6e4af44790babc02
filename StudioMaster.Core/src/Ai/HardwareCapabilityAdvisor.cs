/*
 * Gathers core count, SIMD support, runtime-visible memory and a best-effort GPU probe into a
 * snapshot. It then maps that snapshot through fixed thresholds to a recommended stem engine mode,
 * a model pack id and per-track time estimates. DetectCurrentMachine builds the snapshot and
 * passes it to Evaluate, which also accepts any hand-built snapshot, so the decision rules can run
 * without real hardware. The resulting profile formats a one-line hardware summary and a localized
 * explanation of its choice.
 */
using System;
using System.Linq;
using System.Text.Json;
using Microsoft.Win32;
using System.Runtime.InteropServices;

namespace StudioMaster.Core.Ai;

/// <summary>
/// Snapshot léger du matériel local pour décider automatiquement quel moteur/pack
/// proposer (Temps Réel 0 ms Analytique vs IA Neurale Rapide/Hybride).
/// </summary>
public sealed record MachineHardwareSnapshot(
    int LogicalCores,
    bool HasAvx2,
    bool HasArmNeon,
    double TotalRamGb,
    string GpuName,
    double EstimatedGpuVramGb,
    bool HasGpuAcceleration
);

/// <summary>
/// Pairs the snapshot with Evaluate's decision; the two Supports flags report capability on their
/// own and can be true even when a lower mode is recommended.
/// </summary>
public sealed record MachineHardwareProfile(
    MachineHardwareSnapshot Hardware,
    StemEngineMode RecommendedMode,
    string RecommendedPackId,
    bool SupportsNeuralFast,
    bool SupportsNeuralStudioHd,
    int EstimatedFastSecsPer3Min,
    int EstimatedHdSecsPer3Min
)
{
    /// <summary>
    /// Language codes are matched exactly here, so "FR" gets the English GPU label. For example, 8
    /// cores with AVX2, 15.9 GB and a 4 GB card named X give "8T AVX2 | 15.9 GB RAM | X (4 GB)".
    /// </summary>
    public string GetShortHardwareSummary(string lang)
    {
        string instrLabel = Hardware.HasAvx2 ? "AVX2" : (Hardware.HasArmNeon ? "NEON" : "Scalar");
        // A VRAM estimate below 0.5 GB is dropped from the label and only the adapter name is
        // shown.
        string gpuLabel = string.IsNullOrWhiteSpace(Hardware.GpuName)
            ? (lang == "fr" ? "Sans GPU dedie" : lang == "es" ? "Sin GPU dedicada" : "No dedicated GPU")
            : (Hardware.EstimatedGpuVramGb >= 0.5
                ? $"{Hardware.GpuName} ({Hardware.EstimatedGpuVramGb:0.#} GB)"
                : Hardware.GpuName);
        return $"{Hardware.LogicalCores}T {instrLabel} | {Hardware.TotalRamGb:0.#} GB RAM | {gpuLabel}";
    }

    /// <summary>
    /// The text is chosen by RecommendedMode, and AnalyticRealtime falls to the default branch.
    /// Lang is lowercased first, so a null lang throws.
    /// </summary>
    public string GetRecommendationReason(string lang)
    {
        switch (RecommendedMode)
        {
            case StemEngineMode.NeuralFast:
                return lang.ToLowerInvariant() switch
                {
                    "fr" => $"Recommande : Temps Reel 0 ms + Pack IA Rapide (SCNet / HTDemucs MIT, ~{EstimatedFastSecsPer3Min} s / titre).",
                    "es" => $"Recomendado: Tiempo Real 0 ms + Pack IA Rapida (SCNet / HTDemucs MIT, ~{EstimatedFastSecsPer3Min} s / pista).",
                    _ => $"Recommended: 0 ms Realtime DSP + Fast AI Pack (SCNet / HTDemucs MIT, ~{EstimatedFastSecsPer3Min}s / track)."
                };
            case StemEngineMode.NeuralStudioHd:
                return lang.ToLowerInvariant() switch
                {
                    "fr" => $"Recommande : IA Studio HD (RoFormer / HTDemucs MIT, ~{EstimatedHdSecsPer3Min} s / titre) ou Temps Reel 0 ms.",
                    "es" => $"Recomendado: IA Studio HD (RoFormer / HTDemucs MIT, ~{EstimatedHdSecsPer3Min} s / pista) o Tiempo Real 0 ms.",
                    _ => $"Recommended: Studio HD AI (RoFormer / HTDemucs MIT, ~{EstimatedHdSecsPer3Min}s / track) or 0 ms Realtime DSP."
                };
            default:
                return lang.ToLowerInvariant() switch
                {
                    "fr" => "Recommande : Temps Reel Studio (DSP analytique 0 ms, 0 GPU requis). Packs IA deconseilles sur cette RAM/CPU.",
                    "es" => "Recomendado: Tiempo Real Studio (DSP analitico 0 ms, sin GPU). Packs IA no recomendados en esta RAM/CPU.",
                    _ => "Recommended: Realtime Studio DSP (0 ms, zero GPU required). Neural packs not recommended on this RAM/CPU."
                };
        }
    }
}

public static class HardwareCapabilityAdvisor
{
    public static MachineHardwareProfile DetectCurrentMachine()
    {
        // This keeps the core count at least 1, even though later rules compare against 4 and 12.
        int cores = Math.Max(1, Environment.ProcessorCount);

        bool avx2 = System.Runtime.Intrinsics.X86.Avx2.IsSupported;
        bool neon = System.Runtime.Intrinsics.Arm.AdvSimd.IsSupported;

        // Total memory available to the runtime, at least 1 GB
        long totalMemoryBytes = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
        // Converts bytes to GiB, floors the result at 1.0 and rounds to one decimal, so
        // 17,179,869,184 bytes becomes 16.0.
        double ramGb = Math.Round(Math.Max(1.0, totalMemoryBytes / (1024.0 * 1024.0 * 1024.0)), 1);

        // Best-effort GPU metric probing without heavy dependencies
        var (gpuName, vramGb, hasGpu) = ProbeGpuBestEffort();

        var snapshot = new MachineHardwareSnapshot(
            cores,
            avx2,
            neon,
            ramGb,
            gpuName,
            vramGb,
            hasGpu
        );

        // Detection only collects facts; every decision is made in Evaluate.
        return Evaluate(snapshot);
    }

    public static MachineHardwareProfile Evaluate(MachineHardwareSnapshot hw)
    {
        ArgumentNullException.ThrowIfNull(hw);

        bool hasSimd = hw.HasAvx2 || hw.HasArmNeon;

        // A nominal 8 GB machine that reports 7.8 GB passes. Below 4 logical cores, a usable GPU
        // is still required.
        bool canRunFast = hw.TotalRamGb >= 7.5 && (hw.LogicalCores >= 4 || hw.HasGpuAcceleration);
        // Studio HD needs 11.5 GB plus either a usable GPU with at least 3.8 GB VRAM, or a
        // CPU-only path with 12 or more cores, SIMD and at least 15.5 GB.
        bool canRunStudioHd = hw.TotalRamGb >= 11.5 &&
                              ((hw.HasGpuAcceleration && hw.EstimatedGpuVramGb >= 3.8) ||
                               (hw.LogicalCores >= 12 && hasSimd && hw.TotalRamGb >= 15.5));

        // Estimated seconds per 3-minute track
        int fastEst;
        int hdEst;
        // These are GPU timings, in two tiers split at 7.5 GB VRAM.
        if (hw.HasGpuAcceleration && hw.EstimatedGpuVramGb >= 3.8)
        {
            fastEst = hw.EstimatedGpuVramGb >= 7.5 ? 2 : 4;
            hdEst = hw.EstimatedGpuVramGb >= 7.5 ? 5 : 9;
        }
        else if (hasSimd)
        {
            // The CPU scale factor shrinks as cores grow and is clamped to 0.75–4.5. With 8 cores,
            // 16/8 = 2 gives 20 s fast and 84 s HD. With 32 cores it clamps to 0.75, giving 8 and
            // 32 s after rounding to even. With 1 or 2 cores it clamps to 4.5, giving 45 and 189
            // s.
            double factor = Math.Clamp(16.0 / Math.Max(2, hw.LogicalCores), 0.75, 4.5);
            fastEst = (int)Math.Round(10.0 * factor);
            hdEst = (int)Math.Round(42.0 * factor);
        }
        else
        {
            // This fallback applies when there is no SIMD and no GPU with at least 3.8 GB.
            fastEst = 55;
            hdEst = 180;
        }

        StemEngineMode recommendedMode;
        string recommendedPackId;
        // HD is recommended only on the GPU path. A CPU-only machine that meets canRunStudioHd
        // still gets at most NeuralFast here.
        if (canRunStudioHd && hw.HasGpuAcceleration && hw.EstimatedGpuVramGb >= 3.8)
        {
            recommendedMode = StemEngineMode.NeuralStudioHd;
            recommendedPackId = "melband_roformer_studio_hd";
        }
        else if (canRunFast && hasSimd)
        {
            recommendedMode = StemEngineMode.NeuralFast;
            // The pack is chosen from the raw VRAM figure even when HasGpuAcceleration is false,
            // so a reported 2 GB adapter selects the htdemucs pack.
            recommendedPackId = hw.EstimatedGpuVramGb >= 2.0 
                ? "htdemucs_v4_4s_fp16" 
                : "scnet_fast_4s_fp16";
        }
        else
        {
            recommendedMode = StemEngineMode.AnalyticRealtime;
            // Analytic mode has no model pack, so callers receive an empty id rather than null.
            recommendedPackId = string.Empty;
        }

        return new MachineHardwareProfile(
            hw,
            recommendedMode,
            recommendedPackId,
            canRunFast,
            canRunStudioHd,
            fastEst,
            hdEst
        );
    }

    private static (string Name, double Vram, bool HasGpu) ProbeGpuBestEffort()
    {
        // Outside Windows there is no registry to read, so only Arm64 macOS reports a GPU.
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                // Apple Silicon has unified GPU memory and compute acceleration via Metal
                if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
                {
                    // A fixed 8.0 GB is assumed for unified memory, which puts such machines in
                    // the upper GPU tiers of Evaluate.
                    return ("Apple Silicon GPU (Metal)", 8.0, true);
                }
            }
            return (string.Empty, 0.0, false);
        }

        try
        {
            // Check Windows Video Controller Registry keys
            using var baseKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class\{4d36e968-e325-11ce-bfc1-08002be10318}");
            // If the display adapter class key is missing, no GPU is reported.
            if (baseKey == null) return (string.Empty, 0.0, false);

            string bestName = string.Empty;
            double bestVram = 0.0;
            bool bestIsDedicated = false;

            string[] subKeyNames = baseKey.GetSubKeyNames();
            foreach (var sub in subKeyNames)
            {
                // Only four-digit numeric subkeys such as 0000 are treated as adapter instances;
                // any non-numeric names are skipped.
                if (sub.Length != 4 || !int.TryParse(sub, out _))
                    continue;

                using var adapterKey = baseKey.OpenSubKey(sub);
                if (adapterKey == null) continue;

                object? desc = adapterKey.GetValue("DriverDesc");
                if (desc == null) continue;

                string name = desc.ToString()?.Trim() ?? string.Empty;
                if (string.IsNullOrWhiteSpace(name)) continue;

                // Ignore basic display adapters or remote desktop adapters
                if (name.Contains("Basic Display", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Remote Desktop", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                double vram = 0.0;
                object? memSize64 = adapterKey.GetValue("HardwareInformation.qwMemorySize");
                // Reads the 64-bit size stored as a QWORD or as at least 8 raw bytes. If it is
                // absent, zero or of another type, the code falls back to the 32-bit MemorySize
                // value.
                if (memSize64 is long qw && qw > 0)
                {
                    vram = qw / (1024.0 * 1024.0 * 1024.0);
                }
                else if (memSize64 is byte[] bytes64 && bytes64.Length >= 8)
                {
                    ulong qw64 = BitConverter.ToUInt64(bytes64, 0);
                    if (qw64 > 0)
                    {
                        vram = qw64 / (1024.0 * 1024.0 * 1024.0);
                    }
                }
                else
                {
                    object? memSizeDw = adapterKey.GetValue("HardwareInformation.MemorySize");
                    if (memSizeDw is int dw && dw != 0)
                    {
                        // The DWORD arrives as a signed int, so the uint cast keeps sizes of 2 GiB
                        // and above positive; for example, a raw value of 0xC0000000 yields 3.0.
                        vram = (uint)dw / (1024.0 * 1024.0 * 1024.0);
                    }
                    else if (memSizeDw is byte[] bytesDw && bytesDw.Length >= 4)
                    {
                        uint dwv = BitConverter.ToUInt32(bytesDw, 0);
                        if (dwv > 0)
                        {
                            vram = dwv / (1024.0 * 1024.0 * 1024.0);
                        }
                    }
                }

                // Whether a GPU is dedicated is decided only by substrings in the driver
                // description; the VRAM value plays no part.
                bool isDedicatedGpu = name.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase) ||
                                      name.Contains("GeForce", StringComparison.OrdinalIgnoreCase) ||
                                      name.Contains("RTX", StringComparison.OrdinalIgnoreCase) ||
                                      name.Contains("Radeon RX", StringComparison.OrdinalIgnoreCase) ||
                                      name.Contains("Arc", StringComparison.OrdinalIgnoreCase);

                // Selection priority: Dedicated discrete GPUs take precedence over integrated ones
                if (string.IsNullOrEmpty(bestName) || (isDedicatedGpu && !bestIsDedicated) || (vram > bestVram + 0.5))
                {
                    // The first named adapter is kept until replaced. A dedicated adapter replaces
                    // a non-dedicated one. Any adapter with more than 0.5 GB above the stored,
                    // rounded best also wins, so a 6 GB integrated adapter displaces a 4 GB
                    // dedicated one, but a 4.4 GB one does not.
                    bestName = name;
                    bestVram = Math.Round(vram, 1);
                    bestIsDedicated = isDedicatedGpu;
                }
            }

            // An adapter counts as usable if it is dedicated or reports at least 1.5 GB.
            bool hasUsableGpu = !string.IsNullOrEmpty(bestName) && (bestIsDedicated || bestVram >= 1.5);
            return (bestName, bestVram, hasUsableGpu);
        }
        catch
        {
            // Any failure while reading the registry, such as access being denied, is reported as
            // no GPU instead of being thrown to the caller.
            return (string.Empty, 0.0, false);
        }
    }
}
