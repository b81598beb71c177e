/*
 * Draws a circular progress gauge from WPF path geometries: a background arc spanning Angle
 * degrees, a foreground arc for the CurrentCount / OverallCount fraction, optional divider marks
 * in Overlay, and a text label in InternalLabel. Dependency property callbacks drive it: brush and
 * count changes reselect ForegroundSegmentBrush, count and label changes rebuild InternalLabel, an
 * Angle change rebuilds every arc, and the Angle, AutoStart and both count callbacks end in
 * StartTimer. StartTimer either sets AngleValue to the target at once or, with AutoStart on, steps
 * it up from 0 on a DispatcherTimer. Each AngleValue assignment rebuilds ForegroundPathGeometry.
 * Computed values go out through read-only dependency properties whose keys are private to the
 * class, and all geometry shares one frame centered at (RadiusInclStroke, RadiusInclStroke).
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PritaNix.Controls.ProgressBars
{
    public class ProgressGauge : UserControl
    {
        /// <summary>
        /// Timer interval in milliseconds; it is the AnimationTime default and the value that
        /// replaces a zero or negative AnimationTime.
        /// </summary>
        private static readonly int _defaultAnimationTime = 40;

        #region fields

        /// <summary>
        /// Brush for the foreground arc while CurrentCount is below OverallCount; changing it
        /// reselects ForegroundSegmentBrush through BrushCallback.
        /// </summary>
        public static readonly DependencyProperty ActiveSegmentBrushProperty = DependencyProperty.Register("ActiveSegmentBrush", typeof( Brush ), typeof( ProgressGauge ), new UIPropertyMetadata( Brushes.Gray, BrushCallback ) );
        /// <summary>
        /// When false, UpdateLabel returns early and InternalLabel keeps its last text.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active", typeof( bool ), typeof( ProgressGauge ), new UIPropertyMetadata( true, LabelCallback ) );
        /// <summary>
        /// Sweep of the whole gauge in degrees; the coerce step caps it at 359, and the change
        /// callback recomputes the rotation, redraws every arc and restarts the fill.
        /// </summary>
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof( int ), typeof( ProgressGauge ), new UIPropertyMetadata( 270, AngleCallback, AngleCoerceCallback ) );
        /// <summary>
        /// Milliseconds between animation ticks; it is read only when StartTimer creates a timer,
        /// so a change affects the next animation, not one already running.
        /// </summary>
        public static readonly DependencyProperty AnimationTimeProperty = DependencyProperty.Register("AnimationTime", typeof( int ), typeof( ProgressGauge ), new UIPropertyMetadata( _defaultAnimationTime, AnimationTimeCallback ) );

        /// <summary>
        /// Both set by RenderArc to the full diameter including stroke, 2 * RadiusInclStroke: 120
        /// with the default Radius 50 and StrokeThickness 10.
        /// </summary>
        private static readonly DependencyPropertyKey ArcHeightPropertyKey = DependencyProperty.RegisterReadOnly("ArcHeight", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        private static readonly DependencyPropertyKey ArcWidthPropertyKey = DependencyProperty.RegisterReadOnly("ArcWidth", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        public static readonly DependencyProperty ArcHeightProperty = ArcHeightPropertyKey.DependencyProperty;
        public static readonly DependencyProperty ArcWidthProperty = ArcWidthPropertyKey.DependencyProperty;

        /// <summary>
        /// When true, StartTimer animates the foreground from 0 up to the target; when false, the
        /// foreground jumps straight there.
        /// </summary>
        public static readonly DependencyProperty AutoStartProperty = DependencyProperty.Register("AutoStart", typeof( bool ), typeof( ProgressGauge ), new UIPropertyMetadata( false, AutostartCallback ) );

        /// <summary>
        /// Full-sweep arc, written by RenderArc when RenderStaticArcs runs.
        /// </summary>
        private static readonly DependencyPropertyKey BackgroundPathGeometryPropertyKey = DependencyProperty.RegisterReadOnly("BackgroundPathGeometry", typeof( PathGeometry ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        public static readonly DependencyProperty BackgroundPathGeometryProperty = BackgroundPathGeometryPropertyKey.DependencyProperty;

        public static readonly DependencyProperty BackgroundSegmentBrushProperty = DependencyProperty.Register("BackgroundSegmentBrush", typeof( Brush ), typeof( ProgressGauge ), new UIPropertyMetadata( Brushes.Black ) );
        /// <summary>
        /// Progress value; its callback reselects the brush, refreshes the label and moves the
        /// foreground arc.
        /// </summary>
        public static readonly DependencyProperty CurrentCountProperty = DependencyProperty.Register("CurrentCount", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata( 0.0, CurrentCountCallback, CurrentCountCoerceCallback ) );

        /// <summary>
        /// Partial arc for the current progress, rewritten on every AngleValue assignment.
        /// </summary>
        private static readonly DependencyPropertyKey ForegroundPathGeometryPropertyKey = DependencyProperty.RegisterReadOnly("ForegroundPathGeometry", typeof( PathGeometry ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        /// <summary>
        /// Either FullSegmentBrush or ActiveSegmentBrush, chosen by UpdateForegroundSegmentBrush.
        /// </summary>
        private static readonly DependencyPropertyKey ForegroundSegmentBrushPropertyKey = DependencyProperty.RegisterReadOnly("ForegroundSegmentBrush", typeof( Brush ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        public static readonly DependencyProperty ForegroundPathGeometryProperty = ForegroundPathGeometryPropertyKey.DependencyProperty;
        public static readonly DependencyProperty ForegroundSegmentBrushProperty = ForegroundSegmentBrushPropertyKey.DependencyProperty;

        public static readonly DependencyProperty FullSegmentBrushProperty = DependencyProperty.Register("FullSegmentBrush", typeof( Brush ), typeof( ProgressGauge ), new UIPropertyMetadata( Brushes.Green, BrushCallback ) );

        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof( UserControl ), typeof( ProgressGauge ) );
        public static readonly DependencyProperty IconHeightProperty = DependencyProperty.Register("IconHeight", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata( 55.0 ) );
        public static readonly DependencyProperty IconWidthProperty = DependencyProperty.Register("IconWidth", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata( 55.0 ) );

        /// <summary>
        /// Text computed by UpdateLabel according to LabelType; Label itself is shown only in the
        /// Custom mode.
        /// </summary>
        private static readonly DependencyPropertyKey InternalLabelPropertyKey = DependencyProperty.RegisterReadOnly("InternalLabel", typeof( string ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        public static readonly DependencyProperty InternalLabelProperty = InternalLabelPropertyKey.DependencyProperty;
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof( string ), typeof( ProgressGauge ), new UIPropertyMetadata( "", LabelCallback ) );
        public static readonly DependencyProperty LabelTypeProperty = DependencyProperty.Register("LabelType", typeof( ProgressGaugeLabelType ), typeof( ProgressGauge ), new UIPropertyMetadata( ProgressGaugeLabelType.Counter, LabelCallback ) );

        /// <summary>
        /// Number of steps the sweep is split into; negatives are coerced to 0. Each animation tick
        /// advances Angle / OverallCount degrees, and RenderOverlay draws marks between the steps.
        /// </summary>
        public static readonly DependencyProperty OverallCountProperty = DependencyProperty.Register("OverallCount", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata( 10.0, OverallCountCallback, OverallCountCoerceCallback ) );
        /// <summary>
        /// Divider marks rebuilt by RenderOverlay; registered without a default value, so the
        /// constructor gives each instance its own collection.
        /// </summary>
        public static readonly DependencyProperty OverlayProperty = DependencyProperty.Register("Overlay", typeof( ObservableCollection<PathData> ), typeof( ProgressGauge ) );

        /// <summary>
        /// Radius and StrokeThickness both feed RadiusInclStroke. It is set in the constructor and
        /// updated on each change.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyProperty.Register("Radius", typeof( double ), typeof( ProgressGauge ), new FrameworkPropertyMetadata( 50.0, RefreshRadiusInclStrokeCallback ) );
        /// <summary>
        /// Outer radius, Radius + StrokeThickness; it is also the X and Y of the center that every
        /// arc and mark is drawn around.
        /// </summary>
        private static readonly DependencyPropertyKey RadiusInclStrokePropertyKey = DependencyProperty.RegisterReadOnly("RadiusInclStroke", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata() );
        /// <summary>
        /// Set by CalculateRotateAngle on load and on each Angle change; it stays 0 until then.
        /// </summary>
        private static readonly DependencyPropertyKey RotateAnglePropertyKey = DependencyProperty.RegisterReadOnly("RotateAngle", typeof( double ), typeof( ProgressGauge ), new UIPropertyMetadata( 0.0 ) );
        public static readonly DependencyProperty RadiusInclStrokeProperty = RadiusInclStrokePropertyKey.DependencyProperty;
        public static readonly DependencyProperty RotateAngleProperty = RotateAnglePropertyKey.DependencyProperty;

        public static readonly DependencyProperty ShowLabelProperty = DependencyProperty.Register("ShowLabel", typeof( bool ), typeof( ProgressGauge ), new UIPropertyMetadata( false, LabelCallback ) );
        /// <summary>
        /// Toggling it re-runs RenderOverlay, which leaves the collection empty when this is false.
        /// </summary>
        public static readonly DependencyProperty ShowOverlayProperty = DependencyProperty.Register("ShowOverlay", typeof( bool ), typeof( ProgressGauge ), new UIPropertyMetadata( false, ShowOverlayCallback ) );

        /// <summary>
        /// Numeric format used only for the Percent label; an invalid format falls back to default
        /// formatting in FormatLabel.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register("StringFormat", typeof( string ), typeof( ProgressGauge ), new FrameworkPropertyMetadata( null, LabelCallback ) );
        /// <summary>
        /// Shares its change callback with Radius, which keeps RadiusInclStroke equal to their sum.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof( double ), typeof( ProgressGauge ), new FrameworkPropertyMetadata( 10.0, RefreshRadiusInclStrokeCallback ) );

        #endregion fields

        #region properties

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public Brush ActiveSegmentBrush {
            get => (Brush)GetValue(ActiveSegmentBrushProperty);
            set => SetValue(ActiveSegmentBrushProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public bool Active {
            get => (bool)GetValue(ActiveProperty);
            set => SetValue(ActiveProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public int Angle {
            get => (int)GetValue(AngleProperty);
            set => SetValue(AngleProperty, value);
        }
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public int AnimationTime {
            get => (int)GetValue(AnimationTimeProperty);
            set => SetValue(AnimationTimeProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double ArcHeight {
            get => (double)GetValue(ArcHeightProperty);
            private set => SetValue(ArcHeightPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double ArcWidth {
            get => (double)GetValue(ArcWidthProperty);
            private set => SetValue(ArcWidthPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public bool AutoStart {
            get => (bool)GetValue(AutoStartProperty);
            set => SetValue(AutoStartProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public PathGeometry BackgroundPathGeometry {
            get => (PathGeometry)GetValue(BackgroundPathGeometryProperty);
            private set => SetValue(BackgroundPathGeometryPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public Brush BackgroundSegmentBrush {
            get => (Brush)GetValue(BackgroundSegmentBrushProperty);
            set => SetValue(BackgroundSegmentBrushProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double CurrentCount {
            get => (double)GetValue(CurrentCountProperty);
            set => SetValue(CurrentCountProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public PathGeometry ForegroundPathGeometry {
            get => (PathGeometry)GetValue(ForegroundPathGeometryProperty);
            private set => SetValue(ForegroundPathGeometryPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public Brush ForegroundSegmentBrush {
            get => (Brush)GetValue(ForegroundSegmentBrushProperty);
            private set => SetValue(ForegroundSegmentBrushPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public Brush FullSegmentBrush {
            get => (Brush)GetValue(FullSegmentBrushProperty);
            set => SetValue(FullSegmentBrushProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public UserControl Icon {
            get => (UserControl)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double IconHeight {
            get => (double)GetValue(IconHeightProperty);
            set => SetValue(IconHeightProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double IconWidth {
            get => (double)GetValue(IconWidthProperty);
            set => SetValue(IconWidthProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public string InternalLabel {
            get => (string)GetValue(InternalLabelProperty);
            private set => SetValue(InternalLabelPropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public string Label {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public ProgressGaugeLabelType LabelType {
            get => (ProgressGaugeLabelType)GetValue(LabelTypeProperty);
            set => SetValue(LabelTypeProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double OverallCount {
            get => (double)GetValue(OverallCountProperty);
            set => SetValue(OverallCountProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public ObservableCollection<PathData> Overlay {
            get => (ObservableCollection<PathData>)GetValue(OverlayProperty);
            set => SetValue(OverlayProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double Radius {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double RadiusInclStroke {
            get => (double)GetValue(RadiusInclStrokeProperty);
            private set => SetValue(RadiusInclStrokePropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double RotateAngle {
            get => (double)GetValue(RotateAngleProperty);
            private set => SetValue(RotateAnglePropertyKey, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public bool ShowLabel {
            get => (bool)GetValue(ShowLabelProperty);
            set => SetValue(ShowLabelProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public bool ShowOverlay {
            get => (bool)GetValue(ShowOverlayProperty);
            set => SetValue(ShowOverlayProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public string StringFormat {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("ProgressGauge")]
        public double StrokeThickness {
            get => (double)GetValue(StrokeThicknessProperty);
            set => SetValue(StrokeThicknessProperty, value);
        }

        /// <summary>
        /// Set while an animation timer is running so StartTimer does not start a second one; the
        /// timer clears it when it stops itself.
        /// </summary>
        private bool _timerStarted = false;
        /// <summary>
        /// Current sweep of the foreground arc in degrees, written through AngleValue.
        /// </summary>
        private double _angleValue = 0;
        /// <summary>
        /// Start angle of every arc: 0 degrees lies right of the center, and angles grow clockwise
        /// on screen because the WPF Y axis points down.
        /// </summary>
        private double _angleStart = 0;
        /// <summary>
        /// Each assignment rebuilds ForegroundPathGeometry, so the timer animates the arc just by
        /// stepping this value.
        /// </summary>
        public double AngleValue {
            get => _angleValue; set {
                _angleValue = value;
                this.RenderArc( PathGeometryRenderTarget.Foreground, _angleValue );
            }
        }

        #endregion properties

        #region public methods

        public ProgressGauge() : base()
        {
            // Overlay has no registered default, so each gauge gets its own collection here before
            // any RenderOverlay call.
            this.Overlay = new ObservableCollection<PathData>();
            // Change callbacks do not run for default values, so the derived radius is seeded by
            // hand: 50 + 10 = 60.
            this.RadiusInclStroke = this.Radius + this.StrokeThickness;
            AnimationTime = _defaultAnimationTime;

            // RenderStaticArcs needs IsLoaded, so the first full render waits for Loaded; if
            // Loaded fires again after the control is re-added to a tree, all three steps run
            // again.
            this.Loaded += ( s, e ) =>
            {
                this.CalculateRotateAngle();
                this.RenderStaticArcs();
                this.StartTimer();
            };
        }

        public void StartTimer()
        {
            // Without AutoStart, or with no steps to animate, the foreground goes straight to its
            // final angle.
            if( !AutoStart || OverallCount <= 0d )
            {
                // A count within 0.1 of the total counts as full; this also covers OverallCount
                // and CurrentCount both 0, where GetAngle would compute 0 / 0.
                if( Math.Abs( OverallCount - CurrentCount ) <=0.1 )
                {
                    this.AngleValue = Angle;
                }
                else
                {
                    this.AngleValue = GetAngle();
                }
                return;
            }

            // Only one timer runs at a time. A count change during the animation does not restart
            // it, but each tick reads GetAngle afresh, so a higher target is followed and a lower
            // one ends the animation at that target.
            if( _timerStarted ) { return; }
            _timerStarted = true;
            // Every animation restarts from an empty arc.
            AngleValue = 0.0;

            DispatcherTimer refreshTimer = new DispatcherTimer();
            // AnimationTime is taken as milliseconds, 40 by default.
            refreshTimer.Interval = new TimeSpan( 0, 0, 0, 0, AnimationTime );
            
            refreshTimer.Tick += ( s, e ) =>
            {
                // One step is the angle of one count: Angle 270 over OverallCount 10 gives 27
                // degrees per tick.
                var increment = AngleValue + ( Angle / OverallCount );

                // Stops once the next step would pass the target by a degree or more. With target
                // 108 (4 of 10 at 270) the ticks draw 27, 54, 81 and 108; the next candidate 135
                // is at least 109, so the timer stops at 108.
                if( increment >= GetAngle() + 1 )
                {
                    refreshTimer.Stop();
                    _timerStarted = false;
                    if( AngleValue >= GetAngle() + 1 ) { AngleValue = GetAngle(); }
                    return;
                }

                AngleValue = increment;
            };

            refreshTimer.Start();
        }

        #endregion public methods

        #region local methods

        private static void AngleCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            // Rotation and background depend only on Angle; the foreground is drawn at the full
            // new sweep before StartTimer runs.
            gauge.CalculateRotateAngle();
            gauge.RenderStaticArcs();
            gauge.RenderArc(PathGeometryRenderTarget.Foreground, gauge.Angle);
            gauge.StartTimer();
        }

        #region coerce callbacks

        private static object AngleCoerceCallback(DependencyObject d, object baseValue)
        {
            int angle = (int)baseValue;
            // Only an upper cap: 400 becomes 359, while negative angles pass through unchanged.
            if( angle > 359 )
            {
                angle = 359;
            }
            return angle;
        }

        #endregion coerce callbacks

        private static void AnimationTimeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            var value = (int)e.NewValue;
            // A zero or negative value is replaced by 40; that second change re-enters this
            // callback with a positive value, and setting the same value again changes nothing, so
            // it ends there.
            gauge.AnimationTime = value > 0 ? value : _defaultAnimationTime;
        }

        private static void AutostartCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            // Turning AutoStart on starts an animation from 0; turning it off makes StartTimer set
            // the arc straight to its target.
            gauge.UpdateLabel();
            gauge.StartTimer();
        }
        private static void BrushCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;
            // Shared by ActiveSegmentBrush and FullSegmentBrush, so a new brush appears at once if
            // it is the one currently selected.
            gauge.UpdateForegroundSegmentBrush();
        }

        private static void CurrentCountCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;
            // Brush and label follow the new count immediately; the arc follows through
            // StartTimer, animated only when AutoStart is on.
            gauge.UpdateForegroundSegmentBrush();
            gauge.UpdateLabel();
            gauge.StartTimer();
        }

        private static object CurrentCountCoerceCallback(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;

            // Only negatives are clamped to 0; a count above OverallCount is kept, giving GetAngle
            // a result larger than Angle.
            if( value < 0.0 )
            {
                value = 0.0;
            }
            return value;
        }


        private static void OverallCountCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            gauge.UpdateForegroundSegmentBrush();
            gauge.UpdateLabel();
            // The number of marks depends on OverallCount, so the overlay is rebuilt here too;
            // this call is not gated on IsLoaded, unlike RenderStaticArcs.
            gauge.RenderOverlay();
            gauge.StartTimer();
        }

        private static object OverallCountCoerceCallback(DependencyObject d, object baseValue)
        {
            var value = (double)baseValue;

            // Negatives become 0; zero itself is kept, and StartTimer then skips the animation.
            if(value < 0.0)
            {
                value = 0.0;
            }
            return value;
        }

        private static void LabelCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            // Shared by Active, Label, LabelType, ShowLabel and StringFormat; each of them only
            // recomputes InternalLabel.
            gauge.UpdateLabel();
        }
        private static void ShowOverlayCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            gauge.RenderOverlay();
        }



        private static void RefreshRadiusInclStrokeCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gauge = (ProgressGauge)d;

            // Shared by Radius and StrokeThickness: takes the changed property's value from the
            // event and the other term from the gauge. Only RadiusInclStroke is updated; arcs and
            // marks pick up the new size the next time they are rendered.
            if(e.Property.Name.Equals("Radius"))
            {
                gauge.RadiusInclStroke = (double)e.NewValue + gauge.StrokeThickness;
            }

            if(e.Property.Name.Equals("StrokeThickness"))
            {
                gauge.RadiusInclStroke = gauge.Radius + (double)e.NewValue;
            }
        }

        /// <summary>
        /// Degrees to radians: 180 gives pi.
        /// </summary>
        private static double ConvertToRadiants(double angle)
        {
            return (Math.PI / 180) * angle;
        }

        /// <summary>
        /// Point at the given angle on a circle around (centerX, centerY). Because Y grows
        /// downward, 90 degrees lands below the center: angle 90, radius 50, center (60, 60) gives
        /// (60, 110).
        /// </summary>
        private static Point ComputeCartesianCoordinate(double angle, double radius, double centerX = 0.0, double centerY = 0.0)
        {
            // convert to radians
            double angleRad = ConvertToRadiants(angle);

            double coordinateX = centerX + (Math.Cos(angleRad) * radius);
            double coordinateY = centerY + (Math.Sin(angleRad) * radius);

            return new Point(coordinateX, coordinateY);
        }

        /// <summary>
        /// Applies the numeric format string; a FormatException from an invalid format falls back
        /// to the default ToString.
        /// </summary>
        private static string FormatLabel(double label, string format)
        {
            try
            {
                return label.ToString(format);
            }
            catch(FormatException)
            {
            }
            return label.ToString();
        }

        private void CalculateRotateAngle()
        {
            // 270 minus half the sweep, with integer division for odd angles. For Angle 270 this
            // gives 135; adding 135 to an arc spanning 0 to 270 moves it to 135 through 405
            // degrees, which leaves the 90-degree gap centered at 90 degrees, straight below the
            // center.
            this.RotateAngle = 270 - (this.Angle / 2);
        }

        private void UpdateLabel()
        {
            // Hidden or inactive labels are not refreshed; switching ShowLabel or Active back on
            // calls this again through LabelCallback.
            if(!this.ShowLabel || !this.Active)
            {
                return;
            }

            switch(this.LabelType)
            {
                case ProgressGaugeLabelType.Counter:
                    // Counter text such as "4 / 10", using default double formatting and ignoring
                    // StringFormat.
                    this.InternalLabel = string.Format("{0} / {1}", this.CurrentCount, this.OverallCount);
                    break;
                case ProgressGaugeLabelType.Percent:
                    // Percentage of the total: 4 of 10 gives 40, which is formatted with
                    // StringFormat and followed by " %", for example "40 %".
                    this.InternalLabel = FormatLabel((this.CurrentCount / this.OverallCount) * 100, this.StringFormat) + " %";
                    break;
                case ProgressGaugeLabelType.Custom:
                    this.InternalLabel = this.Label;
                    break;
            }
        }

        private void UpdateForegroundSegmentBrush()
        {
            // Switches to the full brush once the count reaches the total: 10 of 10 is full, 9.5
            // of 10 is still active.
            this.ForegroundSegmentBrush = this.CurrentCount >= this.OverallCount ? this.FullSegmentBrush : this.ActiveSegmentBrush;
        }

        private void RenderStaticArcs()
        {
            // Skipped before loading; the Loaded handler calls this again, so changes made earlier
            // are rendered then.
            if( !this.IsLoaded )
            {
                return;
            }

            // RenderArc runs first because it sets ArcWidth and ArcHeight, which CreatePath uses
            // to size each overlay mark.
            RenderArc(PathGeometryRenderTarget.Background, Angle);
            RenderOverlay();
        }

        /// <summary>
        /// Selects which read-only geometry property RenderArc writes.
        /// </summary>
        private enum PathGeometryRenderTarget { Background, Foreground }

        private double GetAngle()
        {
            // Target sweep for the current fraction: 270 * 4 / 10 = 108 degrees.
            return this.Angle * this.CurrentCount / this.OverallCount;
        }

        private void RenderArc(PathGeometryRenderTarget renderTarget, double angle)
        {
            this.ArcHeight = this.RadiusInclStroke * 2d;
            this.ArcWidth = this.RadiusInclStroke * 2d;

            // Equal radii make the segment a circular arc.
            Size arcRadius = new Size(this.Radius, this.Radius);

            // Sweeps over 180 degrees need the large-arc flag; without it ArcSegment would take
            // the shorter way between the same two points.
            bool largeArc = angle > 180.0;

            // The center sits at (RadiusInclStroke, RadiusInclStroke), so a stroke centered on
            // Radius stays inside the 2 * RadiusInclStroke box; with the defaults the start point
            // is (110, 60).
            var arcStart = ComputeCartesianCoordinate(_angleStart, this.Radius, this.RadiusInclStroke, this.RadiusInclStroke);
            Point arcEnd = ComputeCartesianCoordinate(angle, this.Radius, this.RadiusInclStroke, this.RadiusInclStroke);

            // When the end point rounds to the start point, as at angle 0 or 360 with the defaults
            // where both are (110, 60), the end is moved 0.01 left so the arc has two distinct
            // endpoints.
            if(arcStart.X == Math.Round(arcEnd.X) && arcStart.Y == Math.Round(arcEnd.Y) )
            {
                arcEnd.X -= 0.01;
            }

            // One figure holding a single clockwise ArcSegment from arcStart to arcEnd; clockwise
            // matches ComputeCartesianCoordinate, whose angles grow clockwise on screen.
            PathGeometry pathGeometry = new PathGeometry
            {
                Figures = new PathFigureCollection
                {
                    new PathFigure
                    {
                        StartPoint = arcStart,
                        Segments = new PathSegmentCollection
                        {
                            new ArcSegment( arcEnd, arcRadius, 0.0, largeArc, SweepDirection.Clockwise, true )
                        },
                        IsFilled = true
                    }
                }
            };

            switch(renderTarget)
            {
                case PathGeometryRenderTarget.Background:
                    this.BackgroundPathGeometry = pathGeometry;
                    break;
                case PathGeometryRenderTarget.Foreground:
                    this.ForegroundPathGeometry = pathGeometry;
                    break;
            }
        }

        private void RenderOverlay()
        {
            // Cleared first, so hiding the overlay or changing OverallCount removes the old marks.
            this.Overlay.Clear();

            if(!this.ShowOverlay)
            {
                return;
            }

            // Marks sit between segments: OverallCount 10 gives 9 marks.
            double count = this.OverallCount - 1;

            // An OverallCount near 2 gives count 1 and leaves the overlay empty.
            if(Math.Abs( count - 1d ) < 0.1 )
            {
                return;
            }

            double overlayOffsetAngle = 0;

            // Every mark is drawn at 270 degrees, the top of the circle, and then rotated into
            // place.
            int totalAngle = 270;
            double angleOffset = this.CalculateAngleOffset(count, totalAngle);

            for(int i = 0; i < count; i++)
            {
                PathData path = this.CreatePath(totalAngle);
                // Rotation is about the drawing center, so the mark moves along the ring; mark k
                // (counting from 1) ends at 270 + angleOffset + (k - 1) * step degrees.
                RotateTransform transform = new RotateTransform { Angle = overlayOffsetAngle + angleOffset, CenterX = this.RadiusInclStroke, CenterY = this.RadiusInclStroke };
                path.RenderTransform = transform;
                this.Overlay.Add(path);

                // The step is Angle / OverallCount, the span of one segment.
                overlayOffsetAngle += this.Angle / this.OverallCount;
            }
        }

        /// <summary>
        /// Rotation for the first mark. With totalAngle 270 it reduces to 360 - Angle / 2 + step,
        /// so mark k lands at 270 - Angle / 2 + k * step, the k-th boundary of an arc starting at
        /// RotateAngle when Angle is even. Worked: Angle 270, OverallCount 10, count 9 gives 90,
        /// 54, -18 and 252; the first mark is at 270 + 252 = 522, which is 162 = 135 + 27.
        /// </summary>
        private double CalculateAngleOffset(double segmentCount, double totalAngle)
        {
            double angleOffsetTotal = 360 - totalAngle;
            double usedTotalAngle = totalAngle - (this.Angle / this.OverallCount) * (segmentCount - 1);
            double beyondTotalAngle = (usedTotalAngle - angleOffsetTotal) / 2;

            return totalAngle + beyondTotalAngle;
        }

        private PathData CreatePath(double totalAngle)
        {
            PathData pathData = new PathData
            {
                StrokeThickness = 2.0,
                Stroke = this.Background,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                Width = this.ArcWidth,
                Height = this.ArcHeight,
                Margin = new Thickness(this.StrokeThickness)
            };

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures.Add(this.CreatePathFigure(totalAngle));
            pathData.Geometry = pathGeometry;
            return pathData;
        }

        /// <summary>
        /// A short vertical line through the point at the given angle on the ring. At 270 degrees,
        /// where it is called, the line is radial and reaches StrokeThickness / 2 + 1 past each
        /// side of the radius; with the defaults the point is (60, 10) and the line runs from y 4
        /// to y 16, covering the 10-wide stroke with 1 spare on each side.
        /// </summary>
        private PathFigure CreatePathFigure(double angle)
        {
            Point pathStart = ComputeCartesianCoordinate(angle, this.Radius, this.RadiusInclStroke, this.RadiusInclStroke);
            pathStart.Y -= this.StrokeThickness / 2.0 + 1;

            Point lineEnd = ComputeCartesianCoordinate(angle, this.Radius, this.RadiusInclStroke, this.RadiusInclStroke);
            lineEnd.Y += this.StrokeThickness / 2.0 + 1;

            LineSegment segment = new LineSegment(lineEnd, true);

            System.Collections.Generic.List<LineSegment> segments = new System.Collections.Generic.List<LineSegment>() { segment };
            return new PathFigure(pathStart, segments, false);
        }

        #endregion local methods
    }
}
