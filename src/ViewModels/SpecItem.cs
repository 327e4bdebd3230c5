/*
 * One block of a spec card: an optional heading (a GPU, a disk, a memory slot) over label/value
 * rows. A row whose value has no Persian letters is shown in the Latin style.
 */
namespace BrileBex.ViewModels;

public sealed record SpecItem(string? Header, IReadOnlyList<SpecRow> Rows)
{
    public bool HasHeader => !string.IsNullOrEmpty(Header);
}

public sealed record SpecRow(string Label, string Value)
{
    /// <summary>True when the value holds no Arabic-script letter, such as a model name or version.</summary>
    public bool IsLatin => !Value.Any(c => c is >= '\u0600' and <= '\u06FF');
}
