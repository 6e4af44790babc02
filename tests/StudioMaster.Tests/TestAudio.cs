namespace StudioMaster.Tests;

/// <summary>Audio files for tests.</summary>
internal static class TestAudio
{
    /// <summary>Writes a 16-bit stereo WAV holding the same sine on both channels and returns its path.</summary>
    public static string WriteSineWav(string path, double freqHz, double amplitudeDbfs, double seconds, int sampleRate)
    {
        int frames = (int)(seconds * sampleRate);
        double amp = Math.Pow(10, amplitudeDbfs / 20) * short.MaxValue;
        using var w = new BinaryWriter(File.Create(path));
        w.Write("RIFF"u8); w.Write(36 + frames * 4); w.Write("WAVEfmt "u8);
        w.Write(16); w.Write((short)1); w.Write((short)2); w.Write(sampleRate); w.Write(sampleRate * 4); w.Write((short)4); w.Write((short)16);
        w.Write("data"u8); w.Write(frames * 4);
        for (int i = 0; i < frames; i++)
        {
            var s = (short)Math.Round(amp * Math.Sin(2 * Math.PI * freqHz * i / sampleRate));
            w.Write(s);
            w.Write(s);
        }
        return path;
    }
}
