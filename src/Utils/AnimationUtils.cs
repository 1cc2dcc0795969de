using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace OpenSesameApp.Utils
{
    /// <summary>
    /// Short property animations on the UI thread. Durations and delays are in ms; a duration of 0
    /// sets the value at once. When an animation ends, the value stays as the property's own value
    /// and the animation is removed, so later direct sets take effect.
    /// </summary>
    public static class AnimationUtils
    {
        /// <summary>
        /// The newest animation per object and property; an older one that ends after being
        /// replaced leaves the property alone.
        /// </summary>
        private static readonly Dictionary<Tuple<DependencyObject, DependencyProperty>, AnimationTimeline> running =
            new Dictionary<Tuple<DependencyObject, DependencyProperty>, AnimationTimeline>();

        public static void animateOpacity(UIElement element, double to, int durationMs = 300, int delayMs = 0, Action done = null)
        {
            animate(element, UIElement.OpacityProperty, to, durationMs, delayMs, done);
        }

        public static void animateScale(UIElement element, double to, int durationMs, int delayMs, Action done = null)
        {
            ScaleTransform scale = getScaleTransform(element);
            animate(scale, ScaleTransform.ScaleXProperty, to, durationMs, delayMs, done);
            animate(scale, ScaleTransform.ScaleYProperty, to, durationMs, delayMs, null);
        }

        /// <summary>
        /// Scales the element and moves it to (x, y) on its Canvas together.
        /// </summary>
        public static void animateScaleXY(UIElement element, double scale, double x, double y, int durationMs, int delayMs, Action done)
        {
            animateScale(element, scale, durationMs, delayMs, done);
            animate(element, Canvas.LeftProperty, x, durationMs, delayMs, null);
            animate(element, Canvas.TopProperty, y, durationMs, delayMs, null);
        }

        public static void animateWidth(FrameworkElement element, double to, int durationMs, int delayMs, Action done = null)
        {
            animate(element, FrameworkElement.WidthProperty, to, durationMs, delayMs, done);
        }

        /// <summary>
        /// Moves the element to Canvas.Left = left.
        /// </summary>
        public static void animateX(UIElement element, double left, int durationMs, int delayMs)
        {
            animate(element, Canvas.LeftProperty, left, durationMs, delayMs, null);
        }

        public static void setScale(UIElement element, double scale)
        {
            animateScale(element, scale, 0, 0);
        }

        public static void setXY(UIElement element, double x, double y)
        {
            animate(element, Canvas.LeftProperty, x, 0, 0, null);
            animate(element, Canvas.TopProperty, y, 0, 0, null);
        }

        /// <summary>
        /// The element's ScaleTransform, put in place as its RenderTransform when it has none.
        /// </summary>
        private static ScaleTransform getScaleTransform(UIElement element)
        {
            ScaleTransform scale = element.RenderTransform as ScaleTransform;
            if (scale == null || scale.IsFrozen)
            {
                scale = new ScaleTransform(1, 1);
                element.RenderTransform = scale;
            }
            return scale;
        }

        private static void animate(DependencyObject target, DependencyProperty property, double to, int durationMs, int delayMs, Action done)
        {
            IAnimatable animatable = (IAnimatable)target;
            var key = Tuple.Create(target, property);

            if (durationMs <= 0 && delayMs <= 0)
            {
                running.Remove(key);
                animatable.BeginAnimation(property, null);
                target.SetValue(property, to);
                done?.Invoke();
                return;
            }

            var animation = new DoubleAnimation(to, TimeSpan.FromMilliseconds(Math.Max(durationMs, 0)));
            animation.BeginTime = TimeSpan.FromMilliseconds(Math.Max(delayMs, 0));
            animation.Completed += (s, e) =>
            {
                AnimationTimeline newest;
                if (running.TryGetValue(key, out newest) && newest == animation)
                {
                    running.Remove(key);
                    target.SetValue(property, to);
                    animatable.BeginAnimation(property, null);
                }
                done?.Invoke();
            };
            running[key] = animation;
            animatable.BeginAnimation(property, animation);
        }
    }
}
