/*
 * The banner feed: banners read from a feed served on this machine, and no banner from an address
 * where nothing answers.
 */
using System.Net;
using System.Text;
using BrileBex.Services;
using Xunit;

namespace BrileBex.Tests;

public class BannerServiceTests
{
    private static async Task<IReadOnlyList<BannerItem>> LoadFrom(string url)
    {
        Environment.SetEnvironmentVariable(BannerService.FeedUrlVariable, url);
        try { return await new BannerService().LoadAsync(); }
        finally { Environment.SetEnvironmentVariable(BannerService.FeedUrlVariable, null); }
    }

    [Fact]
    public async Task Banners_are_read_from_the_feed()
    {
        var feed = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "banners.json"));
        var port = Random.Shared.Next(20000, 40000);
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Every request is answered: a main window view model built by a test running alongside
        // reads the same variable and may ask first.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(feed);
                context.Response.Close();
            }
        });

        var banners = await LoadFrom($"http://127.0.0.1:{port}/banners.json");

        Assert.Equal(2, banners.Count);
        Assert.Equal("banner-systems", banners[0].Campaign);
        Assert.False(string.IsNullOrEmpty(banners[1].ButtonText));
        Assert.EndsWith("utm_campaign=banner-gpu", AppInfo.WithUtm(banners[1].Url, banners[1].Campaign));
    }

    [Fact]
    public async Task A_dead_feed_gives_no_banners()
        => Assert.Empty(await LoadFrom("http://127.0.0.1:9/banners.json"));
}
