/*
 * Shows a job's sync direction as a left and a right arrow image, each with an outline and a
 * filled variant, and lets the user toggle either side. The bound SyncJobVo's Direction is decoded
 * into the Left and Right flags. A click flips one flag, and GetDirection encodes both flags back
 * into Direction. Each image is tinted by a ColorToneEffect bound to LeftColor or RightColor, and
 * hovering eases that brush between ForegroundColorNormal and ForegroundColorHover. Setting Small
 * removes the click and hover handlers and switches the cursor to an arrow.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Artefact.Animation;
using JetBrains.Annotations;
using Microsoft.Expression.Media.Effects;
using SyncManager.ViewModel.Vo;

namespace SyncManager.View.Controls
{
    public partial class DirectionControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Brush whose Color the two left images' effects are bound to; hover animations change
        /// this brush's Color in place rather than replacing the brush.
        /// </summary>
        public static readonly DependencyProperty LeftColorProperty = DependencyProperty.Register ("LeftColor",typeof(SolidColorBrush),typeof(DirectionControl),new PropertyMetadata(null));

        /// <summary>
        /// Same role as LeftColorProperty, for the two right images.
        /// </summary>
        public static readonly DependencyProperty RightColorProperty = DependencyProperty.Register ("RightColor",typeof(SolidColorBrush),typeof(DirectionControl),new PropertyMetadata(null));
        private Color _foregroundColorNormal;
        private Color _foregroundColorHover;
        private bool _small;
        private bool _left;
        private bool _right;
        private Cursor _internalCursor;
        /// <summary>
        /// The job last adopted by OnDataContextChanged; the click handlers write the re-encoded
        /// direction into it.
        /// </summary>
        private SyncJobVo _dataContext;

        public DirectionControl()
        {
            InitializeComponent();
            // The effect bindings built in GetColorToneEffect find their source by ElementName
            // "Self", and this registration provides that name.
            RegisterName("Self", this);
            // In the designer the constructor stops here, so no effects, handlers or data-context
            // tracking are set up.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            LeftImage.Effect = GetColorToneEffect(LeftColorProperty.Name);
            FilledLeftImage.Effect = GetColorToneEffect(LeftColorProperty.Name);
            RightImage.Effect = GetColorToneEffect(RightColorProperty.Name);
            FilledRightImage.Effect = GetColorToneEffect(RightColorProperty.Name);
            // Small starts false, so the control starts interactive; the equality guard in Small
            // means later toggles attach or detach the handlers at most once per change.
            SetInteraction (true);
            DataContextChanged += OnDataContextChanged;
            InternalCursor = Cursors.Hand;
        }

        /// <summary>
        /// Moves the subscription from the old job to the new one so that only the current job
        /// drives the arrows, then re-derives the flags.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyPropertyChangedEventArgs.OldValue != null)
            {
                if(dependencyPropertyChangedEventArgs.OldValue is SyncJobVo old)
                    old.PropertyChanged -= JobOnPropertyChanged;
            }
            if (dependencyPropertyChangedEventArgs.NewValue != null)
            {
                // A non-null context that is not a SyncJobVo ends the handler before any refresh.
                if(!(dependencyPropertyChangedEventArgs.NewValue is SyncJobVo value)) return;
                _dataContext = value;
                value.PropertyChanged += JobOnPropertyChanged;
            }

            UpdateDirections();
        }

        private void JobOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            // Other property changes on the job do not affect the arrows.
            if (propertyChangedEventArgs.PropertyName != nameof (SyncJobVo.Direction)) return;
            UpdateDirections();
        }

        /// <summary>
        /// Decodes Direction into the two flags: Download lights only the left arrow, Upload only
        /// the right, UploadAndDownload both, and any other value, such as NotSet, neither.
        /// </summary>
        private void UpdateDirections()
        {
            var direction = _dataContext.Direction;
            
            switch (direction)
            {
                case Direction.UploadAndDownload:
                    Left = Right = true;
                    break;
                case Direction.Download:
                    Left = true;
                    Right = false;
                    break;
                case Direction.Upload:
                    Left = false;
                    Right = true;
                    break;
                default:
                    Left = Right = false;
                    break;
            }
        }

        /// <summary>
        /// Attaches (true) or detaches (false) the same twelve handlers, three per image, so the
        /// two branches must stay mirror images or a handler would remain after Small turns on.
        /// </summary>
        private void SetInteraction(bool interaction)
        {
            if (interaction)
            {
                LeftImage.MouseEnter += OnMouseEnterLeftImage;
                LeftImage.MouseLeave += OnMouseLeaveLeftImage;
                LeftImage.MouseDown += OnMouseDownLeftImage;
                FilledLeftImage.MouseEnter += OnMouseEnterLeftImage;
                FilledLeftImage.MouseLeave += OnMouseLeaveLeftImage;
                FilledLeftImage.MouseDown += OnMouseDownFilledLeftImage;

                RightImage.MouseEnter += OnMouseEnterRightImage;
                RightImage.MouseLeave += OnMouseLeaveRightImage;
                RightImage.MouseDown += OnMouseDownRightImage;
                FilledRightImage.MouseEnter += OnMouseEnterRightImage;
                FilledRightImage.MouseLeave += OnMouseLeaveRightImage;
                FilledRightImage.MouseDown += OnMouseDownFilledRightImage;
            }
            else
            {
                LeftImage.MouseEnter -= OnMouseEnterLeftImage;
                LeftImage.MouseLeave -= OnMouseLeaveLeftImage;
                LeftImage.MouseDown -= OnMouseDownLeftImage;
                FilledLeftImage.MouseEnter -= OnMouseEnterLeftImage;
                FilledLeftImage.MouseLeave -= OnMouseLeaveLeftImage;
                FilledLeftImage.MouseDown -= OnMouseDownFilledLeftImage;

                RightImage.MouseEnter -= OnMouseEnterRightImage;
                RightImage.MouseLeave -= OnMouseLeaveRightImage;
                RightImage.MouseDown -= OnMouseDownRightImage;
                FilledRightImage.MouseEnter -= OnMouseEnterRightImage;
                FilledRightImage.MouseLeave -= OnMouseLeaveRightImage;
                FilledRightImage.MouseDown -= OnMouseDownFilledRightImage;
            }
        }

        /// <summary>
        /// Clicking a filled image clears that side and clicking an outline image sets it;
        /// GetDirection then re-encodes both flags, e.g. with both set, a click on the filled right
        /// image leaves Left only and writes Download to the job.
        /// </summary>
        private void OnMouseDownFilledRightImage(object sender, MouseButtonEventArgs e)
        {
            Right = false;
            _dataContext.Direction = GetDirection();
        }

        private void OnMouseDownFilledLeftImage(object sender, MouseButtonEventArgs e)
        {
            Left = false;
            _dataContext.Direction = GetDirection();
        }

        private void OnMouseDownRightImage(object sender, MouseButtonEventArgs e)
        {
            Right = true;
            _dataContext.Direction = GetDirection();
        }

        private void OnMouseDownLeftImage(object sender, MouseButtonEventArgs e)
        {
            Left = true;
            _dataContext.Direction = GetDirection();
        }

        /// <summary>
        /// Inverse of UpdateDirections, so decoding its result gives back the same flags, and the
        /// equality guards in Left and Right raise no second notification.
        /// </summary>
        private Direction GetDirection()
        {
            if (Left && Right) return Direction.UploadAndDownload;
            if (Left) return Direction.Download;
            if (Right) return Direction.Upload;
            return Direction.NotSet;
        }

        /// <summary>
        /// Hover eases only the Color of the brush currently held in RightColor or LeftColor, over
        /// 0.3 with a sine ease-in; the effect bound to that Color follows it.
        /// </summary>
        private void OnMouseLeaveRightImage(object sender, MouseEventArgs e)
        {
            ArtefactAnimator.AddEase(RightColor, SolidColorBrush.ColorProperty, ForegroundColorNormal, 0.3, GetTransitionType());
        }

        private void OnMouseEnterRightImage(object sender, MouseEventArgs e)
        {
            ArtefactAnimator.AddEase(RightColor, SolidColorBrush.ColorProperty, ForegroundColorHover, 0.3, GetTransitionType());
        }

        private void OnMouseLeaveLeftImage(object sender, MouseEventArgs e)
        {
            ArtefactAnimator.AddEase(LeftColor, SolidColorBrush.ColorProperty, ForegroundColorNormal, 0.3, GetTransitionType());
        }

        private void OnMouseEnterLeftImage(object sender, MouseEventArgs e)
        {
            ArtefactAnimator.AddEase(LeftColor, SolidColorBrush.ColorProperty, ForegroundColorHover, 0.3, GetTransitionType());
        }

        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// Builds a ColorToneEffect with zero desaturation and tone amount whose LightColor follows
        /// a brush's Color, e.g. "LeftColor" gives the path LeftColor.Color on this control.
        /// Because the path runs through the property, replacing the brush, as
        /// ForegroundColorNormal does, keeps the effect in step.
        /// </summary>
        private static ColorToneEffect GetColorToneEffect(string colorProperty)
        {
            var colorToneEffect = new ColorToneEffect {Desaturation = 0, ToneAmount = 0};
            var lightColorBinding = new Binding (colorProperty + "." + nameof(Color))
            {ElementName = "Self",};
            BindingOperations.SetBinding(colorToneEffect,ColorToneEffect.LightColorProperty,lightColorBinding);
            return colorToneEffect;
        }

        /// <summary>
        /// Computed from Small, so it raises no change of its own; Small and OnLoaded announce it
        /// by name. Small gives (32,10,0,0), otherwise (84,26,0,0).
        /// </summary>
        public Thickness RightMargin => Small ? new Thickness(32, 10, 0, 0) : new Thickness(84, 26, 0, 0);

        /// <summary>
        /// Re-announces RightMargin once the control is loaded, so bindings read the value that
        /// matches the current Small.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            OnPropertyChanged(nameof(RightMargin));
        }

        public Color ForegroundColorNormal
        {
            get { return _foregroundColorNormal; }
            set
            {
                if (value.Equals(_foregroundColorNormal)) return;
                _foregroundColorNormal = value;
                // Both sides get fresh brushes at the normal color; the hover color itself is only
                // read when the pointer enters an image.
                LeftColor = new SolidColorBrush(value);
                RightColor = new SolidColorBrush(value);
                OnPropertyChanged();
            }
        }

        public Color ForegroundColorHover
        {
            get { return _foregroundColorHover; }
            set
            {
                if (value.Equals(_foregroundColorHover)) return;
                _foregroundColorHover = value;
                OnPropertyChanged();
            }
        }

        public bool Small
        {
            get { return _small; }
            set
            {
                if (value.Equals(_small)) return;
                _small = value;

             
                // Compact mode is display only: arrow cursor, no click or hover handlers, and the
                // smaller right margin.
                InternalCursor = value ? Cursors.Arrow : Cursors.Hand;
                
                SetInteraction(!value);
                OnPropertyChanged(nameof(RightMargin));
                OnPropertyChanged();
            }
        }

        public bool Left
        {
            get { return _left; }
            set
            {
                if (value.Equals(_left)) return;
                _left = value;
                OnPropertyChanged();
            }
        }

        public bool Right
        {
            get { return _right; }
            set
            {
                if (value.Equals(_right)) return;
                _right = value;
                OnPropertyChanged();
            }
        }

        public Cursor InternalCursor
        {
            get { return _internalCursor; }
            set
            {
                if (Equals(value, _internalCursor)) return;
                _internalCursor = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SolidColorBrush RightColor
        {
            get { return (SolidColorBrush) GetValue(RightColorProperty); }
            set { SetValue(RightColorProperty,value);}
        }

        public SolidColorBrush LeftColor
        {
            get { return (SolidColorBrush) GetValue(LeftColorProperty); }
            set { SetValue(LeftColorProperty,value);}
        }
    }
}
