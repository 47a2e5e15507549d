/*
 * Is the project-tree node behind an AutoEDockForm. It creates that form on first request and
 * keeps reusing it. It holds the dialog the form shows and forwards each new dialog to the open
 * form. Only the host reference is serialized; the dialog itself is not saved.
 */
using System;
using SelroNor;
using static SelroNor.AutoForm;
using NaviModel.ProjectTree;

namespace NaviModel.AutoEDockForm
{
    public class AutoFormViewNode : ENMSelectable
    {
        public event EventHandler OnClosed;

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // Subscribers receive the removal mode as the sender and null event arguments.
            OnClosed?.Invoke(mode, null);
        }

        readonly NMReference<ENMSelectable> _host = new NMReference<ENMSelectable>();

        public override EDockForm getForm()
        {
            // The form is cached, so each call after the first returns the same window.
            if (_form != null) { return _form; }
            _form = new AutoEDockForm(this);
            return _form;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            base.getPropertyFlags(pf);
            pf.hasVisible = false;
        }

        private Host _dialog;
        private AutoEDockForm _form;

        public void SetDialog(Host dialog)
        {
            _dialog = dialog;
            // If no form exists yet, the dialog is only stored; getForm passes it in when the form
            // is built.
            _form?.DialogUpdated();
        }

        public Host GetDialog()
        {
            return _dialog;
        }

        public void SetHost(ENMSelectable host)
        {
            _host.Target = host;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(_host, "host");
        }
    }
}
