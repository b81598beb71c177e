/*
 * Dialog asking what to do with the selected items: the constructor fills labels from a
 * DeleteChoiceRequest and enables only the delete options that apply. OK or Cancel stores a
 * DeleteChoice in Choice and closes, so callers read Choice afterwards.
 */
using System.Windows;
using SyncManager.Wpf.Services;

namespace SyncManager.Wpf.Views;

public partial class DeleteChoiceWindow : Window
{
    public DeleteChoice Choice { get; private set; }

    public DeleteChoiceWindow(DeleteChoiceRequest request)
    {
        InitializeComponent();

        Heading.Text = request.SelectedCount == 1
            ? "O que fazer com o item selecionado?"
            : $"O que fazer com os {request.SelectedCount:N0} itens selecionados?";
        Sample.Text = request.SelectedCount == 1
            ? request.FirstPath
            : $"{request.FirstPath}  e mais {request.SelectedCount - 1:N0}";

        DelSource.IsEnabled = request.HasSourceItems;
        DelTarget.IsEnabled = request.HasTargetItems;
        // Deleting both sides is offered only when the selection has items on both source and
        // target.
        DelBoth.IsEnabled = request.HasSourceItems && request.HasTargetItems;

        StrategyNote.Text =
            "A exclusão física é feita pelo plano (com confirmação): os arquivos " +
            $"{request.StrategyText}.";
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // The radio buttons are tested in order; if none of the first three is checked, DeleteBoth
        // results.
        Choice = RemoveOnly.IsChecked == true ? DeleteChoice.RemoveFromList
               : DelSource.IsChecked == true ? DeleteChoice.DeleteSource
               : DelTarget.IsChecked == true ? DeleteChoice.DeleteTarget
               : DeleteChoice.DeleteBoth;
        Close();
    }

    private void OnCancel(object sender, RoutedEventArgs e)
    {
        Choice = DeleteChoice.Cancel;
        Close();
    }
}
