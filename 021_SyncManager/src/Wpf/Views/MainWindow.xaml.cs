/*
 * Main window whose XAML bindings all resolve against the MainViewModel passed to its constructor.
 */
using System.Windows;
using System.Windows.Controls;
using SyncManager.Wpf.ViewModels;

namespace SyncManager.Wpf.Views;

public partial class MainWindow : Window
{
    public MainWindow(MainViewModel vm)
    {
        InitializeComponent();
        DataContext = vm;
    }
}
