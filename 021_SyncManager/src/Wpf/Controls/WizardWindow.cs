using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace SyncManager.Wpf.Controls;

/// <summary>
/// Configura uma <see cref="System.Windows.Window"/> de wizard para se comportar
/// como a MESMA janela do shell (mesma posição, mesmo tamanho, mesmo estado
/// maximizado): ocupa a posição e o tamanho da <see cref="Window.Owner"/>,
/// ocupa a área de trabalho quando a dona estiver maximizada, e dá foco inicial
/// ao primeiro elemento da própria janela.
/// </summary>
public static class WizardWindow
{
    /// <summary>
    /// <paramref name="cancel"/> representa o botão Cancelar VISÍVEL da tela —
    /// não um botão Cancelar virtual: o Escape dispara o mesmo caminho do
    /// botão Cancelar visível.
    /// </summary>
    public static void Attach(Window window, Action cancel)
    {
        // Manual placement is required, otherwise the default startup location would override the
        // Left and Top set in Loaded.
        window.WindowStartupLocation = WindowStartupLocation.Manual;

        window.Loaded += (_, _) =>
        {
            Window? owner = window.Owner;
            // A missing or hidden owner leaves the window at its own size and position.
            if (owner is not null && owner.IsVisible)
            {
                window.Left = owner.Left;
                window.Top = owner.Top;
                window.Width = owner.ActualWidth;
                window.Height = owner.ActualHeight;
                // When maximized, the owner's Left, Top and Actual size are not its visible area,
                // so the work area replaces them.
                if (owner.WindowState == WindowState.Maximized)
                {
                    Rect wa = SystemParameters.WorkArea;
                    window.Left = wa.Left;
                    window.Top = wa.Top;
                    window.Width = wa.Width;
                    window.Height = wa.Height;
                }
            }

            // Focus is moved at Input priority, after loading finishes, so the first element
            // exists and can take focus.
            _ = window.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                new Func<bool>(() => window.MoveFocus(new TraversalRequest(FocusNavigationDirection.First))));
        };

        // Escape is caught in the Preview phase so that it still cancels when a child control
        // would otherwise handle it.
        window.PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
            {
                cancel();
                e.Handled = true;
            }
        };
    }
}
