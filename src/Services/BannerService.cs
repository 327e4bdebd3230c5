/*
 * Loads the shop's banners for the sidebar from its JSON feed over HTTP. The feed's address can be
 * set with the BRILEBEX_BANNER_URL environment variable. Any failure (no network, a bad answer,
 * bad JSON) gives an empty list, so the sidebar simply shows no banner.
 */
using System.Net.Http;
using System.Text.Json;

namespace BrileBex.Services;

/// <summary>One banner: its texts, the link its button opens and the campaign tag for that link.</summary>
public sealed record BannerItem(string Headline, string Subline, string ButtonText, string Url, string Campaign);

public sealed class BannerService
{
    public const string FeedUrlVariable = "BRILEBEX_BANNER_URL";
    private const string DefaultFeedUrl = "https://shop.example/app/banners.json";

    private static readonly JsonSerializerOptions Json = new() { PropertyNameCaseInsensitive = true };

    public string FeedUrl { get; } = Environment.GetEnvironmentVariable(FeedUrlVariable) is { Length: > 0 } url ? url : DefaultFeedUrl;

    public async Task<IReadOnlyList<BannerItem>> LoadAsync()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            var json = await http.GetStringAsync(FeedUrl);
            var items = JsonSerializer.Deserialize<List<BannerItem>>(json, Json) ?? [];
            // A banner without a headline or a link has nothing to show or open.
            return items.Where(b => !string.IsNullOrWhiteSpace(b?.Headline) && !string.IsNullOrWhiteSpace(b.Url)).ToList();
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Banners not loaded from {FeedUrl}: {ex.Message}");
            return [];
        }
    }
}
