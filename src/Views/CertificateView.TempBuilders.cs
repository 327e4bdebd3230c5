// TEMPORARY (lead): lets main build until the cert branch lands with the real builders.
using Avalonia.Controls;
namespace BrileBex.Views;
public partial class CertificateView
{
    private static Control BuildTempCardTemplate() => new Border();
    private static Control BuildTestRowTemplate() => (Control)XamlClosure_2.Build_2(null!);
    private static Panel BuildSpecsPanel() => TwoColumnPanelTemplate.Build()!;
    private static Control BuildSpecItemTemplate() => FieldRowTemplate.Build(null)!;
    private static Panel BuildStatsPanel() => HorizontalPanelTemplate.Build()!;
    private static Control BuildStatItemTemplate() => CompactFieldTemplate.Build(null)!;
    private partial class XamlClosure_2 { public static object Build_4(IServiceProvider sp) => InlineFieldTemplate.Build(null)!; }
}
