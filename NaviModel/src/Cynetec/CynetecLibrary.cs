using Alvetro.Common.MGeometry;
using CaltaTec;
using SelroNor;

namespace NaviModel.Cynetec
{
    /// <summary>
    /// The viewer of SAS volumes (*.sas, "SAS Volume"): its control form (getFormQ, restored from the window
    /// layout as CynetecControlForm) and the keypad keys of the 3D view: 8/2 move the camera up/down, 5 steps
    /// to the next clipping mode. The 1 m camera step is this program's own.
    /// </summary>
    public class CynetecLibrary : ENMSelectable
    {
        const double cameraStep_cm = 100;
        CynetecControlForm form;

        /// <summary>The control form, made on first use.</summary>
        public EDockForm getFormQ()
        {
            if (form == null || form.IsDisposed)
                form = new CynetecControlForm(this);
            return form;
        }

        public void onCameraUp() => moveCamera(cameraStep_cm);

        public void onCameraDown() => moveCamera(-cameraStep_cm);

        private void moveCamera(double up_cm)
        {
            ECamera cam = GlobalSingleton.glp.Camera;
            var d = new EVector3D(0, 0, cam.PositiveUp ? up_cm : -up_cm);
            cam.SetupCamera(cam.TargetENZ_cm + d, cam.PositionENZ_cm + d);
            GlobalSingleton.glp.updateView();
        }

        /// <summary>Steps the view's clipping: none, horizontal, vertical, camera and back to none.</summary>
        public void onNextClipping()
        {
            var sp = GlobalSingleton.glp.StaticPar;
            sp.ClippingMode = (EStaticParameters.ClippingModes)(((int)sp.ClippingMode + 1) % 4);
            GlobalSingleton.glp.updateView();
        }
    }
}
