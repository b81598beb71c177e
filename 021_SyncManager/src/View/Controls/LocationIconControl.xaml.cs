/*
 * Shows a location as a device icon over an animated background color. The bound LocationVo's
 * device type selects an image resource, with a "Small" key variant for compact mode, and its
 * connection state selects the background brush resource. Changes that the location reports are
 * handed to ViewHelper.ExecuteOnGuiThread before they touch the control. Hover highlighting is
 * attached only while Small is false, and Small starts true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using AlbeLix.Helper;
using Artefact.Animation;
using JetBrains.Annotations;
using SyncManager.ViewModel.Vo;

namespace SyncManager.View.Controls
{
    public partial class LocationIconControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to NotLoaded; each change, whether it comes from a binding or the CLR setter,
        /// reaches UpdateImage through the callback.
        /// </summary>
        public static readonly DependencyProperty DeviceTypeProperty = DependencyProperty.Register ("DeviceType", typeof (DeviceType), typeof (LocationIconControl), new PropertyMetadata (DeviceType.NotLoaded, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            // The callback is registered only for this type, so any other owner is treated as an
            // error.
            if (!(dependencyObject is LocationIconControl control)) throw new Exception();
            if (dependencyPropertyChangedEventArgs.Property == DeviceTypeProperty) control.UpdateImage ();
        }

        public DeviceType DeviceType
        {
            get { return (DeviceType) GetValue (DeviceTypeProperty); }
            set {
                SetValue (DeviceTypeProperty, value);
                UpdateImage ();
            }
        }

        /// <summary>
        /// Starts true, so the first image keys carry the "Small" suffix and no hover handlers are
        /// attached until Small is set to false.
        /// </summary>
        private bool _small = true;
        public static readonly DependencyProperty BackgroundColorProperty = DependencyProperty.Register ("BackgroundColor",typeof(SolidColorBrush),typeof(LocationIconControl),new PropertyMetadata(null));
        private BitmapImage _image;
        private Color _backgroundColorHover;
        private Color _backgroundColorNormal;

        /// <summary>
        /// The location last adopted; UpdateColor and the property handler throw while it is still
        /// null.
        /// </summary>
        private LocationVo _dataContext;

        public LocationIconControl()
        {
            InitializeComponent ();
            RegisterName("Self", this);
            if (DesignerProperties.GetIsInDesignMode(this)) return;
            DataContextChanged += OnDataContextChanged;
            

        }

        /// <summary>
        /// Unsubscribes from the old location, which must be a LocationVo or the handler throws,
        /// then adopts the new one, applying its color and device type before subscribing. A
        /// location without a device shows as NotSet.
        /// </summary>
        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            if (dependencyPropertyChangedEventArgs.OldValue != null)
            {
                if (!(dependencyPropertyChangedEventArgs.OldValue is LocationVo old)) throw new Exception ("wrong datacontext");
                old.PropertyChanged -= LocationOnPropertyChanged;
            }
            if (dependencyPropertyChangedEventArgs.NewValue is LocationVo locationVo) {
                _dataContext = locationVo;
                UpdateColor();
                DeviceType = _dataContext.DeviceVo?.DeviceType??DeviceType.NotSet;
                _dataContext.PropertyChanged += LocationOnPropertyChanged;
            }
        }

        private void LocationOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if (_dataContext == null) throw new Exception ("wrong datacontext");
            // DeviceVo changes refresh the icon and IsConnected changes refresh the color; both
            // run through ViewHelper.ExecuteOnGuiThread because they set dependency properties on
            // the control.
            if (propertyChangedEventArgs.PropertyName == nameof(LocationVo.DeviceVo)) { ViewHelper.ExecuteOnGuiThread (() => { DeviceType = _dataContext.DeviceVo?.DeviceType ?? DeviceType.NotSet; }); }
            else if (propertyChangedEventArgs.PropertyName == nameof(LocationVo.IsConnected)) ViewHelper.ExecuteOnGuiThread (UpdateColor);
        }

        /// <summary>
        /// Picks the background resource. In small mode it is "SolidDarkShadeColor" when connected
        /// and "SolidNormalwarningColor" when not; in normal mode it is "SolidDarkAccentColor"
        /// whatever the connection. The chosen brush's Color is eased into the existing
        /// BackgroundColor brush, and a missing or non-brush resource throws.
        /// </summary>
        private void UpdateColor()
        {
            if (_dataContext==null) throw new Exception ("wrong datacontext");
            if (!(TryFindResource(_small?_dataContext.IsConnected? "SolidDarkShadeColor" :"SolidNormalwarningColor" :"SolidDarkAccentColor")is SolidColorBrush resource)) throw new Exception ("could not found resource");
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, resource.Color, 0.3, GetTransitionType());
        }

        /// <summary>
        /// Maps the device type to a resource key: Iphone, Pc, Drive and Network are named, and any
        /// other value, including NotSet and NotLoaded, uses "UnknownImage". Small appends "Small",
        /// e.g. Pc in small mode looks up "PcImageSmall", and FindResource throws when the key is
        /// absent.
        /// </summary>
        private void UpdateImage()
        {
            var imageName = "" ;

            switch (DeviceType)
            {
                case DeviceType.Iphone:
                    imageName = "IphoneImage";
                    break;
                case DeviceType.Pc:
                    imageName = "PcImage";
                    break;
                case DeviceType.Drive:
                    imageName = "DriveImage";
                    break;
                case DeviceType.Network:
                    imageName = "NetworkImage";
                    break;
                default:
                    imageName = "UnknownImage";
                    break;
            }



            var key = imageName + (Small ? "Small" : "");
            Image = (BitmapImage) FindResource(key);
        }


        private static PercentHandler GetTransitionType()
        {
            return AnimationTransitions.SineEaseIn;
        }

        /// <summary>
        /// Highlights only while enabled; leaving always restores the normal color, so a control
        /// disabled mid-hover does not stay highlighted.
        /// </summary>
        private void OnMouseEnter(object sender, MouseEventArgs e)
        {
            if(IsEnabled) Highlight();
        }

        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            Normal();
        }

        private void Highlight()
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorHover, 0.3, GetTransitionType());
        }

        private void Normal()
        {
            ArtefactAnimator.AddEase(BackgroundColor, SolidColorBrush.ColorProperty, BackgroundColorNormal, 0.3, GetTransitionType());
        }

        /// <summary>
        /// Toggling subscribes or unsubscribes the hover handlers, and the equality guard keeps
        /// each one subscribed at most once; the image is then reloaded for the new key variant.
        /// </summary>
        public bool Small
        {
            get { return _small; }
            set
            {
                if (value.Equals(_small)) return;
                _small = value;
                if (value)
                {
                    MouseEnter -= OnMouseEnter;
                    MouseLeave -= OnMouseLeave;
                }
                else
                {
                    MouseEnter += OnMouseEnter;
                    MouseLeave += OnMouseLeave;
                }
                UpdateImage();
                OnPropertyChanged();
            }
        }

        public BitmapImage Image
        {
            get { return _image; }
            private set
            {
                if (Equals(value, _image)) return;
                _image = value;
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

        public Color BackgroundColorNormal
        {
            get { return _backgroundColorNormal; }
            set
            {
                if (value.Equals(_backgroundColorNormal)) return;
                _backgroundColorNormal = value;
                // Replaces the brush with one at the normal color; later hover eases act on this
                // new instance.
                BackgroundColor = new SolidColorBrush(value);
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
