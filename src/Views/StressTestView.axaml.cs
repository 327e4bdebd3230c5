/*
 * Handles the two certificate save buttons; each handler hands its file type, extension, button
 * label and exporter call to SaveAsync. SaveAsync takes the certificate from the view model and
 * asks for a target through the window's storage provider. It then writes the file with the
 * exporter, shows a success or failure note on the label for three seconds, and opens the file
 * when it has a local path.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using BrileBex.Services;
using BrileBex.ViewModels;

namespace BrileBex.Views
{
    /// <summary>
    /// "Save the certificate as PDF" / "Save as image". A native save dialog asks WHERE;
    /// the matching exporter renders straight into the chosen stream
    /// (<see cref="CertificateExporter"/>).
    /// </summary>
    public partial class StressTestView : UserControl
    {
        static readonly FilePickerFileType PdfFiles = new("PDF")
            { Patterns = ["*.pdf"], MimeTypes = ["application/pdf"] };
        static readonly FilePickerFileType PngFiles = new("PNG")
            { Patterns = ["*.png"], MimeTypes = ["image/png"] };

        public StressTestView()
        {
            InitializeComponent();
            StepsList.ItemTemplate = CreateStepTemplate();
            StepsList.ItemsPanel = CreateStepsPanel();
        }

        /// <summary>
        /// Null whenever the DataContext is not a StressTestViewModel, in which case SaveAsync does
        /// nothing.
        /// </summary>
        StressTestViewModel? Vm => DataContext as StressTestViewModel;

        async void OnSavePdf(object? sender, RoutedEventArgs e) =>
            await SaveAsync(PdfFiles, "pdf", SavePdfText, "ذخیره PDF و چاپ",
                (cert, stream, title) => CertificateExporter.SavePdfAsync(cert, stream, title));

        /// <summary>
        /// The PNG exporter ignores the title argument and gets a fixed 300 instead.
        /// </summary>
        async void OnSavePng(object? sender, RoutedEventArgs e) =>
            await SaveAsync(PngFiles, "png", SavePngText, "ذخیره تصویر",
                (cert, stream, _) => CertificateExporter.SavePngAsync(cert, stream, 300));

        async Task SaveAsync(FilePickerFileType type, string extension, TextBlock label,
                             string labelText,
                             Func<Control, System.IO.Stream, string, Task> write)
        {
            var cert = Vm?.Certificate;
            if (cert is null) return;
            var storage = TopLevel.GetTopLevel(this)?.StorageProvider;
            if (storage is null) return;

            var file = await storage.SaveFilePickerAsync(new FilePickerSaveOptions
            {
                Title = "ذخیره\u200cی گواهی",
                SuggestedFileName = cert.SuggestedFileName + "." + extension,
                DefaultExtension = extension,
                FileTypeChoices = [type],
                ShowOverwritePrompt = true,
            });
            // A null file means the dialog was cancelled, so nothing is written and the label
            // stays as it is.
            if (file is null) return;

            try
            {
                // The stream is disposed before the label changes and the file is opened, so the
                // file is already closed when it is launched.
                await using (var stream = await file.OpenWriteAsync())
                {
                    // The exporter renders the view's Certificate control, while cert only
                    // supplies the file name and number.
                    await write(Certificate, stream, "BrileBex certificate " + cert.Number);
                }
                label.Text = "ذخیره شد ✓";
                DispatcherTimer.RunOnce(() => label.Text = labelText,
                    TimeSpan.FromSeconds(3));
                // The file is opened only when the storage item maps to a local path.
                if (file.TryGetLocalPath() is { } path) Fmt.OpenUrl(path);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Saving certificate failed: {ex}");
                label.Text = "ذخیره نشد";
                DispatcherTimer.RunOnce(() => label.Text = labelText,
                    TimeSpan.FromSeconds(3));
            }
        }
    }
}
