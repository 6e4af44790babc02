/*
 * Turns DSP option enum values into display labels for Avalonia bindings. A few labels are
 * translated into French or Spanish, chosen from the current UI culture's two-letter language
 * code. The multi-value path forwards its first value to the single-value path. Enum members with
 * no label fall back to their ToString name, ints and uints get an "x" suffix, and null becomes an
 * empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;
using StudioMaster.Core.Ai;
using StudioMaster.Core.Models;

namespace StudioMaster.App.Converters;

/// <summary>
/// Implements both converter interfaces, so the same instance works in a Binding and a
/// MultiBinding.
/// </summary>
public sealed class DspEnumDisplayConverter : IValueConverter, IMultiValueConverter
{
    /// <summary>
    /// Holds no state, so this one shared instance can serve every binding.
    /// </summary>
    public static readonly DspEnumDisplayConverter Instance = new();

    public object Convert(IList<object?>? values, Type targetType, object? parameter, CultureInfo culture)
    {
        // A null or empty list yields an empty string rather than an error.
        if (values == null || values.Count == 0) return string.Empty;
        // Only the first value is used; any others are ignored.
        return Convert(values[0], targetType, parameter, culture);
    }

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Reads CurrentUICulture rather than the culture argument, so "fr-FR" gives "fr" whatever
        // the binding passes. Any language other than fr or es falls to the English label.
        var lang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName.ToLowerInvariant();
        // Types are matched in order. Each enum's discard arm shows a newly added member by its
        // raw name until a label is added. Example: an int 4 becomes "4x".
        return value switch
        {
            FilterSlope fs => fs switch
            {
                FilterSlope.Db12 => "12 dB/oct",
                FilterSlope.Db24 => "24 dB/oct",
                FilterSlope.Db36 => "36 dB/oct",
                FilterSlope.Db48 => "48 dB/oct",
                _ => fs.ToString()
            },
            EqFilterType eft => eft switch
            {
                EqFilterType.LowShelf => "Low Shelf",
                EqFilterType.Bell => "Bell (Peak)",
                EqFilterType.HighShelf => "High Shelf",
                EqFilterType.HighPass => "High-Pass (Cut)",
                EqFilterType.LowPass => "Low-Pass (Cut)",
                EqFilterType.TiltShelf => "Tilt Shelf",
                EqFilterType.Notch => "Notch",
                _ => eft.ToString()
            },
            ChannelMode cm => cm switch
            {
                ChannelMode.Stereo => lang switch { "fr" => "Stéréo", "es" => "Estéreo", _ => "Stereo" },
                ChannelMode.Mid => "Mid (Center)",
                ChannelMode.Side => "Side (Stereo)",
                ChannelMode.Left => lang switch { "fr" => "Gauche (L)", "es" => "Izquierda (L)", _ => "Left (L)" },
                ChannelMode.Right => lang switch { "fr" => "Droite (R)", "es" => "Derecha (R)", _ => "Right (R)" },
                _ => cm.ToString()
            },
            SaturationMode sm => sm switch
            {
                SaturationMode.Tape => "Tape (Analog)",
                SaturationMode.Tube => "Tube (Warm)",
                SaturationMode.SoftClip => "Soft Clip",
                _ => sm.ToString()
            },
            LimiterStyle ls => ls switch
            {
                LimiterStyle.Transparent => lang switch { "es" => "Transparente", _ => "Transparent" },
                LimiterStyle.Punchy => "Punchy",
                LimiterStyle.Dynamic => lang switch { "fr" => "Dynamique", "es" => "Dinámico", _ => "Dynamic" },
                LimiterStyle.ModernLoud => "Modern Loud",
                _ => ls.ToString()
            },
            CodecSimulationMode csm => csm switch
            {
                CodecSimulationMode.Off => "Off",
                CodecSimulationMode.SpotifyOgg160 => "Spotify 160k (Ogg)",
                CodecSimulationMode.SpotifyOgg320 => "Spotify 320k (Ogg)",
                CodecSimulationMode.AppleAac256 => "Apple AAC 256k",
                CodecSimulationMode.YouTubeOpus128 => "YouTube 128k (Opus)",
                CodecSimulationMode.Mp3_128 => "MP3 128 kbps",
                _ => csm.ToString()
            },
            MonitorMode mm => mm switch
            {
                MonitorMode.Studio => "Studio",
                MonitorMode.MonoSum => "Mono Sum",
                MonitorMode.Smartphone => "Smartphone",
                MonitorMode.CarStereo => lang switch { "fr" => "Voiture", "es" => "Coche", _ => "Car Stereo" },
                MonitorMode.ClubPa => "Club PA",
                MonitorMode.Ns10Studio => "NS-10 Studio",
                _ => mm.ToString()
            },
            ExportFormat ef => ef switch
            {
                ExportFormat.Wav => "WAV (Lossless)",
                ExportFormat.Flac => "FLAC (Lossless)",
                _ => ef.ToString()
            },
            BitDepth bd => bd switch
            {
                BitDepth.Pcm16 => "16-bit PCM (CD)",
                BitDepth.Pcm24 => "24-bit PCM (Studio)",
                BitDepth.Float32 => "32-bit Float",
                _ => bd.ToString()
            },
            DitherMode dm => dm switch
            {
                DitherMode.None => lang switch { "fr" => "Aucun", "es" => "Ninguno", _ => "None" },
                DitherMode.Tpdf => "TPDF (Triangular)",
                DitherMode.TpdfNoiseShaped => "TPDF Noise-Shaped",
                _ => dm.ToString()
            },
            StemEngineMode sem => sem switch
            {
                StemEngineMode.AnalyticRealtime => lang switch { "fr" => "Temps Réel Studio (DSP 0 ms)", "es" => "Tiempo Real Studio (DSP 0 ms)", _ => "Realtime Studio (0 ms DSP)" },
                StemEngineMode.NeuralFast => lang switch { "fr" => "IA Rapide (SCNet / HTDemucs MIT)", "es" => "IA Rápida (SCNet / HTDemucs MIT)", _ => "Fast AI (SCNet / HTDemucs MIT)" },
                StemEngineMode.NeuralStudioHd => lang switch { "fr" => "IA Studio HD (RoFormer MIT)", "es" => "IA Studio HD (RoFormer MIT)", _ => "Studio HD AI (RoFormer MIT)" },
                _ => sem.ToString()
            },
            uint uv => $"{uv}x",
            int iv => $"{iv}x",
            _ => value?.ToString() ?? string.Empty
        };
    }

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Returns the incoming value unchanged, with no mapping from a label back to an enum
        // member.
        return value!;
    }
}
