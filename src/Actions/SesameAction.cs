/*
 * Abstract base for cursor actions, holding a name, a bit set of flags and a mid-action state that
 * subclasses set and ActionManager reads to decide when a multistep action is done.
 */
using System;

namespace OpenSesameApp.Actions
{
    public abstract class SesameAction
    {
        public const int FLAG_NONE = 0;
        /// <summary>
        /// Each flag is its own bit (1, 2, 4, 8, 16), so flags combine with |.
        /// </summary>
        public const int FLAG_CONTINUOUS = 1 << 0;
        public const int FLAG_MULTISTEP = 1 << 1;
        public const int FLAG_DISABLE_TIMER = 1 << 2;
        public const int FLAG_UPDATABLE = 1 << 3;
        public const int FLAG_DISABLES_POINTER_MOVEMENT = 1 << 4;

        public string Name { get; protected set; }
        public int Flags { get; protected set; }
        public bool IsInMidAction { get; protected set; }

        public SesameAction(string name, int flags)
        {
            Name = name;
            Flags = flags;
            IsInMidAction = false;
        }

        public abstract void startAction(double x, double y);
        public abstract void actionStep(double x, double y);
        public abstract void updateAction(double mouseX, double mouseY, double faceRatioX, double faceRatioY);
        public abstract void clearAction();

        /// <summary>
        /// True if any bit of the mask is set. For example, Flags 3 with hasFlag(2) gives true, and
        /// hasFlag(FLAG_NONE) is always false.
        /// </summary>
        public bool hasFlag(int flag) { return (Flags & flag) != 0; }

    }
}
