using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace BookkeepingApp;

public partial class MainWindow
{
    private readonly List<INotifyPropertyChanged> _subscribedRows = [];

    /// <summary>
    /// Saves run one at a time, so a debounced save and an explicit one never write the file
    /// together. The lifetime token is deliberately not observed: OnClosing cancels it before its
    /// final save, which must still run. Failures reach the caller.
    /// </summary>
    private async Task SaveWorkspaceAsync()
    {
        await _saveGate.WaitAsync();
        try
        {
            await _dataStore.SaveAsync(_workspace);
        }
        finally
        {
            _saveGate.Release();
        }
    }

    /// <summary>
    /// Each call restarts the timer, so a run of edits ends in one save after the last of them.
    /// </summary>
    private void QueueWorkspaceSave()
    {
        _hasPendingWorkspaceSave = true;
        _saveDebounceTimer.Stop();
        _saveDebounceTimer.Start();
    }

    private async void SaveDebounceTimerTick(object? sender, EventArgs e)
    {
        _saveDebounceTimer.Stop();
        if (!_hasPendingWorkspaceSave)
        {
            return;
        }

        _hasPendingWorkspaceSave = false;
        try
        {
            await SaveWorkspaceAsync();
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            // The change stays pending, so the next queued save or the closing save writes it.
            _hasPendingWorkspaceSave = true;
            Trace.WriteLine($"Queued workspace save failed: {exception.Message}");
            MessageBox.Show($"{_localization.T("SaveFailed")}: {exception.Message}");
        }
    }

    /// <summary>
    /// Grids change their rows directly (a payable's Paid box, a transaction's category or
    /// amount), some without edit handlers, so the rows themselves report the edit.
    /// </summary>
    private void SubscribeToCurrentRows()
    {
        DetachRowSubscriptions();
        foreach (var row in new IEnumerable<INotifyPropertyChanged>[]
                 {
                     ActiveCompany.Transactions, ActiveCompany.Invoices, ActiveCompany.Categories,
                     ActiveCompany.AccountsPayableEntries, ActiveCompany.FixedAssets
                 }.SelectMany(rows => rows))
        {
            row.PropertyChanged += RowPropertyChanged;
            _subscribedRows.Add(row);
        }
    }

    private void DetachRowSubscriptions()
    {
        foreach (var row in _subscribedRows)
        {
            row.PropertyChanged -= RowPropertyChanged;
        }

        _subscribedRows.Clear();
    }

    private async void RowPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Binding and the ledger sync rewrite rows themselves; those changes are not user edits.
        if (_isBinding || _isSyncing)
        {
            return;
        }

        // The tables are not rebound, since the edited grid may still be in its edit.
        await RefreshTotalsAndSaveAsync(rebindTables: false, saveImmediately: false);
    }
}
