/*
 * Shows one named child at a time inside a clipping Canvas and animates switches between children
 * with sliding translate transforms. Setting View resolves a child by name. If nothing is showing
 * yet, that child slides in. Otherwise ShowContent slides the current child out and the new one
 * in, both at once. _currentSlide ties these steps together: Show sets it, SlideOut clears it, and
 * UpdateView uses it to choose between a first reveal and a swap. Layout stretches every child
 * over the whole panel, and UpdateMask clips the panel to a rectangle inset by the four edge
 * offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Artefact.Animation;

namespace PritaNix.Controls.Panels
{
    public class SlideInTabView : Canvas
    {
        private enum Position
        {
            Mask      = 0,
            Foreground= 1,
            Background= 2,
            Inactive  = 3,
        }

        /// <summary>
        /// When true, a View name that FindName cannot resolve leaves the current slide where it
        /// is. When false, which is the default, such a name slides the current slide out and
        /// leaves nothing showing.
        /// </summary>
        public static readonly DependencyProperty IgnoreUnknownViewsProperty = DependencyProperty.Register("IgnoreUnknownViews", typeof(bool), typeof(SlideInTabView), new PropertyMetadata(false));
        public bool IgnoreUnknownViews
        {
            get { return (bool)GetValue(IgnoreUnknownViewsProperty); }
            set { SetValue(IgnoreUnknownViewsProperty, value); }
        }
        
        public enum Direction
        {
            Top = 0,
            Left = 1,
            Bottom = 2,
            Right = 3,
        }

        /// <summary>
        /// Insets used to build the clip rectangle in UpdateMask; each property setter below
        /// recomputes the clip at once.
        /// </summary>
        double _leftOffset;
        double _rightOffset;
        double _topOffset;
        double _bottomOffset;
        /// <summary>
        /// The element most recently passed to Show. SlideOut clears it when that same element
        /// leaves, and Hide does not touch it.
        /// </summary>
        UIElement _currentSlide;
        /// <summary>
        /// The last clip rectangle applied, cached so UpdateMask builds a new RectangleGeometry
        /// only when the rectangle really changes.
        /// </summary>
        Rect _maskRect;
        /// <summary>
        /// Extra distance, beyond the panel's own width or height, that an element travels when it
        /// slides in or out.
        /// </summary>
        double _offset;
        Direction _slideDirection;

        public static readonly DependencyProperty ViewProperty    = DependencyProperty.Register("View"   , typeof(string   ), typeof(SlideInTabView), new PropertyMetadata(null  , PropertyChangedCallback));
        /// <summary>
        /// Runs UpdateView whenever View changes. WPF raises this only when the value actually
        /// differs, so assigning the same name twice does not replay a slide.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if(dependencyObject as SlideInTabView == null) throw new Exception();
            var slideInTabView = dependencyObject as SlideInTabView;
            
            if(dependencyPropertyChangedEventArgs.Property == ViewProperty   ) slideInTabView.UpdateView();
        }

        /// <summary>
        /// Gives the direction for the outgoing slide. The default branch is reached only for
        /// values outside the four named members.
        /// </summary>
        static Direction OppositeDirection(Direction direction)
        {
            switch (direction)
            {
                case Direction.Top   : return Direction.Bottom;
                case Direction.Left  : return Direction.Right;
                case Direction.Bottom: return Direction.Top;
                case Direction.Right : return Direction.Left;
                default              : return Direction.Right;
            }
        }

        /// <summary>
        /// Maps a layer to the Canvas Z-index it gets, where a higher value draws on top:
        /// Foreground 4, Mask 3, Background 2, Inactive 1. An element that is sliding out is put on
        /// the Background layer.
        /// </summary>
        static int GetPostion(Position position)
        {
            switch (position)
            {
                case Position.Mask      : return 3;
                case Position.Foreground: return 4;
                case Position.Background: return 2;
                case Position.Inactive  : return 1;
                default                 : return 0;
            }
        }

        public  SlideInTabView()
        {
            SlideDirection = Direction.Right;
        }

        void UpdateView()
        {
            // FindName searches the panel's name scope. The direct cast throws if the name belongs
            // to something that is not a UIElement.
            var slideIn = (UIElement)FindName(View);

            if (slideIn != null)
            {
                if (_currentSlide == null)
                {
                    Show(slideIn);
                    SlideIn(slideIn, SlideDirection, 0.3);
                }
                else ShowContent(slideIn);
            }
            else
            {
                // An unresolved name with IgnoreUnknownViews false slides the current slide out.
                // Because SlideOut then clears _currentSlide, the next resolved name takes the
                // first-reveal path.
                if(IgnoreUnknownViews == false ) HideContent(_currentSlide);
            }
        }

        /// <summary>
        /// Asking for the element already showing does nothing. The element must not be null,
        /// because SlideIn reads its RenderTransform. The outgoing slide always uses the default
        /// 0.3 seconds with no delay; time and delay here apply only to the incoming element.
        /// </summary>
        public void ShowContent(UIElement element, double time = 0.3, double delay = 0)
        {
            if (_currentSlide == element) return;

            if (_currentSlide != null) HideContent(_currentSlide);

            SlideIn(element, SlideDirection, time, delay);
        }

        /// <summary>
        /// A null element is ignored. With SlideDirection Right, the outgoing element takes the
        /// Left branch of SlideOut and its X is eased to ActualWidth + Offset.
        /// </summary>
        public void HideContent(UIElement element, double time = 0.3)
        {
            if (element != null)
            {
                SlideOut(element, OppositeDirection(SlideDirection), time);
            }
        }

        /// <summary>
        /// _currentSlide is cleared before the animation starts, so a ShowContent call made during
        /// the slide-out does not try to hide this element again.
        /// </summary>
        void SlideOut(UIElement element, Direction direction, double time)
        {
            if (_currentSlide == element) _currentSlide = null;
            SetZIndex((element), GetPostion(Position.Background));

            EaseObject easeObject;
            switch (direction)
            {
                // Worked example for a 400 by 300 panel with Offset 20: Top eases Y to 320, Right
                // eases X to -420, Bottom eases Y to -320 and Left eases X to 420.
                case Direction.Top   : easeObject = (ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, ActualHeight + Offset, time, GetTransitionTypeHide())); break;
                case Direction.Right : easeObject = (ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, -ActualWidth - Offset, time, GetTransitionTypeHide())); break;
                case Direction.Bottom: easeObject = (ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, -ActualHeight - Offset, time, GetTransitionTypeHide())); break;
                case Direction.Left  : easeObject = (ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, ActualWidth + Offset, time, GetTransitionTypeHide())); break;
                default              : throw new NotImplementedException("No GetStoryboard for " + direction);
            }

            // The element rides along on the ease object so the shared completion handler knows
            // which element to hide.
            easeObject.Data = element;
            easeObject.Complete += OnSlideOutComplete;
        }

        void OnSlideOutComplete(EaseObject easeObject, double percent)
        {
            Hide(easeObject.Data as UIElement);
        }

        /// <summary>
        /// Show runs before the transform is set, so the element is visible and counts as current
        /// for the whole animation. A fresh transform is created each time, so the start position
        /// does not depend on where an earlier animation left the element.
        /// </summary>
        void SlideIn(UIElement element, Direction direction, double time, double delay = 0)
        {
            ArtefactAnimator.StopEase(element.RenderTransform);
            Show(element);

            switch (direction)
            {
                case Direction.Top   : element.RenderTransform = new TranslateTransform(0, -ActualHeight - Offset); ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, 0, time, GetTransitionTypeShow(), delay); break;
                // Example: with Right, a 400-wide panel and Offset 20, the element starts at X =
                // 420 and eases to 0 over the given time once the delay has passed.
                case Direction.Right : element.RenderTransform = new TranslateTransform(ActualWidth + Offset, 0); ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, 0, time, GetTransitionTypeShow(), delay); break;
                case Direction.Bottom: element.RenderTransform = new TranslateTransform(0, ActualHeight + Offset); ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.YProperty, 0, time, GetTransitionTypeShow(), delay); break;
                case Direction.Left  : element.RenderTransform = new TranslateTransform(-ActualWidth - Offset, 0); ArtefactAnimator.AddEase(element.RenderTransform, TranslateTransform.XProperty, 0, time, GetTransitionTypeShow(), delay); break;
                default              : throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        /// <summary>
        /// A plain Canvas reports no desired size. This panel reports the largest width and the
        /// largest height over all children, and the two may come from different children: children
        /// of 200 by 50 and 100 by 80 give 200 by 80.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double maxWidth = 0;
            double maxHeight = 0;

            for (var i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Measure(new Size(Math.Max(availableSize.Width, 0), availableSize.Height));

                maxWidth = Math.Max(maxWidth, InternalChildren[i].DesiredSize.Width);
                maxHeight = Math.Max(maxHeight, InternalChildren[i].DesiredSize.Height);
            }
            
            return new Size(maxWidth, maxHeight);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The base call places children by their Canvas.Left and Canvas.Top values. The second
            // Arrange then replaces that placement, so every child covers the whole panel.
            base.ArrangeOverride(finalSize);

            for (var i = 0; i < InternalChildren.Count; i++)
            {
                InternalChildren[i].Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            }

            // The clip follows the final size on every layout pass.
            UpdateMask(finalSize.Width, finalSize.Height);

            return finalSize;
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {
            // Removed visuals arrive with visualAdded null and need no work.
            if(visualAdded as UIElement == null) return;
            
            var element = visualAdded as UIElement;
            // A new child is pushed far down and hidden, so it stays out of sight until a slide
            // gives it a new transform.
            element.RenderTransform = new TranslateTransform(0, double.MaxValue);

            Hide(element);
        }

        static PercentHandler GetTransitionTypeHide()
        {
            return AnimationTransitions.SineEaseIn;
        }

        static PercentHandler GetTransitionTypeShow()
        {
            return AnimationTransitions.SineEaseOut;
        }

        void Show(UIElement element)
        {
            if (element == null) return;
            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;
            _currentSlide = element;
        }

        void Hide(UIElement element)
        {
            if (element == null) return;

            // While the panel holds only one child, Hide leaves it visible and hit-testable,
            // although its transform may still place it out of view.
            if (InternalChildren.Count > 1)
            {
                element.IsHitTestVisible = false;
                element.Visibility = Visibility.Hidden;
            }
        }

        void UpdateMask(double width, double height)
        {
            // Example: in a 400 by 300 panel with Left 10, Right 20, Top 5 and Bottom 5, the clip
            // is Rect(10, 5, 370, 290). Insets larger than the size clamp the width or height to
            // 0.
            var rect = new Rect(LeftOffset, TopOffset, Math.Max(0, width - LeftOffset - RightOffset), Math.Max(0, height - TopOffset - BottomOffset));
            if (rect.Equals(_maskRect)) return;
            _maskRect = rect;
            this.Clip = new RectangleGeometry(_maskRect);
        }

        /// <summary>
        /// A plain CLR property, so it cannot be bound or styled. It is read each time a slide
        /// starts.
        /// </summary>
        public Direction SlideDirection
        {
            get { return _slideDirection; }
            set { _slideDirection = value; }
        }

        public double Offset
        {
            get { return _offset; }
            set { _offset = value; }
        }

        public string View
        {
            get { return (string) GetValue(ViewProperty); }
            set { SetValue(ViewProperty, value); }
        }

        /// <summary>
        /// Before the first layout, ActualWidth and ActualHeight are 0. Setting LeftOffset to 10 at
        /// that point clips to Rect(10, 0, 0, 0) until ArrangeOverride recomputes the clip.
        /// </summary>
        public double LeftOffset
        {
            get => _leftOffset;
            set
            {
                _leftOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double RightOffset
        {
            get => _rightOffset;
            set
            {
                _rightOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double TopOffset
        {
            get => _topOffset;
            set
            {
                _topOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double BottomOffset
        {
            get => _bottomOffset;
            set
            {
                _bottomOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }
    }
}
