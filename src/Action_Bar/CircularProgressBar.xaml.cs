using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using OpenSesameApp.Utils;

namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// An arc on the control's circle (its width is the diameter) that grows clockwise from the
    /// right-hand point (3 o'clock) as the progress goes from 0 to 1; rotate turns the start point.
    /// </summary>
    public partial class CircularProgressBar : UserControl
    {
        /// <summary>
        /// Sets Width and Height together.
        /// </summary>
        public static readonly DependencyProperty WidthHeightProperty =
            DependencyProperty.Register("WidthHeight", typeof(double), typeof(CircularProgressBar),
                new PropertyMetadata(double.NaN, onWidthHeightChanged));

        /// <summary>
        /// Progress in percent, 0..100.
        /// </summary>
        public static readonly DependencyProperty PercentProperty =
            DependencyProperty.Register("Percent", typeof(double), typeof(CircularProgressBar),
                new PropertyMetadata(0.0, onPercentChanged));

        public CircularProgressBar()
        {
            InitializeComponent();
        }

        public double WidthHeight
        {
            get { return (double)GetValue(WidthHeightProperty); }
            set { SetValue(WidthHeightProperty, value); }
        }

        public double Percent
        {
            get { return (double)GetValue(PercentProperty); }
            set { SetValue(PercentProperty, value); }
        }

        /// <summary>
        /// Progress 0..1 (0.5 is a half circle).
        /// </summary>
        public double Progress
        {
            get { return Percent / 100; }
            set { Percent = value * 100; }
        }

        public void setProgressThickness(int thickness)
        {
            arcPath.StrokeThickness = thickness;
        }

        public void setProgressColor(Color color)
        {
            arcPath.Stroke = new SolidColorBrush(color);
        }

        /// <summary>
        /// Turns the bar clockwise by the angle in degrees around its centre.
        /// </summary>
        public void rotate(double angle)
        {
            RenderTransform = new RotateTransform(angle);
        }

        public void attachActionTimer(ActionTimer timer)
        {
            ActionTimerUtils.attachActionTimer(this, timer);
        }

        private static void onWidthHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bar = (CircularProgressBar)d;
            bar.Width = (double)e.NewValue;
            bar.Height = (double)e.NewValue;
        }

        private static void onPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CircularProgressBar)d).drawArc();
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            drawArc();
        }

        /// <summary>
        /// The stroke is centred on the circle through the control's edges, so half circles meet
        /// straight lines drawn along the same edges (RoundedRectProgressBar).
        /// </summary>
        private void drawArc()
        {
            double progress = Progress;
            double diameter = double.IsNaN(Width) ? ActualWidth : Width;
            double radius = diameter / 2;
            Point center = new Point(radius, radius);

            // Also covers NaN.
            if (!(progress > 0) || !(radius > 0))
            {
                arcPath.Data = null;
                return;
            }

            if (progress >= 1)
            {
                arcPath.Data = new EllipseGeometry(center, radius, radius);
                return;
            }

            double angle = 2 * Math.PI * progress;
            Point start = new Point(center.X + radius, center.Y);
            Point end = new Point(center.X + radius * Math.Cos(angle), center.Y + radius * Math.Sin(angle));

            var figure = new PathFigure { StartPoint = start };
            figure.Segments.Add(new ArcSegment(end, new Size(radius, radius), 0, progress > 0.5, SweepDirection.Clockwise, true));
            var geometry = new PathGeometry();
            geometry.Figures.Add(figure);
            arcPath.Data = geometry;
        }
    }
}
