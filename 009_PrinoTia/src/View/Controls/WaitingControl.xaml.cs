/*
 * Spins LoadingIcon about its centre for as long as the control is visible, by chaining one
 * full-turn animation after another and restarting the chain whenever visibility changes.
 */
using System.Windows;
using System.Windows.Controls;
using Artefact.Animation;
using AlbeLix.Helper;
using AlbeLix.Models;

namespace PrinoTia.View.Controls
{
    /// <summary>
    /// Interaction logic for WaitingControl.xaml
    /// </summary>
    public partial class WaitingControl
    {
        public WaitingControl()
        {
            InitializeComponent();

            // In the designer the constructor stops right after InitializeComponent, so no
            // animation runs there.
            if (DebugHelper.IsDesignTime())
            {
                return;
            }

            IsVisibleChanged += OnIsVisibleChanged;
            LoadingIcon.NormalizeTransformGroup();
            LoadingIcon.RenderTransformOrigin = new Point(0.5, 0.5);

            Rotate();
        }

        private void Rotate()
        {
            // Each call snaps the icon back to 0. Only while visible does it start a linear turn
            // to 360 whose completion calls Rotate again, so the chain ends once the control is
            // hidden.
            LoadingIcon.RotateTo(0, 0, LinearEase);

            if (IsVisible)
            {
                LoadingIcon.RotateTo(360, 1.5, LinearEase).Complete += (eo, p) => Rotate();
            }
        }

        private static double LinearEase(double ellapsedTime)
        {
            return ellapsedTime;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            Rotate();
        }
    }
}
