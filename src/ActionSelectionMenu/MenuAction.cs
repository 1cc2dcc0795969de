/*
 * Describes one entry of the action selection menu: its label, look, position and angle, and
 * whether it is a back entry, loaded from JSON by Newtonsoft. Visibility is locked once an entry
 * is a placeholder.
 */
using Newtonsoft.Json;
using System.Windows;

namespace OpenSesameApp.ActionSelectionMenu
{
    class MenuAction
    {
        public int ParentGroupId { get; set; }

        public string Name { get; set; }

        public string Color { get; set; }

        public string Drawable { get; set; }

        /// <summary>
        /// Backing field for Visible, so the setter can refuse writes.
        /// </summary>
        private bool _visible;
        public bool Visible {
            get { return _visible; }
            // Writes are dropped while Placeholder is true, so set Visible before Placeholder or
            // the change is lost.
            set { if (!Placeholder) { _visible = value; } }
        }

        public string String { get; set; }

        /// <summary>
        /// Maps the JSON key "back" onto IsBack.
        /// </summary>
        [JsonProperty("back")]
        public bool IsBack { get; set; }

        public Point Position { get; set; }

        public double Angle { get; set; }

        public bool Placeholder { get; set; }

        internal MenuAction()
        {
            // Runs while Placeholder still holds its default false, so this write takes effect.
            Visible = true;
            IsBack = false;
            Position = new Point(0, 0);
            Angle = 0;
            Placeholder = false;
        }
    }
}
