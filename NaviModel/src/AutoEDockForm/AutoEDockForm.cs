/*
 * Hosts an automatically generated dialog inside a dockable window that belongs to an
 * AutoFormViewNode. The constructor builds the layout and opens the window floating. The
 * AutoControl is created only once the owner has a dialog. When the owner later gets a dialog,
 * DialogUpdated creates the control or passes the new dialog to it. The preferred floating size
 * follows the control's laid-out height.
 */
using System.Drawing;
using System.Windows.Forms;
using SelroNor;
using static SelroNor.AutoForm;
using NaviModel.ProjectTree;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.AutoEDockForm
{
    public class AutoEDockForm : EDockForm
    {
        private AutoFormViewNode _owner;
        private AutoControl autoControl;

        public AutoEDockForm(AutoFormViewNode owner)
        {
            _owner = owner;

            InitializeComponent();
            // The owner and layout must be set before docking, because the floating size is read
            // from the control built in InitializeComponent.
            MainForm.setDocking(this, DockState.Float);
        }

        private void InitializeComponent()
        {
            SuspendLayout();

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(300, 260);
            AddAutoControl();
            Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular,
                GraphicsUnit.Point, 0);
            Name = "Properties";
            ResumeLayout(false);
        }

        private void AddAutoControl()
        {
            // With no dialog yet, autoControl stays null until DialogUpdated adds it.
            if (_owner.GetDialog() != null)
            {
                autoControl = new AutoControl(_owner.GetDialog(), null, null, 300);
                autoControl.Dock = DockStyle.Fill;

                Controls.Add(autoControl);
            }
        }
        public override void GetPreferredFloatingSize(out float width, out float height)
        {
            height = 300;

            if (autoControl != null)
            {
                // Height is the handler's y extent plus its hidden space plus a 35-pixel margin.
                // For example, y 200 and hiddenSpace 20 give 255. Without a control the height
                // stays 300.
                height = autoControl.handler.y + autoControl.handler.hiddenSpace + 35; //30 + 5
            }

            width = 300;
        }

        public override ESelectable getOwner()
        {
            return _owner;
        }

        protected override string GetPersistString()
        {
            return MainForm.getReferencedPersistString("ViewForm", getOwner());
        }

        public void DialogUpdated()
        {
            // A dialog set after construction arrives here first, so the control is created
            // lazily; it then gets the owner's current dialog.
            if (autoControl == null)
            {
                SuspendLayout();
                AddAutoControl();
                ResumeLayout(true);
            }

            if (autoControl != null)
            {
                Host dialog = _owner?.GetDialog();
                if (dialog != null)
                {
                    autoControl.setHost(dialog);
                }
            }
        }
    }
}
