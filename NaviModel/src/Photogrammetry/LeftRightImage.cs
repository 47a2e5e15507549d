using NaviModel.Photogrammetry;
using NaviModel.Photogrammetry.UI_Components;
using SelroNor;
using System;

namespace NaviModel.Photogrammetry
{
    /// <summary>
    /// View object that owns the stereo image form and switches the left and right image streams on
    /// and off.
    /// </summary>
    class LeftRightImage : ENMSelectable
    {
        /// <summary>
        /// Form for left and right images
        /// </summary>
        private LeftRightImageForm form;

        private bool toggledOn = false;

        #region Constructor

        public LeftRightImage()
        {
            Initialize();
        }

        public void SetPipeline()
        {
            // EModel.Name may be null, so an empty name is used instead.
            form.Name = EModel.Name ?? "";

            form.SetLeftPipeline();
            form.SetRightPipeline();
        }

        public void Toggle()
        {
            // Flips the stored state, then applies it.
            toggledOn ^= true;
            Toggle(toggledOn);
        }


        public void StopStream()
        {
            form?.StopPipelines();
        }

        public void Initialize()
        {
            // Abort if all present
            if (form != null && !form.IsDisposed) { return; }

            // Initialise a new Form
            form = new LeftRightImageForm(this);

            // Set the name of the frame
            EModel.Name = "Left Right Images";
            // The form name is cleared here and then set from EModel.Name by SetPipeline.
            form.Name = "";

            // Set the forms visiblity
            form.VisibleChanged += Form_VisibleChanged;

            //start the pipeline once, will then be streamed by eipelines.
            SetPipeline();
        }

        private void Toggle(bool on)
        {

            // Display the form
            if (on)
            {
                m_bVisible = true;
            }
            else
            {
                m_bVisible = false;
            }

            // The VSLAM manager is told about the image state on every visibility change as well
            // as on explicit toggles.
            VSLAMManager.ToggleLeftRightImages(on);
            toggledOn = on;
        }

        private void Form_VisibleChanged(object sender, EventArgs e)
        {
            // Hiding the form, including when the user closes it, turns the streams off. Showing
            // it turns them back on.
            if (!form.Visible) { Toggle(false); return; }
            Toggle(true);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            // Forward the event
            base.OnRemoved(mode);

            // Turn off
            Toggle(false);

            if (form != null)
            {
                // Form visibility
                form.VisibleChanged -= Form_VisibleChanged;
            }

            // Close the form
            Dispose();

            // The form is cleared so that a later Initialize builds a new one.
            form = null;
        }

        #endregion

        public override SelroNor.EDockForm getForm()
        {
            return form;
        }

        public override void Dispose()
        {
            // The form may already be null after OnRemoved. The streams are still reported as off.
            form?.Dispose();
            VSLAMManager.ToggleLeftRightImages(false);
        }
    }
}
