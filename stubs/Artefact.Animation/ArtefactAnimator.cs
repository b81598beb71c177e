// Stand-in for the Artefact.Animation library (not served): eases of double and Color
// properties over WPF animation, the rotate/transform-group extensions and Timeout. Only the
// members this product calls.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Artefact.Animation
{
    /// <summary>
    /// Maps the elapsed share of an ease (0..1) to the share of the way done.
    /// </summary>
    public delegate double PercentHandler(double percent);

    public delegate void EaseObjectHandler(EaseObject easeObject, double percent);

    public static class AnimationTransitions
    {
        public static double SineEaseIn(double percent) => 1 - Math.Cos(percent * Math.PI / 2);

        public static double SineEaseOut(double percent) => Math.Sin(percent * Math.PI / 2);
    }

    /// <summary>
    /// One running ease. Complete is raised on the dispatcher after the end value is set.
    /// </summary>
    public class EaseObject
    {
        public event EaseObjectHandler Complete;

        public object Data { get; set; }
        public IAnimatable Target { get; }
        public DependencyProperty Property { get; }
        internal bool Stopped { get; set; }

        internal EaseObject(IAnimatable target, DependencyProperty property)
        {
            Target = target;
            Property = property;
        }

        internal void RaiseComplete() => Complete?.Invoke(this, 1);
    }

    public static class ArtefactAnimator
    {
        private static readonly Dictionary<IAnimatable, Dictionary<DependencyProperty, EaseObject>> Eases =
            new Dictionary<IAnimatable, Dictionary<DependencyProperty, EaseObject>>();

        private class PercentEase : IEasingFunction
        {
            private readonly PercentHandler _handler;
            public PercentEase(PercentHandler handler) { _handler = handler; }
            public double Ease(double normalizedTime) => _handler == null ? normalizedTime : _handler(normalizedTime);
        }

        /// <summary>
        /// Eases the property of target from its current value to value in the given seconds,
        /// after delay seconds. A running ease of the same property is replaced.
        /// </summary>
        public static EaseObject AddEase(object target, DependencyProperty property, object value, double seconds, PercentHandler ease, double delay = 0)
        {
            var animatable = (IAnimatable)target;
            var dependencyObject = (DependencyObject)target;
            var endValue = property.PropertyType == typeof(Color) ? value : Convert.ToDouble(value);

            StopEase(animatable, property);
            var easeObject = new EaseObject(animatable, property);
            if (!Eases.TryGetValue(animatable, out var eases)) Eases[animatable] = eases = new Dictionary<DependencyProperty, EaseObject>();
            eases[property] = easeObject;

            if (seconds <= 0 && delay <= 0)
            {
                dependencyObject.SetValue(property, endValue);
                dependencyObject.Dispatcher.BeginInvoke(new Action(() => Finish(easeObject, endValue)));
                return easeObject;
            }

            AnimationTimeline timeline;
            if (endValue is Color color) timeline = new ColorAnimation(color, TimeSpan.FromSeconds(seconds)) { EasingFunction = new PercentEase(ease) };
            else timeline = new DoubleAnimation((double)endValue, TimeSpan.FromSeconds(seconds)) { EasingFunction = new PercentEase(ease) };
            timeline.BeginTime = TimeSpan.FromSeconds(delay);
            timeline.Completed += (s, e) => Finish(easeObject, endValue);
            animatable.BeginAnimation(property, timeline);
            return easeObject;
        }

        private static void Finish(EaseObject easeObject, object endValue)
        {
            if (easeObject.Stopped) return;
            Forget(easeObject);
            ((DependencyObject)easeObject.Target).SetValue(easeObject.Property, endValue);
            easeObject.Target.BeginAnimation(easeObject.Property, null);
            easeObject.RaiseComplete();
        }

        /// <summary>
        /// Stops every ease of target; each property keeps the value it has reached.
        /// </summary>
        public static void StopEase(object target)
        {
            if (target is IAnimatable animatable && Eases.TryGetValue(animatable, out var eases))
                foreach (var property in new List<DependencyProperty>(eases.Keys)) StopEase(animatable, property);
        }

        private static void StopEase(IAnimatable target, DependencyProperty property)
        {
            if (!Eases.TryGetValue(target, out var eases) || !eases.TryGetValue(property, out var easeObject)) return;
            easeObject.Stopped = true;
            Forget(easeObject);
            var current = ((DependencyObject)target).GetValue(property);
            target.BeginAnimation(property, null);
            ((DependencyObject)target).SetValue(property, current);
        }

        private static void Forget(EaseObject easeObject)
        {
            if (!Eases.TryGetValue(easeObject.Target, out var eases) || !eases.TryGetValue(easeObject.Property, out var current) || current != easeObject) return;
            eases.Remove(easeObject.Property);
            if (eases.Count == 0) Eases.Remove(easeObject.Target);
        }
    }

    public static class AnimationExtensions
    {
        /// <summary>
        /// Gives the element a TransformGroup of scale, skew, rotate and translate (in this order),
        /// so the helpers below find their transform.
        /// </summary>
        public static void NormalizeTransformGroup(this UIElement element)
        {
            if (element.RenderTransform is TransformGroup group && group.Children.Count == 4 && group.Children[2] is RotateTransform) return;
            element.RenderTransform = new TransformGroup
            {
                Children = { new ScaleTransform(), new SkewTransform(), new RotateTransform(), new TranslateTransform() }
            };
        }

        public static EaseObject RotateTo(this UIElement element, double degrees, double seconds, PercentHandler ease, double delay = 0)
        {
            element.NormalizeTransformGroup();
            var rotate = (RotateTransform)((TransformGroup)element.RenderTransform).Children[2];
            return ArtefactAnimator.AddEase(rotate, RotateTransform.AngleProperty, degrees, seconds, ease, delay);
        }
    }

    /// <summary>
    /// Calls its handlers once after the given milliseconds, on the dispatcher it was made on.
    /// </summary>
    public class Timeout
    {
        private readonly DispatcherTimer _timer;
        private Action<Timeout> _onComplete;

        public Timeout(double milliseconds, bool start = false)
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _timer.Tick += (s, e) =>
            {
                _timer.Stop();
                _onComplete?.Invoke(this);
            };
            if (start) Start();
        }

        public Timeout OnComplete(Action<Timeout> handler)
        {
            _onComplete += handler;
            return this;
        }

        public void Start() => _timer.Start();

        public void Stop() => _timer.Stop();
    }
}
