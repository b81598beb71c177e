/*
 * Hover-highlight container for a sync job. Entering eases the BackgroundColor brush's Color
 * toward BackgroundColorHover, and leaving eases it back to BackgroundColorNormal, both over 0.3
 * with a sine ease-in. Until BackgroundColorNormal is set, BackgroundColor keeps its null default.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Artefact.Animation;
using JetBrains.Annotations;

namespace SyncManager.View.Controls
{ 
    public partial class SyncJobControl:INotifyPropertyChanged
    {
        /// <summary>
        /// Brush whose Color is animated in place on hover; only BackgroundColorNormal replaces the
        /// brush itself.
        /// </summary>
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register ("BackgroundColor",typeof(SolidColorBrush),typeof(SyncJobControl),new PropertyMetadata(null));
        private Color _backgroundColorNormal;
        private Color _backgroundColorHover;

        public SyncJobControl()
        {
            InitializeComponent();
            RegisterName("Self", this);
            // In the designer no hover handlers are attached.
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            MouseEnter += OnMouseEnter;
            MouseLeave += OnMouseLeave;
        }

        private void OnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorNormal, 0.3, GetTransitionType());
        }

        private void OnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorHover, 0.3, GetTransitionType());
        }

        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        public Color BackgroundColorNormal
        {
            get { return _backgroundColorNormal; }
            set
            {
                if (value.Equals(_backgroundColorNormal)) return;
                _backgroundColorNormal = value;
                // A new brush starts at the normal color, and later hover eases act on this
                // instance.
                BackgroundColor = new SolidColorBrush(value);
                OnPropertyChanged();
            }
        }

        public Color BackgroundColorHover
        {
            get { return _backgroundColorHover; }
            set
            {
                if (value.Equals(_backgroundColorHover)) return;
                _backgroundColorHover = value;
                OnPropertyChanged();
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public SolidColorBrush BackgroundColor
        {
            get { return (SolidColorBrush) GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty,value);}
        }
    }
}
