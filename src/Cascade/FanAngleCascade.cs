/*
 * Sweeps the detection angle like a fan, going out one side and back through 0 to the other. Each
 * findFace call uses the angle worked out by the previous call and then advances it, so the angles
 * depend on how often the method is called. isDone is always false, so the sweep runs until the
 * caller stops it.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;

namespace OpenSesameApp.Cascade
{
    public class FanAngleCascade : CascadePolicy {
        public float currentAngle { get; private set; }
        private int  fanSpan;
        private int  fanSteps;
        private float deltaAngle;
        private bool direction; // or "orientation"
        private float nextAngle;

        public FanAngleCascade(int span, int steps) {
            fanSpan = span;
            fanSteps = steps;
            nextAngle = 0;
            currentAngle = 0;
            direction = true;
            // Spreads the span over steps evenly, for example span 30 and steps 3 give 15 degrees
            // per step. With one step there is no movement.
            deltaAngle = steps == 1 ? 0 : ((float)span / (steps - 1));            
        }

        public override Rectangle findFace(CascadeClassifier cascade, Image<Gray, byte> frame) {
            currentAngle = nextAngle;
            calcNextAngle();
            return findFaceInRotatedFrame(cascade, frame, currentAngle);
        }

        private void calcNextAngle() {
            // For span 30 and steps 3, successive calls use the angles 0, 15, 0, -15, 0, 15 and so
            // on. The direction flips at each edge, and the next angle goes back to 0.
            if ( Math.Abs(currentAngle) == fanSpan / 2f) {
                direction = !direction;
                nextAngle = 0;
            } else {
                nextAngle += (direction ? 1 : -1) * deltaAngle;    
            }
        }

        public override Boolean isDone() {
            return false;
        }

        public override void start() {
            nextAngle = 0;
            currentAngle = 0;
            direction = true;
        }
    }
}
