/*
 * Shows an in-window message box by finding the first InternalMessageBox in the main window's
 * visual tree and filling its InternalMessageBoxViewModel. Every Show overload ends up in one of
 * two core methods. The text form writes the title, text, image, buttons and captions. The control
 * form swaps a caller's Control into ExtendedControlGrid. Each core method installs a close
 * handler that resets the view model and then reports the MessageBoxResult to a ReadyFunc. Command
 * overloads wrap an InternalMessageBoxResultCommand into such a ReadyFunc. ShowAsync overloads run
 * the core method on the UI dispatcher and block a worker thread until that handler fires. The
 * core methods touch UI elements, so they must run on the UI thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PritaNix.Controls.Dialogs.InternalMessageBox
{
    /// <summary>
    /// Receives the result when the box closes; the core Show methods call it only after the view
    /// model has been reset.
    /// </summary>
    public delegate void ReadyFunc(MessageBoxResult b);

    public class InternalMessageBoxHelper
    {
        #region Default

        #region awaiting

        /// <summary>
        /// Awaitable form with no title, the info image and a single OK button; it resolves to the
        /// clicked result.
        /// </summary>
        public static async Task<MessageBoxResult> ShowAsync(string text)
        {
            return await ShowAsync(string.Empty, text, InternalMessageBoxImage.Info, MessageBoxButton.OK);
        }

        #endregion awaiting

        /// <summary>
        /// func may be null, in which case closing only resets the box.
        /// </summary>
        public static void Show(string text, ReadyFunc func = null)
        {
            Show(string.Empty, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, func);
        }

        public static void Show(string text, InternalMessageBoxResultCommand command)
        {
            Show(string.Empty, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, command);
        }

        #endregion Default

        #region Title

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(string title, string text)
        {
            return await ShowAsync(title, text, InternalMessageBoxImage.Info, MessageBoxButton.OK);
        }

        #endregion awaiting

        public static void Show(string title, string text, ReadyFunc func = null)
        {
            Show(title, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, func);
        }

        public static void Show(string title, string text, InternalMessageBoxResultCommand command)
        {
            Show(title, text, InternalMessageBoxImage.Info, MessageBoxButton.OK, command);
        }

        #endregion Title

        #region Image

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(string text, InternalMessageBoxImage image, MessageBoxButton buttons)
        {
            return await ShowAsync(string.Empty, text, image, buttons);
        }

        #endregion awaiting

        public static void Show(string text, InternalMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func = null)
        {
            Show(string.Empty, text, image, buttons, func);
        }

        public static void Show(string text, InternalMessageBoxImage image, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            // If the command is null or its CanExecute rejects the result, nothing is reported,
            // but the box still closes.
            Show(string.Empty, text, image, buttons, delegate (MessageBoxResult result) 
            { 
                if (command?.CanExecute(result) == true) 
                    command.Execute(result);
            });
        }

        #endregion Image

        #region Title and Image

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons)
        {
            // Null captions make the view model fall back to its resource texts.
            return await ShowAsync(title, text, image, buttons, null, null, null, null);
        }

        #endregion awaiting

        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, ReadyFunc func = null)
        {
            Show(title, text, image, buttons, null, null, null, null, func);
        }

        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            Show(title, text, image, buttons, delegate (MessageBoxResult result) 
            {
                if (command?.CanExecute(result) == true) 
                    command.Execute(result);
            });
        }

        #endregion Title and Image

        #region Texts

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, string okText, string cancelText, string yesText, string noText)
        {
            // Runs on a worker thread so that blocking on the wait handle never stalls the UI
            // thread, which must stay free to handle the button click that releases the wait.
            return await Task.Factory.StartNew(delegate
            {
                // Cancel is the value returned if the dispatcher call is cancelled before any
                // button is pressed.
                var result = MessageBoxResult.Cancel;
                try
                {
                    var wait = new ManualResetEvent(false);
                    // Stores the clicked result and releases the waiting worker; the close command
                    // calls this on the UI thread.
                    ReadyFunc handler = delegate (MessageBoxResult r)
                    {
                        result = r;
                        wait.Set();
                    };
                    // Invoke is synchronous, so the box is fully set up on the UI thread before
                    // the wait below begins.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Show(title, text, image, buttons, okText, cancelText, yesText, noText, handler);
                    }));
                    // Blocks the worker until a button is pressed; if none is ever pressed, the
                    // task never completes.
                    wait.WaitOne();

                    return result;
                }
                catch (TaskCanceledException)
                {
                    // Reached when the dispatcher call throws TaskCanceledException; the Cancel
                    // default is returned.
                    return result;
                }
            });
        }

        #endregion awaiting

        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, string okText, string cancelText, string yesText, string noText, ReadyFunc func = null)
        {
            // The search starts at MainWindow, so the control must already be in that window's
            // visual tree.
            InternalMessageBox internalMsgBox = GetInternalMessageBox();
            if (internalMsgBox == null)
                throw new ApplicationException("InternalMessageBox control has to be added to VisualTree");

            InternalMessageBoxViewModel vm = internalMsgBox.DataContext as InternalMessageBoxViewModel;
            if (vm == null)
                throw new ApplicationException("This error should not occur. InternalMessageBoxViewModel not set as InternalMessageBox DataContext!");

            // Setting Title also derives TitleVisibility, so an empty or whitespace title
            // collapses it.
            vm.Title = title;
            vm.Text = text;
            vm.Image = image;
            vm.Buttons = buttons;
            vm.OkText = okText;
            vm.CancelText = cancelText;
            vm.YesText = yesText;
            vm.NoText = noText;
            // A new command replaces any earlier one, so a box shown again before closing reports
            // only to the latest func. Clean runs before func, so a callback that opens another
            // box is not wiped by the reset.
            vm.ButtonClickedCommand = new InternalMessageBoxResultCommand(result =>
            {
                vm.Clean();
                func?.Invoke(result);
            });

            // The box is made visible last, after its content and close handler are in place.
            vm.Visibility = System.Windows.Visibility.Visible;
        }

        public static void Show(string title, string text, InternalMessageBoxImage image, MessageBoxButton buttons, string okText, string cancelText, string yesText, string noText, InternalMessageBoxResultCommand command)
        {
            Show(title, text, image, buttons, okText, cancelText, yesText, noText, 
                delegate (MessageBoxResult result) 
                {
                    if (command?.CanExecute(result) == true)
                        command.Execute(result);
                });
        }

        #endregion Texts

        #region Control

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(Control control)
        {
            return await ShowAsync(control, MessageBoxButton.OK);
        }

        #endregion awaiting

        /// <summary>
        /// Offers only OK; null captions use the resource defaults.
        /// </summary>
        public static void Show(Control control, ReadyFunc func = null)
        {
            Show(control, MessageBoxButton.OK, null, null, null, null, func);
        }

        public static void Show(Control control, InternalMessageBoxResultCommand command)
        {
            Show(control, delegate (MessageBoxResult result) 
            {
                if (command?.CanExecute(result) == true)
                    command.Execute(result);
            });
        }

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(Control control, MessageBoxButton buttons)
        {
            return await ShowAsync(control, buttons, null, null, null, null);
        }

        #endregion awaiting

        public static void Show(Control control, MessageBoxButton buttons, ReadyFunc func = null)
        {
            Show(control, buttons, null, null, null, null, func);
        }

        public static void Show(Control control, MessageBoxButton buttons, InternalMessageBoxResultCommand command)
        {
            Show(control, buttons, delegate (MessageBoxResult result) 
            {
                if (command?.CanExecute(result) == true)
                    command.Execute(result);
            });
        }

        #region awaiting

        public static async Task<MessageBoxResult> ShowAsync(Control control, MessageBoxButton buttons, string okText, string cancelText, string yesText, string noText)
        {
            // Uses the same worker-thread wait as the text ShowAsync, but shows the caller's
            // control.
            return await Task.Factory.StartNew(delegate
            {
                var result = MessageBoxResult.Cancel;
                try
                {
                    var wait = new ManualResetEvent(false);
                    ReadyFunc handler = delegate (MessageBoxResult r)
                    {
                        result = r;
                        wait.Set();
                    };
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Show(control, buttons, okText, cancelText, yesText, noText, handler);
                    }));
                    wait.WaitOne();

                    return result;
                }
                catch (TaskCanceledException)
                {
                    return result;
                }
            });
        }

        #endregion awaiting

        public static void Show(Control control, MessageBoxButton buttons, string okText, string cancelText, string yesText, string noText, ReadyFunc func = null)
        {
            // A null control is rejected before anything in the tree changes.
            if (control == null)
                throw new ArgumentNullException("control");

            InternalMessageBox internalMsgBox = GetInternalMessageBox();
            if (internalMsgBox == null)
                throw new ApplicationException("InternalMessageBox control has to be added to VisualTree");

            InternalMessageBoxViewModel vm = internalMsgBox.DataContext as InternalMessageBoxViewModel;
            if (vm == null)
                throw new ApplicationException("This error should not occur. InternalMessageBoxViewModel not set as InternalMessageBox DataContext!");

            // Hides the standard text layout and hosts the caller's control in its place; both
            // close handlers undo these three steps.
            internalMsgBox.StandardGrid.Visibility = Visibility.Collapsed;
            internalMsgBox.ExtendedControlGrid.Children.Add(control);
            internalMsgBox.ExtendedControlGrid.Visibility = Visibility.Visible;

            // Title, Text and Image are not set here and keep whatever the view model holds.
            vm.Buttons = buttons;
            vm.OkText = okText;
            vm.CancelText = cancelText;
            vm.YesText = yesText;
            vm.NoText = noText;

            // A control that raises its own result event replaces the built-in buttons. Buttons
            // becomes null, which collapses every Is...ButtonVisible property, and the control's
            // event drives closing.
            if (control is IMessageBoxButtonEvents)
            {
                vm.Buttons = null;
                (control as IMessageBoxButtonEvents).OnButtonClicked += result =>
                {
                    // Teardown order: reset the view model, hide and empty the extended grid,
                    // restore the standard grid, then report, so the callback sees the box in its
                    // default state.
                    vm.Clean();
                    internalMsgBox.ExtendedControlGrid.Visibility = Visibility.Collapsed;
                    internalMsgBox.ExtendedControlGrid.Children.Remove(control);
                    internalMsgBox.StandardGrid.Visibility = Visibility.Visible;
                    func?.Invoke(result);
                };
            }
            else
            {
                // Plain controls keep the built-in buttons, whose command performs the same
                // teardown.
                vm.ButtonClickedCommand = new InternalMessageBoxResultCommand(result =>
                {
                    vm.Clean();
                    internalMsgBox.ExtendedControlGrid.Visibility = Visibility.Collapsed;
                    internalMsgBox.ExtendedControlGrid.Children.Remove(control);
                    internalMsgBox.StandardGrid.Visibility = Visibility.Visible;
                    func?.Invoke(result);
                });
            }
            vm.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion Control

        #region VisualTreeHelper

        /// <summary>
        /// Returns null when there is no MainWindow or no InternalMessageBox under it; the callers
        /// turn that into an ApplicationException.
        /// </summary>
        private static InternalMessageBox GetInternalMessageBox()
        {
            var window = Application.Current.MainWindow;
            return GetChildOfType<InternalMessageBox>(window);
        }

        /// <summary>
        /// Depth-first, pre-order search: each child is tested before its descendants, and a whole
        /// subtree is searched before the next sibling. For Window &gt; Grid &gt; [Panel &gt; BoxA,
        /// BoxB], BoxA is returned.
        /// </summary>
        private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            // Null input, such as a missing MainWindow, ends the search with null.
            if (depObj == null) return null;

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        #endregion VisualTreeHelper
    }
}
