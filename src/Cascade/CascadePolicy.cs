/*
 * Defines the contract for face-detection strategies, which pick a rotation angle per frame, and
 * supplies the shared detection step. Subclasses decide the angle in findFace and report through
 * isDone when their run is over, and start resets them for a new run. findFaceInRotatedFrame
 * rotates the gray frame, runs a Haar cascade, keeps the largest hit and maps that rectangle back
 * into the unrotated frame's coordinates. NO_FACE is returned when nothing is detected.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace OpenSesameApp.Cascade
{
    abstract public class CascadePolicy {
        /// <summary>
        /// A sentinel meaning that no detection was made. Callers compare against it, since a real
        /// detection never has a negative position.
        /// </summary>
        public static readonly Rectangle NO_FACE = new Rectangle(-1,-1,1,1);

        public abstract void start();
        public abstract Boolean isDone();
        public abstract Rectangle findFace(CascadeClassifier cascade, Image<Gray, byte> frame);

        /**
         * This method finds the highest coverage area for all detected faces in the rotated frame  
         * A new Rectangle is then calculated relatively to original frame
         **/
        protected Rectangle findFaceInRotatedFrame(CascadeClassifier cascade, Image<Gray, byte> frame, float angle) {            
            // At angle 0 the frame is used as is, which skips the rotation. Otherwise the
            // uncovered corners are filled with black.
            Image<Gray, byte> rotated = angle == 0 ? frame : frame.Rotate(angle, new Gray(0));
            Rectangle largestFace = NO_FACE;
            
            // highest face coverage
            float highestArea = 0;
            // Scale step 1.1 and a minimum of 10 neighbouring hits, with no size limits. A higher
            // neighbour count means fewer but firmer detections.
            Rectangle[] detectionResults = cascade.DetectMultiScale(rotated, 1.1, 10, default(Size), default(Size));
            foreach (Rectangle face in detectionResults) {
                float currentArea = face.Width * face.Height;
                // The comparison is strict, so among equal areas the first detection wins. For
                // example, 40x50 (2000) beats 45x40 (1800).
                if (currentArea > highestArea) {
                    largestFace = face;
                    highestArea = currentArea; 
                }                
            }
            // With no detection the area stays 0 and NO_FACE is returned unchanged, so the
            // sentinel is never rotated.
            if (angle == 0 || highestArea == 0)
                return largestFace;

            /**
             * Calc new index coordinates on not-rotated frame
             **/
            // angle to rad
            double rad = angle * (Math.PI / 180);

            // rotation function
            PointF rotated_pos_angle = new PointF((float)Math.Cos(-rad), (float)Math.Sin(-rad));

            // Integer division runs before the conversion to float, so an odd width such as 641
            // gives a centre x of 320.
            PointF center = new PointF(frame.Cols / 2, frame.Rows / 2);

            // get rotated positions
            PointF topLeft = rot(new PointF(largestFace.X, largestFace.Y), center, rotated_pos_angle);
            PointF topRight = rot(new PointF(largestFace.X + largestFace.Width, largestFace.Y), center, rotated_pos_angle);
            PointF bottomLeft = rot(new PointF(largestFace.X, largestFace.Y + largestFace.Height), center, rotated_pos_angle);
            PointF bottomRight = rot(new PointF(largestFace.X + largestFace.Width, largestFace.Y + largestFace.Height), center, rotated_pos_angle);

            // min max compare, new starting indices
            float left = Math.Min(Math.Min(Math.Min(topLeft.X, topRight.X), bottomLeft.X), bottomRight.X);
            float top = Math.Min(Math.Min(Math.Min(topLeft.Y, topRight.Y), bottomLeft.Y), bottomRight.Y);
            float right = Math.Max(Math.Max(Math.Max(topLeft.X, topRight.X), bottomLeft.X), bottomRight.X);
            float bottom = Math.Max(Math.Max(Math.Max(topLeft.Y, topRight.Y), bottomLeft.Y), bottomRight.Y);

            // The result is the axis-aligned box around the four mapped corners. It is larger than
            // the detection unless the angle is a multiple of 90, and the float-to-int casts
            // truncate its edges.
            return new Rectangle((int)left, (int)top, (int)(right - left), (int)(bottom - top));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private PointF rot(PointF p, PointF c, PointF trig) {
            return new PointF(
               trig.X * (p.X - c.X) - trig.Y * (p.Y - c.Y) + c.X,
               trig.Y * (p.X - c.X) + trig.X * (p.Y - c.Y) + c.Y
            );
        }
    }
}
