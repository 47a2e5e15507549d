/*
 * Turns the ROV track data recorded along a pipeline into the values of one export column.
 * RovExportStuff builds "Rov" + cd.sSep + an entry of vType, compares it with DataType and runs
 * the branch that matches. Each branch walks the indices iBeg to iEnd in steps of ss and usually
 * calls cd.AddData once per index, which keeps the column in line with the other columns. Inputs
 * are GetTrackRecord(i), the design points m_vPoints_cm, the normals from getNormalAt, the survey
 * surface and the pipetracker manager. Stored centimetre values are scaled by 0.01 and then passed
 * through the UnitScheme, and offsets across the line also pass through TransformDeltaX. Some
 * branches share fields of the pipeline: the raw point cache file and its per-index flags, the
 * running minimum and maximum raw point counts, and the KP ranges whose profiles had too few
 * points.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Globalization;
using System.Resources;
using System.Data;
using System.Windows.Forms;
using System.Linq;



using Alvetro.Common.MGeometry;
using Alvetro.Utils;

using NaviModel.CrossProfileAnalyzers;
using static NaviModel.CrossProfileAnalyzers.Profile;
using NaviModel.Profiles;
using System.Drawing.Drawing2D;
using NaviModel.Runline;
using Alvetro.MGeodesy;


namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        /// <summary>
        /// Fills cd with one value per sampled index for the column chosen by DataType. ss is the
        /// stride and must be positive, or the loops never end. An index with no track record still
        /// gets a placeholder (0, "", "NA", "N/A" or the sentinel -2147483648.0), so the rows stay
        /// aligned. One exception is the outer flag line branch when a flag line is missing.
        /// bAscending is handed to TransformDeltaX and to the side label branches.
        /// </summary>
        private void RovExportStuff(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType, bool bAscending, CultureInfo ci)
        {
            // Every branch that outputs a length or depth converts it through this scheme, with
            // GetXYValue for horizontal values and GetZValue for vertical ones.
            UnitScheme us = cd.us;
            if (DataType == "Rov" + cd.sSep + vType[0])
            {
                // A missing record or a NaN coordinate is written as 0 and not skipped, so the
                // count of rows per index does not change.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.x * 0.01;
                    if (double.IsNaN(val))
                        val = 0;
                    cd.AddData(us.GetXYValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[1])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.y * 0.01;
                    if (double.IsNaN(val))
                        val = 0;
                    cd.AddData(us.GetXYValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[2] || DataType == "Rov" + cd.sSep + vType[67])
            {
                // Two column types share this loop. The vType[67] column is the same z value with
                // its sign flipped.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.z * 0.01;
                    if (DataType == "Rov" + cd.sSep + vType[67])
                        val *= -1;
                    if (double.IsNaN(val))
                        val = 0;
                    cd.AddData(us.GetZValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[26])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.m_roll;
                    if (double.IsNaN(val))
                        val = 0;
                    // Roll goes out as stored: it gets no 0.01 scaling and no unit conversion.
                    cd.AddData(val);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[27])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.m_pitch;
                    if (double.IsNaN(val))
                        val = 0;
                    cd.AddData(val);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[36])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.m_heading;
                    if (double.IsNaN(val))
                        val = 0;
                    cd.AddData(val);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[51])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec != null)
                        val = rec.m_tide;
                    if (double.IsNaN(val))
                        val = 0;
                    // Tide is passed to GetZValue as stored, without the 0.01 scaling that is
                    // applied to x, y and z.
                    cd.AddData(us.GetZValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[15])
            {
                // If no KP provider is available, every index that has a record outputs "NA".
                NMRunline kpLine = GetKpProvider();
                EVector2D xy = new EVector2D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec == null)
                        cd.AddData(0);
                    else
                    {
                        if (kpLine == null)
                            cd.AddData("NA");
                        else
                        {

                            // The reusable 2D vector is filled in metres, because the record is in
                            // centimetres and the runline lookup takes metres.
                            xy.x = rec.x * 0.01;
                            xy.y = rec.y * 0.01;
                            double kp = kpLine.PositionToDol(xy);
                            // The code takes 1e+300 from PositionToDol to mean that no KP could be
                            // found for this position, and writes "NA" in that case.
                            if (kp == 1e+300)
                            {
                                cd.AddData("NA");
                            }
                            else
                            {
                                // The KP passes through TransformDeltaX before unit conversion, as
                                // the horizontal offsets do in other branches.
                                TransformDeltaX(cd, bAscending, ref kp);
                                cd.AddData(us.GetXYValue(kp));
                            }

                        }
                    }
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[68])
            {
                // A null survey leaves d at the sentinel -2147483648.0, and the sentinel is then
                // written out.
                BaseSurvey srvy = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    TrackRecord rec = GetTrackRecord(i);
                    if (rec == null)
                        cd.AddData(-2147483648.0);
                    else
                    {
                        double d = -2147483648.0;
                        if (srvy != null)
                            d = srvy.GetDTMZ(rec.x, rec.y);
                        // Only real surface heights are scaled by 0.01. The sentinel goes to
                        // GetZValue unscaled, so it can still be recognised.
                        cd.AddData(us.GetZValue(d == -2147483648.0 ? d : d * 0.01));
                    }
                }
            }

            else if (DataType == "Rov" + cd.sSep + vType[4] || DataType == "Rov" + cd.sSep + vType[78])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Both column types give the signed offset of the design point from the ROV,
                    // measured along the pipeline normal at i, in centimetres.
                    EVector3D v = GetTrackRecord(i);
                    double val = 0;
                    if (v != null)
                    {
                        val = (m_vPoints_cm[i] - v).dot(this.getNormalAt(i));
                        // For the vType[78] column, a point whose pipe quality is "NA" is written
                        // as 0 instead of its measured offset.
                        if (DataType == $"Rov{cd.sSep}{vType[78]}")
                        {
                            if (m_PipeInformation[i].m_sQuality == "NA")
                            {
                                val = 0;
                            }
                        }
                    }

                    // TransformDeltaX runs even when there is no record. 0.01 is applied
                    // afterwards: an offset of 250 cm comes out as 2.5 before unit conversion.
                    TransformDeltaX(cd, bAscending, ref val);
                    cd.AddData(us.GetXYValue(val * 0.01));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[28])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    int v;
                    // A constant direction flag for every row: "0" when ascending and "1" when
                    // descending.
                    if (bAscending)
                        v = 0;
                    else
                        v = 1;
                    cd.AddData(v.ToString());

                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[29])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    EVector3D v = GetTrackRecord(i);
                    double val = 0;
                    if (v != null)
                    {
                        // Surface height near the ROV position. If the survey returns the
                        // sentinel, the sentinel is passed through. Otherwise (surface z minus ROV
                        // z) / 100 is used: a surface at -4800 with the ROV at -5000 gives 2.0.
                        double z = GetSurvey().GetBestZ(v.x, v.y, "Average", 100000);
                        if (z == -2147483648.0)
                            val = -2147483648.0;
                        else
                            val = (z - v.z) / 100;

                    }
                    cd.AddData(us.GetZValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[34])
            {
                // Adds the maximum pipetracker distance, named here by string, as an adjustable
                // export property. The loop below reads that field.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Max pip distance", this, "m_dMaxPipetrackerDistance_m", "Maximum distance to pipetracker", 1));
                NaviModel.ProjectTree.PipetrackerManager pipMgr = GlobalSingleton.DataModel.GetPipeTrackerManager(false);
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    // Points with quality "NA", and exports made without a pipetracker manager,
                    // give 0.
                    if (pipMgr != null && m_PipeInformation[i].m_sQuality != "NA")
                    {
                        EVector3D rov = GetTrackRecord(i);
                        val = 0;
                        if (rov != null)
                        {
                            EVector3D pip = pipMgr.FindNearestPoint(rov);
                            if (pip != null)
                            {
                                // Signed offset of the nearest pipetracker point from the ROV,
                                // measured along the normal, in centimetres.
                                val = (pip - rov).dot(getNormalAt(i));
                                // The limit is held in metres and compared in centimetres. A limit
                                // of 2 gives 200, so a pipetracker point more than 200 cm away
                                // horizontally is written as 0.
                                if (rov.horizontalDistance(pip) > m_dMaxPipetrackerDistance_m * 100)
                                    val = 0;
                            }
                        }
                        // Scaling happens inside the quality check. A skipped point is already 0,
                        // and scaling does not change it.
                        val *= 0.01;
                    }
                    TransformDeltaX(cd, bAscending, ref val);
                    cd.AddData(us.GetXYValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[35])
            {
                // Uses the same distance property and the same quality and distance rules as the
                // branch above, but gives a vertical difference.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Max pip distance", this, "m_dMaxPipetrackerDistance_m", "Maximum distance to pipetracker", 1));

                NaviModel.ProjectTree.PipetrackerManager pipMgr = GlobalSingleton.DataModel.GetPipeTrackerManager(false);
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double val = 0;
                    if (pipMgr != null)
                    {
                        if (m_PipeInformation[i].m_sQuality != "NA")
                        {
                            EVector3D rov = GetTrackRecord(i);
                            if (rov != null)
                            {
                                EVector3D pip = pipMgr.FindNearestPoint(rov);
                                if (pip != null)
                                {
                                    double rz = rov.Z;
                                    // This is (ROV z - pipetracker z) / 100. An ROV at -3000 with
                                    // the pipetracker point at -3150 gives 1.5.
                                    val = -(pip.z - rz) / 100;
                                    if (rov.horizontalDistance(pip) > m_dMaxPipetrackerDistance_m * 100)
                                        val = 0;
                                }
                            }
                        }

                    }
                    cd.AddData(us.GetZValue(val));
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[30] || DataType == "Rov" + cd.sSep + vType[9] || DataType == $"Rov{cd.sSep}{vType[79]}" || DataType == $"Rov{cd.sSep}{vType[16]}")
            {
                // Four column types share this code, which samples the survey surface across the
                // pipe. They differ in sign, in profile direction, and in whether they output
                // point pairs or a count of valid points.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));


                EVector3D rov = new EVector3D();
                BaseSurvey srvy = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    string val = "0.00";
                    rov = GetTrackRecord(i);
                    if (rov != null)
                    {
                        EVector3D normal = getNormalAt(i);
                        // For the vType[79] column, the profile normal is turned 180 degrees while
                        // the ROV is ascending, so the sampled offsets run the other way.
                        if (DataType == $"Rov{cd.sSep}{vType[79]}" && IsRovAscending())
                        {
                            // So profile runs starboard to port
                            normal = normal.rotate(180, new EVector3D(0, 0, 1));
                        }
                        string s = "";
                        int iCountProf = 0;
                        List<EVector3D> pts = new List<EVector3D>(m_nNumberOfPoints);
                        List<double> ds = new List<double>(m_nNumberOfPoints);
                        EVector3D v = rov;

                        for (int j = 0; j < m_nNumberOfPoints; j++)
                        {
                            // The offsets are spaced evenly from -width/2 to +width/2. With a
                            // width of 1000 cm and 5 points, d is -500, -250, 0, 250 and 500.
                            double d = (-0.5) * m_nProfileWidth_cm + (double)m_nProfileWidth_cm * j / (m_nNumberOfPoints - 1);
                            EVector3D pt = v + normal * d;
                            pts.Add(pt);
                            ds.Add(d);
                        }

                        // The surface heights are fetched in one batch call. Below, a z equal to
                        // -2147483648.0 is treated as a point without surface data and is left
                        // out.
                        srvy.GetDTMZ(pts);


                        for (int j = 0; j < m_nNumberOfPoints; j++)
                        {
                            if (pts[j].z != -2147483648.0)
                            {
                                // The vType[16] column counts only the points that have surface
                                // data and builds no coordinate string.
                                if (DataType == "Rov" + cd.sSep + vType[16])
                                {
                                    iCountProf++;
                                    continue;
                                }

                                if (v == null)
                                    break;
                                double x = ds[j] * 0.01;
                                // Height is relative to the ROV, in metres. The vType[30] column
                                // negates it, so that column gives depth below the ROV.
                                double z = (pts[j].z - v.z) * 0.01;
                                if (DataType == "Rov" + cd.sSep + vType[30])
                                    z *= -1;
                                TransformDeltaX(cd, bAscending, ref x);
                                // DoMathStuff runs before unit conversion on both x and z. Each is
                                // then formatted with cd.DecimalCount decimals in the export
                                // culture.
                                x = us.GetXYValue(cd.DoMathStuff(x));
                                z = us.GetZValue(cd.DoMathStuff(z));
                                string sX = x.ToString("F" + cd.DecimalCount.ToString(), ci);
                                string sZ = z.ToString("F" + cd.DecimalCount.ToString(), ci);
                                s = s + sX + ";";
                                s = s + sZ + ";";
                            }
                        }
                        if (DataType == "Rov" + cd.sSep + vType[16])
                            cd.AddData(iCountProf);
                        else
                        {
                            string s2 = "";
                            // The trailing ";" is removed. If no point had surface data, the value
                            // is an empty string.
                            if (s.Length > 0)
                                s2 = s.Substring(0, s.Length - 1);
                            val = s2;
                            cd.AddData(val);
                        }
                    }
                    else
                    {
                        // Rows without a record: the two string columns get an empty string, and
                        // the other two get 0.
                        if (DataType == "Rov" + cd.sSep + vType[30] ||
                            DataType == "Rov" + cd.sSep + vType[9])
                            cd.AddData("");
                        else
                            cd.AddData(0);
                    }
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[37] || DataType == "Rov" + cd.sSep + vType[38] || DataType == "Rov" + cd.sSep + vType[48])
            {
                // Three column types share this code, built from raw survey points in a thin strip
                // across the pipe. Strips already read are cached in a temporary file, one line
                // per profile, so a later export over the same range can read them back.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Raw point profile thickness", this, "RawProfileThickness_m", "Raw point profile thickness", 1));

                BaseSurvey srvy = GetSurvey();

                EVector3D rov = new EVector3D();
                EVector2D normal = new EVector2D();
                EVector3D normal3 = new EVector3D();
                FileStream rawPointsFile = null;
                StreamReader rawPointsReader = null;
                StreamWriter rawPointsWriter = null;


                List<EVector3D> vRawPoints = new List<EVector3D>();
                List<double> vAbreast = new List<double>();



                // The flags are indexed by design point and sized to all of m_vPoints_cm, so any i
                // in the range can be used.
                if (this.m_vRawPointFound == null)
                {
                    this.m_vRawPointFound = new bool[this.m_vPoints_cm.Count];
                    for (int i = iBeg; i <= iEnd; i += ss)
                        this.m_vRawPointFound[i] = false;
                }

                // A range that mixes cached and uncached profiles is built again as a whole, so the
                // cache file always holds the lines of one export in order.
                bool anyFound = false, anyNew = false;
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    if (GetTrackRecord(i) == null)
                        continue;
                    if (this.m_vRawPointFound[i]) anyFound = true; else anyNew = true;
                }
                if (anyFound && anyNew)
                    Array.Clear(this.m_vRawPointFound, 0, this.m_vRawPointFound.Length);

                // Replay reads the file one line per index that has a record, in loop order. It
                // therefore depends on the range and step matching the call that wrote the file.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    rov = GetTrackRecord(i);
                    if (rov != null)
                    {
                        normal3 = getNormalAt(i);
                        // (-n.y, n.x) is the normal turned 90 degrees, that is, the direction
                        // along the pipe. For n = (1, 0) it gives (0, 1). The heading of this
                        // vector orients the sampling rectangle.
                        normal.x = -normal3.y;
                        normal.y = normal3.x;

                        if (!this.m_vRawPointFound[i])
                        {
                            // The first uncached profile of a call starts a new file named with
                            // the tick count and clears all flags. Every profile written in this
                            // call therefore belongs to the new file.
                            if (this.m_RawPointsFile == null || rawPointsFile == null)
                            {
                                this.m_RawPointsFile = $"{DataModel.getTempFolder()}\\RawPoints{System.Environment.TickCount}.txt";
                                rawPointsFile = new FileStream(this.m_RawPointsFile, FileMode.Create, FileAccess.Write);
                                rawPointsWriter = new StreamWriter(rawPointsFile);
                                Array.Clear(this.m_vRawPointFound, 0, this.m_vRawPointFound.Length);
                            }
                            // The rectangle is centred on the ROV. It is m_nProfileWidth_cm long
                            // across the pipe and m_dRawProfileThickness_cm thick, and is rotated
                            // by the negative heading of the along-pipe vector.
                            ERect r = new ERect(new EVector2D(rov.x, rov.y), m_nProfileWidth_cm, m_dRawProfileThickness_cm, -normal.heading_deg());
                            vRawPoints.Clear();
                            srvy.GetRawPoints(r, vRawPoints);


                            // Unit vector along the rectangle's lower edge. Projecting each raw
                            // point onto it gives that point's position across the profile, and
                            // sorting by those positions orders the points from one side to the
                            // other.
                            EVector3D v = new EVector3D(r.LowerRight.x - r.LowerLeft.x, r.LowerRight.y - r.LowerLeft.y, 0);
                            v.normalize(1);


                            vAbreast.Clear();
                            foreach (EVector3D p in vRawPoints)
                            {
                                vAbreast.Add(p.dot(v));
                            }

                            Geometry.SortPoints(vRawPoints, vAbreast);
                            List<EVector3D> subSet = new List<EVector3D>();
                            // Thinning happens only when there are more points than wanted. The
                            // spacing is width divided by the point count, for example 1000 / 10 =
                            // 100 cm.
                            if (vRawPoints.Count > this.NumberOfPoints)
                            {
                                double interval = this.m_nProfileWidth_cm / (double)this.m_nNumberOfPoints;
                                EVector3D prevAddedPoint = vRawPoints[0];
                                int skips = 0;

                                for (int j = 0; j < vRawPoints.Count; j++)
                                {
                                    // A point is kept once its distance from the first point is
                                    // more than interval × (kept count) + 1. The point kept is the
                                    // one about halfway back through the points skipped since the
                                    // last one kept: with skips = 4 at j = 5, index 3 is kept.
                                    if (vRawPoints[j].Distance(prevAddedPoint) > interval * subSet.Count + 1)
                                    {
                                        EVector3D middlePoint = vRawPoints[j - (skips / 2)];
                                        subSet.Add(middlePoint);
                                        skips = 0;
                                    }
                                    else
                                        skips++;
                                }
                                vRawPoints.Clear();
                                vRawPoints = subSet;
                            }

                            // The minimum and maximum are fields, so they accumulate across calls
                            // until they are logged and reset.
                            m_nMinRawPoints = Math.Min(m_nMinRawPoints, vRawPoints.Count);
                            m_nMaxRawPoints = Math.Max(m_nMaxRawPoints, vRawPoints.Count);

                            StringBuilder strB = new StringBuilder(vRawPoints.Count * 25);
                            foreach (EVector3D p in vRawPoints)
                            {
                                // Coordinates are written in invariant culture and in raw
                                // centimetres, each followed by ";". RawPointStringToList later
                                // turns the line back into points.
                                strB.Append(p.x.ToString(CultureInfo.InvariantCulture)); strB.Append(";");
                                strB.Append(p.y.ToString(CultureInfo.InvariantCulture)); strB.Append(";");
                                strB.Append(p.z.ToString(CultureInfo.InvariantCulture)); strB.Append(";");
                            }

                            rawPointsWriter.WriteLine(strB);
                            this.m_vRawPointFound[i] = true;
                        }
                        else
                        {
                            if (rawPointsFile == null)
                            {
                                // The first cached profile in a call opens the existing file for
                                // reading. The file stays open until the end of the branch.
                                rawPointsFile = new FileStream(this.m_RawPointsFile, FileMode.Open, FileAccess.Read);
                                rawPointsReader = new StreamReader(rawPointsFile);
                            }

                            string line = rawPointsReader.ReadLine();
                            vRawPoints = RawPointStringToList(line);

                            // On replay, the min/max summary is logged and reset only when i is
                            // the last design point.
                            if (i == this.m_vRawPointFound.Length - 1)
                            {
                                GlobalSingleton.LogMessage("Cross profile count:" + "\n\tLeast profile point:\t" + this.m_nMinRawPoints.ToString() + "\n\tMost profile point: " + this.m_nMaxRawPoints.ToString());
                                m_nMinRawPoints = Int32.MaxValue;
                                m_nMaxRawPoints = Int32.MinValue;
                            }
                        }


                        if (DataType == $"Rov{cd.sSep}{vType[37]}" || DataType == $"Rov{cd.sSep}{vType[48]}")
                        {
                            StringBuilder st = new StringBuilder(vRawPoints.Count * 12);

                            double x = 0;
                            double z = 0;
                            for (int j = 0; j < vRawPoints.Count; j++)
                            {

                                // x is the raw point's offset along the normal, in metres. z is
                                // (ROV z - point z) in metres, so points below the ROV are
                                // positive. The vType[48] column flips that sign back.
                                x = (vRawPoints[j] - rov).dot(normal3) * 0.01;
                                z = -((vRawPoints[j].z - rov.z) * 0.01);

                                if (DataType == $"Rov{cd.sSep}{vType[48]}")
                                    z *= -1;
                                TransformDeltaX(cd, bAscending, ref x);
                                x = us.GetXYValue(cd.DoMathStuff(x));
                                z = us.GetZValue(cd.DoMathStuff(z));
                                st.Append(x.ToString("F" + cd.DecimalCount.ToString(), ci));
                                st.Append(";");
                                st.Append(z.ToString("F" + cd.DecimalCount.ToString(), ci));
                                // No separator follows the last pair. An empty profile gives an
                                // empty string.
                                if (j != vRawPoints.Count - 1)
                                    st.Append(";");
                            }
                            cd.AddData(st.ToString());
                        }
                        else
                            cd.AddData(vRawPoints.Count);
                    }
                    else
                        cd.AddData("");
                }

                // All three streams are closed here, whether this call wrote the cache, read it,
                // or did both.
                if (rawPointsWriter != null)
                    rawPointsWriter.Close();
                if (rawPointsReader != null)
                    rawPointsReader.Close();
                if (rawPointsFile != null)
                    rawPointsFile.Close();

            }
            else if (DataType == $"Rov{cd.sSep}{vType[119]}")
            {
                // Point count of the selected scan profile whose centre KP is closest to
                // m_vKPList[i]. The null check reads the record at i.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    TrackRecord rov = GetTrackRecord(i);
                    bool hasWritten = false;
                    if (rov != null)
                    {
                        // Distance is measured in KP. Each selected profile's centre point is
                        // converted to a KP in metres and compared with this design point's KP.
                        double kp = m_vKPList[i];
                        // Selected profiles are ordered by absolute KP difference, and the first
                        // is taken. The result is null if nothing is selected or if the nearest
                        // profile is not a ScanProfileCacheResult, and 0 is written in that case.
                        var profile = m_ScanProfileSet.GetSelectedProfiles().OrderBy(x => Math.Abs(kp - (GetDataModel().GetKp(x.GetProfileCenterPoint_cm() * 0.01)))).FirstOrDefault() as ScanProfileCacheResult;
                        if (profile != null)
                        {
                            hasWritten = true;
                            cd.AddData(profile.GetSimpleProfilePoints_cm().Count());
                        }
                    }

                    if (!hasWritten) cd.AddData(0);
                }
            }
            else if (DataType == $"Rov{cd.sSep}{vType[120]}")
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    TrackRecord rov = GetTrackRecord(i);
                    bool hasWritten = false;
                    if (rov != null)
                    {
                        double kp = m_vKPList[i];
                        // Uses the same nearest-profile lookup as the count column above, but
                        // outputs the profile points themselves.
                        var profile = m_ScanProfileSet.GetSelectedProfiles().OrderBy(x => Math.Abs((kp - GetDataModel().GetKp(x.GetProfileCenterPoint_cm() * 0.01)))).FirstOrDefault() as ScanProfileCacheResult;
                        if (profile != null)
                        {
                            var profileNormal = profile.m_ScanPlane.m_N.hat();
                            EVector3D rovecord = GetTrackRecord(i);

                            StringBuilder sb = new StringBuilder();

                            foreach (var profilePnt in profile.GetSimpleProfilePoints_cm())
                            {
                                // The horizontal offset of each profile point is its projection
                                // onto the unit normal of the scan plane, relative to the ROV.
                                // Height is relative to ROV z and is not negated. Both are scaled
                                // by 0.01.
                                double profileX = (profilePnt - rovecord).dot(profileNormal) * .01;
                                double profileZ = (profilePnt.z - rovecord.z) * 0.01;
                                TransformDeltaX(cd, bAscending, ref profileX);
                                profileX = us.GetXYValue(cd.DoMathStuff(profileX));
                                profileZ = us.GetZValue(cd.DoMathStuff(profileZ));
                                sb.Append(profileX.ToString("F" + cd.DecimalCount.ToString(), ci));
                                sb.Append(";");
                                sb.Append(profileZ.ToString("F" + cd.DecimalCount.ToString(), ci));
                                sb.Append(";");
                            }

                            hasWritten = true;
                            // TrimEnd removes the separator after the last pair. A profile with no
                            // points gives an empty string.
                            cd.AddData(sb.ToString().TrimEnd(';'));
                        }
                    }

                    if (!hasWritten) cd.AddData(String.Empty);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[39])
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    EVector3D rov = GetTrackRecord(i);
                    string s = "";
                    if (rov != null)
                    {
                        EVector2D v1 = new EVector2D(rov.x, rov.y);
                        EVector2D v2 = new EVector2D(m_vPoints_cm[i].X, m_vPoints_cm[i].y);
                        // Heading of the vector from the design point to the ROV, put into four
                        // 90-degree sectors. 44.9 gives "N", 45 gives "E", 200 gives "S" and 315
                        // gives "N".
                        double head = (v1 - v2).heading_deg();

                        if (head >= 315 || head < 45)
                            s = "N";
                        else if (head >= 45 && head < 135)
                            s = "E";
                        else if (head >= 135 && head < 225)
                            s = "S";
                        else if (head >= 225 && head < 315)
                            s = "W";
                    }
                    // A row without a record gets an empty string.
                    cd.AddData(s);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[40])
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Raw point profile thickness", this, "RawProfileThickness_m", "Raw point profile thickness", 1));

                List<EVector3D> vRawPoints = new List<EVector3D>();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    TrackRecord rRov = GetTrackRecord(i);

                    string s = "";
                    if (rRov != null)
                    {
                        // This branch takes its profile direction from the ROV's own heading and
                        // not from the pipeline normal. The strip is centred on the ROV.
                        EVector3D rov1 = rRov;
                        double head = rRov.m_heading;


                        vRawPoints.Clear();
                        EVector3D x = new EVector3D(0, 1, 0);
                        EVector3D normal = new EVector3D(0, 0, 1);

                        // The unit y axis is turned about the vertical axis by the heading and
                        // then by 90 more degrees. The result is the direction used to measure
                        // offsets across the strip.
                        normal = x.rotate(head, normal).rotate(90, normal);


                        x = normal;
                        // The rectangle uses -head directly. Together with the sort below, this
                        // orders the points across the heading.
                        ERect r = new ERect(new EVector2D(rov1.x, rov1.y), m_nProfileWidth_cm, m_dRawProfileThickness_cm, -head);
                        GetSurvey().GetRawPoints(r, vRawPoints);


                        List<double> vAbreast = new List<double>();



                        EVector3D v = new EVector3D(r.LowerRight.x - r.LowerLeft.x, r.LowerRight.y - r.LowerLeft.y, 0);
                        v.normalize(1);


                        foreach (EVector3D p in vRawPoints)
                        {
                            vAbreast.Add(p.dot(v));
                        }

                        Geometry.SortPoints(vRawPoints, vAbreast);

                        s = "";
                        {
                            for (int j = 0; j < vRawPoints.Count; j++)
                            {
                                double xx = (vRawPoints[j] - rov1).dot(x) * 0.01;
                                // Unlike the other profile branches, z is the raw point's own
                                // height scaled by 0.01, not its height relative to the ROV.
                                double z = (vRawPoints[j].z) * 0.01;

                                TransformDeltaX(cd, bAscending, ref xx);
                                xx = us.GetXYValue(cd.DoMathStuff(xx));
                                z = us.GetZValue(cd.DoMathStuff(z));
                                s = s + xx.ToString("F" + cd.DecimalCount.ToString(), ci) + ";";
                                s = s + z.ToString("F" + cd.DecimalCount.ToString(), ci) + ";";
                            }
                            string s2 = "";
                            // The trailing ";" is removed, so an empty strip or a missing record
                            // gives an empty string.
                            if (s.Length > 0)
                                s2 = s.Substring(0, s.Length - 1);
                            s = s2;
                        }
                    }


                    cd.AddData(s);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[41] || DataType == "Rov" + cd.sSep + vType[63])
            {
                // Projected coordinates in metres are converted to longitude and latitude in
                // degrees. l.y is latitude and l.x is longitude.
                SimpleGeodesy geo = GetDataModel().GetGeodesy();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    string s = "0.00";
                    EVector3D rov = GetTrackRecord(i);
                    if (rov != null)
                    {
                        EVector2D v = new EVector2D(rov.x, rov.y) * 0.01;
                        EVector2D l = geo.EN2LonLat_deg(v);
                        if (DataType == $"Rov{cd.sSep}{vType[63]}")
                        {
                            int d, m, sec, s1;
                            // For the vType[63] column, latitude is written as DDMMSS.ss plus a
                            // hemisphere letter. d = 5, m = 3, sec = 7, s1 = 45 give "050307.04N",
                            // because s1 / 10 is an integer division.
                            Geometry.getDegreesMinutesSeconds(l.y, out d, out m, out sec, out s1);
                            string deg = string.Format(ci, "{0:00}", Math.Abs(d));
                            string min = string.Format(ci, "{0:00}", m);
                            string sec2 = string.Format(ci, "{0:00}", sec);
                            string s12 = string.Format(ci, "{0:00}", s1 / 10);
                            s = deg + min + sec2 + "." + s12 + (l.y < 0 ? "S" : "N");

                        }
                        else
                            s = l.y.ToString();
                    }
                    cd.AddData(s);
                }
            }

            else if (DataType == "Rov" + cd.sSep + vType[42] || DataType == $"Rov{cd.sSep}{vType[64]}")
            {
                SimpleGeodesy geo = GetDataModel().GetGeodesy();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    string s = "0.00";
                    EVector3D rov = GetTrackRecord(i);
                    if (rov != null)
                    {
                        EVector2D v = new EVector2D(rov.x, rov.y) * 0.01;
                        EVector2D l = geo.EN2LonLat_deg(v);
                        if (DataType == $"Rov{cd.sSep}{vType[64]}")
                        {
                            int d, m, sec, s1;
                            Geometry.getDegreesMinutesSeconds(l.x, out d, out m, out sec, out s1);
                            // Longitude degrees are padded to three digits, where latitude uses
                            // two. The hemisphere letter is W when the value is negative and E
                            // otherwise.
                            string deg = string.Format(ci, "{0:000}", Math.Abs(d));
                            string min = string.Format(ci, "{0:00}", m);
                            string sec2 = string.Format(ci, "{0:00}", sec);
                            string s12 = string.Format(ci, "{0:00}", s1 / 10);
                            s = deg + min + sec2 + "." + s12 + (l.x < 0 ? "W" : "E");

                        }
                        else
                            s = l.x.ToString();
                    }
                    cd.AddData(s);
                }
            }
            else if (DataType == "Rov" + cd.sSep + vType[18] || DataType == "Rov" + cd.sSep + vType[44])
            {
                // Reference depth is the mean z of the two outer flag lines at index i. If either
                // line is missing, the method ends without adding anything for this column.
                EFlagLine outerLeft = this.exportParameters.outerLeft;
                EFlagLine outerRight = this.exportParameters.outerRight;
                if (outerLeft != null && outerRight != null)
                {
                    for (int i = iBeg; i <= iEnd; i += ss)
                    {
                        EVector3D rov = GetTrackRecord(i);
                        if (rov != null)
                        {
                            double od = (outerLeft.m_vPointList_cm[i].Z + outerRight.m_vPointList_cm[i].Z) / 2;
                            // (ROV z - mean flag z) / 100. An ROV at -5000 with a mean of -4800
                            // gives -2.0, and the vType[44] column gives 2.0.
                            double val = (rov.z - od) / 100;

                            if (DataType == $"Rov{cd.sSep}{vType[44]}")
                                val *= -1;
                            cd.AddData(us.GetZValue(val));
                        }
                        else
                        {
                            cd.AddData(0);
                        }
                    }
                    // Returns right after a complete loop. This column never reaches any later
                    // code in the method.
                    return;
                }
            }
            else if (DataType == $"Rov{cd.sSep}{vType[77]}")
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Inner flag lines are used when both exist. Otherwise the reference stays 0,
                    // and the value becomes -rov.z scaled.
                    double od = 0;
                    EFlagLine innerLeft = this.exportParameters.innerLeft;
                    EFlagLine innerRight = this.exportParameters.innerRight;
                    if (innerLeft != null)
                    {
                        if (innerRight != null)
                        {
                            od = (innerLeft.m_vPointList_cm[i].z + innerRight.m_vPointList_cm[i].z) * 0.5;
                        }
                    }
                    EVector3D rov = GetTrackRecord(i);
                    if (rov != null)
                    {
                        // Negated difference: the ROV 150 cm below the reference gives 1.5 after
                        // scaling.
                        double val = rov.z - od;
                        val *= -1;
                        cd.AddData(us.GetZValue(val * 0.01));
                    }
                    else
                    {
                        cd.AddData(0);
                    }
                }
            }

            else if (DataType == "Rov" + cd.sSep + vType[56])//rov position SandP
            {
                EVector3D normal = null;
                EVector3D rov = new EVector3D();
                EVector3D profile = new EVector3D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    string sSandP = " ";
                    // The normal is filled through ref. If no normal is available, the row stays a
                    // single space.
                    GetDataModel().GetKpAndNormal(this.m_vPoints_cm[i] * .01, ref normal);
                    TrackRecord curRov = GetTrackRecord(i);
                    if (curRov != null && normal != null)
                    {
                        profile.@set(this.m_vPoints_cm[i].x, this.m_vPoints_cm[i].y, 0);
                        rov.@set(curRov.x, curRov.y, 0);
                        // Only the horizontal positions count, because both vectors have z set to
                        // 0. After TransformDeltaX, a negative offset gives "L", and zero or a
                        // positive offset gives "R".
                        double val = ((rov - profile).dot(normal));
                        TransformDeltaX(cd, bAscending, ref val);
                        if (val < 0)
                            sSandP = "L";
                        else
                            sSandP = "R";
                    }
                    cd.AddData(sSandP);
                }

            }
            else if (DataType == "Rov" + cd.sSep + vType[58])
            {
                // Each row holds the count of thinned raw points, then x;z pairs relative to the
                // ROV. Profiles with fewer points than the "Remove below" setting are gathered
                // into KP ranges.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Maximum number of points", this, "m_nNumberOfPoints", "Maximum number of points", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Raw point profile thickness", this, "RawProfileThickness_m", "Raw point profile thickness", 1));
                // This property points at the project export settings, not at the pipeline. The
                // same value is read below as minPointCount.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Remove below", GetDataModel().projectSettings.exportSettings, "m_nRemoveProfileIfLessXPoints", "", "Remove profile if point number is below"));

                EVector2D normal = new EVector2D();
                EVector3D normal3 = new EVector3D();
                List<EVector3D> vRawPoints = new List<EVector3D>();

                List<double> vAbreast = new List<double>();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    if (i == iBeg)
                    {
                        // The list of ranges is cleared only at the first index. A range still
                        // open from an earlier call keeps going in m_ToFewPointRange.
                        this.m_vToFewPointRanges.Clear();
                    }
                    EVector3D rov = GetTrackRecord(i);
                    StringBuilder strB = null;
                    if (rov != null)
                    {
                        normal3 = getNormalAt(i);
                        normal.x = -normal3.y;
                        normal.y = normal3.x;

                        // Here the rectangle is centred on the design point, not on the ROV, but
                        // the offsets below are still measured from the ROV.
                        ERect r = new ERect(new EVector2D(this.m_vPoints_cm[i].x, this.m_vPoints_cm[i].y), m_nProfileWidth_cm, m_dRawProfileThickness_cm, -normal.heading_deg());
                        vRawPoints.Clear();
                        GetSurvey().GetRawPoints(r, vRawPoints);


                        EVector3D v = new EVector3D(r.LowerRight.x - r.LowerLeft.x, r.LowerRight.y - r.LowerLeft.y, 0);
                        v.normalize(1);


                        vAbreast.Clear();
                        foreach (EVector3D p in vRawPoints)
                        {
                            vAbreast.Add(p.dot(v));
                        }

                        Geometry.SortPoints(vRawPoints, vAbreast);
                        {

                            List<EVector3D> subSet = new List<EVector3D>();
                            // Thinning uses the same rule as in the cached raw point branch.
                            if (vRawPoints.Count > this.m_nNumberOfPoints)
                            {
                                double interval = this.m_nProfileWidth_cm / (double)this.m_nNumberOfPoints;
                                EVector3D prevAddedPoint = vRawPoints[0];
                                int skips = 0;

                                for (int j = 0; j < vRawPoints.Count; j++)
                                {
                                    if (vRawPoints[j].Distance(prevAddedPoint) > interval * subSet.Count + 1)
                                    {
                                        EVector3D middlePoint = vRawPoints[j - (skips / 2)];
                                        subSet.Add(middlePoint);
                                        skips = 0;
                                    }
                                    else
                                        skips++;
                                }
                                vRawPoints.Clear();
                                vRawPoints = subSet;
                            }

                            m_nMinRawPoints = Math.Min(m_nMinRawPoints, vRawPoints.Count);
                            m_nMaxRawPoints = Math.Max(m_nMaxRawPoints, vRawPoints.Count);

                            strB = new StringBuilder(vRawPoints.Count * 25);

                            // The first field is the number of points after thinning, so a reader
                            // knows how many pairs follow.
                            strB.Append(vRawPoints.Count.ToString() + ";");
                            {
                                int minPointCount = GetDataModel().projectSettings.exportSettings.m_nRemoveProfileIfLessXPoints;
                                // Consecutive profiles below the limit stretch a single range. Its
                                // kp0 is set at the first such profile, and kp1 moves to each
                                // later one.
                                if (vRawPoints.Count < minPointCount)
                                {
                                    //This profile is under the spesific limit.
                                    if (this.m_ToFewPointRange.kp0 == -2147483648.0)
                                    {
                                        //set this point as first KP for this range.
                                        this.m_ToFewPointRange.kp0 = this.m_vKPList[i];
                                        // A range that has only just started covers a single KP.
                                        // kp0 equal to the sentinel -2147483648.0 means no range
                                        // is open.
                                        this.m_ToFewPointRange.kp1 = this.m_vKPList[i];
                                    }
                                    else
                                    {
                                        //Append to existing range.
                                        this.m_ToFewPointRange.kp1 = this.m_vKPList[i];
                                    }
                                }
                                else if (this.m_ToFewPointRange.kp0 != -2147483648.0)
                                {
                                    //make sure that kp0 is smala and that kp1 is larger.
                                    if (this.m_ToFewPointRange.kp0 > this.m_ToFewPointRange.kp1)
                                    {
                                        // KPs can decrease along the loop, so the ends are swapped
                                        // to keep kp0 <= kp1 before the range is stored.
                                        double tempKp = this.m_ToFewPointRange.kp0;
                                        this.m_ToFewPointRange.kp0 = this.m_ToFewPointRange.kp1;
                                        this.m_ToFewPointRange.kp1 = tempKp;
                                    }

                                    //This profile is above the spesific limit, that means that we was removing points until this profile.
                                    //Save this range for logging and start a new one.
                                    this.m_vToFewPointRanges.Add(this.m_ToFewPointRange);
                                    // A fresh range starts here. A range still open when the loop
                                    // ends is not added in this call.
                                    this.m_ToFewPointRange = new EPipeLine.kpRange();
                                }

                                for (int j = 0; j < vRawPoints.Count; j++)
                                {
                                    EVector3D curr = vRawPoints[j];
                                    // x is the offset along the normal, and z is (ROV z - point
                                    // z). Both are in metres before TransformDeltaX, DoMathStuff
                                    // and unit conversion.
                                    double x = (curr - rov).dot(normal3) * 0.01;
                                    double z = -((curr.z - rov.z) * 0.01);
                                    TransformDeltaX(cd, bAscending, ref x);
                                    x = us.GetXYValue(cd.DoMathStuff(x));
                                    z = us.GetZValue(cd.DoMathStuff(z));
                                    strB.Append(x.ToString("F" + cd.DecimalCount.ToString(), ci));
                                    strB.Append(";");
                                    strB.Append(z.ToString("F" + cd.DecimalCount.ToString(), ci));
                                    if (j != vRawPoints.Count - 1)
                                        strB.Append(";");
                                }
                            }
                        }

                    }
                    // A row without a record outputs "N/A". Profiles below the point limit are
                    // still written out in full.
                    cd.AddData(strB == null ? "N/A" : strB.ToString());
                }
                // The summary is logged and the counters reset only when the range covers more
                // than two indices, so single-point calls keep accumulating.
                if (Math.Abs(iBeg - iEnd) > 1)
                {
                    GlobalSingleton.LogMessage("Cross profile count:" + "\n\tLeast profile point:\t" + this.m_nMinRawPoints.ToString() + "\n\tMost profile point:\t" + this.m_nMaxRawPoints.ToString());
                    m_nMinRawPoints = Int32.MaxValue;
                    m_nMaxRawPoints = Int32.MinValue;
                }
            }


            else if (DataType == "Rov" + cd.sSep + vType[82] || DataType == "Rov" + cd.sSep + vType[83] ||
                DataType == "Rov" + cd.sSep + vType[84] || DataType == "Rov" + cd.sSep + vType[85] ||
                DataType == "Rov" + cd.sSep + vType[86] || DataType == "Rov" + cd.sSep + vType[87])
            {
                // Exactly one of the six comparisons matches, so each index gets one label.
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Ascending rows output the label named in the comment on each line.
                    if (bAscending)
                    {
                        if (DataType == "Rov" + cd.sSep + vType[82])//PS
                            cd.AddData("PS");
                        if (DataType == "Rov" + cd.sSep + vType[83])//PT
                            cd.AddData("PT");

                        if (DataType == "Rov" + cd.sSep + vType[84])//SS
                            cd.AddData("SS");
                        if (DataType == "Rov" + cd.sSep + vType[85])//ST
                            cd.AddData("ST");

                        if (DataType == "Rov" + cd.sSep + vType[86])//PA
                            cd.AddData("PA");
                        if (DataType == "Rov" + cd.sSep + vType[87])//SA
                            cd.AddData("SA");

                    }
                    else
                    {
                        // Descending rows swap port and starboard: PS becomes SS, PT becomes ST,
                        // PA becomes SA, and the reverse.
                        if (DataType == "Rov" + cd.sSep + vType[82])//PS
                            cd.AddData("SS");
                        if (DataType == "Rov" + cd.sSep + vType[83])//PT
                            cd.AddData("ST");

                        if (DataType == "Rov" + cd.sSep + vType[84])//SS
                            cd.AddData("PS");
                        if (DataType == "Rov" + cd.sSep + vType[85])//ST
                            cd.AddData("PT");

                        if (DataType == "Rov" + cd.sSep + vType[86])//PA
                            cd.AddData("SA");
                        if (DataType == "Rov" + cd.sSep + vType[87])//SA
                            cd.AddData("PA");

                    }


                }
            }

        }
    }
}
