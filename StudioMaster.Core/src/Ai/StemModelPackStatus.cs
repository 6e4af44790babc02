/*
 * Lists the outcomes of checking a stem model pack: not installed, checksum verified, or checksum
 * mismatch.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace StudioMaster.Core.Ai;

public enum StemModelPackStatus { NotInstalled, Verified, ChecksumMismatch }
