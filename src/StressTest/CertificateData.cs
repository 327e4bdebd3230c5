/*
 * Holds everything a stability certificate shows in one immutable record and issues its numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrileBex.Hardware;

namespace BrileBex.StressTest;

/// <summary>
/// همه چیزی که یک گواهی پایدارسنجی باید نشان بدهد — خود گواهی فقط یک نمایش از این داده است,
/// تا اگر روزی PDF هم اضافه شد, منبع حقیقت یکی بماند.
/// </summary>
public sealed record CertificateData(
    string Number,
    DateTime IssuedAt,
    string CustomerName,
    string OrderNumber,
    SystemSpecs Specs,
    string CpuName,
    string GpuName,
    StageResult GpuStage,
    StageResult SystemStage,
    IReadOnlyList<StressSample> Samples,
    double StageSplitSeconds,
    bool GpuTempFromChip = false)
{
    /// <summary>
    /// Builds AP-yyMMdd- followed by four characters from a 32-symbol set, which gives 32⁴ =
    /// 1,048,576 codes per issue day.
    /// </summary>
    public static string NewNumber(DateTime at)
    {
        var chars = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";   // بدون حروف/عدد گیج‌کننده (0/O, 1/I)
        // Each of the four picks is independent, so a code can repeat characters.
        var code = new string(Enumerable.Range(0, 4).Select(_ => chars[Random.Shared.Next(chars.Length)]).ToArray());
        return $"AP-{at:yyMMdd}-{code}";
    }
}
