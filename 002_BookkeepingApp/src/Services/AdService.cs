using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace BookkeepingApp.Services;

/// <summary>
/// Every string defaults to a non-null value, so an ad missing fields in its source still has
/// something to render; the colours default to fixed hex values.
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
/// IsLive and IsCached are separate flags telling whether the ads came from a fresh fetch or from
/// stored data; RefreshedAt records when the feed was refreshed.
/// </summary>
public sealed record AdFeedResult(
    IReadOnlyList<AdItem> Ads,
    DateTimeOffset        RefreshedAt,
    bool                  IsLive,
    bool                  IsCached);

public sealed class AdContentService : IDisposable
{
    public AdContentService() => throw new NotImplementedException();

    public Task<AdFeedResult> LoadAdsAsync(CancellationToken cancellationToken) => throw new NotImplementedException();

    public void Dispose() => throw new NotImplementedException();
}
