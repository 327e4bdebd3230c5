/*
 * Main window code-behind. It hands the component rows and the spec columns their templates built
 * in code (ListTemplates); the component rows get a service provider that reaches the
 * application's resources. The copy-specs handler puts the specs text on the clipboard and shows
 * success or error text on the button for a moment.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using Avalonia.Threading;
using BrileBex.Services;
using BrileBex.ViewModels;
using Avalonia.Interactivity;

namespace BrileBex.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
        var resources = new AppResources();
        ComponentsList.ItemTemplate = new FuncDataTemplate<SensorGroupViewModel>((_, _) => ListTemplates.BuildComponentRow(resources));
        SpecsList.ItemsPanel = new FuncTemplate<Panel?>(ListTemplates.BuildSpecColumnsPanel);
        SpecsList.ItemTemplate = new FuncDataTemplate<object>((_, _) => ListTemplates.BuildSpecColumn());
    }

    private async void OnCopySpecs(object? sender, RoutedEventArgs e)
    {
        // Clicks do nothing unless the DataContext is a MainWindowViewModel.
        if (DataContext is not MainWindowViewModel vm) return;
        try
        {
            await ClipboardHelper.SetTextAsync(this.Clipboard, vm.SpecsAsText);
            SetButtonFeedback("CopySpecsButton", "CopySpecsText", "کپی شد ✓", "کپی مشخصات");
        }
        catch
        {
            // Any exception from building or copying the text ends here, so this async void
            // handler never throws.
            SetButtonFeedback("CopySpecsButton", "CopySpecsText", "خطا در کپی", "کپی مشخصات");
        }
    }

    /// <summary>Shows <paramref name="shown"/> on the button's text for two seconds, then <paramref name="restore"/>.</summary>
    private void SetButtonFeedback(string buttonName, string textName, string shown, string restore)
    {
        if (this.FindControl<Button>(buttonName) is not { } button || this.FindControl<TextBlock>(textName) is not { } text) return;
        text.Text = shown;
        button.IsEnabled = false;
        DispatcherTimer.RunOnce(() => { text.Text = restore; button.IsEnabled = true; }, TimeSpan.FromSeconds(2));
    }

    /// <summary>Lets StaticResource lookups in the code-built templates find the application's resources.</summary>
    private sealed class AppResources : IServiceProvider, IAvaloniaXamlIlParentStackProvider
    {
        public IEnumerable<object> Parents => [Application.Current!];
        public object? GetService(Type serviceType) => serviceType == typeof(IAvaloniaXamlIlParentStackProvider) ? this : null;
    }
}
