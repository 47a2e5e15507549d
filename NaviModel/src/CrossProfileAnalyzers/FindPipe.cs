/*
 * Turns each profile that passes the event restriction into an in-memory point cloud and, if the
 * user confirms, adds every cloud to the data model. The settings come from AnalyzerSettings as an
 * EventRestrictionSettings, and AnalyzeProfiles casts them back with "as". Any other settings
 * object yields null there and the filter call throws a NullReferenceException. The cloud list is
 * kept on the instance across runs.
 */
using SelroNor;
using static SelroNor.AutoForm;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;
using NaviModel.Pointcloud.Memory;
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Model;
using Alvetro.Utils;

namespace NaviModel.CrossProfileAnalyzers
{
    public class FindPipe : ProfileAnalyzer
    {
        List<MemoryPointCloud> pcs = new List<MemoryPointCloud>();
        public override void AnalyzeProfiles(ProfileSet profileSet, Host settings, Alvetro.Common.MGeometry.progressCallback progress)
        {
            //Filter profilesPoints based on filter
            ProfileSet profileSet2 = (settings as EventRestrictionSettings).FilterPointsBasedOnEvents(profileSet);

            // Count on the filtered set enumerates it once more, so the KP test runs twice per
            // profile.
            double max = profileSet2.Count();
            int i = 0;
            foreach (Profile p in profileSet2.GetSelectedProfiles())
            {
                progress(i / max, AnalyzerName());
                // One cloud per kept profile, built from that profile's simple points in
                // centimetres.
                MemoryPointCloud pc = new MemoryPointCloud(p.GetSimpleProfilePoints_cm().ToList(), false, false);
                pcs.Add(pc);
                i++;
            }
        }

        public override string AnalyzerDescription()
        {
            return "By use of black magic";
        }

        public override string AnalyzerName()
        {
            return "Find Pipe";
        }

        public override Host AnalyzerSettings(Func<IEnumerable<Profile>> profileSubset, EProfile profile)
        {
            return new EventRestrictionSettings("Pipe", "Exposed Area", "None Buried Area");
        }

        public override void PresentResults()
        {
            string choices = "Add Point Clouds|Cancel";

            int data = EMessageBox.Show(
                    $"Add point clouds to the project?",
                   $"{pcs.Count()} Point Cloud generated", choices);
            
            // Index 0 is "Add Point Clouds"; the model is refreshed once after all clouds are
            // added.
            if (data == 0)
            {
                foreach (MemoryPointCloud pc in pcs)
                {
                    GlobalSingleton.DataModel.AddChild(pc);
                }
                GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel);
            }
        }
    }
}
