using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using NaviModel.CrossProfileAnalyzers;
using NaviModel.Event;
using NaviModel.Profiles;

namespace NaviModel
{
    /// <summary>
    /// The ASCII export columns of the groups "Profile Analyser", "Best/Nearest Pipetracker Record",
    /// "Scan profile" and "Event" (see GetDataTypes). Like the other exporters, each fills the column whose
    /// DataType is the group + cd.sSep + the type, one value per node iBeg, iBeg+ss, ... up to iEnd, and
    /// does nothing for other columns.
    /// </summary>
    public partial class EPipeLine
    {
        /// <summary>The profile analyser statistic stored for the scan profile each node was made from ("" where none).</summary>
        void CrossProfileAnalyzerStatistic(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType)
        {
            var data = GlobalSingleton.DataModel.CrossProfileAnalyzerData;
            foreach (CrossProfileStatistic.CrossProfileDataTypes dataType in data.GetDataTypes())
            {
                if (DataType != "Profile Analyser" + cd.sSep + $"{dataType.CrossProfileAnalyzer}: {dataType.DataType.FriendlyName()}")
                    continue;
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    EVector3D center = m_PipeInformation == null ? null : m_PipeInformation[i].m_ScanProfileCenterPoint;
                    cd.AddData(data.GetData(center, dataType.CrossProfileAnalyzer, dataType.DataType) ?? "");
                }
                return;
            }
        }

        /// <summary>
        /// Per node the accepted pipetracker record (quality 5 or more) of highest quality within
        /// m_dMaxPipetrackerDistance_m horizontally of the node, the nearest one on a tie.
        /// </summary>
        void BestPipetrackerData(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType)
        {
            PipetrackerRecordExport(cd, ss, iEnd, iBeg, DataType, vType, "Best Pipetracker Record", (pc, p) =>
            {
                int best = -1;
                double bestQuality = double.MinValue, bestd = 1e300;
                for (int j = 0; j < pc.Count; j++)
                {
                    double d = p.horizontalDistance(pc.m_vPoints[j]);
                    if (!pc.getAcceptedAt(j) || d > m_dMaxPipetrackerDistance_m * 100)
                        continue;
                    if (pc.m_vQuality[j] > bestQuality || (pc.m_vQuality[j] == bestQuality && d < bestd))
                    {
                        best = j;
                        bestQuality = pc.m_vQuality[j];
                        bestd = d;
                    }
                }
                return best;
            });
        }

        /// <summary>Per node the pipetracker record nearest to it.</summary>
        void NearestPipetrackerData(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType)
        {
            PipetrackerRecordExport(cd, ss, iEnd, iBeg, DataType, vType, "Nearest Pipetracker Record", (pc, p) =>
            {
                if (pc.m_PolyLine.m_TouchTree == null)
                    pc.m_PolyLine.Update();
                return pc.m_PolyLine.m_TouchTree.FindNearestPoint(p);
            });
        }

        /// <summary>
        /// One column of the record that pick chooses for each node (-1: none, written "NA"): a meta data
        /// column, or its easting, northing, depth, KP, time, distance along the runline or signed offset
        /// from the pipe across it.
        /// </summary>
        void PipetrackerRecordExport(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType, string group,
            Func<PipContainer, EVector3D, int> pick)
        {
            var pipMgr = GlobalSingleton.DataModel.GetPipeTrackerManager(false);
            string prefix = group + cd.sSep;
            if (pipMgr == null || !DataType.StartsWith(prefix))
                return;
            string column = DataType.Substring(prefix.Length);
            UnitScheme us = cd.us;
            PipContainer pc = pipMgr.getAllRecords();
            Runline.NMRunline runline = GetKpProvider();
            bool bAscending = IsRovAscending();
            for (int i = iBeg; i <= iEnd; i += ss)
            {
                int j = pc.Count == 0 ? -1 : pick(pc, m_vPoints_cm[i]);
                if (j < 0)
                {
                    cd.AddData("NA");
                    continue;
                }
                EVector3D p = pc.m_vPoints[j];
                if (column == vType[0])
                    cd.AddData(us.GetXYValue(p.x * 0.01));
                else if (column == vType[1])
                    cd.AddData(us.GetXYValue(p.y * 0.01));
                else if (column == vType[2])
                    cd.AddData(us.GetZValue(p.z * 0.01));
                else if (column == vType[5])
                    cd.AddData(pc.m_vKp[j] * us.GetKPUnitScale());
                else if (column == vType[19])
                {
                    DateTime date = pc.m_vTime[j];
                    cd.AddData(date, date.Year.ToString() + date.Month.ToString("D2") + date.Day.ToString("D2") + date.Hour.ToString("D2") + date.Minute.ToString("D2") + date.Second.ToString("D2") + date.Millisecond.ToString("D3")[0].ToString());
                }
                else if (column == vType[15])
                {
                    double d = runline == null ? 1e300 : runline.PositionToDol(new EVector2D(p.x * 0.01, p.y * 0.01));
                    if (d == 1e300)
                        cd.AddData("NA");
                    else
                    {
                        TransformDeltaX(cd, bAscending, ref d);
                        cd.AddData(us.GetXYValue(d));
                    }
                }
                else if (column == vType[4])
                {
                    double val = (m_vPoints_cm[i] - p).dot(getNormalAt(i)) * 0.01;
                    TransformDeltaX(cd, bAscending, ref val);
                    cd.AddData(us.GetXYValue(val));
                }
                else
                    cd.AddData(pc.m_vMeta[j].getAttributes().getValue(column) ?? "");
            }
        }

