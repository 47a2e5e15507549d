/*
 * Holds one keyboard shortcut for digitizing: the key, an optional modifier key, a description,
 * the action to run and whether it should be drawn. All values are fixed at construction and
 * exposed read-only.
 */
using System;
using System.Windows.Forms;

namespace NaviModel.MissionPlan.GeoFenceManagement
{
    internal class DigitizationShortcut
    {
        private readonly String name;

        public DigitizationShortcut(String name, String description, Action action, Keys shortcut, Keys modifierKey = Keys.None, Boolean shouldDraw = true)
        {
            this.name = name;
            Description = description;
            Action = action;
            Shortcut = shortcut;
            // HasModifier is derived, not passed in: it is true exactly when a modifier other than
            // Keys.None is given, so the default argument gives false.
            HasModifier = !(modifierKey == Keys.None);
            ModifierKey = modifierKey;
            ShouldDraw = shouldDraw;
        }

        public Boolean ShouldDraw { get; }

        public Action Action { get; }

        public String Description { get; }

        public Keys ModifierKey { get; }

        public Keys Shortcut { get; }

        public Boolean HasModifier { get; }
    }
}
