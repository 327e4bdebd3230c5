/*
 * The program's names, tagline, shop name and version in one place, and the campaign tag added to
 * every shop link the program opens.
 */
namespace BrileBex.Services;

public static class AppInfo
{
    public const string Name = "talvavex پالس";
    public const string AppNameEn = "BrileBex";
    public const string Tagline = "مشخصات سخت‌افزار، دما و تست پایداری سیستم، ساده و فارسی";
    public const string ShopName = "فروشگاه talvavex";
    public const string Version = "1.0.0";

    /// <summary>Adds utm_source, utm_medium and utm_campaign, after "?" or "&amp;" as the URL needs.</summary>
    public static string WithUtm(string url, string campaign)
        => url + (url.Contains('?') ? "&" : "?") + "utm_source=" + AppNameEn.ToLowerInvariant()
           + "&utm_medium=app&utm_campaign=" + Uri.EscapeDataString(campaign);
}
