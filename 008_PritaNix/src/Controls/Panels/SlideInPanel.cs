/*
 * Shows one child of a canvas at a time and animates switches between them, picking the child
 * named by View through its index, its Tag or its Name. Changing View, or loading the panel, runs
 * UpdateView, which places the first match instantly and later matches through ShowContent.
 * ShowContent compares the PositionX/PositionY values attached to the old and new child, picks a
 * direction, eases the old child off the inner area and the new one in. Layout keeps every child
 * sized to the panel minus the four offsets and clips drawing to that inner rectangle.
 * _currentSlide is the shared state: Show sets it, and ShowContent reads it as the outgoing child.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CytaLin.Commons.Enumerations;
using CytaLin.Commons.Interfaces;
using Artefact.Animation;

namespace PritaNix.Controls.Panels {
    public class SlideInPanel : Canvas {
        /// <summary>
        /// When both matching flags are true, index matching wins, because UpdateView checks it
        /// first; with neither set, children are matched by Name.
        /// </summary>
        public static readonly DependencyProperty TagBasedControlMatchingProperty = DependencyProperty.Register(nameof(TagBasedControlMatching), typeof(bool), typeof(SlideInPanel), new PropertyMetadata(false));
        public static readonly DependencyProperty IndexBasedControlMatchingProperty = DependencyProperty.Register(nameof(IndexBasedControlMatching), typeof(bool), typeof(SlideInPanel), new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true, so a change on both axes slides vertically; see GetDirection.
        /// </summary>
        public static readonly DependencyProperty HasYDirectionPriorityProperty = DependencyProperty.Register(nameof(HasYDirectionPriority), typeof(bool), typeof(SlideInPanel), new PropertyMetadata(true));
        public static readonly DependencyProperty LoggerProperty = DependencyProperty.Register("Logger", typeof(ICytaLin), typeof(SlideInPanel), new PropertyMetadata(null));
        public static readonly DependencyProperty PositionXProperty = DependencyProperty.RegisterAttached("PositionXProperty", typeof(int), typeof(SlideInPanel));
        public static readonly DependencyProperty PositionYProperty = DependencyProperty.RegisterAttached("PositionYProperty", typeof(int), typeof(SlideInPanel));
        /// <summary>
        /// Duration passed straight to each ArtefactAnimator ease; 0.4 unless set.
        /// </summary>
        public static readonly DependencyProperty SlideTimeProperty = DependencyProperty.Register(nameof(SlideTime), typeof(double), typeof(SlideInPanel), new PropertyMetadata(0.4));
        /// <summary>
        /// Every change of View runs UpdateView through the callback below.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register(nameof(View), typeof(string), typeof(SlideInPanel), new PropertyMetadata(null, PropertyChangedCallback));
        private Rect _maskRect;
        private UIElement _currentSlide;
        private double _leftOffset;
        private double _rightOffset;
        private double _topOffset;
        private double _bottomOffset;

        public bool TagBasedControlMatching {
            get => (bool) GetValue(TagBasedControlMatchingProperty);
            set => SetValue(TagBasedControlMatchingProperty, value);
        }

        public bool IndexBasedControlMatching {
            get => (bool) GetValue(IndexBasedControlMatchingProperty);
            set => SetValue(IndexBasedControlMatchingProperty, value);
        }

        public bool HasYDirectionPriority {
            get => (bool) GetValue(HasYDirectionPriorityProperty);
            set => SetValue(HasYDirectionPriorityProperty, value);
        }

        public double SlideTime {
            get => (double) GetValue(SlideTimeProperty);
            set => SetValue(SlideTimeProperty, value);
        }

        public ICytaLin Logger {
            get => (ICytaLin) GetValue(LoggerProperty);
            set => SetValue(LoggerProperty, value);
        }

        /// <summary>
        /// Only the View property triggers work here; the other registered properties use no
        /// callback.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs) {
            if(!(dependencyObject is SlideInPanel slideInPanel)) throw new Exception();
            if(dependencyPropertyChangedEventArgs.Property == ViewProperty)
                slideInPanel.UpdateView();
        }

        public SlideInPanel() {
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            Loaded += OnLoaded;
        }

        /// <summary>
        /// View may be set before the children exist, so the lookup is run again once the panel is
        /// loaded.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            UpdateView();
        }

        /// <summary>
        /// Resolves View to a child and switches to it. The first resolved child is slid in from
        /// the top with time 0, so it is simply placed at TopOffset; every later one is animated.
        /// If no child matches and nothing is shown yet, both values are null, the Equals check
        /// returns early and nothing is logged; the error is logged only while another slide is
        /// showing.
        /// </summary>
        private void UpdateView() {
            FrameworkElement newSlide;
            if(IndexBasedControlMatching)
                newSlide = FindChildByIndex(View);
            else if(TagBasedControlMatching)
                newSlide = FindChildByTag(View);
            else
                newSlide = FindChildByName(View);

            if(Equals(newSlide, _currentSlide))
                return;

            if(newSlide != null) {
                if(_currentSlide == null)
                    SlideIn(newSlide, Direction.Top, 0);
                else
                    ShowContent(newSlide);
            } else {
                DebugOrLog(Logger, "SlideInPanel show view: " + View  + "- does not have a uielement attached", CytaLinLevel.Error);
            }
        }

        /// <summary>
        /// Forwards the message to the matching logger method, and does nothing when no logger is
        /// set; Trace and All are written at Info level.
        /// </summary>
        private void DebugOrLog(ICytaLin logger, string message, CytaLinLevel loglevel) {
            if(logger != null)
                switch(loglevel) {
                    case CytaLinLevel.Debug:
                        logger.Debug(message);
                        break;
                    case CytaLinLevel.Info:
                        logger.Info(message);
                        break;
                    case CytaLinLevel.Warning:
                        logger.Warn(message);
                        break;
                    case CytaLinLevel.Error:
                        logger.Error(message);
                        break;
                    case CytaLinLevel.Fatal:
                        logger.Fatal(message);
                        break;
                    case CytaLinLevel.Trace:
                    case CytaLinLevel.All:
                        logger.Info(message);
                        break;
                }
        }

        /// <summary>
        /// Accepts only a whole number inside the range of Children, so "2" with three children
        /// gives the third one, and "3", "-1" or "abc" give null.
        /// </summary>
        private FrameworkElement FindChildByIndex(string view) {
            FrameworkElement result = null;

            if(int.TryParse(View, out int index) && index >= 0 && index < Children.Count)
                result = Children[index] as FrameworkElement;

            return result;
        }

        /// <summary>
        /// Compares the text form of each Tag, so a Tag of 5 matches View "5"; null or blank View
        /// matches nothing.
        /// </summary>
        private FrameworkElement FindChildByTag(string name) {
            return string.IsNullOrWhiteSpace(name) ? null : Children.Cast<FrameworkElement>().FirstOrDefault(child => child.Tag?.ToString() == name);
        }

        private FrameworkElement FindChildByName(string name) {
            return string.IsNullOrWhiteSpace(name) ? null : Children.Cast<FrameworkElement>().FirstOrDefault(child => child.Name == name);
        }

        public static void SetPositionX(UIElement element, int value) {
            element.SetValue(PositionXProperty, value);
        }

        public static int GetPostionX(UIElement element) {
            return (int)element.GetValue(PositionXProperty);
        }

        public static void SetPositionY(UIElement element, int value) {
            element.SetValue(PositionYProperty, value);
        }

        public static int GetPositionY(UIElement element) {
            return (int)element.GetValue(PositionYProperty);
        }

        /// <summary>
        /// The base Canvas pass runs first and its result is returned, while children are measured
        /// again against the inner size. Example: 800x600 available with LeftOffset 10, RightOffset
        /// 10 and TopOffset 20 gives 780x580; negative results are clamped to 0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize) {
            Size measured = base.MeasureOverride(availableSize);

            Size size = new Size(Math.Max(0, availableSize.Width - LeftOffset - RightOffset), Math.Max(0, availableSize.Height - TopOffset - BottomOffset));
            foreach(UIElement child in InternalChildren) {
                child.Measure(size);
            }

            return measured;
        }

        /// <summary>
        /// Fixes every child's Width and Height to the inner size, so each slide fills exactly the
        /// area the mask exposes, then refreshes the clip for the final size.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize) {
            Size arranged = base.ArrangeOverride(finalSize);

            Size innerSize = new Size(Math.Max(0, arranged.Width - LeftOffset - RightOffset), Math.Max(0, arranged.Height - TopOffset - BottomOffset));
            foreach(FrameworkElement child in InternalChildren) {
                child.Width = innerSize.Width;
                child.Height = innerSize.Height;
            }

            UpdateMask(finalSize.Width, finalSize.Height);

            return arranged;
        }

        /// <summary>
        /// Clips the panel to the inner rectangle so slides parked or moving outside it are not
        /// drawn. Nothing changes while no child is Visible, and an equal rectangle keeps the
        /// existing Clip instead of building a new geometry.
        /// </summary>
        private void UpdateMask(double width, double height) {
            if(InternalChildren.Cast<FrameworkElement>().All(child => child.Visibility != Visibility.Visible)) return;

            Rect maskRect = new Rect(LeftOffset, TopOffset, Math.Max(0, width - LeftOffset - RightOffset), Math.Max(0, height - TopOffset - BottomOffset));
            if(Equals(maskRect, _maskRect)) return;

            _maskRect = maskRect;
            Clip = new RectangleGeometry(_maskRect);
        }

        /// <summary>
        /// Each newly added child starts hidden and is parked at double.MaxValue on both canvas
        /// axes, so it stays out of sight until SlideIn positions it.
        /// </summary>
        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved) {
            if(!(visualAdded is UIElement added)) return;
            Hide(added);
            added.SetValue(Canvas.LeftProperty, double.MaxValue);
            added.SetValue(Canvas.TopProperty, double.MaxValue);
        }

        /// <summary>
        /// Needs a current slide, so UpdateView calls this only after the first one was placed.
        /// </summary>
        public void ShowContent(UIElement element) {
            int? currentX = (int?)_currentSlide.GetValue(PositionXProperty);
            int? currentY = (int?)_currentSlide.GetValue(PositionYProperty);
            int? newX = (int?)element.GetValue(PositionXProperty);
            int? newY = (int?)element.GetValue(PositionYProperty);

            // With index matching and positions that add up to zero, as when none were attached,
            // the child indices are used on both axes instead.
            if(IndexBasedControlMatching && currentX + currentY + newX + newY == 0) {
                int index = Children.IndexOf(_currentSlide);
                currentX = index;
                currentY = index;
                index = Children.IndexOf(element);
                newX = index;
                newY = index;
            }

            if(!currentX.HasValue || !newX.HasValue) throw new MissingFieldException(PositionXProperty.Name);
            if(!currentY.HasValue || !newY.HasValue) throw new MissingFieldException(PositionYProperty.Name);

            // A negative position on either child leaves that axis null, so it plays no part in
            // choosing a direction. Example: current index 2, new index 0 gives x = y = 2.
            int? x = currentX < 0 || newX < 0 ? null : currentX - newX;
            int? y = currentY < 0 || newY < 0 ? null : currentY - newY;

            // Both axes being zero or ignored means there is no direction to slide in.
            if((!x.HasValue || x == 0) && (!y.HasValue || y == 0))
                throw new NotImplementedException("No support for sliding in no direction");

            Direction? direction = GetDirection(x, y);
            if(!direction.HasValue)
                return;

            SlideOut(_currentSlide, direction.Value, SlideTime);
            SlideIn(element, direction.Value, SlideTime);
        }

        /// <summary>
        /// The priority axis is used whenever it has a non-zero value, and the other axis only as a
        /// fallback. Continuing the example, y = 2 with Y priority gives Top; a positive X gives
        /// Right, a negative one Left.
        /// </summary>
        private Direction? GetDirection(int? directionX, int? directionY) {
            if(HasYDirectionPriority) {
                if(directionY.HasValue && directionY != 0)
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
                if(directionX.HasValue && directionX != 0)
                    return directionX > 0 ? Direction.Right : Direction.Left;
            } else {
                if(directionX.HasValue && directionX != 0)
                    return directionX > 0 ? Direction.Right : Direction.Left;
                if(directionY.HasValue && directionY != 0)
                    return directionY > 0 ? Direction.Top : Direction.Bottom;
            }

            return null;
        }

        private static PercentHandler GetTransitionType() {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// Eases the outgoing slide fully out of the inner area, downward for Top, leftward for
        /// Left, upward for Bottom and rightward for Right. The element is stored on the ease so
        /// the completion handler can hide the right control after the animation ends.
        /// </summary>
        private void SlideOut(UIElement element, Direction direction, double time) {
            DebugOrLog(Logger, $"SlideInPanel: SlideOut - {element}", CytaLinLevel.Debug);
            EaseObject easeObject;
            switch(direction) {
                case Direction.Top:
                    easeObject = ArtefactAnimator.AddEase(element, TopProperty, ActualHeight + BottomOffset, time, GetTransitionType());
                    break;
                case Direction.Left:
                    easeObject = ArtefactAnimator.AddEase(element, LeftProperty, -ActualWidth - LeftOffset, time, GetTransitionType());
                    break;
                case Direction.Bottom:
                    easeObject = ArtefactAnimator.AddEase(element, TopProperty, -ActualHeight - TopOffset, time, GetTransitionType());
                    break;
                case Direction.Right:
                    easeObject = ArtefactAnimator.AddEase(element, LeftProperty, ActualWidth + RightOffset, time, GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }

            easeObject.Data = element;
            easeObject.Complete += OnSlideOutComplete;
        }

        /// <summary>
        /// Hiding only after the animation finishes keeps the outgoing slide visible while it moves
        /// away.
        /// </summary>
        private void OnSlideOutComplete(EaseObject easeObject, double percent) {
            Hide(easeObject.Data as UIElement);
        }

        /// <summary>
        /// Show runs first, so the incoming element becomes _currentSlide before it moves. Each
        /// case puts it just outside the inner area on the side it enters from, above for Top,
        /// right for Left, below for Bottom and left for Right, and eases it to TopOffset or
        /// LeftOffset. Its travel matches the outgoing slide.
        /// </summary>
        private void SlideIn(UIElement element, Direction direction, double time) {
            Show(element);

            switch(direction) {
                case Direction.Top:
                    element.SetValue(TopProperty, -ActualHeight - TopOffset);
                    element.SetValue(LeftProperty, LeftOffset);
                    ArtefactAnimator.AddEase(element, TopProperty, TopOffset, time, GetTransitionType());
                    break;
                case Direction.Left:
                    element.SetValue(TopProperty, TopOffset);
                    element.SetValue(LeftProperty, ActualWidth + RightOffset);
                    ArtefactAnimator.AddEase(element, LeftProperty, LeftOffset, time, GetTransitionType());
                    break;
                case Direction.Bottom:
                    element.SetValue(TopProperty, ActualHeight + BottomOffset);
                    element.SetValue(LeftProperty, LeftOffset);
                    ArtefactAnimator.AddEase(element, TopProperty, TopOffset, time, GetTransitionType());
                    break;
                case Direction.Right:
                    element.SetValue(TopProperty, TopOffset);
                    element.SetValue(LeftProperty, -ActualWidth - LeftOffset);
                    ArtefactAnimator.AddEase(element, LeftProperty, LeftOffset, time, GetTransitionType());
                    break;
                default:
                    throw new NotImplementedException("No GetStoryboard for " + direction);
            }
        }

        private void Show(UIElement element) {
            if(element == null) return;
            element.IsHitTestVisible = true;
            element.Visibility = Visibility.Visible;
            element.IsEnabled = true;
            _currentSlide = element;
        }

        /// <summary>
        /// Visibility.Hidden keeps the child in layout, so it is still measured and sized;
        /// disabling it and turning off hit testing keeps it from taking input.
        /// </summary>
        private static void Hide(UIElement element) {
            if(element == null) return;
            element.IsHitTestVisible = false;
            element.Visibility = Visibility.Hidden;
            element.IsEnabled = false;
        }

        public enum Direction {
            Top = 0,
            Left,
            Bottom,
            Right
        }

        /// <summary>
        /// Each offset setter recomputes the clip right away from the current actual size; layout
        /// picks up the new inner size on its next pass.
        /// </summary>
        public double LeftOffset {
            get => _leftOffset;
            set {
                _leftOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double RightOffset {
            get => _rightOffset;
            set {
                _rightOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double TopOffset {
            get => _topOffset;
            set {
                _topOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        public double BottomOffset {
            get => _bottomOffset;
            set {
                _bottomOffset = value;
                UpdateMask(ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// Holds an index, Tag text or Name, depending on the matching flags.
        /// </summary>
        public string View {
            get => (string)GetValue(ViewProperty);
            set => SetValue(ViewProperty, value);
        }
    }
}