        /// <summary>
        /// The scan profile nearest in KP to each node: the scan system (the profile set's label), scan
        /// number, centre position, time, heading along the scan track, and the profile points as a count
        /// or as "dx;dz" pairs from the profile centre (across the scan plane, and height).
        /// </summary>
        void ScanProfileExportStuff(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType)
        {
            string[] vType = DataModel.m_vTypes;
            int[] columns = { 117, 118, 0, 1, 2, 19, 20, 12, 119, 120 };
            if (m_ScanProfileSet == null || !columns.Any(k => DataType == "Scan profile" + cd.sSep + vType[k]))
                return;
            UnitScheme us = cd.us;
            CultureInfo ci = CultureInfo.InvariantCulture;
            bool bAscending = IsRovAscending();
            var profiles = m_ScanProfileSet.GetSelectedProfiles().OfType<ScanProfileCacheResult>()
                .Select(x => new { profile = x, kp = GetDataModel().GetKp(x.GetProfileCenterPoint_cm() * 0.01) }).ToList();
            for (int i = iBeg; i <= iEnd; i += ss)
            {
                double kp = m_vKPList[i];
                ScanProfileCacheResult profile = profiles.OrderBy(x => Math.Abs(kp - x.kp)).FirstOrDefault()?.profile;
                if (profile == null)
                {
                    cd.AddData("");
                    continue;
                }
                EVector3D center = profile.GetProfileCenterPoint_cm();
                EVector3D normal = profile.m_ScanPlane.m_N.hat();
                DateTime date = profile.m_ScanTime;
                if (DataType == "Scan profile" + cd.sSep + vType[117])
                    cd.AddData(m_ScanProfileSet.GetLabel());
                else if (DataType == "Scan profile" + cd.sSep + vType[118])
                    cd.AddData(profile.m_iScanNumber);
                else if (DataType == "Scan profile" + cd.sSep + vType[0])
                    cd.AddData(us.GetXYValue(center.x * 0.01));
                else if (DataType == "Scan profile" + cd.sSep + vType[1])
                    cd.AddData(us.GetXYValue(center.y * 0.01));
                else if (DataType == "Scan profile" + cd.sSep + vType[2])
                    cd.AddData(us.GetZValue(center.z * 0.01));
                else if (DataType == "Scan profile" + cd.sSep + vType[19])
                    cd.AddData(date, date.Year.ToString() + date.Month.ToString("D2") + date.Day.ToString("D2") + date.Hour.ToString("D2") + date.Minute.ToString("D2") + date.Second.ToString("D2") + date.Millisecond.ToString("D3")[0].ToString());
                else if (DataType == "Scan profile" + cd.sSep + vType[20])
                    cd.AddData(date, date.Day.ToString("D2") + "." + date.Month.ToString("D2") + "." + date.Year.ToString());
                else if (DataType == "Scan profile" + cd.sSep + vType[12])
                    cd.AddData(new EVector2D(-normal.y, normal.x).heading_deg());
                else if (DataType == "Scan profile" + cd.sSep + vType[119])
                    cd.AddData(profile.GetSimpleProfilePoints_cm().Count());
                else
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var profilePnt in profile.GetSimpleProfilePoints_cm())
                    {
                        double profileX = (profilePnt - center).dot(normal) * 0.01;
                        double profileZ = (profilePnt.z - center.z) * 0.01;
                        TransformDeltaX(cd, bAscending, ref profileX);
                        profileX = us.GetXYValue(cd.DoMathStuff(profileX));
                        profileZ = us.GetZValue(cd.DoMathStuff(profileZ));
                        sb.Append(profileX.ToString("F" + cd.DecimalCount.ToString(), ci));
                        sb.Append(";");
                        sb.Append(profileZ.ToString("F" + cd.DecimalCount.ToString(), ci));
                        sb.Append(";");
                    }
                    cd.AddData(sb.ToString().TrimEnd(';'));
                }
            }
        }

        /// <summary>
        /// Buried/Exposed (B/E) and Trenched/Untrenched (T/U) from the events: a node is B (T) when its KP
        /// lies between a start event and its linked end event whose event type or event collection is
        /// named for burial ("Burial", "Buried", as CreateBurialEvents makes them) or for a trench
        /// ("Trench"). Choosing the events by these names is the program's own rule.
        /// </summary>
        private void EventExportStuff(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType, CultureInfo ci)
        {
            bool burial = DataType == "Event" + cd.sSep + vType[111];
            if (!burial && DataType != "Event" + cd.sSep + vType[112])
                return;
            string[] words = burial ? new[] { "burial", "buried" } : new[] { "trench" };
            var spans = new List<Tuple<double, double>>();
            GlobalSingleton.MF_Invoke(() =>
            {
                foreach (Event.Event ev in GetDataModel().getSelectables<Event.Event>())
                {
                    EventType type = ev.m_Parent as EventType;
                    if (type == null || ev.LinkedType != Event.Event.LinkType.Start || ev.LinkedEvent == null)
                        continue;
                    string name = (type.GetName() + " " + type.getParent<EventCollection>()?.GetName()).ToLowerInvariant();
                    double? kp0 = ev.GetDynamicData(DynamicEventData.DynamicEventTypes.KP) as double?;
                    double? kp1 = ev.LinkedEvent.GetDynamicData(DynamicEventData.DynamicEventTypes.KP) as double?;
                    if (words.Any(w => name.Contains(w)) && kp0 != null && kp1 != null)
                        spans.Add(Tuple.Create(Math.Min(kp0.Value, kp1.Value), Math.Max(kp0.Value, kp1.Value)));
                }
            });
            for (int i = iBeg; i <= iEnd; i += ss)
            {
                bool inside = spans.Any(s => s.Item1 <= m_vKPList[i] && m_vKPList[i] <= s.Item2);
                cd.AddData(burial ? (inside ? "B" : "E") : (inside ? "T" : "U"));
            }
        }
    }
}
