/*
 * Entry point: builds the Avalonia app for App with platform detection and trace logging, then runs
 * the classic desktop lifetime. On X11 the GLX renderer blacklist is emptied, so Mesa's software GL
 * (llvmpipe) is accepted and the GPU stress renderer still draws there. On Linux the clipboard's X11
 * atoms are created before Avalonia starts, since it only looks up atoms that already exist.
 */
using System.Runtime.InteropServices;
using Avalonia;

namespace BrileBex;

internal static class Program
{
    [STAThread]
    public static void Main(string[] args)
    {
        // On a bare X server (Xvfb) CLIPBOARD, TARGETS, MULTIPLE and UTF8_STRING don't exist yet, so
        // Avalonia would hold them as 0 and never own the clipboard. The connection stays open: a bare
        // server forgets its atoms once its last client leaves.
        if (OperatingSystem.IsLinux() && XOpenDisplay(IntPtr.Zero) is var display && display != IntPtr.Zero)
            foreach (var name in new[] { "CLIPBOARD", "TARGETS", "MULTIPLE", "UTF8_STRING" })
                XInternAtom(display, name, false);
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    [DllImport("libX11.so.6")] private static extern IntPtr XOpenDisplay(IntPtr name);
    [DllImport("libX11.so.6")] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .With(new X11PlatformOptions { GlxRendererBlacklist = [] })
            .LogToTrace();
}
