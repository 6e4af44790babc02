/*
 * Groups the inputs for one batch; only the reseller code and the count have no default.
 */
using System;

namespace StudioMaster.Core.Licensing;

public sealed record LicenseBatchRequest(
    string ResellerCode,
    int Count,
    string Tier = "pro",
    int StartSequence = 1,
    DateTimeOffset? IssuedUtc = null,
    int UpdateMonths = 12,
    string? HolderTemplate = null);
