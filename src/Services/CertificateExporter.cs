/*
 * Writes the certificate page into a stream, either as a one-page A4 PDF drawn through SkiaSharp's
 * PDF document or as a PNG image rendered at a chosen dpi. Both take the page control as laid out
 * where it is shown, at its fixed 794×1123 size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using Avalonia.Skia.Helpers;
using SkiaSharp;

namespace BrileBex.Services;

public static class CertificateExporter
{
    // The page in layout units (A4 at 96 per inch) and in PDF points (A4 at 72 per inch).
    const double PageWidth = 794, PageHeight = 1123;
    const float PdfWidth = 595, PdfHeight = 842;

    /// <summary>
    /// Draws the page onto one A4 PDF page, scaled from layout units to points, so text and shapes
    /// stay vectors. The metadata starts from SkiaSharp's defaults (lossless images), with the
    /// given title.
    /// </summary>
    public static async Task SavePdfAsync(Control control, Stream stream, string title)
    {
        // Avalonia's drawing context sets the canvas matrix outright, so a scale on the page canvas
        // would be lost: the page is recorded in its own units first, and the recording is played
        // back scaled, since a picture's matrices are relative to the matrix it is drawn with.
        using var recorder = new SKPictureRecorder();
        var recording = recorder.BeginRecording(new SKRect(0, 0, (float)PageWidth, (float)PageHeight));
        // The clip is the page itself, not its Bounds, whose position is where the page sits in
        // its parent.
        await DrawingContextHelper.RenderAsync(recording, control, new Rect(control.Bounds.Size), new Vector(96, 96));
        using var picture = recorder.EndRecording();

        using var document = SKDocument.CreatePdf(stream, SKDocumentPdfMetadata.Default with { Title = title });
        var canvas = document.BeginPage(PdfWidth, PdfHeight);
        var scale = SKMatrix.CreateScale(PdfWidth / (float)PageWidth, PdfHeight / (float)PageHeight);
        canvas.DrawPicture(picture, ref scale);
        document.EndPage();
        document.Close();
    }

    /// <summary>
    /// Renders the page to a bitmap of the page size in layout units times dpi/96 pixels, e.g.
    /// about 2481×3509 at 300 dpi, and writes it as PNG.
    /// </summary>
    public static Task SavePngAsync(Control control, Stream stream, int dpi)
    {
        var scale = dpi / 96.0;
        using var bitmap = new RenderTargetBitmap(
            new PixelSize((int)Math.Round(PageWidth * scale), (int)Math.Round(PageHeight * scale)),
            new Vector(96 * scale, 96 * scale));
        bitmap.Render(control);
        bitmap.Save(stream);
        return Task.CompletedTask;
    }
}
