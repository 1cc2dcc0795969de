using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace OpenSesameApp.Displays
{
    /// <summary>
    /// The connected screens in pixels: the primary one, the union of all, and the screen under
    /// an X coordinate.
    /// </summary>
    public class DisplayManager
    {
        public static DisplayManager Instance { get; } = new DisplayManager();

        private DisplayManager()
        {
        }

        public Screen PrimaryScreen
        {
            get { return Screen.PrimaryScreen; }
        }

        public int MinX
        {
            get { return Screen.AllScreens.Min(s => s.Bounds.Left); }
        }

        public int MinY
        {
            get { return Screen.AllScreens.Min(s => s.Bounds.Top); }
        }

        public int MaxX
        {
            get { return Screen.AllScreens.Max(s => s.Bounds.Right); }
        }

        private int MaxY
        {
            get { return Screen.AllScreens.Max(s => s.Bounds.Bottom); }
        }

        public int FullWidth
        {
            get { return MaxX - MinX; }
        }

        public int FullHeight
        {
            get { return MaxY - MinY; }
        }

        /// <summary>
        /// Bounds of the screen whose columns hold x; outside all screens, the nearest one; the
        /// primary screen when x is not a number.
        /// </summary>
        public Rectangle getBoundsForAbsolute(double x)
        {
            Rectangle? nearest = null;
            double nearestDistance = double.MaxValue;
            foreach (Screen screen in Screen.AllScreens)
            {
                Rectangle bounds = screen.Bounds;
                if (x >= bounds.Left && x < bounds.Right)
                {
                    return bounds;
                }
                double distance = x < bounds.Left ? bounds.Left - x : x - (bounds.Right - 1);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    nearest = bounds;
                }
            }
            return nearest ?? PrimaryScreen.Bounds;
        }

        /// <summary>
        /// As getBoundsForAbsolute, for x measured from MinX (the left edge of all screens).
        /// </summary>
        public Rectangle getBoundsForRelative(double x)
        {
            return getBoundsForAbsolute(x + MinX);
        }
    }
}
