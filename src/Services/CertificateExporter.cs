// TEMPORARY (lead): replaced by the cert branch.
using Avalonia.Controls;
namespace BrileBex.Services;
public static class CertificateExporter
{
    public static Task SavePdfAsync(Control control, Stream stream, string title) => throw new NotImplementedException();
    public static Task SavePngAsync(Control control, Stream stream, int dpi) => throw new NotImplementedException();
}
