using System.Windows;
using BookkeepingApp.Models;

namespace BookkeepingApp;

public partial class MainWindow
{
    private async void AddFixedAssetClicked(object sender, RoutedEventArgs e)
    {
        // The new row is filled in the grid itself, so it starts from today with the first
        // category and the default useful life.
        var asset = new FixedAsset
        {
            Name = _localization.T("NewAsset"),
            Category = ActiveCompany.Categories.FirstOrDefault()?.Name ?? "",
            PurchaseDate = DateTime.Today
        };
        ActiveCompany.FixedAssets.Add(asset);
        await RefreshTotalsAndSaveAsync(true, true);
        _selectedFixedAsset = asset;
        SelectGridItem(FixedAssetsGrid, asset);
        FixedAssetsGrid.ScrollIntoView(asset);
    }

    private async void RemoveFixedAssetClicked(object sender, RoutedEventArgs e)
    {
        var asset = SelectedFixedAsset();
        if (asset is null)
        {
            MessageBox.Show(_localization.T("SelectFixedAssetFirst"));
            return;
        }

        if (!ConfirmRemove(_localization.T("ConfirmRemoveAsset")))
            return;
        ActiveCompany.FixedAssets.Remove(asset);
        await RefreshTotalsAndSaveAsync(true, true);
    }

    /// <summary>
    /// Prefers the tracked selection while it still belongs to the active company. Otherwise it
    /// falls back to the grid's current item.
    /// </summary>
    private FixedAsset? SelectedFixedAsset() =>
        _selectedFixedAsset != null && ActiveCompany.FixedAssets.Contains(_selectedFixedAsset)
            ? _selectedFixedAsset
            : FixedAssetsGrid.SelectedItem as FixedAsset;

    /// <summary>
    /// Like CompanyBook.EnsureCategory, which always makes an Expense category, but with the type
    /// given, so bank interest lands under Income. An existing name keeps its own type.
    /// </summary>
    private void EnsureCategory(string name, CategoryType type)
    {
        if (ActiveCompany.Categories.Any(existing => string.Equals(existing.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        AddCategoryToActiveCompany(new BookkeepingCategory($"{ActiveCompany.Categories.Count + 1000}", name, type));
    }

    private bool ConfirmRemove(string message) =>
        MessageBox.Show(message, _localization.T("Remove"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
}
