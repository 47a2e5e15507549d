/*
 * Represents one docked view as a hidden selectable node that remembers an owner selectable, an
 * integer settings key and a dock state. The first call to getForm asks the owner for that key's
 * settings and wraps them in an AutoControlWindow, which is then cached. ViewDefinition uses match
 * to find a node by owner and key.
 */
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel
{
    public class AFViewNode : ENMSelectable
    {
        /// <summary>
        /// Cached window from getForm; it stays null until the owner can supply settings.
        /// </summary>
        private AutoControlWindow form;

        NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();
        private int settings;
        private WeifenLuo.WinFormsUI.Docking.DockState showhint;

        public int settingstype { get { return settings; } }

        public AFViewNode()
        {
        }

        public AFViewNode(string name, ENMSelectable owner, int settings, WeifenLuo.WinFormsUI.Docking.DockState showhint)
        {
            Name = name;

            this.owner.Target = owner;
            this.settings = settings;
            this.showhint = showhint;
        }

        /// <summary>
        /// True only when both the owner and the key are equal, so one owner can have separate
        /// views for different keys.
        /// </summary>
        public bool match(ENMSelectable o, int type)
        {
            return owner.Target == o && type == settings;
        }

        public override EDockForm getForm()
        {
            if (form == null)
            {
                var autoc = owner.Target?.GetSettings(settings);
                // Returns null without caching when the owner is missing or has no settings for
                // the key, so a later call tries again.
                if (autoc == null) return null;
                form = new AutoControlWindow(this, autoc, "");
                form.ShowHint = showhint;
            }
            return form;
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            if (dgc != null)
            {
                dgc.addReference("Owner", owner, "", null);
            }
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Passes 0 as the default for the key.
            ser.SerializeInt(ref settings, "Settings", 0);
            ser.SerializeReference(owner, "Owner");
        }

        protected override void getPropertyFlags(ENMSelectable.PropertyFlags pf)
        {
            // Removes the visible property, which matches the node being hidden from the tree.
            pf.hasVisible = false;
        }

        /// <summary>
        /// Hides it in the object tree, is used for AutoFormWindows/docked views
        /// </summary>
        /// <returns></returns>
        public override bool IsVisibleInTree()
        {
            return false;
        }
    }
}
