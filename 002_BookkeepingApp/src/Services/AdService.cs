/*
 * Downloads a JSON list of ad items, saves each ad's image into a cache directory, then writes the
 * feed there and returns the live result. On a network, parse, I/O or address error, or a timeout,
 * it returns the last cached feed instead. If no cached feed exists, it returns an empty list.
 * AdFeedResult records which source was used and when. The feed address comes from an environment
 * variable when it is set, and otherwise from a built-in default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BookkeepingApp.Services;

/// <summary>
/// Properties missing from the feed keep these defaults. ImagePath is filled in locally when the
/// image is cached, not by the feed.
/// </summary>
public sealed class AdItem
{
    public string Name        { get; set; } = "";
    public string Kicker      { get; set; } = "";
    public string Description { get; set; } = "";
    public string ButtonText  { get; set; } = "";
    public string TargetUrl   { get; set; } = "";
    public string ImageUrl    { get; set; } = "";
    public string ImagePath   { get; set; } = "";
    public string ImageAlt    { get; set; } = "";
    public string BrandColor  { get; set; } = "#3E4433";
    public string AccentColor { get; set; } = "#79865F";
    public string TextColor   { get; set; } = "#FFFFFF";
}

/// <summary>
/// IsLive is true only for a fresh fetch and IsCached only for a cache read; both are false when
/// nothing was available.
/// </summary>
public sealed record AdFeedResult(
    IReadOnlyList<AdItem> Ads,
    DateTimeOffset        RefreshedAt,
    bool                  IsLive,
    bool                  IsCached);

/// <summary>
/// Fetches the publisher's partner offers and keeps the last good feed, with its images, in the ad
/// cache, so the ad panel still has offers to show offline.
/// </summary>
public sealed class AdContentService : IDisposable
{
    /// <summary>
    /// Points the app at another feed, for example one served on this machine while testing.
    /// </summary>
    public const string FeedUrlVariable = "EASYBOOKKEEPER_AD_FEED_URL";

    private const string DefaultFeedUrl = "https://vendor.example/apps/ads/feed.json";

    /// <summary>
    /// Web defaults match property names case-insensitively and write camelCase names.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// One client with a 20-second timeout serves both the feed and the image downloads; it is
    /// released in Dispose.
    /// </summary>
    private readonly HttpClient _httpClient = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly Uri _feedUrl;
    private readonly string _cacheDirectory;

    /// <summary>
    /// The variable is used only when non-empty, and it must be an absolute URI or the Uri
    /// constructor throws.
    /// </summary>
    public AdContentService()
        : this(new Uri(Environment.GetEnvironmentVariable(FeedUrlVariable) is { Length: > 0 } url ? url : DefaultFeedUrl), AppPaths.AdCacheDirectory)
    {
    }

    public AdContentService(Uri feedUrl, string cacheDirectory)
    {
        _feedUrl = feedUrl;
        _cacheDirectory = cacheDirectory;
    }

    public async Task<AdFeedResult> LoadAdsAsync(CancellationToken cancellationToken)
    {
        var cachedFeedPath = Path.Combine(_cacheDirectory, "feed.json");
        try
        {
            var ads = JsonSerializer.Deserialize<List<AdItem>>(await _httpClient.GetStringAsync(_feedUrl, cancellationToken), JsonOptions) ?? [];
            Directory.CreateDirectory(_cacheDirectory);
            foreach (var ad in ads.Where(ad => !string.IsNullOrWhiteSpace(ad.ImageUrl)))
            {
                // Relative image addresses are read against the feed's own address.
                var imageUrl = new Uri(_feedUrl, ad.ImageUrl);
                // The SHA-256 of the absolute URL is taken as hex and cut to its first 32
                // characters, then the path's extension is appended. For example, ".../logo.png"
                // becomes 32 hex characters plus ".png". The same URL always maps to the same
                // file, so a refetch overwrites it.
                var imageName = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(imageUrl.AbsoluteUri)))[..32] + Path.GetExtension(imageUrl.AbsolutePath);
                ad.ImagePath = Path.Combine(_cacheDirectory, imageName);
                await File.WriteAllBytesAsync(ad.ImagePath, await _httpClient.GetByteArrayAsync(imageUrl, cancellationToken), cancellationToken);
            }

            // The feed is written only after every image is saved, so any failure above leaves the
            // previous cached feed in place.
            await File.WriteAllTextAsync(cachedFeedPath, JsonSerializer.Serialize(ads, JsonOptions), cancellationToken);
            return new AdFeedResult(ads, DateTimeOffset.Now, IsLive: true, IsCached: false);
        }
        // A timeout surfaces as a cancellation too; only the caller's own cancellation propagates.
        catch (Exception exception) when (exception is HttpRequestException or JsonException or IOException or UriFormatException
            || exception is OperationCanceledException && !cancellationToken.IsCancellationRequested)
        {
            System.Diagnostics.Trace.WriteLine($"Ad feed fetch failed, using the cache: {exception.Message}");
        }

        if (!File.Exists(cachedFeedPath))
        {
            return new AdFeedResult([], DateTimeOffset.Now, IsLive: false, IsCached: false);
        }

        var cachedAds = JsonSerializer.Deserialize<List<AdItem>>(await File.ReadAllTextAsync(cachedFeedPath, cancellationToken), JsonOptions) ?? [];
        // RefreshedAt is the cache file's last write time, in local time, rather than the current
        // time.
        return new AdFeedResult(cachedAds, File.GetLastWriteTime(cachedFeedPath), IsLive: false, IsCached: true);
    }

    public void Dispose() => _httpClient.Dispose();
}
