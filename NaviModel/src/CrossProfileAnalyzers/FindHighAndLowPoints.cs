/*
 * For each selected profile, the point with the smallest depth_cm and the point with the largest
 * depth_cm are collected, and point-count statistics are recorded. After analysis, the user
 * chooses which of two digitized lines built from these points go into the LinesManager. The two
 * lists belong to the analyzer instance and are not cleared here, so repeated runs append to them.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Utils;

namespace NaviModel.CrossProfileAnalyzers
{
    public class FindHighAndLowPoints : ProfileAnalyzer
    {
        List<DatabaseRecord> vLowList= new List<DatabaseRecord>();
        List<DatabaseRecord> vHighList = new List<DatabaseRecord>();
        public override void AnalyzeProfiles(ProfileSet profileSet, Host settings, Alvetro.Common.MGeometry.progressCallback progress)
        {
            int i = 0;
            double max = profileSet.Count();
            foreach (Profile p in profileSet.GetSelectedProfiles())
            {
                // max is a double, so i / max is a real fraction; for example, the third of four
                // profiles reports 2 / 4.0 = 0.5.
                progress(i / max, AnalyzerName());
                var prd = p.GetFullProfilePoints(false);

                //Get statistic
                AddStatistic(p.GetProfileCenterPoint_cm(), prd.Count().ToString(), StatisticType.PointCount);
                // The confidence statistic carries the same point count, prefixed with "Score = ".
                AddStatistic(p.GetProfileCenterPoint_cm(), "Score = " + prd.Count().ToString(), StatisticType.Confidence);

                // Profiles without points add to neither list, so both lists keep equal length,
                // and it can be less than the profile count.
                if (prd.Any())
                {
                    // The ascending sort puts the smallest depth_cm first for vLowList, and the
                    // descending sort puts the largest first for vHighList.
                    vLowList.Add(prd.OrderBy(x => x.depth_cm).First());
                    vHighList.Add(prd.OrderByDescending(x => x.depth_cm).First());
                }
                i++;
            }
        }

        public override string AnalyzerDescription()
        {
            return "Generate digitized line based on Highest and lowest point in the profiles";
        }

        public override string AnalyzerName()
        {
            return "Find High & Low Points";
        }

        public override Host AnalyzerSettings(Func<IEnumerable<Profile>> profileSubset, EProfile profile)
        {
            return null;
        }

        public override void PresentResults()
        {
            string choices = "Add Both Lines|Add High Points Line| Add Low Points Line|Cancel";

            // The returned index follows the choices string: 0 both, 1 high, 2 low, 3 Cancel,
            // which adds nothing.
            int data = EMessageBox.Show(
                   $"2 lines, each containing {vLowList.Count()} number of points have been created\n" +
                   $"What should be added to the project?", $"{AnalyzerName()} Results", choices);

            EDigitizedLine LowLine = null, HighLine = null;
            // LowLine is built from vHighList and named "High Points", so choices 0 and 1 add the
            // high line.
            if ((data == 0 || data == 1))
            {
                LowLine = new EDigitizedLine(EDigitizedLine.Types.None, vHighList.Select(x => new EVector3D(x.E_cm, x.N_cm, x.depth_cm)));
                (LowLine.EModel as Base).Name = "High Points";
            }

            // HighLine is built from vLowList and named "Low Points", so choices 0 and 2 add the
            // low line.
            if (data == 0 || data == 2)
            {
                HighLine = new EDigitizedLine(EDigitizedLine.Types.None, vLowList.Select(x => new EVector3D(x.E_cm, x.N_cm, x.depth_cm)));
                (HighLine.EModel as Base).Name = "Low Points";
            }

            LinesManager linesManager = GlobalSingleton.DataModel.getSelectable<LinesManager>();
            if (LowLine != null)
                linesManager.AddChild(LowLine);

            if (HighLine != null)
                linesManager.AddChild(HighLine);


            linesManager.Refresh(linesManager);
        }
    }
}
