/*
 * A WPF canvas that lays its children out side by side in columns of equal width and scrolls
 * between them with eased animations. Each element added to the panel is moved into an inner
 * canvas, and scrolling animates that inner canvas's Left to minus one column width times the
 * current position. Setting Position feeds a clamped internal position, which starts the
 * animations. When StartFull or EndFull is set on the panel itself, the first or last child is
 * sized from one of two dummy canvases whose widths grow and shrink as the view scrolls. A clip
 * rectangle, widened by four offsets, masks what shows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Artefact.Animation;

namespace PritaNix.Controls.Panels
{
    /// <summary>
    /// Zeigt die Childs nebeneinander an. Die Anzahl der Columns
    /// wird definiert mit "Columns". 
    /// Über "Position" kann man definieren welche Spalte angezeigt werden soll.
    /// Es ist die linke Spalte.
    /// Änderungen in Position werden mit der "SlideTime" animiert.
    /// Verschönerung durch "LeftOffset", "RightOffset", "TopOffset", "BottomOffset",
    /// welche Die Maskierung des Containers ändern.
    /// </summary>
    public class CoverFlowPanel : Canvas
    {
        /// <summary>
        /// Although StartFull and EndFull are registered as attached properties, the panel reads
        /// them only from itself, through GetStartFull(this) and GetEndFull(this).
        /// </summary>
        public static readonly DependencyProperty StartFullProperty = DependencyProperty.RegisterAttached("StartFull", typeof(bool), typeof(CoverFlowPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty EndFullProperty = DependencyProperty.RegisterAttached("EndFull", typeof(bool), typeof(CoverFlowPanel), new PropertyMetadata(false));
        /// <summary>
        /// The callback copies each new Position into FixPosition, which clamps it. Position itself
        /// keeps the unclamped value, so the two can differ.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(int), typeof(CoverFlowPanel), new PropertyMetadata(0, PropertyChangedCallback));
        /// <summary>
        /// ColumnsProperty has no change callback, so the view is refreshed only when the value is
        /// set through the Columns property.
        /// </summary>
        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register("Columns", typeof(int), typeof(CoverFlowPanel), new PropertyMetadata(0));
        public static readonly DependencyProperty SlideTimeProperty = DependencyProperty.Register("SlideTime", typeof(double), typeof(CoverFlowPanel), new PropertyMetadata(0.0));

        public static void SetStartFull(DependencyObject element, bool value)
        {
            element.SetValue(StartFullProperty, value);
        }
        public static void SetEndFull(DependencyObject element, bool value)
        {
            element.SetValue(EndFullProperty, value);
        }

        public static bool GetEndFull(DependencyObject element)
        {
            return (bool)element.GetValue(EndFullProperty);
        }

        public static bool GetStartFull(DependencyObject element)
        {
            return (bool)element.GetValue(StartFullProperty);
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            CoverFlowPanel coverFlowPanel = dependencyObject as CoverFlowPanel;
            // The callback needs its owner to be a CoverFlowPanel; any other owner throws.
            if (null == coverFlowPanel) throw new Exception();

            if (dependencyPropertyChangedEventArgs.Property == PositionProperty)
                coverFlowPanel.FixPosition = (int)dependencyPropertyChangedEventArgs.NewValue;
        }

        /// <summary>
        /// Column index shown at the left edge. It is kept between 0 and the maximum computed in
        /// the FixPosition setter.
        /// </summary>
        private int _fixPosition;
        /// <summary>
        /// Each dummy holds the current width of a full-width end child, so that width can be eased
        /// by animating the dummy.
        /// </summary>
        private readonly Canvas _startPositionDummy;
        private readonly Canvas _stopPositionDummy;
        private readonly Canvas _canvas;
        private Rect _maskRect;
        private int _leftOffset;
        private int _rightOffset;
        private int _topOffset;
        private int _bottomOffset;

        private int FixPosition
        {
            get { return _fixPosition; }
            set
            {
                // Negative values are ignored and the old position stays. The equality check runs
                // before clamping, so an out-of-range value that clamps to the current position
                // still restarts the animation.
                if (value < 0) return;
                if (value == _fixPosition) return;
                // The base maximum is Count minus Columns, and each full-width end adds Columns
                // minus 1. Example: 5 children and 2 columns give 3, then 4 with StartFull and 5
                // with EndFull as well. With fewer children than columns, the maximum goes
                // negative and the clamp yields 0.
                int max = _canvas.Children.Count - 1 - (Columns - 1);
                if (GetStartFull(this)) max += Columns - 1;
                if (GetEndFull(this)) max += Columns - 1;

                _fixPosition = Math.Max(0, Math.Min(max, value));
                ShowContent();
            }
        }

        public int Position
        {
            get
            {
                return (int)GetValue(PositionProperty);
            }
            set
            {
                SetValue(PositionProperty, value);
            }
        }

        public int Columns
        {
            get
            {
                return (int)GetValue(ColumnsProperty);
            }
            set
            {
                SetValue(ColumnsProperty, value);
                UpdateView();
            }
        }

        public double SlideTime
        {
            get
            {
                return (double)GetValue(SlideTimeProperty);
            }
            set
            {
                SetValue(SlideTimeProperty, value);
            }
        }

        public CoverFlowPanel()
        {
            _canvas = new Canvas();
            SetTop(_canvas, 0);
            SetLeft(_canvas, 0);
            Children.Add(_canvas);

            _startPositionDummy = new Canvas();
            SetTop(_startPositionDummy, 0);
            SetLeft(_startPositionDummy, 0);
            Children.Add(_startPositionDummy);

            _stopPositionDummy = new Canvas();
            SetTop(_stopPositionDummy, 0);
            SetLeft(_stopPositionDummy, 0);
            Children.Add(_stopPositionDummy);

            // Setting Columns here already runs UpdateView. Before layout, ActualWidth is 0, so
            // every width comes out as 0 until Loaded or SizeChanged runs UpdateView again.
            Columns = 2;
            SlideTime = 0.3;
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            UpdateMask();

            Loaded += OnLoaded;
            SizeChanged += OnSizeChanged;
        }

        private void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            UpdateView();
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            UpdateView();
        }

        /// <summary>
        /// Sizes the dummies, copies their widths onto the first and last children, places every
        /// child by its internal slot, and then jumps to the current position without animation.
        /// </summary>
        private void UpdateView()
        {
            _startPositionDummy.SetValue(WidthProperty, GetFirstMaxWidth());
            _stopPositionDummy.SetValue(WidthProperty, GetLastMaxWidth());

            if (_canvas.Children.Count > 0)
            {
                _canvas.Children[0].SetValue(WidthProperty, _startPositionDummy.Width);
                _canvas.Children[_canvas.Children.Count - 1].SetValue(WidthProperty, _stopPositionDummy.Width);
            }
            UpdateMask();

            for (int i = 0; i < _canvas.Children.Count; i++)
            {
                SetPositionForChild(InternalIndex(i), _canvas.Children[i]);
            }

            var any = Math.Max(0.0, ActualWidth / Columns * FixPosition);

            _canvas.SetValue(LeftProperty, -any);

            // In start-full mode the first child is shifted right by exactly the amount the inner
            // canvas moved left, so it stays pinned at the visible left edge.
            if (IsInStartFullPosition() && _canvas.Children.Count > 0)
                _canvas.Children[0].SetValue(LeftProperty, GetFirstOffSet());
        }

        private void SetPositionForChild(int index, UIElement child)
        {
            child.SetValue(LeftProperty, index * (ActualWidth / Columns));
            child.SetValue(TopProperty, 0.0);
        }

        /// <summary>
        /// Only the inner canvas's children are measured. Full-width end children are left out of
        /// the returned desired size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double width = 0;
            double height = 0;

            for (int i = 0; i < _canvas.Children.Count; i++)
            {
                UIElement child = _canvas.Children[i];
                if (i == 0 && GetStartFull(this))
                    child.Measure(new Size(Math.Max(_startPositionDummy.Width, 0.0), availableSize.Height));
                else if (i == _canvas.Children.Count - 1 && GetEndFull(this))
                    child.Measure(new Size(Math.Max(_stopPositionDummy.Width, 0.0), availableSize.Height));
                else
                {
                    child.Measure(new Size(Math.Max(availableSize.Width / Columns, 0.0), availableSize.Height));
                    width = Math.Max(width, child.DesiredSize.Width);
                    height = Math.Max(height, child.DesiredSize.Height);
                }
            }

            return new Size(width, height);
        }

        /// <summary>
        /// The base Canvas arrange places the inner canvas and the dummies at their Left and Top.
        /// Each child then gets explicit sizes: the dummy width for full-width ends, otherwise one
        /// column.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            base.ArrangeOverride(finalSize);

            for (int i = 0; i < _canvas.Children.Count; i++)
            {
                var element = (FrameworkElement)_canvas.Children[i];
                if (i == 0 && GetStartFull(this))
                    element.Width = _startPositionDummy.Width;
                else if (i == _canvas.Children.Count - 1 && GetEndFull(this))
                    element.Width = _stopPositionDummy.Width;
                else
                    element.Width = finalSize.Width / Columns;

                element.Height = finalSize.Height;
            }

            return finalSize;
        }

        private void UpdateMask()
        {
            // Example: with ActualWidth 600, LeftOffset 10 and RightOffset 20, the mask starts at
            // x = -10 and is 630 wide.
            Rect newRect = new Rect(
                -LeftOffset,
                -TopOffset,
                Math.Max(0.0, ActualWidth + LeftOffset + RightOffset),
                Math.Max(0.0, ActualHeight + TopOffset + BottomOffset));
            // Skipping an unchanged rectangle avoids building a new clip geometry.
            if (Equals(newRect, _maskRect)) return;

            _maskRect = newRect;
            Clip = new RectangleGeometry(newRect);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Removing an element from Children raises this again with visualAdded set to null,
            // and that call returns here.
            if (!(visualAdded is UIElement)) return;
            UIElement add = (UIElement)visualAdded;

            if (_canvas == add) return;
            if (_startPositionDummy == add) return;
            if (_stopPositionDummy == add) return;

            // Any element other than the three internal canvases is moved into the inner canvas,
            // so it takes part in the column layout.
            Children.Remove(add);
            _canvas.Children.Add(add);
            UpdateView();
        }

        /// <summary>
        /// In start-full mode it eases the pinned first child and the start dummy. At the end
        /// position it eases the stop dummy. In every case it then eases the inner canvas to the
        /// new scroll offset.
        /// </summary>
        private void ShowContent()
        {
            if (IsInStartFullPosition() && _canvas.Children.Count > 0)
            {
                ArtefactAnimator.AddEase(_canvas.Children[0], LeftProperty, GetFirstOffSet(), SlideTime, GetTransitionType());
                ArtefactAnimator.AddEase(_startPositionDummy, WidthProperty, GetFirstMaxWidth(), SlideTime, GetTransitionType());
            }
            else if (IsInEndPosition())
            {
                double startWert = GetLastMaxWidth();
                ArtefactAnimator.AddEase(_stopPositionDummy, WidthProperty, startWert, SlideTime, GetTransitionType());
            }

            var any = Math.Max(0.0, ActualWidth / Columns * FixPosition);

            ArtefactAnimator.AddEase(_canvas, LeftProperty, -any, SlideTime, GetTransitionType());
        }

        /// <summary>
        /// This equals one column width times FixPosition. Example: width 600, 3 columns, position
        /// 1 gives 600 - 200 * 2 = 200, which offsets the inner canvas's Left of -200.
        /// </summary>
        private double GetFirstOffSet()
        {
            return ActualWidth - ActualWidth / Columns * (Columns - FixPosition);
        }

        /// <summary>
        /// True once the position reaches the index of the last child, and only when EndFull is
        /// set.
        /// </summary>
        private bool IsInEndPosition()
        {
            return GetEndFull(this) && FixPosition >= _canvas.Children.Count - 1;
        }

        /// <summary>
        /// The first child stays pinned while the position is below Columns. From Columns on, its
        /// width is 0.
        /// </summary>
        private bool IsInStartFullPosition()
        {
            return GetStartFull(this) && FixPosition < Columns;
        }

        /// <summary>
        /// The width of the columns still covered by the first child. Example: 3 columns at 200
        /// each and position 1 give 400; positions of 3 or more give 0.
        /// </summary>
        private double GetFirstMaxWidth()
        {
            int current = Columns - FixPosition;
            double width = ActualWidth / Columns * current;
            return Math.Max(0.0, width);
        }

        /// <summary>
        /// Grows by one column for each step past Count - 2. Example: 5 children and a column width
        /// of 200 give 0 at position 3 and 200 at position 4.
        /// </summary>
        private double GetLastMaxWidth()
        {
            int full = _canvas.Children.Count - 1;
            int current = FixPosition - full + 1;
            double width = ActualWidth / Columns * current;
            return Math.Max(0.0, width);
        }

        /// <summary>
        /// With StartFull, child 0 keeps slot 0 and every other child moves right by Columns - 1
        /// slots, leaving room for the first child at full width. Example: with 3 columns, children
        /// 0 to 3 land in slots 0, 3, 4 and 5.
        /// </summary>
        private int InternalIndex(int index)
        {
            if (GetStartFull(this) && index == 0) return index;

            int add = 0;
            if (GetStartFull(this)) add += Columns - 1;
            return add + index;
        }

        /// <summary>
        /// Every animation in the panel uses this one easing.
        /// </summary>
        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// The four offsets are plain fields, not dependency properties. Each setter rebuilds the
        /// clip at once.
        /// </summary>
        public int LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                _leftOffset = value;
                UpdateMask();
            }
        }

        public int RightOffset
        {
            get { return _rightOffset; }
            set
            {
                _rightOffset = value;
                UpdateMask();
            }
        }

        public int TopOffset
        {
            get { return _topOffset; }
            set
            {
                _topOffset = value;
                UpdateMask();
            }
        }

        public int BottomOffset
        {
            get { return _bottomOffset; }
            set
            {
                _bottomOffset = value;
                UpdateMask();
            }
        }
    }
}
