/*
 * A model node that owns a floating bulls-eye display window and feeds it two linked live values.
 * The window is built lazily by the form property, and is built again whenever it has been
 * disposed; each new window is bound to the same two LinkedDouble hosts. All display settings live
 * on the window's painter, so the property grid, serialization and mode switching read and write
 * them through form.painter. OnTimer limits repaints to about one every 40 ms.
 */
using System;
using Alvetro;
using CaltaTec;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using System.Windows.Forms;
using SelroNor;
using WeifenLuo.WinFormsUI.Docking;
using SelroNor.BullsEye;
using ZenbeDex;
namespace NaviModel
{
    public class BullsEyeWindowNode : ENMSelectable
    {
        /// <summary>
        /// In RumlineBearing mode this holds the range; in bubble mode the same object holds X.
        /// bearingVal likewise holds the bearing or Y.
        /// </summary>
        private LinkedDouble rangeVal = new LinkedDouble();
        private LinkedDouble bearingVal = new LinkedDouble();

        /// <summary>
        /// Starts at construction time, so the first timer tick afterwards repaints at once.
        /// </summary>
        DateTime nextRefresh = DateTime.UtcNow;

        public BullsEyeWindowNode()
            : base()
        {
            EModel.Name = "Bullseye";
        }

        #region ENMselectable interface
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public static string s_GetTypeName()
        {
            return "BullsEyeWindow";

        }
        #endregion ENMselectable interface


        ECBullsEyeForm _form;
        /// <summary>
        /// Every use of this property creates the window if it is missing or disposed. A fresh
        /// window gets its own painter, and this getter does not copy painter settings from a
        /// disposed one.
        /// </summary>
        ECBullsEyeForm form
        {
            get
            {
                if (_form == null || _form.IsDisposed)
                {
                    _form = new ECBullsEyeForm(this, EModel.Name);

                    _form.SetRangeLiveDataHost(rangeVal);
                    _form.SetBearingLiveDataHost(bearingVal);
                }
                return _form;
            }
        }

        #region GUI
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Points the grid at the painter, so the following property names bind to painter
            // members rather than to this node.
            dgc.currentClientObject = form.painter;
            dgc.addBool("Show color axes", "ShowColorAxes", "Show the red and green axes");
            dgc.addEnum("Green axis direction", "GreenAxisDirection", "Changing the direction of the axes does NOT change any calculations, just the looks.");
            dgc.addDouble("Rotate Bull eye", "RotateEverything", "", 1, "Rotates everything. Fx use it to compensate for the direction the monitor you watch this on is mounted");
            dgc.addDouble("Maximum value", "MaxValue", "", 1, "Maximum range value that will be shown on the display");
            var modeInput = dgc.addEnum("Mode", "Mode", "Select 'Range/bearing' to use a distance and a direction as input.\nSelect 'Bubble' to use two distances as input: Y (Forward is positive) and X (Starboard is positive).");
            // A mode change forces a refresh so that the grid is rebuilt with the labels for the
            // new mode.
            modeInput.onChanged += () => { Temp.setBool("ForceRefresh", true); Refresh(this); };
            // Both modes reuse the same two LinkedDouble objects and only relabel them. Switching
            // mode keeps the stored values and reads them with the other meaning.
            if (form.painter.Mode == BullsEyePainter.BullsEyeMode.RumlineBearing)
            {
                dgc.addDoubleLiveDataLinkedWithXYUnit("Range", rangeVal);
                dgc.addDoubleLiveDataLinked("Bearing", bearingVal, "deg");
            }
            else
            {
                dgc.addDoubleLiveDataLinkedWithXYUnit("X", rangeVal);
                dgc.addDoubleLiveDataLinkedWithXYUnit("Y", bearingVal);
            }
        }

        /// <summary>
        /// Any edited property repaints the whole window, including its child controls.
        /// </summary>
        public override void OnPropertyChanged(ref int index)
        {
            form.Invalidate(true);
        }

        #endregion GUI
        #region ENMselectable Override
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // Each setting is copied out of the painter, serialized by reference, and written
            // back. On load this applies the stored value or the default: axes shown,
            // RumlineBearing mode, no rotation, maximum 90. Touching form here also creates the
            // window during loading.
            bool b = form.painter.ShowColorAxes;
            ser.SerializeBool(ref b, "ShowColorAxes", true);
            form.painter.ShowColorAxes = b;

            var axisDir = form.painter.GreenAxisDirection;
            ser.SerializeEnum(ref axisDir, "GreenAxisDirection", default(BullsEyePainter.BullsEyeGreenAxisDirection));
            form.painter.GreenAxisDirection = axisDir;

            var mode = form.painter.Mode;
            ser.SerializeEnum(ref mode, "Mode", BullsEyePainter.BullsEyeMode.RumlineBearing);
            form.painter.Mode = mode;

            double rotateEverything = form.painter.RotateEverything;
            ser.SerializeDouble(ref rotateEverything, "RotateEverything", 0);
            form.painter.RotateEverything = rotateEverything;

            int maxValue = form.painter.MaxValue;
            ser.SerializeInt(ref maxValue, "MaxValue", 90);
            form.painter.MaxValue = maxValue;
            ser.LinkedDouble(rangeVal, "rangeVal");
            ser.LinkedDouble(bearingVal, "bearingVal");
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
            base.getPropertyFlags(pf);
        }
        #endregion

        public override bool OnTimer(int ticks)
        {
            // The node repaints only on ticks that arrive after nextRefresh. For example, with
            // ticks every 10 ms only about every fourth tick repaints, which gives roughly 25
            // frames a second.
            if (DateTime.UtcNow > nextRefresh)
            {
                form.Invalidate(true);
                nextRefresh = DateTime.UtcNow.AddMilliseconds(40); // around 25 fps
            }
            return base.OnTimer(ticks);
        }

        public static BullsEyeWindowNode GetBullsEyeWindowNode()
        {
            return new BullsEyeWindowNode();
        }

        /// <summary>
        /// The docking system gets the lazily built window, so this call creates it if needed.
        /// </summary>
        public override EDockForm getForm() { return form; }
    }


}
