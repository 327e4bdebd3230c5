/*
 * Entry point: builds the Avalonia app for App with platform detection and trace logging, then runs
 * the classic desktop lifetime. On X11 the GLX renderer blacklist is emptied, so Mesa's software GL
 * (llvmpipe) is accepted and the GPU stress renderer still draws there.
 */
using Avalonia;

namespace BrileBex;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .With(new X11PlatformOptions { GlxRendererBlacklist = [] })
            .LogToTrace();
}
