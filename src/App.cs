/*
 * Loads the XAML resources, then on desktop builds the main window around one view model, starts
 * monitoring once the window opens, brings the window to the front when the stress test asks, and
 * disposes the view model when shutdown is requested.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using BrileBex.ViewModels;
using BrileBex.Views;

namespace BrileBex;

public class App : Application
{
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            var vm = new MainWindowViewModel();
            var win = new MainWindow { DataContext = vm };
            desktop.MainWindow = win;
            vm.Stress.ActivateRequested += win.Activate;
            // Starting in Opened rather than here delays monitoring until the window is shown.
            win.Opened += async (_, _) => await vm.StartAsync();
            desktop.ShutdownRequested += (_, _) => vm.Dispose();
        }
        base.OnFrameworkInitializationCompleted();
    }
}
