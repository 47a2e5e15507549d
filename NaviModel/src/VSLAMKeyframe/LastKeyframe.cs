/*
 * Wraps a dockable LastKeyframeForm as a selectable model item and ties it to a serial number that
 * names the form and picks its pipeline. Two flags tell visibility changes made by the user on the
 * form apart from those requested through ChangeVisibility. Once the user has toggled the form,
 * code requests no longer change m_bVisible. The serial number is serialized and reapplied on
 * load, and removal disposes the form.
 */
using System;
using Alvetro.Common.ESerializer;
using SelroNor;
using EGstreamer;
using EGstreamer.Pipelines;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel.VSLAMKeyframe
{
    class LastKeyframe : ENMSelectable
    {
        public bool IsDisposed { get; private set; }
        public string serialNumber;

        LastKeyframeForm form;

        /// <summary>
        /// Set when a VisibleChanged event arrives without a pending ChangeVisibility call, and
        /// never cleared, so user control wins from then on.
        /// </summary>
        bool changedByUser;
        bool changedFromCode;

        public LastKeyframe()
        {
            Initialize();
            form.VisibleChanged += Form_VisibleChanged;
        }

        public void SetSerialNumber(string serialNumber)
        {
            this.serialNumber = serialNumber;
            form.Name = $"Last tracked Keyframe for {this.serialNumber}";
            form.SetPipeline(serialNumber);
        }

        public void ChangeVisibility(bool visibility)
        {
            // The flag is set even when the request is ignored, so the next VisibleChanged event
            // is counted as code-driven and then clears it.
            changedFromCode = true;
            if (!changedByUser)
                m_bVisible = visibility;
        }

        void Initialize()
        {
            EModel.Name = "Last Tracked Keyframe";
            form = new LastKeyframeForm(this);
            form.Name = "";
        }

        void StartStream()
        {
            form.windowPipeline?.Start();
        }

        void StopStream()
        {
            form.windowPipeline?.Stop();
        }

        void PauseStream()
        {
            form.windowPipeline?.Pause();
        }

        void RestartStream()
        {
        }

        void Form_VisibleChanged(object sender, EventArgs e)
        {
            if (!changedFromCode)
            {
                changedByUser = true;
            }

            changedFromCode = false;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref serialNumber, $"serialNumber");

            // Saving leaves the form untouched; loading must push the restored serial into the
            // form's name and pipeline.
            if (ser.IsLoading())
                SetSerialNumber(serialNumber);
        }

        public override EDockForm getForm()
        {
            return form;
        }

        public override void Dispose()
        {
            form.VisibleChanged -= Form_VisibleChanged;
            form?.Dispose();
            IsDisposed = true;
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            Dispose();
        }

    }
}
