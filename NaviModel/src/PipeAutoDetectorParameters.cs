/*
 * Interactive dialog that gathers the start point, optional end point, heading and node interval
 * for PipeAutoDetector and draws them in the 3D view. The constructor registers the object for
 * drawing and timer ticks, and closing the form unregisters it. onTick repaints all views when the
 * heading or start point changes, so the arrows follow edits. Run builds a detector with the
 * project's pipe diameter and queues it.
 */
using System;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using CaltaTec;

namespace NaviModel
{
    using Alvetro.Common.MGeometry;

    using DirtyCheck = Alvetro.Common.Utils.DirtyCheck;

    public class PipeAutoDetectorParameters : 
        AutoForm.Host
        , DataModel.DrawListener
        , DataModel.TimerTarget
    {
        public EVector3D start_point;
        public EVector3D end_point;

        /// <summary>
        /// Read from project settings on each access, so a diameter change applies to the next Run.
        /// </summary>
        public double pipe_diameter => GlobalSingleton.DataModel.projectSettings.pipeSettings.m_dDiameter_cm;
        public double interval_m = 1;
        public double start_direction = 0;

        private bool StartPositionAtTarget = true;

        private ENMSelectable result_root;
        private AutoForm autoForm;

        public PipeAutoDetectorParameters(ENMSelectable result_root)
        {
            GlobalSingleton.DataModel.addDrawObject(this);
            GlobalSingleton.DataModel.addTimerTarget(this);

            this.result_root = result_root;

            this.autoForm = new AutoForm(this, "Interactive pipe finder", 300, false);
            this.autoForm.FormClosed += (sender, e) =>
            {
                // On close the start point is cleared and the dialog leaves the draw and timer
                // lists, so neither arrow is drawn once the dialog is gone.
                this.start_point = null;
                GlobalSingleton.DataModel.removeDrawObject(this);
                GlobalSingleton.DataModel.removeTimerTarget(this);
            };
        }

        public void onTick()
        {
            // Views are repainted only when DirtyCheck reports that the heading or start point
            // added under this key has changed.
            if (DirtyCheck.begin(this, "gg").add(start_direction).add(start_point).isDirty())
            {
                GlobalSingleton.updateAllViews();
            }
        }

        public void ExposeGui(AutoControl.Handler v)
        {
            // A non-positive interval shows the message beside the field, and Run checks it again
            // before starting.
            v.DoubleWithXYUnit("Interval", ref interval_m, 1, interval_m <= 0 ? "Interval must be > 0" : null);

            v.Check("Start at view center", ref StartPositionAtTarget, true, true, true);

            v.StringButtonsReadOnly("Start", new[] { "SET" }, getStartText, this.onStartButtonClick);
            v.StringButtonsReadOnly("End", new[] { "C", "SET" }, getEndText, this.onEndButtonClick);
            v.Slider("Direction", ref this.start_direction, 0, 360.0);
            
            v.Buttons("", new[] {"Run", "Close"}, this.onActionButtonClick);

            // While this is checked, every ExposeGui pass resets the start to the camera target
            // and the heading to the camera Z angle, and clears the end point, overriding the SET
            // buttons.
            if (StartPositionAtTarget)
            {
                start_point = GlobalSingleton.glp.Camera.TargetENZ_cm;
                start_direction = GlobalSingleton.glp.Camera.ZAngle_deg;
                end_point = null;
            }
        }

        private void onStartButtonClick(int obj)
        {
            start_point = GlobalSingleton.glp.Camera.TargetENZ_cm;
            start_direction = GlobalSingleton.glp.Camera.ZAngle_deg;
        }

        private String getStartText()
        {
            if (start_point == null)
                return "<NONE>";

            // The point is scaled by 0.01 for display.
            return (start_point * 0.01).ToString(2);
        }
        private void onEndButtonClick(int obj)
        {
            // Button 0 is "C", which clears the end so that tracing has no end plane; button 1,
            // "SET", takes the camera target.
            if (obj == 0)
            {
                end_point = null;
            }
            else
            {
                end_point = GlobalSingleton.glp.Camera.TargetENZ_cm;
            }
        }

        private String getEndText()
        {
            if (end_point == null)
                return "<NONE>";

            return (end_point * 0.01).ToString(2);
        }

        private void onActionButtonClick(int i)
        {
            switch (i)
            {
                case 0: // Run
                    // Without a survey, Run does nothing and gives no message.
                    var sur = GlobalSingleton.DataModel.GetSurvey(true);
                    if (sur == null)
                        return;

                    if (this.interval_m <= 0)
                    {
                        EMessageBox.ShowError("Please define an interval greater than 0", "Input Error");
                        return;
                    }

                    // Each Run builds a new detector from the current values; the line goes under
                    // result_root, or under the digitized line manager when result_root is null.
                    var pad = new PipeAutoDetector(this.result_root, this.pipe_diameter, this.interval_m);
                    pad.run_async(sur, start_point, end_point, start_direction);
                    break;

                case 1: // Close
                    // Closing fires FormClosed, which unregisters the draw and timer hooks before
                    // the form is disposed.
                    this.autoForm.Close();
                    this.autoForm.Dispose();
                    break;
            }
        }

        private void draw_direction_arrow(CaltaTec.GLParameters Glp)
        {
            if (start_point == null)
                return;

            var viewCenter = Glp.Camera.TargetENZ_cm;
            // The arrow length is LogicSize_cm(150, start_point), a size taken from the camera
            // rather than a fixed distance.
            double arrow_length_cm = Glp.Camera.LogicSize_cm(150, start_point);

            var end = new EVector3D(start_direction) * arrow_length_cm + start_point;
            Glp.DrawArrow(start_point, end);
        }

        private void draw_end_arrow(CaltaTec.GLParameters Glp)
        {
            if (end_point == null)
                return;

            var viewCenter = Glp.Camera.TargetENZ_cm;
            double arrow_length_cm = Glp.Camera.LogicSize_cm(150, end_point);
            var down = new EVector3D(0, 0, arrow_length_cm);

            // The end marker is a vertical arrow that rises from below and ends at the end point.
            Glp.DrawArrow(end_point - down, end_point);
        }

        public void DrawGL(CaltaTec.GLParameters Glp)
        {
            this.draw_direction_arrow(Glp);
            this.draw_end_arrow(Glp);
        }

        public void Show(Form parent, Boolean okCancelButtons)
        {
            // Does nothing once no form exists; otherwise shows the form with the given parent.
            if (this.autoForm == null)
                return;
            this.autoForm.Show(parent, okCancelButtons);
        }
    }
}
