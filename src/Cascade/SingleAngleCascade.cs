/*
 * Runs detection at one fixed angle for a limited number of frames.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using System;
using System.Drawing;

namespace OpenSesameApp.Cascade
{
    public class SingleAngleCascade : CascadePolicy {
        /// <summary>
        /// Can only be read within the class. Until it is set it stays 0, and frames are then
        /// searched without rotation.
        /// </summary>
        public float currentAngle { private get; set; }

        private int frameCap;
        private int currentFrame;

        public SingleAngleCascade(int frameCap) {
            this.frameCap = frameCap;
        }

        public override Rectangle findFace(CascadeClassifier cascade, Image<Gray, byte> frame) {
            currentFrame++;
            return findFaceInRotatedFrame(cascade, frame, currentAngle);
        }

        public override Boolean isDone()
        {
            // Turns true once findFace has run frameCap + 1 times since start. For a cap of 5,
            // that is the 6th call.
            return currentFrame > frameCap;
        }

        public override void start() {
            currentFrame = 0;
        }
    }
}
