using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PritaNix.Controls.Dialogs.BeldaTor.View;

namespace PritaNix.Controls.Dialogs.BeldaTor.Helper
{
    /// <summary>
    /// Finds or creates the overlay panel that hosts message boxes inside the main window.
    /// </summary>
    internal class BeldaTorPanelHelper
    {
        /// <summary>
        /// Get of all Beldator <see cref="panels"/> the one in the highest level.
        /// </summary>
        /// <param name="panels"><see cref="BeldaTorPanel"/>s to find in highest stage. Can be null if nothing was found with method <see cref="FindBeldaTorPanels"/>.</param>
        /// <returns></returns>
        internal static BeldaTorPanel GetHighestPanel(List<BeldaTorPanel> panels)
        {
            // Levels are depths from FindBeldaTorPanels; the shallowest panel wins, and on
            // ties the later one in the list is chosen.
            if (panels == null || panels.Count == 0)
                return null;

            var panel = panels[0];
            for (int i = 1; i < panels.Count; i++)
            {
                var p = panels[i];
                
                if (p.Level > panel.Level) // p inside panel
                    continue;

                // Panel inside p or on the same level
                panel = p;
            }
            return panel;
        }
        
        /// <summary>
        /// Add <see cref="BeldaTorPanel"/> to vis. tree.
        /// </summary>
        internal static BeldaTorPanel AddMessageBoxPanelToVisualTree()
        {
            // Returns null when no main window exists, so callers have to handle null.
            var mainWindow = Application.Current.MainWindow;
            
            if (mainWindow == null)
                return null;

            // Direct Grid content is used as is; the panel spans all rows and columns to cover the
            // whole window.
            if (mainWindow.Content is Grid grid)
            {
                int columns = grid.ColumnDefinitions.Count;
                int rows = grid.RowDefinitions.Count;

                var panel = new BeldaTorPanel();
                if (rows > 1)
                    Grid.SetRowSpan(panel, rows);
                if (columns > 1)
                    Grid.SetColumnSpan(panel, columns);

                grid.Children.Add(panel);
                return panel;
            }
            
            // Try to explore default child Grid of parent window. This grid MUST exist in window to show BeldaTorPanel.
            var mainGrid = FindMainGrid(mainWindow);

            // Without any Grid in the main window's visual tree the overlay cannot be placed.
            if (mainGrid == null)
                throw new ApplicationException();

            // Explore number of columns and rows of main Grid
            int iCols = mainGrid.ColumnDefinitions.Count;
            int iRows = mainGrid.RowDefinitions.Count;

            // Create panel and set whole area of MainWindow with it.
            var desProgressPanel = new BeldaTorPanel();
            if (iCols > 1)
            {
                Grid.SetColumnSpan(desProgressPanel, iCols);
                // Row and column are reset to 0 so that the span starts at the top-left cell.
                Grid.SetColumn(desProgressPanel, 0);
            }

            if (iRows > 1)
            {
                Grid.SetRowSpan(desProgressPanel, iRows);
                Grid.SetRow(desProgressPanel, 0);
            }

            mainGrid.Children.Add(desProgressPanel);
            return desProgressPanel;
        }
        
        
        /// <summary>
        /// Find recursively all <see cref="BeldaTorPanel"/> in visual tree's <see cref="result"/> list by robust undocumented methods.
        /// </summary>
        internal static void FindBeldaTorPanels(DependencyObject parent, ref List<BeldaTorPanel> result, int level = 0)
        {
            if (parent == null)
                return;

            if (parent is BeldaTorPanel panel)
            {
                // Depth is recorded for GetHighestPanel; the search does not descend into a found
                // panel, so panels nested inside it are never found.
                panel.Level = level;
                result.Add(panel);
                return;
            }

            (parent as FrameworkElement)?.ApplyTemplate();

            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                FindBeldaTorPanels(child, ref result, level + 1);
            }
        }

        /// <summary>
        /// Breadth-first per level: direct Grid children are checked before descending into any
        /// child.
        /// </summary>
        private static Grid FindMainGrid(DependencyObject parent)
        {
            if (parent == null)
                return null;
            
            (parent as FrameworkElement)?.ApplyTemplate();
            
            int childCount = VisualTreeHelper.GetChildrenCount(parent);

            var children = new List<DependencyObject>();

            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is Grid grid)
                    return grid;

                children.Add(child);
            }
            
            foreach (var child in children)
            {
                var grid = FindMainGrid(child);

                if (grid != null)
                    return grid;
            }

            return null;
        }
    }
}
