using System;
using System.Windows;
using System.Windows.Controls;

namespace OpenSesameApp
{
    public static class GraphicHelpers
    {
        /// <summary>
        /// The element's Canvas position and size.
        /// </summary>
        public static Rect getRectFromElement(FrameworkElement element)
        {
            return new Rect(Canvas.GetLeft(element), Canvas.GetTop(element), element.Width, element.Height);
        }

        /// <summary>
        /// A point of the camera frame to the canvas the frame fills with UniformToFill (scaled
        /// until it covers the canvas, centred, the overflow cut off).
        /// </summary>
        public static Point transformCameraPointToCanvas(Point cameraPoint, int captureWidth, int captureHeight, Canvas canvas)
        {
            double scale = Math.Max(canvas.ActualWidth / captureWidth, canvas.ActualHeight / captureHeight);
            double offsetX = (canvas.ActualWidth - captureWidth * scale) / 2;
            double offsetY = (canvas.ActualHeight - captureHeight * scale) / 2;
            return new Point(cameraPoint.X * scale + offsetX, cameraPoint.Y * scale + offsetY);
        }
    }
}
