/*
 * A digitized line that builds a TIN surface along itself from a cross-section profile string.
 * OnTimer watches the points and the profile with a DirtyCheck. After a change it queues
 * wCreateModelAlong as a draw command, which builds the TIN and passes it to end on the main
 * form's thread. The first result is added to the survey manager; later results replace the
 * previous TIN in the same slot and keep its identity. A calculating flag stops calculations from
 * overlapping. Once the generated TIN has been edited, the line takes itself out of its parent.
 */
using SelroNor;
using Alvetro.Common.ESerializer;
using System;
using System.Linq;
using static SelroNor.AutoForm;
using System.Drawing.Design;
using static SelroNor.AutoControl;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using System.Windows.Forms;
using static SelroNor.ESelectable;
using System.Collections.Generic;
using System.Text;

namespace NaviModel
{
    public class ModelAlongLine : EDigitizedLine
    {
        /// <summary>
        /// Set when a calculation starts and cleared in end. While it is set, OnTimer skips change
        /// detection, so edits made in the meantime show up as dirty on a later tick.
        /// </summary>
        private bool calculating = false;

        public static new string s_GetTypeName()
        {
            return "ModelAlongLine";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// Cross section as pairs of numbers in metres; interpretProfileString reads the text.
        /// </summary>
        private string crossProfile = "(-3,1);(-2,0);(2,0);(3,1)";

        /// <summary>
        /// Tracks the points and the profile so that a TIN is rebuilt only after one of them
        /// changes.
        /// </summary>
        private DirtyCheck dc = new DirtyCheck();

        /// <summary>
        /// Values collected by getSettingsFromUser and taken over by the list constructor.
        /// </summary>
        public class TinAlongSettings : Host
        {
            public string name = "Some Name";
            public string profile = "(-3,1);(-2,0);(2,0);(3,1)";

            public void ExposeGui(Handler v)
            {
                v.String("Name", ref this.name);
                v.String("Profile", ref this.profile);
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addString("Cross Profile", "crossProfile", "Coordinate of the cross section through the model. Parathese chars '(' and ')' are ignored in the interpretation.");
        }


        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeString(ref crossProfile, "CrossProfile", crossProfile);

            ser.SerializeReference(tin, "TIN");
        }

        /// <summary>
        /// Link to the TIN built from this line; end swaps its target on every rebuild, and
        /// Serialize stores it as TIN.
        /// </summary>
        readonly NMReference<TinSurvey> tin = new NMReference<TinSurvey>();

        public ModelAlongLine(TinAlongSettings tas, List<EVector3D> v) : base(Types.None, v)
        {
            this.EModel.Name = tas.name;
            this.crossProfile = tas.profile;
        }

        public ModelAlongLine()
        {

        }

        public override void addToProject()
        {
            GlobalSingleton.DataModel.GetDigitizedLineManager(true).AddChild(this);
            Select(this);
        }


        public override void DrawGL(GLParameters Glp)
        {
            base.DrawGL(Glp);
        }

        public override bool OnTimer(int ticks)
        {
            base.OnTimer(ticks);

            if (this.calculating)
                return false;

            dc.begin();

            dc.add(this.m_vPointList_cm);
            dc.add(this.crossProfile);

            if (dc.isDirty())
            {
                // Set before queuing so that later ticks cannot start a second calculation.
                this.calculating = true;

                this.startCalcTin();
            }

            var t = tin.Target;

            if (t != null)
            {
                // After the generated TIN is edited, this line moves itself to the recycle bin.
                if (t.edited)
                {
                    (this.m_Parent as ENMSelectable).RemoveChild(this, ESelectable.RemoveEvents.toRecycleBin);
                }
            }

            return false;
        }

        public void startCalcTin()
        {
            // Queues wCreateModelAlong as a named draw command with the centimetre points as its
            // argument; the result comes back through end.
            GlobalSingleton.glp.m_DrawCmds_Add("CreateTinAlongDigitizedLine", this.wCreateModelAlong, m_vPointList_cm.scale(1.0));
        }

        /// <summary>
        /// Builds the TIN from the point list and the parsed profile, then hands it to end with
        /// BeginInvoke on the main form. A null TIN is passed on too, and end still clears the
        /// calculating flag.
        /// </summary>
        private void wCreateModelAlong(object obj, Alvetro.Common.MGeometry.progressCallback cb)
        {
            List<EVector3D> pointList = obj as List<EVector3D>;

            List<EVector2D> profile = interpretProfileString(this.crossProfile);

            TinSurvey tin = ModelAlongLine.createModel(pointList, profile);

            GlobalSingleton.MF.BeginInvoke((GlobalSingleton.simpleDel)this.end, new object[] { tin });
        }

        private void end(object args)
        {
            var tin = args as TinSurvey;

            var manager = this.GetDataModel().GetSurveyManager(true);

            if (tin != null)
            {
                if (manager != null)
                {
                    var oldTin = this.tin.Target;
                    this.tin.Target = tin;

                    // The first result takes the line's name and is added to the survey manager.
                    if (oldTin == null)
                    {
                        tin.EModel.Name = this.EModel.Name;

                        manager.AddChild(tin);
                        manager.Refresh();
                    }
                    else
                    {
                        // The replacement takes over the old TIN's parent, type, colour, name and
                        // GUID, gets its revision number plus one, and goes into the old TIN's
                        // slot among the manager's children.
                        tin.m_Parent = oldTin.m_Parent;
                        tin.m_currentType = oldTin.m_currentType;
                        tin.defaultColor = oldTin.defaultColor;
                        tin.EModel.Name = oldTin.EModel.Name;
                        tin.SetGUID(oldTin.GUID);
                        tin.SetRevisionNumber = oldTin.RevisionNumber + 1;

                        int index = manager.m_Children.IndexOf(oldTin);

                        if (0 <= index && index < manager.m_Children.Count)
                        {
                            manager.m_Children[index] = tin;
                        }
                        manager.Refresh();
                    }
                }
            }

            GlobalSingleton.updateAllViews();

            // Cleared whatever the outcome, so a later change can start a new calculation.
            this.calculating = false;
        }

        private static TinSurvey createModel(List<EVector3D> v, List<EVector2D> profile)
        {
            // Fewer than two line points, or no profile, yields no TIN.
            if (v == null || v.Count < 2 || profile == null)
                return null;

            double separation_m = 10.0;
            profile = profile.createCrossProfileWithCenter();


            // createParallelLines is called with a separation of 10.0, and only each result's
            // points are kept; borders are then indexed by profile position.
            var borders = Alvetro.Common.MGeometry.Geometry.createParallelLines(v, profile, separation_m, false).Select(o => o.points).ToList();

            if (borders == null)
                return null;

            List<List<EVector3D>> positions = new List<List<EVector3D>>();

            int index, reversedIndex;
            // Walks inward from both ends of the profile, joining each border with its mirror,
            // reversed, into one outline per pair. With 4 profile points the pairs are (0,3) and
            // (1,2), and the loop stops at index 2 and reversedIndex 1. With 5 the pairs are (0,4)
            // and (1,3), and it stops at 2 and 2.
            for (index = 0, reversedIndex = profile.Count - 1; index < reversedIndex; index++, reversedIndex--)
            {

                var path = new List<EVector3D>();

                path.AddRange(borders[index]);
                path.AddRange(borders[reversedIndex].reverse());
                positions.Add(path);
            }


            // Only an odd count meets in the middle; that centre border then replaces the input
            // line passed to CreateTin.
            if (reversedIndex == index)
            {
                v = borders[reversedIndex];
            }

            return TinSurvey.CreateTin(positions, v, "A");
        }

        /// <summary>
        /// Turns every character other than digits, '-' and '.' into a space, parses the numbers
        /// and takes them in pairs, each multiplied by 100. For "(-3,1);(-2,0)" the numbers are -3,
        /// 1, -2 and 0, which give (-300, 100) and (-200, 0). A trailing unpaired number is
        /// dropped, and characters such as '+' or exponent letters are lost.
        /// </summary>
        private static List<EVector2D> interpretProfileString(string coordinates)
        {
            StringBuilder sb = new StringBuilder(512);

            foreach (char c in coordinates)
            {
                if ('0' <= c && c <= '9' || c == '-' || c == '.')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append(' ');
                }
            }


            var parsedNumbers = Geometry.parseLine(sb.ToString());

            List<EVector2D> profile = new List<EVector2D>();

            int index = 0;
            while (index < parsedNumbers.Count - 1)
            {
                double x_cm = parsedNumbers[index++] * 100;
                double y_cm = parsedNumbers[index++] * 100;

                profile.Add(new EVector2D(x_cm, y_cm));
            }

            return profile;
        }

        /// <summary>
        /// Shows the settings dialog and returns null if it is cancelled.
        /// </summary>
        internal static TinAlongSettings getSettingsFromUser()
        {
            var ts = new TinAlongSettings();
            var f = new AutoForm(ts, "TIN Along Line", 300, true);

            if (!f.ShowDialog(GlobalSingleton.MF))
            {
                return null;
            }
            return ts;
        }
    }
}
