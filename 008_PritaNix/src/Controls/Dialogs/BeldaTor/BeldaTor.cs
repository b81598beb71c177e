using PritaNix.Controls.Dialogs.BeldaTor.Commands;
using PritaNix.Controls.Dialogs.InternalMessageBox;
using PritaNix.Controls.Dialogs.BeldaTor.Enums;
using PritaNix.Controls.Dialogs.BeldaTor.Helper;
using PritaNix.Controls.Dialogs.BeldaTor.View;
using PritaNix.Controls.Dialogs.BeldaTor.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace PritaNix.Controls.Dialogs.BeldaTor {
    /// <summary>
    /// Static entry point for all message boxes. Three display modes: modal dialog (ShowDialog),
    /// free-standing window (Show/ShowAsync) and overlay on an BeldaTorPanel
    /// (ShowInternal/ShowInternalAsync). Every public overload funnels into one of the three
    /// *Intern methods, so behaviour changes belong there.
    /// </summary>
    public static class BeldaTor {
        /// <summary>
        /// All <see cref="BeldaTorPanel"/> controls that are used by BeldaTor. This list is necessary to support multi page applications.
        /// BeldaTor can automatically detect BeldaTorPanel controls, but in some cases they may not be part of the application and therefore cannot be detected automatically. 
        /// 
        /// You can easily add these missing <see cref="BeldaTorPanel"/> controls to the list. As soon as you have added at least one control, BeldaTor will use the control list instead of the automatic detection.
        /// See <see cref="BeldaTorPanel"/> for more.
        /// </summary>
        public static List<BeldaTorPanel> CustomAddedMessageBoxPanels { get; } = new List<BeldaTorPanel>();

        /// <summary>
        /// Cache of panels found in the main window's visual tree. It is filled on first use and
        /// rescanned only while it is null or empty, so panels that appear after the first
        /// successful scan are not picked up automatically.
        /// </summary>
        private static List<BeldaTorPanel> _messageBoxPanels;

        #region Show (Modal Dialog Message Box)

        /// <summary>
        /// Show MessageBox as a dialog.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static MessageBoxResult ShowDialog(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // A null owner makes the window open centred on the screen instead of centred on an
            // owner.
            return ShowDialog(null, text, caption, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Show MessageBox as a dialog.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static MessageBoxResult ShowDialog(Window owner, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            return ShowDialogIntern(owner, text, caption, null, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Show MessageBox as a dialog.
        /// </summary>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static MessageBoxResult ShowDialog(UserControl customMessageBoxContent, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Custom content forces BeldaTorImage.None further down, so no image is shown next
            // to the user control.
            return ShowDialog(null, customMessageBoxContent, caption, buttons, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }


        /// <summary>
        /// Show MessageBox as a dialog.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static MessageBoxResult ShowDialog(Window owner, UserControl customMessageBoxContent, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            return ShowDialogIntern(owner, null, caption, customMessageBoxContent, buttons, BeldaTorImage.None, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Show MessageBox as a dialog.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="image">Message box image.<br/>
        /// This parameter is only relevant if you don't use the customMessageBoxContent parameter.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        private static MessageBoxResult ShowDialogIntern(Window owner, string text, string caption, UserControl customMessageBoxContent, MessageBoxButton buttons, BeldaTorImage image, string okText, string cancelText, string yesText, string noText, bool isCloseButtonVisible, MessageBoxResult? defaultResult) {
            // A new window is created for every call; windows are never reused, because a closed
            // WPF window cannot be shown again.
            var mb = GetMessageBoxWindow(owner);
            // enforceTitlebar is fixed to false here because a real window already has its own
            // title bar; only the panel overlay uses that flag.
            var viewModel = CreateViewModel(text, caption, customMessageBoxContent, buttons, image, okText, cancelText, yesText, noText, enforceTitlebar:false, isCloseButtonVisible, defaultResult);
            // IsWindowMode must be set before DataContext is assigned so the bindings see window
            // mode from the start.
            viewModel.IsWindowMode = true;
            mb.DataContext = viewModel;
            // ShowDialog blocks this thread until the window closes. This overload must therefore
            // be called on the UI thread, and Result is read only after the window is gone.
            mb.ShowDialog();
            // If the window was closed without a button, for example with the close (x) button,
            // Result is whatever the window holds at that point; this method does not substitute a
            // value.
            return mb.Result;
        }

        #endregion
        #region Show As Window

        /// <summary>
        /// Shows a message box as a window without waiting for the result.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="func">A function which is called if the button was clicked</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void Show(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            Show(null, text, caption, buttons, image, okText, cancelText, yesText, noText, func, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Shows a message box as a window without waiting for the result.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="func">A function which is called if the button was clicked</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void Show(Window owner, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            ShowIntern(owner, text, caption, null, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, func, defaultResult);
        }

        /// <summary>
        /// Shows a message box as a window without waiting for the result.
        /// </summary>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="func">A function which is called if the button was clicked</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void Show(UserControl customMessageBoxContent, string caption, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            Show(null, customMessageBoxContent, caption, buttons, okText, cancelText, yesText, noText, func, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Shows a message box as a window without waiting for the result.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="func">A function which is called if the button was clicked</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void Show(Window owner, UserControl customMessageBoxContent, string caption, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            ShowIntern(owner, null, caption, customMessageBoxContent, buttons, BeldaTorImage.None, okText, cancelText, yesText, noText, isCloseButtonVisible, func, defaultResult);
        }

        /// <summary>
        /// Shows a message box as a window without waiting for the result.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="image">Message box image.<br/>
        /// This parameter is only relevant if you don't use the customMessageBoxContent parameter.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="func">A function which is called if the button was clicked</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        private static void ShowIntern(Window owner, string text, string caption, UserControl customMessageBoxContent, MessageBoxButton buttons, BeldaTorImage image, string okText, string cancelText, string yesText, string noText, bool isCloseButtonVisible, ReadyFunc func = null, MessageBoxResult? defaultResult = null) {
            // The window is created here on the calling thread. WPF objects are bound to the
            // thread that created them, so ShowIntern has to run on the UI thread; ShowAsyncIntern
            // guarantees this by dispatching the call.
            var mb = GetMessageBoxWindow(owner);
            // As in the modal path, the title bar is not enforced because the window supplies one.
            var viewModel = CreateViewModel(text, caption, customMessageBoxContent, buttons, image, okText, cancelText, yesText, noText, enforceTitlebar: false, isCloseButtonVisible, defaultResult);
            viewModel.IsWindowMode = true;
            mb.DataContext = viewModel;

            // The rest runs on a pool thread so the caller returns at once. That thread sleeps on
            // the event until the window is closed, so each open box costs one blocked thread.
            Task.Factory.StartNew(() => {
                // None is what the callback receives when the window is closed without a button
                // click, because only the button command overwrites it.
                MessageBoxResult result = MessageBoxResult.None;

                try {
                    // The event is set only from the Closed handler, which ties the end of the
                    // task to the window's lifetime rather than to the button click.
                    var wait = new ManualResetEvent(false);
                    // The button command does not call func directly. It records the result and
                    // closes the window, and Closed then reports it. This gives button clicks and
                    // the close (x) button a single reporting path.
                    viewModel.ButtonClickedCommand = new BeldaTorResultCommand((r) => {
                        result = r;
                        mb.Close();
                    });
                    // Subscribing and showing have to happen on the UI thread, which owns the
                    // window. Invoke is synchronous, so Closed is hooked before Show makes the
                    // window visible.
                    Application.Current.Dispatcher.Invoke(() => {
                        mb.Closed += (b, d) => {
                            // func runs on the UI thread inside Closed, before the waiting thread
                            // is released. A func that blocks therefore also blocks the UI.
                            func?.Invoke(result);
                            wait.Set();
                        };
                        mb.Show();
                    });
                    // This returns only after the Closed handler has run, so func has already been
                    // called by then.
                    wait.WaitOne();
                } catch (TaskCanceledException) {
                    mb.Close();
                }
            });
        }
        #endregion
        #region Show Async (Modal Dialog Message Box)

        /// <summary>
        /// Asynchronous display of message box window.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowAsync(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Same text-based path as ShowAsync(owner, ...), with no owner, so the window is
            // centred on the screen.
            return await ShowAsync(null, text, caption, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Asynchronous display of message box window.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowAsync(Window owner, string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            return await ShowAsyncIntern(owner, text, caption, null, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Asynchronous display of message box window.
        /// </summary>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        ///<param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowAsync(UserControl customMessageBoxContent, string caption, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Same custom-content path as ShowAsync(owner, customMessageBoxContent, ...), with no
            // owner.
            return await ShowAsync(null, customMessageBoxContent, caption, buttons, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Asynchronous display of message box window.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        ///<param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowAsync(Window owner, UserControl customMessageBoxContent, string caption, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            return await ShowAsyncIntern(owner, null, caption, customMessageBoxContent, buttons, BeldaTorImage.None, okText, cancelText, yesText, noText, isCloseButtonVisible, defaultResult);
        }

        /// <summary>
        /// Asynchronous display of message box window.
        /// </summary>
        /// <param name="owner">The message box owner.</param>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="image">Message box image.<br/>
        /// This parameter is only relevant if you don't use the customMessageBoxContent parameter.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        private static async Task<MessageBoxResult> ShowAsyncIntern(Window owner, string text, string caption, UserControl customMessageBoxContent, MessageBoxButton buttons, BeldaTorImage image, string okText, string cancelText, string yesText, string noText, bool isCloseButtonVisible, MessageBoxResult? defaultResult) {
            // The await sits on a pool thread, not on the UI thread. Awaiting ShowAsync from the
            // UI thread therefore does not deadlock, even though the dialog needs the UI thread to
            // run.
            return await Task.Factory.StartNew(() => {
                // Cancel is only returned if the dispatcher call is cancelled. A normal close
                // hands over the result from ShowIntern, which is None for the close (x) button.
                MessageBoxResult result = MessageBoxResult.Cancel;
                try {
                    var wait = new ManualResetEvent(false);
                    // The handler only stores the result and releases the waiting thread.
                    // ShowIntern calls it from the Closed event on the UI thread.
                    ReadyFunc handler = (r) => {
                        result = r;
                        wait.Set();
                    };
                    // ShowIntern creates the window, so it has to be entered on the UI thread. It
                    // returns right away because it starts its own waiting task.
                    Application.Current.Dispatcher.Invoke(() => {
                        ShowIntern(owner, text, caption, customMessageBoxContent, buttons, image, okText, cancelText, yesText, noText, isCloseButtonVisible, handler, defaultResult);
                    });
                    // Two pool threads are blocked per open box: this one, and the one started
                    // inside ShowIntern.
                    wait.WaitOne();
                    return result;
                } catch (TaskCanceledException) {
                    return result;
                }
            });
        }
        #endregion
        #region Show Internal (On Panel)

        /// <summary>
        /// Display of message box on a <see cref="BeldaTorPanel"/> without waiting for the result.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="panelName">If you are using multiple <see cref="BeldaTorPanel"/> per application/window the message box is displayed on the highest BeldaTorPanel per default. With this parameter you can explicitly specify an BeldaTorPanel whenever that parameter is supported by a method.<br/>
        /// Note: If you want specify a BeldaTorPanel by it name, it is necessary that the identifier attribute in xaml is filled.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void ShowInternal(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool enforceTitlebar = false, string panelName = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Text-based panel overlay. No owner or window is involved, and the panel is chosen by
            // panelName or by GetMessageBoxPanel's defaults.
            ShowInternalIntern(text, caption, null, buttons, image, okText, cancelText, yesText, noText, enforceTitlebar, panelName, isCloseButtonVisible, func, defaultResult);
        }

        /// <summary>
        /// Display of message box on a <see cref="BeldaTorPanel"/> without waiting for the result.
        /// </summary>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="panelName">If you are using multiple <see cref="BeldaTorPanel"/> per application/window the message box is displayed on the highest BeldaTorPanel per default. With this parameter you can explicitly specify an BeldaTorPanel whenever that parameter is supported by a method.<br/>
        /// Note: If you want specify a BeldaTorPanel by it name, it is necessary that the identifier attribute in xaml is filled.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        public static void ShowInternal(UserControl customMessageBoxContent, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool enforceTitlebar = false, string panelName = null, ReadyFunc func = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Custom content on a panel. The image is forced to None, as in the window paths.
            ShowInternalIntern(null, caption, customMessageBoxContent, buttons, BeldaTorImage.None, okText, cancelText, yesText, noText, enforceTitlebar, panelName, isCloseButtonVisible, func, defaultResult);
        }

        /// <summary>
        /// Display of message box on a <see cref="BeldaTorPanel"/> without waiting for the result.
        /// If no <see cref="BeldaTorPanel"/> is found, the highest <see cref="BeldaTorPanel"/> will be automatically inserted in the MainWindow. 
        /// You can also manually add BeldaTorPanel(s) to the <see cref="BeldaTorGrid"/>.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="image">Message box image.<br/>
        /// This parameter is only relevant if you don't use the customMessageBoxContent parameter.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="func">A function which is called if the button was clicked with returned button info is used <br />Note: func is an asynchronous optional action. That means, that the function is not called until the user clicks one of the buttons inside the MessageBox and the method is returned directly without waiting. Look at the ShowInternalAsync method, if you want to wait for the result.</param>
        /// <param name="panelName">If you are using multiple <see cref="BeldaTorPanel"/> per application/window the message box is displayed on the highest BeldaTorPanel per default. With this parameter you can explicitly specify an BeldaTorPanel whenever that parameter is supported by a method.<br/>
        /// Note: If you want specify a BeldaTorPanel by it name, it is necessary that the identifier attribute in xaml is filled.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        private static void ShowInternalIntern(string text, string caption, UserControl customMessageBoxContent, MessageBoxButton buttons, BeldaTorImage image, string okText, string cancelText, string yesText, string noText, bool enforceTitlebar, string panelName, bool isCloseButtonVisible, ReadyFunc func, MessageBoxResult? defaultResult) {
            // This touches the visual tree and creates controls, so it must run on the UI thread.
            // The async overloads dispatch it for that reason.
            var panel = GetMessageBoxPanel(panelName);
            // The overlay is a plain control added to the panel's grid. Several calls stack as
            // siblings in that grid, with the last one added on top.
            var messageBox = new BeldaTorControl();
            var viewModel = CreateViewModel(text, caption, customMessageBoxContent, buttons, image, okText, cancelText, yesText, noText, enforceTitlebar, isCloseButtonVisible, defaultResult);
            messageBox.DataContext = viewModel;
            // Any button ends the overlay. No close button event is wired in this path, so a
            // result arrives only through the command.
            viewModel.ButtonClickedCommand = new BeldaTorResultCommand((result) => {
                // The control is removed before func runs. A func that opens another box on the
                // same panel then sees the old one already gone, and HasChildren has already been
                // updated.
                panel.MainPanel.Children.Remove(messageBox);
                func?.Invoke(result);
            });
            // Adding the control sets the panel's HasChildren through BeldaTorGrid's
            // ChildrenChanged event.
            panel.MainPanel.Children.Add(messageBox);
        }

        /// <summary>
        /// Asynchronous display of message box.
        /// If no <see cref="BeldaTorPanel"/> is found, the highest <see cref="BeldaTorPanel"/> will be automatically inserted in the MainWindow. 
        /// You can also manually add BeldaTorPanel(s) to the <see cref="BeldaTorGrid"/>.
        /// </summary>
        /// <param name="text">Text inside the message box.</param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="image">Message box image.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="panelName">If you are using multiple <see cref="BeldaTorPanel"/> per application/window the message box is displayed on the highest BeldaTorPanel per default. With this parameter you can explicitly specify an BeldaTorPanel whenever that parameter is supported by a method.<br/>
        /// Note: If you want specify a BeldaTorPanel by it name, it is necessary that the identifier attribute in xaml is filled.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowInternalAsync(string text, string caption = null, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool enforceTitlebar = false, string panelName = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Same blocking pattern as ShowAsyncIntern: a pool thread waits for the button
            // callback so the awaiting UI thread stays free.
            return await Task.Factory.StartNew(() => {
                // Cancel is returned only when the dispatcher call is cancelled. Otherwise the
                // clicked button's result is returned.
                MessageBoxResult result = MessageBoxResult.Cancel;
                try {
                    var wait = new ManualResetEvent(false);
                    ReadyFunc handler = (r) => {
                        result = r;
                        wait.Set();
                    };
                    // ShowInternalIntern has to run on the UI thread, and it returns as soon as
                    // the overlay has been added.
                    Application.Current.Dispatcher.Invoke(() => {
                        ShowInternalIntern(text, caption, null, buttons, image, okText, cancelText, yesText, noText, enforceTitlebar, panelName, isCloseButtonVisible, handler, defaultResult);
                    });
                    // This returns after a button click, once the overlay has already been removed
                    // from the panel.
                    wait.WaitOne();
                    return result;
                } catch (TaskCanceledException) {
                    return result;
                }
            });
        }

        /// <summary>
        /// Asynchronous display of message box.
        /// If no <see cref="BeldaTorPanel"/> is found, the highest <see cref="BeldaTorPanel"/> will be automatically inserted in the MainWindow. 
        /// You can also manually add BeldaTorPanel(s) to the <see cref="BeldaTorGrid"/>.
        /// </summary>
        /// <param name="customMessageBoxContent">You can show your own MessageBox content.<br/>
        /// You have to configure all the design on yourself. If you are using MahApps then it is recommended to use the MessageBoxContent from MahApps.
        /// </param>
        /// <param name="caption">Title of the message box.</param>
        /// <param name="buttons">Buttons which are shown on the message box.</param>
        /// <param name="okText">You can set a custom text for the OK Button.</param>
        /// <param name="cancelText">You can set a custom text for the Cancel Button.</param>
        /// <param name="yesText">You can set a custom text for the Yes Button.</param>
        /// <param name="noText">You can set a custom text for the No Button.</param>
        /// <param name="panelName">If you are using multiple <see cref="BeldaTorPanel"/> per application/window the message box is displayed on the highest BeldaTorPanel per default. With this parameter you can explicitly specify an BeldaTorPanel whenever that parameter is supported by a method.<br/>
        /// Note: If you want specify a BeldaTorPanel by it name, it is necessary that the identifier attribute in xaml is filled.</param>
        /// <param name="isCloseButtonVisible">Set true if you want to show the Close (x) button of the window, otherwise False.</param>
        /// <param name="defaultResult">The dialog automatically declares the first declared button as the default result (for the OK button). Here you have the option to force the declaration of a default result. You can set any value, even if no button is declared for it. In this case, the window is closed without a visible result.</param>
        /// <returns>The result of message box</returns>
        public static async Task<MessageBoxResult> ShowInternalAsync(UserControl customMessageBoxContent, string caption, MessageBoxButton buttons = MessageBoxButton.OK, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool enforceTitlebar = false, string panelName = null, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            // Custom-content counterpart of the overload above. It is written out in full instead
            // of delegating, but follows the same flow.
            return await Task.Factory.StartNew(() => {
                MessageBoxResult result = MessageBoxResult.Cancel;
                try {
                    var wait = new ManualResetEvent(false);
                    ReadyFunc handler = (r) => {
                        result = r;
                        wait.Set();
                    };
                    Application.Current.Dispatcher.Invoke(() => {
                        // The image is forced to None because custom content replaces the standard
                        // text and image area.
                        ShowInternalIntern(null, caption, customMessageBoxContent, buttons, BeldaTorImage.None
                            , okText, cancelText, yesText, noText, enforceTitlebar, panelName, isCloseButtonVisible, handler,
                            defaultResult);
                    });
                    wait.WaitOne();
                    return result;
                } catch (TaskCanceledException) {
                    return result;
                }
            });
        }

        #endregion
        #region Helpers

        /// <summary>
        /// Builds the view model shared by all modes. Text and image are set only when there is no
        /// custom content, so passing both leaves Text and Image at their defaults.
        /// </summary>
        private static BeldaTorViewModel CreateViewModel(string text, string caption, UserControl customMessageBoxContent, MessageBoxButton buttons = MessageBoxButton.OK, BeldaTorImage image = BeldaTorImage.Info, string okText = null, string cancelText = null, string yesText = null, string noText = null, bool enforceTitlebar = false, bool isCloseButtonVisible = true, MessageBoxResult? defaultResult = null) {
            BeldaTorViewModel viewModel = new BeldaTorViewModel();
            // Custom content takes precedence: when it is given, the text argument is ignored.
            if (customMessageBoxContent != null) {
                viewModel.CustomMessageBoxContent = customMessageBoxContent;
            } else {
                viewModel.Text = text;
                viewModel.Image = image;
            }
            viewModel.Caption = caption;
            viewModel.Buttons = buttons;
            viewModel.OkText = okText;
            viewModel.YesText = yesText;
            viewModel.NoText = noText;
            viewModel.CancelText = cancelText;
            viewModel.EnforceTitlebar = enforceTitlebar;
            viewModel.IsCloseButtonVisible = isCloseButtonVisible;
            // A null defaultResult leaves the choice to the view model. A value is passed through
            // even when no button produces it.
            viewModel.DefaultResult = defaultResult;
            return viewModel;
        }

        /// <summary>
        /// Chooses the placement: centred on the owner when one is given, otherwise centred on the
        /// screen.
        /// </summary>
        private static BeldaTorWindow GetMessageBoxWindow(Window owner) {
            var mb = new BeldaTorWindow();
            if (owner != null) {
                // Setting Owner keeps the box above its owner and ties its lifetime to it. This is
                // standard WPF Window behaviour.
                mb.Owner = owner;
                mb.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            } else {
                mb.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            return mb;
        }

        /// <summary>
        /// Picks the panel for an overlay. The identifier is matched first against the detected
        /// panels, then against CustomAddedMessageBoxPanels. Without a match, the highest detected
        /// panel is used.
        /// </summary>
        private static BeldaTorPanel GetMessageBoxPanel(string panelIdentifier) {
            // The scan starts at level 0 from Application.Current.MainWindow, so detection depends
            // on the main window already being set.
            if (_messageBoxPanels == null || _messageBoxPanels.Count == 0) {
                _messageBoxPanels = new List<BeldaTorPanel>();
                BeldaTorPanelHelper.FindBeldaTorPanels(Application.Current.MainWindow, ref _messageBoxPanels, 0);
                // When the window contains no panel, one is inserted into the visual tree, so the
                // list is never empty after this block.
                if (_messageBoxPanels.Count == 0) _messageBoxPanels.Add(BeldaTorPanelHelper.AddMessageBoxPanelToVisualTree());
            }

            // Shortcut: with a single detected panel and no custom panels, the name is not checked
            // at all.
            if (_messageBoxPanels.Count == 1 && CustomAddedMessageBoxPanels.Count == 0) 
                return _messageBoxPanels[0];
            else {
                // A null, empty or whitespace name skips both lookups and goes straight to the
                // highest panel.
                if (!string.IsNullOrWhiteSpace(panelIdentifier)) {
                    // The comparison is exact and case-sensitive, and a panel with a null
                    // Identifier never matches.
                    var foundPanel = _messageBoxPanels.Find(p => panelIdentifier.Equals(p.Identifier));
                    if (foundPanel != null) return foundPanel;

                    var foundCustomPanel = CustomAddedMessageBoxPanels.Find(p => panelIdentifier.Equals(p.Identifier));
                    if (foundCustomPanel != null) return foundCustomPanel;
                }

                // The fallback only ever picks from detected panels. A custom panel is used only
                // when its Identifier matches by name.
                return BeldaTorPanelHelper.GetHighestPanel(_messageBoxPanels);
            }
        }
        #endregion
    }
}
