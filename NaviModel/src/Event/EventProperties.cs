/*
 * Shows the properties of the selected Event in a categorized, docked PropertyGrid. Setting Ev
 * stores the event in an NMReference and rebuilds the grid. The form subscribes to that event's
 * OnUpdateGrid so later updates refresh the grid, and it drops any earlier subscription first.
 * Each rebuild wraps the object in dynamicGridContent and hides entries the current workspace
 * filter rejects.
 */
using SelroNor;
using NaviModel;
using NaviModel.Event;
using System.Windows.Forms;

namespace NaviModel.Event
{
    public class EventProperties : EDockForm
    {
        private PropertyGrid propertyGrid1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Event associated
        /// </summary>
        public Event Ev
        {
            get
            {
                return _evRef.Target;
            }
            set
            {
                _evRef.Target = value;
                // ChangeEvent gets the value read back through the reference, not the raw value,
                // so the grid shows what the reference returns.
                ChangeEvent(Ev);
            }
        }
        private NMReference<Event> _evRef = new NMReference<Event>();
        private Event _gridEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        public EventProperties()
        {
            this.propertyGrid1 = new PropertyGrid();
            this.propertyGrid1.HelpVisible = false;

            this.propertyGrid1.Name = "Event Properties";
            this.propertyGrid1.ToolbarVisible = false;
            PropertyForm.initColors(this.propertyGrid1);
            
            this.propertyGrid1.Dock = DockStyle.Fill;
            this.propertyGrid1.PropertySort = PropertySort.Categorized;
            this.Controls.Add(this.propertyGrid1);
            
            // InitializeComponent sets the caption to "EventProperties" and the client size;
            // ChangeEvent later replaces the caption with the model name.
            InitializeComponent();
        }

        /// <summary>
        /// called when event selected changes
        /// </summary>
        private void ChangeEvent(ESelectable obj)
        {
            Event rObj = obj as Event;
            // Unsubscribing first keeps an earlier event from refreshing this grid, and avoids a
            // double handler when the same event is set again.
            if (_gridEvent != null)
            {
                _gridEvent.OnUpdateGrid -= Event_OnUpdateGrid;
                _gridEvent = null;
            }
            if (rObj != null)
            {
                this.Text = rObj.EModel.Name + " Properties";
                _gridEvent = rObj;
                rObj.OnUpdateGrid += Event_OnUpdateGrid;
            }
            // This also runs for null or non-Event input; GetProperties then returns empty
            // content, which clears the grid.
            this.propertyGrid1.SelectedObject = GetProperties(obj);
        }
        private void Event_OnUpdateGrid()
        {
            this.propertyGrid1.SelectedObject = GetProperties(_gridEvent);
        }
        private dynamicGridContent GetProperties(ESelectable obj)
        {
            dynamicGridContent grd = new dynamicGridContent();
            if (obj == null) { return grd; }
            propertyGrid1.Name = obj.EModel.Name + " Properties";
            grd.addClass(obj);
            //filter properties
            string Model = obj.EModel.Name;
            foreach (dynamicEntry dn in grd.Lst)
            {
                // The filter key is the model name plus "Category-Name", e.g. category "General"
                // and property "Speed" give "General-Speed".
                dn.isVisible = GlobalSingleton.CurrentWorkspace.PropertyGridFilter(Model, dn.categoryAttr.Category + "-" + dn.Name);
            }
            return grd;
        }
        public static void s_OpenEventproperties()
        {

        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Text = "EventProperties";
        }
        #endregion
    }
}
