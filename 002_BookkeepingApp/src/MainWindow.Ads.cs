using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using BookkeepingApp.Services;

namespace BookkeepingApp;

public partial class MainWindow
{
    /// <summary>
    /// At start a cached or empty feed is taken as it is, since it is all there is; a later refresh
    /// replaces the offers on show only with a live feed. Callers keep the returned task in
    /// _adRefreshTask so closing can wait for it.
    /// </summary>
    private async Task LoadAdContentAsync(bool adoptIfIncomplete)
    {
        AdFeedResult feed;
        try
        {
            feed = await _adContentService.LoadAdsAsync(_lifetimeCancellation.Token);
        }
        catch (OperationCanceledException)
        {
            // Only the window's own cancellation gets here: it is closing.
            return;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            Trace.WriteLine($"Partner offers could not be loaded: {exception.Message}");
            return;
        }

        if (!feed.IsLive && !adoptIfIncomplete)
        {
            return;
        }

        _ads = feed.Ads;
        _currentAdIndex = 0;
        ShowCurrentAd();
        UpdateAdSlideTimer();
    }

    private async void AdRefreshTimerTick(object? sender, EventArgs e)
    {
        _adRefreshTask = LoadAdContentAsync(adoptIfIncomplete: false);
        await _adRefreshTask;
    }

    private void AdSlideTimerTick(object? sender, EventArgs e) => ShowAdAt(_currentAdIndex + 1);

    private void NextAdClicked(object sender, RoutedEventArgs e) => ShowAdAt(_currentAdIndex + 1);

    private void PreviousAdClicked(object sender, RoutedEventArgs e) => ShowAdAt(_currentAdIndex - 1);

    private void OpenCurrentAdClicked(object sender, RoutedEventArgs e)
    {
        // The address comes from the feed, so only a web page is handed to the shell, never a
        // program or file path.
        if (_ads.Count > 0
            && Uri.TryCreate(_ads[_currentAdIndex].TargetUrl, UriKind.Absolute, out var target)
            && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp))
        {
            OpenWebAddress(target.AbsoluteUri);
        }
    }

    private void CreditLinkRequestNavigate(object sender, RequestNavigateEventArgs e)
    {
        OpenWebAddress(e.Uri.AbsoluteUri);
        e.Handled = true;
    }

    private void WindowStateChanged(object? sender, EventArgs e) => UpdateAdSlideTimer();

    /// <summary>
    /// Offers rotate only while there is more than one and someone can see them.
    /// </summary>
    private void UpdateAdSlideTimer()
    {
        if (_ads.Count > 1 && WindowState != WindowState.Minimized)
        {
            _adSlideTimer.Start();
        }
        else
        {
            _adSlideTimer.Stop();
        }
    }

    /// <summary>
    /// Wraps the index both ways, so Previous on the first offer shows the last.
    /// </summary>
    private void ShowAdAt(int index)
    {
        if (_ads.Count == 0)
        {
            return;
        }

        _currentAdIndex = (index % _ads.Count + _ads.Count) % _ads.Count;
        ShowCurrentAd();
        AdCardContent.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(400)));
    }

    private void ShowCurrentAd()
    {
        if (_ads.Count == 0)
        {
            AdCardBorder.Visibility = Visibility.Collapsed;
            return;
        }

        var ad = _ads[_currentAdIndex];
        AdCardBorder.Visibility = Visibility.Visible;
        AdKickerText.Text = ad.Kicker;
        AdNameText.Text = ad.Name;
        AdDescriptionText.Text = ad.Description;
        AdOpenButton.Content = ad.ButtonText;
        AdPositionText.Text = $"{_currentAdIndex + 1} / {_ads.Count}";
        AdCardBorder.Background = AdBrush(ad.BrandColor, Brushes.DarkOliveGreen);
        AdOpenButton.Background = AdBrush(ad.AccentColor, Brushes.OliveDrab);
        var textBrush = AdBrush(ad.TextColor, Brushes.White);
        TextElement.SetForeground(AdCardContent, textBrush);
        AdOpenButton.Foreground = textBrush;

        // Raster formats are drawn by WPF itself; any other image file (an SVG, say) is left to
        // the browser control, and an ad without a usable image shows its alternative text.
        var imagePath = ad.ImagePath;
        var hasImageFile = !string.IsNullOrWhiteSpace(imagePath) && File.Exists(imagePath);
        var isRaster = hasImageFile && IsRasterImage(imagePath);
        // The next feed refresh rewrites the cached files, so the image must not hold its file.
        AdRasterImage.Source = isRaster ? LoadImage(imagePath, "") : null;
        var isBrowsed = hasImageFile && !isRaster && NavigateAdImageBrowser(imagePath);
        AdRasterImage.Visibility = AdRasterImage.Source is null ? Visibility.Collapsed : Visibility.Visible;
        AdImageBrowser.Visibility = isBrowsed ? Visibility.Visible : Visibility.Collapsed;
        AdImageFallbackText.Text = ad.ImageAlt;
        AdImageFallbackText.Visibility = AdRasterImage.Source is null && !isBrowsed ? Visibility.Visible : Visibility.Collapsed;
    }

    private bool NavigateAdImageBrowser(string path)
    {
        try
        {
            AdImageBrowser.Navigate(new Uri(path));
            return true;
        }
        catch (Exception exception) when (exception is InvalidOperationException or COMException)
        {
            Trace.WriteLine($"Ad image could not be shown: {exception.Message}");
            return false;
        }
    }

    /// <summary>
    /// Colours come from the feed, so one that cannot be read falls back instead of failing.
    /// </summary>
    private static Brush AdBrush(string color, Brush fallback)
    {
        try
        {
            return (Brush?)new BrushConverter().ConvertFromInvariantString(color) ?? fallback;
        }
        catch (Exception exception) when (exception is FormatException or NotSupportedException)
        {
            return fallback;
        }
    }
}
