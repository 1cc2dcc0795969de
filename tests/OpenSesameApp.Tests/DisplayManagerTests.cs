using System.Linq;
using System.Windows.Forms;
using OpenSesameApp.Displays;
using Xunit;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// The screen under an X coordinate, as the movement calculators ask for it.
    /// </summary>
    public class DisplayManagerTests
    {
        [Fact]
        public void boundsForAbsoluteFindsTheScreenOrTheNearestOne()
        {
            DisplayManager displays = DisplayManager.Instance;
            Screen[] screens = Screen.AllScreens;

            foreach (Screen screen in screens)
            {
                Assert.Equal(screen.Bounds, displays.getBoundsForAbsolute(screen.Bounds.Left));
                // Right is the first column past the screen.
                Assert.Equal(screen.Bounds, displays.getBoundsForAbsolute(screen.Bounds.Right - 0.5));
            }

            Assert.Equal(screens.Single(s => s.Bounds.Right == displays.MaxX).Bounds, displays.getBoundsForAbsolute(displays.MaxX + 500));
            Assert.Equal(screens.Single(s => s.Bounds.Left == displays.MinX).Bounds, displays.getBoundsForAbsolute(displays.MinX - 500));
            // No pointer position yet (NaN, as the calculators start) gives the primary screen.
            Assert.Equal(displays.PrimaryScreen.Bounds, displays.getBoundsForAbsolute(double.NaN));
        }
    }
}
