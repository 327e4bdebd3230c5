/*
 * Main window code-behind. The copy-specs handler builds text from the view model's snapshot and
 * visible groups, puts it on the clipboard, and shows success or error text on the button.
 */
using System;
using Avalonia.Controls;
using BrileBex.Services;
using BrileBex.ViewModels;
using Avalonia.Interactivity;

namespace BrileBex.Views;

public partial class MainWindow : Window
{
    public MainWindow()
    {
        InitializeComponent();
    }

    private async void OnCopySpecs(object? sender, RoutedEventArgs e)
    {
        // Clicks do nothing unless the DataContext is a MainWindowViewModel.
        if (DataContext is not MainWindowViewModel vm) return;
        try
        {
            await ClipboardHelper.SetTextAsync(this.Clipboard, vm.Generator.BuildSpecsText(vm.Snapshot, vm.VisibleGroups));
            SetButtonFeedback("CopySpecsButton", "CopySpecsText", "کپی شد ✓", "کپی مشخصات");
        }
        catch
        {
            // Any exception from building or copying the text ends here, so this async void
            // handler never throws.
            SetButtonFeedback("CopySpecsButton", "CopySpecsText", "خطا در کپی", "کپی مشخصات");
        }
    }

}
