/*
 * Runs the tests on Avalonia's headless platform with Skia drawing and the program's own App, so
 * its resources, styles and fonts are there as they are in the program.
 */
using Avalonia;
using Avalonia.Headless;

[assembly: AvaloniaTestApplication(typeof(BrileBex.Tests.TestApp))]

namespace BrileBex.Tests;

public static class TestApp
{
    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>()
        .UseSkia()
        .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
}
