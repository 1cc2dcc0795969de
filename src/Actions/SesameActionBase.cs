using System;
using System.Linq;

namespace OpenSesameApp.Actions
{
    /// <summary>
    /// This class is like SesameAction, but defaults out all the methods so only need to implement 
    /// the ones that you need to for your action.
    /// 
    /// Other actions can extend from this class.
    /// </summary>
    public abstract class SesameActionBase : SesameAction
    {
        public SesameActionBase(String name, int flags) : base(name, flags)
        {
        }

        /// <summary>
        /// Every override here does nothing, so a subclass overrides only the calls its action
        /// reacts to, and the rest are ignored.
        /// </summary>
        public override void startAction(double x, double y)
        {

        }

        public override void actionStep(double x, double y)
        {

        }

        public override void updateAction(double mouseX, double mouseY, double faceRatioX, double faceRatioY)
        {

        }

        public override void clearAction()
        {

        }
    }
}
