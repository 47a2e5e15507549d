/*
 * Manual edits on a pipeline, each covering a KP range and holding an action string; subclasses
 * apply that string to the pipe's per-point information over the matching index range. The file
 * also holds an area tool that applies histogram plane cleaning to the active survey.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using System.Globalization;
using System.Windows.Forms;

namespace NaviModel
{
    internal class UserEdits : ENMSelectable
    {
        public UserEdits()
        {
        }
        public override string GetLabel()
        {
            return "Manual Edits";
        }
    }

    /// <summary>
    /// Base edit holding a KP range and an action string; `execute` does nothing until a subclass
    /// overrides it.
    /// </summary>
    internal class UserEdit : ENMSelectable
    {
        public double kpmin;
        public double kpmax;
        public string action;

        public virtual void execute(EPipeLine pipe)
        {
        }

        /// <summary>
        /// Under a pipe, the label shows the KP values at the index range that the stored bounds
        /// map to, rather than the raw bounds; without a pipe it shows the stored values.
        /// </summary>
        public override string GetLabel()
        {
            var pipe = getParent<EPipeLine>();
            var kp1 = kpmin;
            var kp2 = kpmax;
            if (pipe != null)
            {
                int i0, i1;
                pipe.CalculateIndexRange(kpmin, kpmax, out i0, out i1);
                kp1 = pipe.getKpAt(i0);
                kp2 = pipe.getKpAt(i1);                
            }
            return "" + kp1.ToString("F3", CultureInfo.InvariantCulture) + " - " + kp2.ToString("F3", CultureInfo.InvariantCulture) + " " + action;
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(ref kpmin, "kpmin", 0);
            ser.SerializeDouble(ref kpmax, "kpmax", 0);
            ser.SerializeString(ref action, "action", "");
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Move to Start");
            items.Add("Move to End");
        }
        /// <summary>
        /// The base handles its own items first and returns the index moved past them. Each test
        /// decrements after comparing: with 1 left, the first test fails and leaves 0, the second
        /// matches and goes to `kpmax`, and −1 is returned.
        /// </summary>
        public override int OnContextMenuCommand(int nIndex)
        {
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
                GetDataModel().OnGoToKp(kpmin);
            if (nIndex-- == 0)
                GetDataModel().OnGoToKp(kpmax);

            return nIndex;

        }
    }

    class ApplyStatusEdit : UserEdit
    {
        public ApplyStatusEdit()
        {
        }
        public ApplyStatusEdit(double kpmin, double kpmax, string status)
        {
            this.kpmin = kpmin;
            this.kpmax = kpmax;
            this.action = status;
        }

        /// <summary>
        /// The index range is inclusive at both ends. Each point is marked as user-set and gets
        /// this edit's action as its quality.
        /// </summary>
        public override void execute(EPipeLine pipe)
        {
            int i0, i1;
            pipe.CalculateIndexRange(kpmin, kpmax, out i0, out i1);
            for (int i = i0; i <= i1; i++)
            {
                pipe.m_PipeInformation[i].m_bUserQuality = true;
                pipe.m_PipeInformation[i].m_sQuality = this.action;
            }
        }
    }

    class ApplyBurialEdit : UserEdit
    {
        public ApplyBurialEdit()
        {
        }
        public ApplyBurialEdit(double kpmin, double kpmax, string burial)
        {
            this.kpmin = kpmin;
            this.kpmax = kpmax;
            this.action = burial;
        }

        /// <summary>
        /// Over the inclusive index range, each point gets burial source "User" and this edit's
        /// action as its burial status.
        /// </summary>
        public override void execute(EPipeLine pipe)
        {
            int i0, i1;
            pipe.CalculateIndexRange(kpmin, kpmax, out i0, out i1);
            for (int i = i0; i <= i1; i++)
            {
                pipe.m_PipeInformation[i].m_sBurialSource = "User";
                pipe.m_PipeInformation[i].m_sBurialStatus = this.action;
            }
        }
    }


    class HistogramCleaningTool : AreaTool
    {
        public HistogramCleaningTool() : base()
        {
        }

        /// <summary>
        /// Exits without effect if the feature check fails, there is no survey or no area;
        /// otherwise cleans the plane under the name "PlaneCleaning".
        /// </summary>
        protected override void execute(System.Collections.Generic.List<Alvetro.Common.MGeometry.EVector3D> area_cm)
        {
            if (DataModel.CheckProgramFeature(true, DataModel.programFeatures.CleaningHistogram) == false)
                return;

            BaseSurvey bs = GetDataModel().GetSurvey();
            if (bs == null)
                return;
            if (area_cm == null)
                return;
            bs.CleanPlane(area_cm, "PlaneCleaning");
        }

        /// <summary>
        /// Return applies the cleaning when a database survey exists, and reports the key as
        /// handled even when there is none.
        /// </summary>
        public override bool OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                DBSurvey db = GetDataModel().getDbSurvey();
                if (db != null)
                    db.ApplyPlaneCleaning("Histogram plane cleaning");
                return true;
            }
            return base.OnKeyDown(e);
        }
        /// <summary>
        /// After the base close, tells the survey to cancel plane cleaning, if a survey exists.
        /// </summary>
        public override void CloseTool()
        {
            base.CloseTool();
            BaseSurvey bs = GetDataModel().GetSurvey();
            if (bs == null)
                return;
            bs.CleanPlaneCanceled();
        }
        public override string ToString()
        {
            return "Plane Cleaning";
        }
    }
}
