/*
 * Code-behind for the comparison page, turning grid selection, buttons, keys and folder drops into
 * calls on MainViewModel. Tree actions read the DataGrid's selected ComparisonTreeNode items and
 * pass them to the view model or its TreeManager. In the other direction, SelectRowsRequested lets
 * the view model push a selection back into the grid. Async actions run through Safe, so a failure
 * shows an error dialog instead of escaping an async void handler.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SyncManager.Core.Enums;
using SyncManager.Core.Models;
using SyncManager.Wpf.ViewModels;

namespace SyncManager.Wpf.Views.Pages;

public partial class ComparisonView : UserControl
{
    public ComparisonView()
    {
        InitializeComponent();
        // The view model can be assigned after construction, so the SelectRowsRequested
        // subscription follows DataContext instead of being made once here.
        DataContextChanged += OnDataContextChanged;
    }

    private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // Unsubscribing the old view model stops its requests from driving a grid that is no
        // longer bound to it.
        if (e.OldValue is MainViewModel old)
            old.SelectRowsRequested -= OnSelectRowsRequested;
        if (e.NewValue is MainViewModel fresh)
            fresh.SelectRowsRequested += OnSelectRowsRequested;
    }

    // Reflete a seleção feita na ViewModel no DataGrid: substitui a seleção atual
    // pelas linhas correspondentes aos itens recém-listados.
    // Com a lista completa, usa o SelectAll do DataGrid.
    private void OnSelectRowsRequested(IReadOnlyList<ItemRow> rows)
    {
        ItemsGrid.SelectedItems.Clear();
        if (rows.Count == 0 || Vm?.TreeManager == null) return;
        if (rows.Count == Vm.TreeManager.FlatVisibleRows.Count)
        {
            ItemsGrid.SelectAll();
            return;
        }
        // Rows are matched to visible tree nodes by relative path, ignoring case, so "Docs\A.txt"
        // selects the node "docs\a.txt"; paths with no visible node are skipped.
        var paths = new HashSet<string>(rows.Select(r => r.Item.RelativePath), StringComparer.OrdinalIgnoreCase);
        foreach (var node in Vm.TreeManager.FlatVisibleRows)
            if (paths.Contains(node.RelativePath)) ItemsGrid.SelectedItems.Add(node);
    }

    /// <summary>
    /// Returns null when DataContext is unset; the hard cast throws if it holds a different type.
    /// </summary>
    private MainViewModel? Vm => (MainViewModel?)DataContext;

    /// <summary>
    /// Copies the selection into a list, so later grid selection changes don't alter what the view
    /// model receives.
    /// </summary>
    private IReadOnlyList<ComparisonTreeNode> SelectedTreeNodes() =>
        ItemsGrid.SelectedItems.OfType<ComparisonTreeNode>().ToList();

    private void OnHeaderCheckAll(object sender, RoutedEventArgs e)
    {
        // The indeterminate (null) header state changes nothing.
        if (sender is CheckBox { IsChecked: not null } cb) Vm!.TreeManager.SetAllChecked(cb.IsChecked.Value);
    }

    private void OnMarkSelectedTree(object sender, RoutedEventArgs e) => Vm!.SetIncludedTree(SelectedTreeNodes(), true);
    private void OnUnmarkSelectedTree(object sender, RoutedEventArgs e) => Vm!.SetIncludedTree(SelectedTreeNodes(), false);

    private void OnIncludeOnlySelectedTree(object sender, RoutedEventArgs e)
    {
        var sel = SelectedTreeNodes();
        if (sel.Count == 0)
        {
            MessageBox.Show("Selecione na lista os itens que deseja executar.", "Marcar somente selecionados",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        Vm!.IncludeOnlyTree(sel);
    }

    private void OnHideSelectedTree(object sender, RoutedEventArgs e)
    {
        var sel = SelectedTreeNodes();
        if (sel.Count > 0) Vm!.TreeManager.HideNodes(sel);
    }

    private void OnRestoreHiddenTree(object sender, RoutedEventArgs e) => Vm!.TreeManager.RestoreHidden();

    /// <summary>
    /// Right passes FileSide.Source and Left passes FileSide.Target; the keyboard handler below
    /// uses the same mapping.
    /// </summary>
    private async void OnCopyRightTree(object sender, RoutedEventArgs e) => await Safe(() => Vm!.CopySelectionTreeAsync(SelectedTreeNodes(), FileSide.Source));
    private async void OnCopyLeftTree(object sender, RoutedEventArgs e) => await Safe(() => Vm!.CopySelectionTreeAsync(SelectedTreeNodes(), FileSide.Target));
    private async void OnDeleteSelectedTree(object sender, RoutedEventArgs e) => await Safe(() => Vm!.DeleteSelectionTreeAsync(SelectedTreeNodes()));
    private void OnKeepSourceTree(object sender, RoutedEventArgs e) => Vm!.ResolveSelectionTree(SelectedTreeNodes(), ConflictResolution.KeepSource);
    private void OnKeepTargetTree(object sender, RoutedEventArgs e) => Vm!.ResolveSelectionTree(SelectedTreeNodes(), ConflictResolution.KeepTarget);
    private void OnKeepBothTree(object sender, RoutedEventArgs e) => Vm!.ResolveSelectionTree(SelectedTreeNodes(), ConflictResolution.KeepBoth);
    private void OnIgnoreConflictTree(object sender, RoutedEventArgs e) => Vm!.ResolveSelectionTree(SelectedTreeNodes(), ConflictResolution.Skip);

    private async void OnGridKeyDown(object sender, KeyEventArgs e)
    {
        // Shortcuts fire only for bare keys, and only while the view model reports IsIdle.
        if (Keyboard.Modifiers != ModifierKeys.None || !Vm!.IsIdle) return;
        var selTree = SelectedTreeNodes();
        if (selTree.Count == 0) return;

        switch (e.Key)
        {
            // Handled is set before awaiting, so the grid does not also treat the arrow or Delete
            // key as navigation or editing.
            case Key.Right: e.Handled = true; await Safe(() => Vm.CopySelectionTreeAsync(selTree, FileSide.Source)); break;
            case Key.Left: e.Handled = true; await Safe(() => Vm.CopySelectionTreeAsync(selTree, FileSide.Target)); break;
            case Key.Delete: e.Handled = true; await Safe(() => Vm.DeleteSelectionTreeAsync(selTree)); break;
            case Key.Space:
                e.Handled = true;
                // Space checks every selected node unless all are already checked; with two
                // checked and one unchecked, all three become checked.
                bool allOn = selTree.All(n => n.IsChecked == true);
                Vm.SetIncludedTree(selTree, !allOn);
                break;
        }
    }

    /// <summary>
    /// Shows the exception message in a dialog, because the async void handlers have no caller to
    /// receive it.
    /// </summary>
    private static async Task Safe(Func<Task> action)
    {
        try { await action(); }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Erro inesperado", MessageBoxButton.OK, MessageBoxImage.Error); }
    }

    private void OnPathDragOver(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            // Only file drops get the copy cursor; other data is refused.
            e.Effects = DragDropEffects.Copy;
            e.Handled = true;
        }
        else e.Effects = DragDropEffects.None;
    }

    private void OnSourceDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
            e.Data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length > 0)
        {
            var p = paths[0];
            // Only the first dropped path is used, and a file is reduced to its folder:
            // "C:\data\a.txt" becomes "C:\data".
            if (File.Exists(p) && !Directory.Exists(p)) p = Path.GetDirectoryName(p) ?? p;
            Vm!.SourcePath = p;
            e.Handled = true;
        }
    }

    private void OnTargetDrop(object sender, DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop) &&
            e.Data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length > 0)
        {
            var p = paths[0];
            // Same rule as the source drop: first path only, with a file replaced by its
            // containing folder.
            if (File.Exists(p) && !Directory.Exists(p)) p = Path.GetDirectoryName(p) ?? p;
            Vm!.TargetPath = p;
            e.Handled = true;
        }
    }
}
