/*
 * Immutable records that hold result-screen data: label/value pairs, hardware temperature cards,
 * and test rows with their details. TempCard adds bindable flags derived from its note and heat
 * status.
 */
using System.Collections.Generic;

namespace BrileBex.ViewModels;

/// <summary>
/// ردیفِ کوچکِ داده (برچسب→مقدار).
/// </summary>
public sealed record LabeledValue(string Label, string Value);

/// <summary>
/// کارتِ دمای سخت‌افزار.
/// </summary>
public sealed record TempCard(string Title, string Value, string Unit, string StatusText, HeatStatus Status, string Device)
{
    public string? Note { get; init; }

    /// <summary>
    /// An empty note counts the same as no note.
    /// </summary>
    public bool HasNote => !string.IsNullOrEmpty(Note);

    // وضعیتِ رنگیِ کارت
    public bool IsNormal => Status == HeatStatus.Normal;
    public bool IsWarm => Status == HeatStatus.Warm;
    public bool IsHot => Status == HeatStatus.Hot;
}

/// <summary>
/// یک ردیفِ تست در کارنامه.
/// </summary>
public sealed record TestRow(string Title, string Subtitle, string Duration, string Result, bool ResultOk, IReadOnlyList<LabeledValue> Details);
