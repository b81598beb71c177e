/*
 * A WrapPanel with a ColumnCount setting and a helper that computes one column's edges; measuring
 * and arranging are left to WrapPanel.
 */
#region Namespaces

using System.Windows;
using System.Windows.Controls;

#endregion Namespaces

namespace PritaNix.Controls.Panels
{
    public class MaxColumnWrapPanel : WrapPanel
    {
        #region Attributes

        private int _columnCount;

        private double _leftColumnEdge;

        private double _rightColumnEdge;

        private double _columnWidth;

        #endregion Attributes

        #region Properties

        public int ColumnCount
        {
            get
            {
                return _columnCount;
            }
            set
            {
                // Values below 1 are clamped, so setting 0 or -3 stores 1.
                if (value < 1)
                {
                    value = 1;
                }
                _columnCount = value;
            }
        }

        #endregion Properties

        #region Constructor

        public MaxColumnWrapPanel() : base() { }

        #endregion Constructor

        #region Methods

        private void UpdateColumns(int currentColumn, Size finalSize)
        {
            // Columns split the final width evenly. Example: width 300, ColumnCount 3 and
            // currentColumn 1 give a left edge of 100, a right edge of 200 and a width of 100.
            _leftColumnEdge = finalSize.Width / ColumnCount * currentColumn;
            _rightColumnEdge = finalSize.Width / ColumnCount * (currentColumn + 1);
            _columnWidth = _rightColumnEdge - _leftColumnEdge;
        }

        #endregion Methods

        #region Overrides

        /// <summary>
        /// Both overrides only call the base, so layout matches a plain WrapPanel.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        #endregion Overrides
    }
}
