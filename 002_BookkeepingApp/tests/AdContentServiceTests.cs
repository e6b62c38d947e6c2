/*
 * Tests the ad feed service against a short-lived HTTP listener on a loopback port, with a
 * temporary folder as its cache. xUnit builds a new instance for each test, so each test gets its
 * own cache folder, which Dispose deletes. One test loads from a live feed, stops the server and
 * loads again to get the cached copy; the other has no server and an empty cache.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using BookkeepingApp.Services;

namespace BookkeepingApp.Tests;

public sealed class AdContentServiceTests : IDisposable
{
    private readonly string _cache = Directory.CreateTempSubdirectory("bookkeeping-ads-").FullName;

    public void Dispose() => Directory.Delete(_cache, recursive: true);

    [Fact]
    public async Task A_live_feed_is_cached_with_its_images_and_served_from_the_cache_when_a_fetch_fails()
    {
        byte[] image = [0x89, 0x50, 0x4E, 0x47, 1, 2, 3];
        // The feed's imageUrl is relative, so the service resolves it against the feed address;
        // the bytes check below shows the image was fetched and written to a file.
        var port = FreePort();
        var server = Serve(port, new()
        {
            ["/feed.json"] = Encoding.UTF8.GetBytes("""[{ "name": "Payroll Partner", "buttonText": "Learn more", "imageUrl": "/images/payroll.png" }]"""),
            ["/images/payroll.png"] = image
        });
        using var service = new AdContentService(new Uri($"http://127.0.0.1:{port}/feed.json"), _cache);

        var live = await service.LoadAdsAsync(CancellationToken.None);
        // With the listener stopped the second fetch fails, so the second result can only come
        // from what the first load wrote under _cache.
        server.Stop();
        var cached = await service.LoadAdsAsync(CancellationToken.None);

        Assert.Equal((true, false), (live.IsLive, live.IsCached));
        var ad = Assert.Single(live.Ads);
        Assert.Equal("Payroll Partner", ad.Name);
        Assert.Equal(image, File.ReadAllBytes(ad.ImagePath));
        Assert.Equal((false, true), (cached.IsLive, cached.IsCached));
        Assert.Equal((ad.Name, ad.ImagePath), (cached.Ads[0].Name, cached.Ads[0].ImagePath));
    }

    [Fact]
    public async Task No_feed_and_no_cache_gives_no_ads()
    {
        using var service = new AdContentService(new Uri($"http://127.0.0.1:{FreePort()}/feed.json"), _cache);

        var result = await service.LoadAdsAsync(CancellationToken.None);

        Assert.Equal((0, false, false), (result.Ads.Count, result.IsLive, result.IsCached));
    }

    private static int FreePort()
    {
        // Port 0 makes the OS choose a free port. The port is read back and released, then used
        // either by HttpListener or, in the no-feed test, by nothing at all.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static HttpListener Serve(int port, Dictionary<string, byte[]> files)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        // Requests are answered on a background task until Stop. A path not in the dictionary gets
        // a 404 with an empty body.
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                var context = await listener.GetContextAsync();
                if (files.TryGetValue(context.Request.Url!.AbsolutePath, out var body))
                {
                    await context.Response.OutputStream.WriteAsync(body);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                context.Response.Close();
            }
        });
        return listener;
    }
}
