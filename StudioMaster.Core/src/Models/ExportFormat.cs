/*
 * Audio container formats that export can choose between: WAV or FLAC.
 */
namespace StudioMaster.Core.Models;

public enum ExportFormat
{
    Wav,
    Flac
}
