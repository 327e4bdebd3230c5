/*
 * Puts text on the window's clipboard; without a clipboard there is nothing to do.
 */
using Avalonia.Input.Platform;

namespace BrileBex.Services;

public static class ClipboardHelper
{
    public static async Task SetTextAsync(IClipboard? clipboard, string text)
    {
        if (clipboard is null) return;
        await clipboard.SetTextAsync(text);
    }
}
