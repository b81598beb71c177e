using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace SyncManager.Wpf.Views.Pages;

public partial class LogsView : UserControl
{
    /// <summary>
    /// True while a scroll is already queued, so a burst of added lines schedules one scroll.
    /// </summary>
    private bool _scrollPending;

    public LogsView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) =>
        {
            if (e.OldValue is ViewModels.MainViewModel old)
                old.LogLines.CollectionChanged -= OnLines;
            if (e.NewValue is ViewModels.MainViewModel fresh)
                fresh.LogLines.CollectionChanged += OnLines;
        };

        // A janela de log pode ser reaberta depois de fechada: ao tornar-se visível,
        // rola de imediato para o fim e o autoscroll passa a seguir novas linhas.
        IsVisibleChanged += (_, _) => { if (IsVisible) ScrollToEnd(); };
    }

    private void OnLines(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Removals and resets do not scroll, and a hidden view skips scrolling until it becomes
        // visible again.
        if (e.Action != NotifyCollectionChangedAction.Add || !IsVisible || _scrollPending) return;
        _scrollPending = true;
        // Background priority runs after the new items are laid out, so the last line exists to
        // scroll to.
        Dispatcher.BeginInvoke(DispatcherPriority.Background, ScrollToEnd);
    }

    private void ScrollToEnd()
    {
        // Reset first so lines arriving after this point can queue another scroll.
        _scrollPending = false;
        if (IsVisible && SessionLog.Items.Count > 0)
            SessionLog.ScrollIntoView(SessionLog.Items[^1]);
    }
}
