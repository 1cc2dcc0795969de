using System.Drawing;
using OpenSesameApp.Displays;
using OpenSesameApp.MovementCalculators;
using OpenSesameApp.Properties;
using Xunit;
using Rect = System.Windows.Rect;

namespace OpenSesameApp.Tests
{
    /// <summary>
    /// The face rectangle to a pointer position, as MainWindow drives the calculators: the
    /// movement range first (the face inflated by the sensitivities), then calculate per frame.
    /// The calculators get the primary screen's size, as in MainWindow.
    /// </summary>
    public class MovementCalculatorTests
    {
        // The face (100 x 100) moves in a range of 300 x 300 at (100, 100): it has 200 to go each
        // way, so a face at (100 + 200r, 100 + 200r) gives the ratio r on both axes.
        private static readonly Rect range = new Rect(100, 100, 300, 300);

        private static Rect faceAt(double ratioX, double ratioY)
        {
            return new Rect(100 + 200 * ratioX, 100 + 200 * ratioY, 100, 100);
        }

        private static readonly Rectangle screen = DisplayManager.Instance.PrimaryScreen.Bounds;

        private static void calculate(BaseMovementCalculator calculator, double ratioX, double ratioY, out double x, out double y)
        {
            calculator.calculate(faceAt(ratioX, ratioY), out x, out y, false);
        }

        [Fact]
        public void absoluteMapsTheRatioToTheScreenAndSmooths()
        {
            Settings.Default.MultipleDisplaySupport = MultipleDisplaySupport.Primary;
            var calculator = new AbsoluteMovementCalculator(screen.Width, screen.Height);
            calculator.setMovementRange(range, faceAt(0.5, 0.5), false);

            // The first position is taken as is.
            calculate(calculator, 0.5, 0.25, out double x, out double y);
            Assert.Equal(screen.Width * 0.5, x, 6);
            Assert.Equal(screen.Height * 0.25, y, 6);

            // Later ones go halfway from the last position to the target.
            calculate(calculator, 1, 1, out x, out y);
            Assert.Equal(screen.Width * 0.75, x, 6);
            Assert.Equal(screen.Height * 0.625, y, 6);

            // Only the ratios: the pointer keeps its last position.
            calculator.calculate(faceAt(0, 0), out x, out y, true);
            Assert.Equal(screen.Width * 0.75, x, 6);
            Assert.Equal(0, calculator.getFaceLocXRatio(), 6);
        }

        [Fact]
        public void discreteKeepsThePointerOnTheScreen()
        {
            Settings.Default.MultipleDisplaySupport = MultipleDisplaySupport.Discrete;
            try
            {
                var calculator = new AbsoluteMovementCalculator(screen.Width, screen.Height);
                calculator.setMovementRange(range, faceAt(0.5, 0.5), false);

                calculate(calculator, 2, -1, out double x, out double y);
                Assert.Equal(screen.Width - 1, x);
                Assert.Equal(0, y);
            }
            finally
            {
                Settings.Default.MultipleDisplaySupport = MultipleDisplaySupport.Primary;
            }
        }

        [Fact]
        public void adaptiveRegionSlidesPastAnEdgeAndRecentresWhenNotTracking()
        {
            Settings.Default.MultipleDisplaySupport = MultipleDisplaySupport.Primary;
            Settings.Default.adaptiveControlChangeSpeed = 10;
            var calculator = new AdaptiveMovementCalculator(screen.Width, screen.Height);
            calculator.setMovementRange(range, faceAt(0.5, 0.5), false);
            calculator.updateScreenRatio(0.5f);

            // Half the screen, in its middle.
            Rect centred = new Rect(screen.Width / 4.0, screen.Height / 4.0, screen.Width / 2.0, screen.Height / 2.0);
            Assert.Equal(centred, calculator.getControlRegion());

            // Inside the region the face ratio maps into it.
            calculate(calculator, 0.5, 0.5, out double x, out double y);
            Assert.Equal(screen.Width / 2.0, x, 6);

            // The face past the right edge slides the region right by the speed (DPI-scaled)...
            calculate(calculator, 1.25, 0.5, out x, out y);
            Assert.Equal(centred.X + 10 * SystemHelpers.getDpiXScale(), calculator.getControlRegion().X, 6);

            // ...but not beyond the screen's right edge.
            Settings.Default.adaptiveControlChangeSpeed = 100000;
            calculate(calculator, 1.25, 0.5, out x, out y);
            Assert.Equal(screen.Right - centred.Width, calculator.getControlRegion().X, 6);

            // A new range while tracking keeps the region where it is; otherwise it is re-centred.
            calculator.setMovementRange(range, faceAt(0.5, 0.5), true);
            Assert.Equal(screen.Right - centred.Width, calculator.getControlRegion().X, 6);
            calculator.setMovementRange(range, faceAt(0.5, 0.5), false);
            Assert.Equal(centred, calculator.getControlRegion());
        }

        [Fact]
        public void asmMapsIntoTheMenuRectangle()
        {
            Settings.Default.MultipleDisplaySupport = MultipleDisplaySupport.Primary;
            var calculator = new ASMMovementCalculator(screen.Width, screen.Height);
            calculator.setMovementRange(range, faceAt(0.5, 0.5), false);

            calculator.setASMRect(10, 20, 400, 200);
            calculate(calculator, 0.25, 0.5, out double x, out double y);
            Assert.Equal(110, x, 6);
            Assert.Equal(120, y, 6);

            // A menu opened elsewhere starts without smoothing from the last one; a face past the
            // range leaves the pointer on the menu's edge.
            calculator.setASMRect(300, 200, 400, 400);
            calculate(calculator, 2, -1, out x, out y);
            Assert.Equal(700, x, 6);
            Assert.Equal(200, y, 6);
        }
    }
}
