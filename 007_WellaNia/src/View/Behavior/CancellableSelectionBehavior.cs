/*
 * Attached property that makes a ComboBox push its SelectedItem binding to the source on each
 * selection change, and can require the user to answer Yes to a data-loss prompt first. Setting
 * the property to true or false swaps which of the two SelectionChanged handlers is attached. Both
 * handlers share the control's Tag as a bool guard. While Tag is true they do nothing, which lets
 * the confirming handler restore the old selection without prompting again.
 */
using PritaNix.Controls.Dialogs.BeldaTor;
using LordaNia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using MessageBoxImage = PritaNix.Controls.Dialogs.BeldaTor.Enums.BeldaTorImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace WellaNia.View.Behavior
{
    public static class CancellableSelectionBehavior
    {
        /// <summary>
        /// Defaults to null, so the changed callback, and with it any handler, runs only once a
        /// value is set. The accessors below expose the value as a non-nullable bool.
        /// </summary>
        public static readonly DependencyProperty ConfirmationValueBindingProperty = DependencyProperty.RegisterAttached(
            "ConfirmationValueBinding",
            typeof(bool?),
            typeof(CancellableSelectionBehavior),
            new PropertyMetadata(null, OnConfirmationValueBindingChanged));


        public static bool GetConfirmationValueBinding(DependencyObject depObj)
        {
            return (bool)depObj.GetValue(ConfirmationValueBindingProperty);
        }

        public static void SetConfirmationValueBinding(DependencyObject depObj, bool value)
        {
            depObj.SetValue(ConfirmationValueBindingProperty, value);
        }

        private static void OnConfirmationValueBindingChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            // Only ComboBox targets are handled; on other elements the value is stored but nothing
            // is attached.
            if (depObj is ComboBox control)
            {
                if ((bool)e.NewValue)
                {
                    // Both handlers unbox Tag as bool, so Tag is set to false before a handler is
                    // attached. Removing before adding keeps at most one subscription of each
                    // handler, and removing the other handler keeps the two modes exclusive.
                    control.Tag = false;
                    control.SelectionChanged -= ComboBox_SelectionChangedWithConfirmation;
                    control.SelectionChanged += ComboBox_SelectionChangedWithConfirmation;
                    control.SelectionChanged -= ComboBox_SelectionChangedWithoutConfirmation;
                }
                else
                {
                    control.Tag = false;
                    control.SelectionChanged -= ComboBox_SelectionChangedWithoutConfirmation;
                    control.SelectionChanged += ComboBox_SelectionChangedWithoutConfirmation;
                    control.SelectionChanged -= ComboBox_SelectionChangedWithConfirmation;
                }
            }
        }

        private static void ComboBox_SelectionChangedWithoutConfirmation(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null && !(bool)comboBox.Tag)
            {
                var bindingExpression = comboBox.GetBindingExpression(Selector.SelectedItemProperty);
                var item = (LanguageMeta)comboBox.SelectedItem;

                // With no binding on SelectedItem, the change stays local to the control.
                bindingExpression?.UpdateSource();
            }
        }

        private static void ComboBox_SelectionChangedWithConfirmation(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox != null && !(bool)comboBox.Tag)
            {
                var bindingExpression = comboBox.GetBindingExpression(Selector.SelectedItemProperty);
                if (bindingExpression != null)
                {
                    // An empty RemovedItems means nothing was selected before, as on the first
                    // selection, so no prompt is shown and the source is not written.
                    if (e.RemovedItems.Count == 0)
                    {
                        return; // no change when we are initializing
                    }

                    var messageBoxText = Application.Current.FindResource("WellaNia.PossibleDataLossLanguageChange") as string;
                    var messageBoxTitle = Application.Current.FindResource("WellaNia.PossibleDataLoss") as string;

                    var messageBoxResult = BeldaTor.ShowDialog(messageBoxText, messageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // Only a Yes result writes the new selection to the bound source; any other
                    // result reloads the selection from the source.
                    if (messageBoxResult == MessageBoxResult.Yes)
                    {
                        bindingExpression.UpdateSource();
                    }
                    else
                    {
                        // UpdateTarget changes the selection back and raises SelectionChanged
                        // again. Because Tag is true, that nested call returns at once, so it
                        // neither prompts nor writes the source. Tag is reset afterwards so the
                        // next user change is handled.
                        comboBox.Tag = true;
                        bindingExpression.UpdateTarget();
                        comboBox.Tag = false;
                    }
                }
            }
        }
    }
}
