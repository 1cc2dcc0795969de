using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace OpenSesameApp.Action_Bar
{
    /// <summary>
    /// Interaction logic for RoundedRectProgressBar.xaml
    /// </summary>
    public partial class RoundedRectProgressBar : UserControl
    {
        private CircularProgressBar rightHalfCircle;
        private CircularProgressBar leftHalfCircle;
        private Rectangle topLine;
        private Rectangle bottomLine;

        /// <summary>
        /// total outline length of progress bar
        /// </summary>
        private double totalLength;
        /// <summary>
        /// outline length of 1 half circle
        /// </summary>
        private double halfCircleLength;
        /// <summary>
        /// outline length of 1 line
        /// </summary>
        private double lineLength;

        /// <summary>
        /// outline length ratio of 1 half circle to progress bar; the two half circle ratios and
        /// two line ratios add up to 1.
        /// </summary>
        private double halfCircleRatio;
        /// <summary>
        /// outline length ratio of line to progress bar
        /// </summary>
        private double lineRatio;

        public RoundedRectProgressBar()
        {
            InitializeComponent();

            leftHalfCircle = new CircularProgressBar();
            rightHalfCircle = new CircularProgressBar();
            topLine = new Rectangle();
            bottomLine = new Rectangle();

            // Later children draw on top, so the lines overlap the half circles.
            mainCanvas.Children.Add(leftHalfCircle);
            mainCanvas.Children.Add(rightHalfCircle);
            mainCanvas.Children.Add(topLine);
            mainCanvas.Children.Add(bottomLine);
        }

        public RoundedRectProgressBar(double width, double height) : this()
        {
            this.Width = width;
            this.Height = height;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualHeight is only known once the control has been laid out, so segment sizes are
            // worked out here rather than in the constructor.
            layoutSegments();
        }

        /// <summary>
        /// layout progress bar segments when Loaded event occurs
        /// </summary>
        private void layoutSegments()
        {
            leftHalfCircle.Height = mainCanvas.ActualHeight;
            leftHalfCircle.Width = mainCanvas.ActualHeight;
            leftHalfCircle.rotate(90);

            rightHalfCircle.Height = mainCanvas.ActualHeight;
            rightHalfCircle.Width = mainCanvas.ActualHeight;
            rightHalfCircle.rotate(270);
            // Uses the laid-out width, so a bar sized by its parent is laid out as well.
            Canvas.SetLeft(rightHalfCircle, mainCanvas.ActualWidth - rightHalfCircle.Width);

            topLine.HorizontalAlignment = HorizontalAlignment.Left;
            topLine.Width = 0;
            Canvas.SetLeft(topLine, leftHalfCircle.Width / 2);
            // Stroke thickness is read here, so it must be set before Loaded for the line to sit
            // centred on the top edge.
            Canvas.SetTop(topLine, -topLine.StrokeThickness / 2);

            // Anchored on the right, so a growing Width extends leftward, continuing clockwise
            // from the right half circle.
            bottomLine.HorizontalAlignment = HorizontalAlignment.Right;
            bottomLine.Width = 0;
            Canvas.SetRight(bottomLine, leftHalfCircle.Width / 2);
            Canvas.SetTop(bottomLine, mainCanvas.ActualHeight - (bottomLine.StrokeThickness / 2));

            // Half circle arc is pi times the radius, and the diameter is the canvas height.
            // Height 40 gives about 62.83.
            halfCircleLength = (2 * Math.PI * (leftHalfCircle.Height / 2) / 2);
            // Straight part between the two circle centres. Width 200 and height 40 give 160, a
            // total of about 445.7, a half circle ratio of about 0.141 and a line ratio of about
            // 0.359.
            lineLength = mainCanvas.ActualWidth - (leftHalfCircle.Width / 2) - (rightHalfCircle.Width / 2);
            totalLength = (2 * halfCircleLength) + (2 * lineLength);

            halfCircleRatio = halfCircleLength / totalLength;
            lineRatio = lineLength / totalLength;
        }

        /// <summary>
        /// set progress bar color
        /// </summary>
        /// <param name="progressColor"></param>
        public void setProgressColor(System.Windows.Media.Color progressColor)
        {
            leftHalfCircle.setProgressColor(progressColor);
            rightHalfCircle.setProgressColor(progressColor);
            topLine.Stroke = new SolidColorBrush(progressColor);
            bottomLine.Stroke = new SolidColorBrush(progressColor);
        }

        /// <summary>
        /// set thickness of progress bar
        /// </summary>
        /// <param name="thickness"></param>
        public void setProgressThickness(int thickness)
        {
            leftHalfCircle.setProgressThickness(thickness);
            rightHalfCircle.setProgressThickness(thickness);
            topLine.StrokeThickness = thickness;
            bottomLine.StrokeThickness = thickness;
        }

        /// <summary>
        /// set how long the progress bar would cover
        /// </summary>
        /// <param name="progress"></param>
        public void setProgress(double progress)
        {
            // Input is clamped to 0..1. The segments then fill clockwise, each taking what is left
            // after the one before.
            progress = Math.Min(Math.Max(0, progress), 1);
            double remainProgress = progress;

            //update right half circle progress first
            double rightHalfCirclePortion = Math.Min(remainProgress, halfCircleRatio);
            // A fully drawn half circle maps to a Progress of 0.5 on its CircularProgressBar.
            rightHalfCircle.Progress = ((rightHalfCirclePortion / halfCircleRatio) / 2);
            remainProgress -= rightHalfCirclePortion;
            remainProgress = Math.Max(remainProgress, 0);

            //update bottom line progress then.
            double bottomLinePortion = Math.Min(remainProgress, lineRatio);
            bottomLine.Width = (bottomLinePortion / lineRatio) * lineLength;
            remainProgress -= bottomLinePortion;
            remainProgress = Math.Max(remainProgress, 0);

            //update left half circle progress then
            double leftHalfCirclePortion = Math.Min(remainProgress, halfCircleRatio);
            leftHalfCircle.Progress = ((leftHalfCirclePortion / halfCircleRatio)/2);
            remainProgress -= leftHalfCirclePortion;
            remainProgress = Math.Max(remainProgress, 0);


            //update top line progress lastly
            double topLinePortion = Math.Min(remainProgress, lineRatio);
            topLine.Width = (topLinePortion / lineRatio) * lineLength;
            remainProgress -= topLinePortion;
            remainProgress = Math.Max(remainProgress, 0);
        }
    }
}
