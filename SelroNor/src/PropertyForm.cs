using System;
using System.Linq;
using System.Windows.Forms;

namespace SelroNor
{
    /// <summary>
    /// The dockable property view of the selected tree node: a PropertyGrid over the node's
    /// dynamicGridContent or, with autoControlEnabled, an AutoControl over the node's ExposeGui when
    /// that shows any row.
    /// </summary>
    public class PropertyForm : EDockForm
    {
        /// <summary>Show a node's AutoControl instead of its grid where it has rows.</summary>
        public static bool autoControlEnabled;

        /// <summary>While set, a selection does not change what the view shows.</summary>
        public static bool Locked;

        /// <summary>Asked per row with (node label, "Category-Name"); false hides the row.</summary>
        public static Func<string, string, bool> FilterFunction;

        /// <summary>The look of property views, set by the user (background for lines, text box colour for values).</summary>
        public static AutoControl.ACSkin skin = new AutoControl.ACSkin("Properties");

        public PropertyGrid _PropGrid;

        /// <summary>Runs on each grid built, before it is shown (adds shared rows, for one).</summary>
        public Action<dynamicGridContent> modify;

        public AutoControl.ACSkin propertyFormSkin => skin;

        private AutoControl autoControl;
        private ESelectable shown;
        private DateTime buildStarted = DateTime.MaxValue;

        public PropertyForm()
        {
            Name = "PropertyForm";
            Text = TabText = "Properties";
            // A static window of the main form: closing hides it, and the main form hands it the document.
            HideOnClose = true;
            _PropGrid = new PropertyGrid { Dock = DockStyle.Fill, PropertySort = PropertySort.Categorized, ToolbarVisible = false };
            initColors(_PropGrid);
            Controls.Add(_PropGrid);
        }

        public PropertyGrid PropGrid => _PropGrid;

        public static string s_GetPersistString() => "PropertyForm";

        protected override string GetPersistString() => s_GetPersistString();

        /// <summary>Gives a grid the colours of the skin.</summary>
        public static void initColors(PropertyGrid pg)
        {
            pg.LineColor = skin.bgColor;
            pg.ViewBackColor = skin.textBoxBackgroundColor;
        }

        /// <summary>True while building a node's view has taken more than two seconds (the node's grid code is looping).</summary>
        public bool IsStuckInLoop() => (DateTime.Now - buildStarted).TotalSeconds > 2;

        public override void OnSelect(ESelectable selectedObject)
        {
            if (Locked)
                return;
            Show(selectedObject);
        }

        public override void OnRefresh(ESelectable selectedObject)
        {
            if (selectedObject == shown && !Locked)
                Show(selectedObject);
        }

        private void Show(ESelectable node)
        {
            buildStarted = DateTime.Now;
            try
            {
                shown = node;
                if (autoControl != null)
                {
                    Controls.Remove(autoControl);
                    autoControl.Dispose();
                    autoControl = null;
                }
                if (node != null && autoControlEnabled)
                {
                    var ac = new AutoControl(node) { Dock = DockStyle.Fill };
                    if (ac.ContentHeight > 0 && ac.rows.Count > 0)
                    {
                        autoControl = ac;
                        Controls.Add(ac);
                        ac.BringToFront();
                        _PropGrid.Visible = false;
                        return;
                    }
                    ac.Dispose();
                }
                _PropGrid.Visible = true;
                _PropGrid.SelectedObject = node == null ? null : Grid(node);
            }
            finally
            {
                buildStarted = DateTime.MaxValue;
            }
        }

        private dynamicGridContent Grid(ESelectable node)
        {
            var dgc = new dynamicGridContent();
            dgc.addClass(node);
            modify?.Invoke(dgc);
            if (FilterFunction != null)
                foreach (dynamicEntry e in dgc.Lst)
                    e.isVisible = FilterFunction(node.GetLabel(), e.categoryAttr.Category + "-" + e.DisplayName);
            return dgc;
        }
    }
}
