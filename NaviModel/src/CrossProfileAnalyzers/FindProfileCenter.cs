/*
 * Collects each selected profile's centre point and records a confidence statistic with fixed text
 * for it. If the user agrees, it adds the centres as one Pipe-type digitized line. Its settings
 * object is a Test host that shows a label and a graph of fixed sample points. AnalyzeProfiles
 * does not read those settings.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Utils;
using static Alvetro.Utils.GraphPainter;

namespace NaviModel.CrossProfileAnalyzers
{
    internal class FindProfileCenter : ProfileAnalyzer
    {
        public override void AnalyzeProfiles(ProfileSet profileSet, Host settings, Alvetro.Common.MGeometry.progressCallback progress)
        {
            var max = profileSet.Count();
            int i =0;
            foreach (var p in profileSet.GetSelectedProfiles())
            {
                // The cast to double avoids integer division; for example, i = 1 and max = 4
                // report 0.25.
                progress(i / (double)max, AnalyzerName());
                _Points.Add(p.GetProfileCenterPoint_cm());

                // The interpolated value is a constant, so every profile gets the text "Fitting
                // Score: 123".
                AddStatistic(p.GetProfileCenterPoint_cm(), $"Fitting Score: {123}", StatisticType.Confidence);
                i++;
            }
        }

        public override string AnalyzerDescription()
        {
            return "Find profile center position";
        }

        public override string AnalyzerName()
        {
            return "Profile Center Point";
        }

        public override Host AnalyzerSettings(Func<IEnumerable<Profile>> profileSubset, EProfile profile)
        {
            return new Test();
        }

        /// <summary>
        /// Centres accumulate in selection order on the instance and are not cleared here.
        /// </summary>
        List<EVector3D> _Points = new List<EVector3D>();
        public override void PresentResults()
        {
            if (EMessageBox.Show($"Add profile center point to project?", "Add line", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                // The line's vertices are the centres in the order the profiles were analysed.
                var dg = new EDigitizedLine(EDigitizedLine.Types.Pipe,_Points);
                (dg.EModel as Base).Name = "Profile Center Line";

                LinesManager l = GlobalSingleton.DataModel.getSelectable<LinesManager>();
                l.AddChild(dg);
                l.Refresh(l);
            }
        }

        /// <summary>
        /// Settings host that only displays a graph. Its single line rises from (0,0) to (2,2) and
        /// back to (4,0), then rises from (5,0) to (7,20) and back to (9,0).
        /// </summary>
        public class Test : Host
        {
            GraphPainterControl grp;

            public Test()
            {
                grp = new GraphPainterControl();

                GraphLine line = (GraphLine)grp.AddLine();
                line.add(new EVector2D(0,0));
                line.add(new EVector2D(1, 1));
                line.add(new EVector2D(2, 2));
                line.add(new EVector2D(3, 1));
                line.add(new EVector2D(4, 0));

                line.add(new EVector2D(5, 0));
                line.add(new EVector2D(6, 10));
                line.add(new EVector2D(7, 20));
                line.add(new EVector2D(8, 10));
                line.add(new EVector2D(9, 0));



            }
            public void ExposeGui(Handler v)
            {
                v.Label("TEST");
                // The control is passed by ref so the handler can bind or replace it.
                v.Graph("Graph", ref grp);
            }
        }
    }
}
