/*
 * Fills one export column with pipeline values for the node indices from iBeg to iEnd, choosing
 * the quantity by comparing DataType with "Pipe", then the separator cd.sSep, then one vType
 * entry. Node positions, levels and diameters are held in centimetres and are divided into metres
 * before the unit scheme us converts them, either as horizontal values (GetXYValue) or as vertical
 * values (GetZValue). Most branches add exactly one entry per visited node. The fallback paths add
 * zeros in the same loop, so the row count matches a normal run. The profile branches also
 * register editable members on cd.Properties and build, per node, a ';'-separated string from DTM
 * samples taken across the pipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;

using Alvetro.Utils;

namespace NaviModel
{	
	public partial class EPipeLine : ETopping
	{
        /// <summary>
        /// ss is the node step, and ci is the culture for numbers that are formatted into strings
        /// here. Doubles passed straight to cd.AddData are formatted by cd. A DataType that matches
        /// no test adds nothing.
        /// </summary>
        void PipeLineExportStuff(ENMSelectable.ColumnData cd, int ss, int iEnd, int iBeg, string DataType, string[] vType, bool bAscending, System.Globalization.CultureInfo ci)
        {
            Alvetro.Utils.UnitScheme us = cd.us;

            GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogMessage("Exporting datatype " + DataType); });

            // Easting is the node x in centimetres, divided by 100 and converted as a horizontal
            // value. The Northing branch below does the same with y.
            if (DataType == "Pipe" + cd.sSep + vType[0])//Easting
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(us.GetXYValue(m_vPoints_cm[i].x / 100.0));
            }
            else if (DataType == "Pipe" + cd.sSep + vType[1])//Northing
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(us.GetXYValue(m_vPoints_cm[i].y / 100.0));
            }
            else if (DataType == "Pipe" + cd.sSep + vType[2] || DataType == "Pipe" + cd.sSep + vType[67] || DataType == "Pipe" + cd.sSep + vType[103])//TOP or Depth
            {
                // Three data types share this loop. vType[2] gives the top of pipe in metres, and
                // vType[67] gives the same value negated. vType[103] also gives the top of pipe,
                // but forces 0 where the node's quality text is "NA". Example: a top of pipe of
                // 1250 cm gives 12.5, or -12.5 for vType[67].
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double top = getTOP_cm(i) / 100.0;
                    if (DataType == "Pipe" + cd.sSep + vType[67])//Depth under surface
                        top *= (-1);

                    if (DataType == "Pipe" + cd.sSep + vType[103] && m_PipeInformation[i].m_sQuality == "NA")//TOP or Depth with linearization
                        top = 0;

                    cd.AddData(us.GetZValue(top));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[5] || DataType == "Pipe" + cd.sSep + vType[65])//KP
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // vType[65] always scales by 1000, whatever the unit scheme, so a KP of 1.234
                    // becomes 1234. The other KP column uses the scheme's own KP scale.
                    double kp = m_vKPList[i];
                    if (DataType == "Pipe" + cd.sSep + vType[65])//For special case KP
                        kp *= 1000;
                    else
                        kp *= us.GetKPUnitScale();

                    cd.AddData(kp);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[97])//System
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // The system text is padded and then cut to DecimalCount characters, so
                    // DecimalCount serves as a fixed field width here. With a width of 5, "AB"
                    // becomes "AB   " and "ABCDEFG" becomes "ABCDE". The setting is read again for
                    // every node, but it gives the same value each time.
                    string pipeLineSys = GetDataModel().projectSettings.exportSettings.m_sPipeLineSystem.PadRight(cd.DecimalCount);
                    cd.AddData(pipeLineSys.Substring(0, cd.DecimalCount));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[9])//Profile m.s
            {
                // These lines add the profile width and the point count to cd's property list and
                // name the members of this pipeline that back them. The same pair is registered in
                // each profile branch.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));

                EVector3D p = new EVector3D();
                BaseSurvey sur = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    //right normal
                    EVector3D nor = new EVector3D(getNormalAt(i));

                    //normalize the normal to half of the profile width
                    nor.normalize((double)m_nProfileWidth_cm / (double)m_nNumberOfPoints);

                    string profileStr = "";
                    int nValidPoints = 0;
                    // Samples are taken for n from -(N/2) up to N/2 - 1, where N is
                    // m_nNumberOfPoints, so the row leans one step to the negative side. The
                    // normal is scaled by ProfileWidth/N. With a width of 1000 cm and N = 10, that
                    // gives steps of 100 cm at offsets from -500 to 400 cm. An odd N = 5 uses n =
                    // -2..1, which is four samples.
                    for (int n = -(m_nNumberOfPoints / 2); n < m_nNumberOfPoints / 2; n++)
                    {
                        p.x = m_vPoints_cm[i].x + nor.x * n;
                        p.y = m_vPoints_cm[i].y + nor.y * n;

                        // A DTM value of int.MinValue is treated as no surface value and the
                        // sample is skipped. A row can therefore hold fewer pairs than N.
                        p.z = sur.GetDTMZ(p.x, p.y);
                        if (p.z == int.MinValue)
                            continue;

                        // The sample minus the node equals n times the scaled normal. The negated
                        // dot product with the normal is therefore the signed offset along the
                        // normal, in metres after the division by 100, and it grows with n.
                        var distanceFromSeeabt = -(m_vPoints_cm[i] - p).dot(getNormalAt(i)) / 100.0;
                        // This is the height of the DTM above the top of pipe, in metres. It is
                        // positive where the seabed lies above the pipe top. Example: a DTM of 520
                        // cm and a top of 500 cm give 0.2.
                        var distanceToDTM = (p.z - getTOP_cm(i)) / 100.0;
                        // Mirroring is applied only to the horizontal offset, and it comes before
                        // DoMathStuff and the unit conversion. All three profile-string branches
                        // use this order.
                        TransformDeltaX(cd, bAscending, ref distanceFromSeeabt);
                        distanceFromSeeabt = us.GetXYValue(cd.DoMathStuff(distanceFromSeeabt));
                        distanceToDTM = us.GetZValue(cd.DoMathStuff(distanceToDTM));

                        // Both values are written in fixed-point with DecimalCount decimals in
                        // culture ci. Each pair is appended as "offset;height;".
                        var distanceFromSeebedString = distanceFromSeeabt.ToString("F" + cd.DecimalCount.ToString(), ci);
                        var distanceToDTMString = distanceToDTM.ToString("F" + cd.DecimalCount.ToString(), ci);
                        profileStr += $"{distanceFromSeebedString};";
                        profileStr += $"{ distanceToDTMString};";
                        nValidPoints++;
                    }

                    string profileStr2 = "";
                    // This drops the trailing ';'. A node with no valid DTM sample still adds one
                    // entry, an empty string.
                    if (profileStr.Length > 0)
                        profileStr2 = profileStr.Substring(0, profileStr.Length - 1);

                    cd.AddData(profileStr2);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[10])//Profile
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));

                EVector3D p = new EVector3D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    //right normal
                    EVector3D nor = new EVector3D(getNormalAt(i));

                    //normalize the normal to half of the profile width
                    nor.normalize((double)m_nProfileWidth_cm / (double)m_nNumberOfPoints);

                    string profileStr = "";
                    // This loop uses <=, unlike the branch above, so it is centred on the pipe: an
                    // even N gives N + 1 samples, and N = 10 gives n = -5..5.
                    for (int n = -(m_nNumberOfPoints / 2); n <= m_nNumberOfPoints / 2; n++)
                    {
                        p.x = m_vPoints_cm[i].x + nor.x * n;
                        p.y = m_vPoints_cm[i].y + nor.y * n;

                        p.z = GetSurvey().GetDTMZ(p.x, p.y);
                        if (p.z == int.MinValue)
                            continue;

                        var distanceFromSeeabt = -(m_vPoints_cm[i] - p).dot(getNormalAt(i)) / 100.0;
                        TransformDeltaX(cd, bAscending, ref distanceFromSeeabt);
                        distanceFromSeeabt = us.GetXYValue(cd.DoMathStuff(distanceFromSeeabt));
                        // Here the second value is the absolute DTM level in metres, not a height
                        // relative to the top of pipe.
                        double distanceToDTM = us.GetZValue(cd.DoMathStuff(p.z / 100.0));

                        var distanceFromSeeabtString = distanceFromSeeabt.ToString("F" + cd.DecimalCount.ToString(), ci);
                        var distanceToDTMString = distanceToDTM.ToString("F" + cd.DecimalCount.ToString(), ci);
                        profileStr += $"{distanceFromSeeabtString};";
                        profileStr += $"{distanceToDTMString};";
                    }

                    string profileStr2 = "";
                    if (profileStr.Length > 0)
                        profileStr2 = profileStr.Substring(0, profileStr.Length - 1);

                    cd.AddData(profileStr2);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[11])//Chainage nodes
            {
                // The node index itself is exported as the chainage value.
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData((double)i);
            }
            else if (DataType == "Pipe" + cd.sSep + vType[12])//Heading
            {
                //Heading from nodes
                EVector2D hd = new EVector2D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // This rotates the normal a quarter turn counterclockwise, from (nx, ny) to
                    // (-ny, nx). If the normal points to the right of travel, the result is the
                    // travel direction, and its heading is exported in degrees.
                    hd.x = -getNormalAt(i).y;
                    hd.y = getNormalAt(i).x;
                    cd.AddData(hd.heading_deg());
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[68])//DTM
            {
                BaseSurvey sur = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // When there is no survey or no DTM value, int.MinValue * 1 passes through
                    // GetZValue as the no-data marker, not as 0. Note that no 0.01 scaling is
                    // applied to it.
                    double depth = int.MinValue;
                    if (sur != null)
                        depth = sur.GetDTMZ(m_vPoints_cm[i].x, m_vPoints_cm[i].y);
                    if (depth != int.MinValue)
                        depth *= 0.01;

                    cd.AddData(us.GetZValue(depth));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[73])//Cover Vertical Average
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double DOB_Vertical = 0;

                    EFlagLine inLeft = null, inRight = null;
                    // The children are scanned again for every node, and when several lines match,
                    // the last one wins. foreach casts each child to EFlagLine, so m_Children must
                    // hold only that type here.
                    foreach (EFlagLine C in m_Children)
                    {
                        if (C.m_type == EDigitizedLine.Types.LeftSeabedInner)
                            inLeft = C;
                        if (C.m_type == EDigitizedLine.Types.RightSeabedInner)
                            inRight = C;
                    }

                    if (inLeft != null && inRight != null)
                    {
                        // The higher of the two inner seabed levels is used. Example: a top of
                        // pipe of 500 cm with inner levels of 420 and 450 cm gives (500 - 450) /
                        // 100 = 0.5 m. Without both lines the value stays 0.
                        double innerHeight = Math.Max(inLeft.m_vPointList_cm[i].z, inRight.m_vPointList_cm[i].z);
                        DOB_Vertical = (getTOP_cm(i) - innerHeight) / 100.0;
                    }

                    cd.AddData(us.GetZValue(DOB_Vertical));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[74])//Cover Average (old Cover Vertical)
            {
                // When a required line is missing, the column gets one zero per visited node and
                // the method returns. No later DataType test runs after that.
                if (exportParameters == null || exportParameters.innerLeft == null || exportParameters.innerRight == null || exportParameters.outerLeft == null || exportParameters.outerRight == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Trying to export datatype " + DataType + " and some of these instances are null: exportparameters, innerLeft, innerRight, outerLeft, outerRight. Data from this datatype will come as 0!"); });
                    for (int i = iBeg; i <= iEnd; i += ss)
                        cd.AddData(0);
                    return;
                }
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double DOB_Vertical = 0;

                    EFlagLine inLeft = exportParameters.innerLeft;
                    EFlagLine inRight = exportParameters.innerRight;
                    EFlagLine outLeft = exportParameters.outerLeft;
                    EFlagLine outRight = exportParameters.outerRight;

                    if (outLeft != null && outRight != null && inLeft != null && inRight != null)
                    {
                        // The outer levels are averaged and the inner levels take their maximum.
                        // Example: outer levels of 300 and 320 give 310, and inner levels of 350
                        // and 340 give 350, so the result is (350 - 310) / 100 = 0.4 m.
                        double outerHeight = (outLeft.m_vPointList_cm[i].z + outRight.m_vPointList_cm[i].z) / 2;
                        double innerHeight = Math.Max(inLeft.m_vPointList_cm[i].z, inRight.m_vPointList_cm[i].z);
                        DOB_Vertical = (innerHeight - outerHeight) / 100.0;
                    }
                    cd.AddData(us.GetZValue(DOB_Vertical));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[75])//Cover Min. (old Cover Vertical B)
            {
                if (exportParameters == null || exportParameters.innerLeft == null || exportParameters.innerRight == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Trying to export datatype " + DataType + " and some of these instances are null: exportparameters, innerLeft, innerRight. Data from this datatype will come as 0!"); });
                    for (int i = iBeg; i <= iEnd; i += ss)
                        cd.AddData(0);
                    return;
                }
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double DOB_Vertical = 0;

                    EFlagLine inLeft = exportParameters.innerLeft;
                    EFlagLine inRight = exportParameters.innerRight;

                    if (inLeft != null && inRight != null)
                        DOB_Vertical = Math.Max(inLeft.m_vPointList_cm[i].z, inRight.m_vPointList_cm[i].z) / 100.0;

                    cd.AddData(us.GetZValue(DOB_Vertical));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[76])//Cover Max. (old Cover Depth)
            {
                if (exportParameters == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Trying to export datatype " + DataType + " and exportparameters instance is null. Data from this datatype will come as 0!"); });
                    for (int i = iBeg; i <= iEnd; i += ss)
                        cd.AddData(0);
                    return;
                }
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // GetDepthOfBurial_cm receives the cover line and both inner lines from
                    // exportParameters. Its centimetre result is scaled to metres before
                    // conversion.
                    double DOB_Depth = GetDepthOfBurial_cm(i, exportParameters.cover, exportParameters.innerLeft, exportParameters.innerRight) * 0.01;
                    cd.AddData(us.GetZValue(DOB_Depth));//cm -> m
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[77])//Cover vertical
            {
                if (exportParameters == null || exportParameters.innerLeft == null || exportParameters.innerRight == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Trying to export datatype " + DataType + " and some of these instances are null: exportparameters, innerLeft, innerRight. Data from this datatype will come as 0!"); });
                    for (int i = iBeg; i <= iEnd; i += ss)
                        cd.AddData(0);
                    return;
                }
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double DOB_Vertical = 0;

                    EFlagLine inLeft = exportParameters.innerLeft;
                    EFlagLine inRight = exportParameters.innerRight;

                    if (inLeft != null && inRight != null)
                        DOB_Vertical = (inLeft.m_vPointList_cm[i].z + inRight.m_vPointList_cm[i].z) * 0.5 * 0.01;

                    cd.AddData(us.GetZValue(DOB_Vertical));//cm -> m
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[69] || DataType == "Pipe" + cd.sSep + vType[70])//Cover Left - Right "Inv"
            {
                BaseSurvey sur = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Without a survey or a DTM value, the result stays 0. Otherwise it is the DTM
                    // level minus the pipe node level in metres, negated for vType[70]. Example: a
                    // DTM of 900 cm over a node at 850 cm gives 0.5, or -0.5 for Cover Right.
                    double DTMZ = int.MinValue;
                    double value = 0;

                    if (sur != null)
                        DTMZ = sur.GetDTMZ(m_vPoints_cm[i].x, m_vPoints_cm[i].y);

                    if (DTMZ != int.MinValue)
                        value = (DTMZ - m_vPoints_cm[i].z) * 0.01;

                    if (DataType == "Pipe" + cd.sSep + vType[70])//Cover Right
                        value *= (-1.0);

                    cd.AddData(us.GetZValue(value));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[13])//Profile Quality Flag
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Only quality "OK" maps to "D". Any other text, "NA" included, maps to "N".
                    if (m_PipeInformation[i].m_sQuality == "OK")
                        cd.AddData("D");
                    else
                        cd.AddData("N");
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[15])//Distance from beginning of survey
            {
                Runline.NMRunline runline = GetKpProvider();
                EVector2D p = new EVector2D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Without a KP provider, each row gets "NA", so the row count is kept.
                    if (runline == null)
                    {
                        cd.AddData("NA");
                        continue;
                    }
                    p.x = m_vPoints_cm[i].x / 100.0;
                    p.y = m_vPoints_cm[i].y / 100.0;
                    // The node goes to the runline in metres. A return of 1e300 is treated as no
                    // distance and exported as "NA". Any other distance may be mirrored before
                    // conversion.
                    double d = runline.PositionToDol(p);
                    if (d == 1e300)
                        cd.AddData("NA");
                    else
                    {
                        //optional mirroring
                        TransformDeltaX(cd, bAscending, ref d);
                        cd.AddData(us.GetXYValue(d));
                    }
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[16])//Profile Depth From DTM
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));

                EVector3D p = new EVector3D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // This branch counts the DTM samples that have a value, over the same n range
                    // as the Profile m.s branch, and exports the count as a double. The DTM levels
                    // themselves are not exported.
                    int validPoints = 0;

                    //right normal
                    EVector3D nor = new EVector3D(getNormalAt(i));

                    //normalize the normal to half of the profile width
                    nor.normalize((double)m_nProfileWidth_cm / (double)m_nNumberOfPoints);

                    for (int n = -(m_nNumberOfPoints / 2); n < m_nNumberOfPoints / 2; n++)
                    {
                        p.x = m_vPoints_cm[i].x + nor.x * n;
                        p.y = m_vPoints_cm[i].y + nor.y * n;

                        p.z = GetSurvey().GetDTMZ(p.x, p.y);
                        if (p.z == int.MinValue)
                            continue;

                        validPoints += 1;
                    }

                    cd.AddData((double)validPoints);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[17])//Diameter
            {
                // The diameter goes from centimetres to metres and is converted with the
                // horizontal unit.
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(us.GetXYValue(getPipeDiameterAt_cm(i) / 100.0));
            }
            else if (DataType == "Pipe" + cd.sSep + vType[18] || DataType == "Pipe" + cd.sSep + vType[44] || DataType == "Pipe" + cd.sSep + vType[62])//DOB Vertical, Depth of dig, depth to top
            {
                // vType[18] and vType[44] need the top of pipe minus the mean outer level, and
                // vType[44] negates it. vType[62] exports the mean outer level itself.
                if (exportParameters == null || exportParameters.outerLeft == null || exportParameters.outerRight == null)
                {
                    GlobalSingleton.MF_BeginInvoke(() => { GlobalSingleton.LogError("Trying to export datatype " + DataType + " and some of these instances are null: exportparameters, outerLeft, outerRight. Data from this datatype will come as 0!"); });
                    for (int i = iBeg; i <= iEnd; i += ss)
                        cd.AddData(0);
                    return;
                }
                EFlagLine outLeft = exportParameters.outerLeft;
                EFlagLine outRight = exportParameters.outerRight;

                if (outLeft != null)
                {
                    if (outRight != null)
                    {
                        for (int i = iBeg; i <= iEnd; i += ss)
                        {
                            // Example: a top of pipe of 600 cm with outer levels of 500 and 520 cm
                            // gives 600 - 510 = 90 cm. That is 0.9 m, or -0.9 m for vType[44];
                            // vType[62] gives 5.1 m.
                            double pipedepth = (outLeft.m_vPointList_cm[i].Z + outRight.m_vPointList_cm[i].Z) / 2.0;
                            if (DataType != "Pipe" + cd.sSep + vType[62])//Depth to Top
                                pipedepth = getTOP_cm(i) - pipedepth;

                            if (DataType == "Pipe" + cd.sSep + vType[44])//Reverse Depth
                                pipedepth *= (-1.0);

                            cd.AddData(us.GetZValue(pipedepth * 0.01));
                        }
                    }
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[19])//Track Date
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    DateTime date = GetTrackTime(i);
                    // Builds yyyyMMddHHmmss followed by one digit: the tenths of a second. For
                    // 345 ms that digit is '3'. For 45 ms it is '0'.
                    cd.AddData(date, date.Year.ToString() + date.Month.ToString("D2") + date.Day.ToString("D2") + date.Hour.ToString("D2") + date.Minute.ToString("D2") + date.Second.ToString("D2") + date.Millisecond.ToString("D3")[0].ToString());
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[20])//Track Datepoint
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    DateTime date = GetTrackTime(i);
                    // The date is written as day.month.year, with a two-digit day and month and a
                    // four-digit year.
                    cd.AddData(date, date.Day.ToString("D2") + "." + date.Month.ToString("D2") + "." + date.Year.ToString());
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[66])//Track Time
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    DateTime date = GetTrackTime(i);
                    // ToStringTT is an extension method on DateTime; the exported text is whatever
                    // it produces.
                    cd.AddData(date, date.ToStringTT());//export
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[21])//Track Timepoint
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    DateTime date = GetTrackTime(i);
                    // HHmmss.ff gives a 24-hour time followed by hundredths of a second.
                    cd.AddData(date, date.ToString("HHmmss.ff"));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[23])//Pipe profiler flag
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // The numeric flag is 0.001 for quality "OK" and 0 otherwise.
                    if (m_PipeInformation[i].m_sQuality == "OK")
                        cd.AddData(0.001);
                    else
                        cd.AddData(0);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[24])//Distance To Pipe Profiler
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // int.MaxValue marks a missing distance and is exported as 0. The stored value
                    // is already in metres, so it goes straight to mirroring and unit conversion.
                    double lDist = m_PipeInformation[i].m_dDistanceToPipeObservation_m;
                    if (lDist == int.MaxValue)
                        lDist = 0;
                    TransformDeltaX(cd, bAscending, ref lDist);
                    cd.AddData(us.GetXYValue(lDist));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[25])// Pipe Profile Time HHmmss
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    DateTime date = GetTrackTime(i);
                    cd.AddData(date, date.ToString("HHmmss"));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[33] || DataType == "Pipe" + cd.sSep + vType[46])//Easting At Pipe profiler or Lateral Deviation from Planned Line
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double lateralDevFromPipeProfiler = 0;
                    // Only nodes with quality "OK" and a track record get a value; all others
                    // export 0. The value is the pipe node minus the track point, projected on the
                    // normal. It stays in centimetres until the 0.01 scaling, and both data types
                    // give the same number.
                    if (m_PipeInformation[i].m_sQuality == "OK")
                    {
                        EVector3D cmp_pt = GetTrackRecord(i);
                        if (cmp_pt != null)
                        {
                            //distance = ((trackpos.x - plannedline.x)*nx + (trackpos.y - plannedline.y)*ny)
                            lateralDevFromPipeProfiler = (m_vPoints_cm[i] - cmp_pt).dot(getNormalAt(i));
                            TransformDeltaX(cd, bAscending, ref lateralDevFromPipeProfiler);
                        }
                    }
                    cd.AddData(us.GetXYValue(lateralDevFromPipeProfiler * 0.01));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[29] || DataType == "Pipe" + cd.sSep + vType[71])//Height of Pipe From Cover Inner Average Cover or reverced
            {
                // The cover line only decides whether a value is computed. The value itself comes
                // from the inner average and the top of pipe stored in m_PipeInformation.
                EFlagLine cover = null;
                var lPipeInformation = m_PipeInformation;
                foreach (EFlagLine C in m_Children)
                {
                    if (C.m_type == EDigitizedLine.Types.Cover)
                        cover = C;
                }

                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double hFromCoverToTop = 0;
                    if (cover != null)
                        hFromCoverToTop = (lPipeInformation[i].m_dInnerAverage_cm - lPipeInformation[i].m_dTopOfPipe_cm) / 100.0;

                    // For vType[71] the sign is flipped and negative results are clamped to 0.
                    // Example: an inner average of 120 cm and a top of 100 cm give 0.2 m, which
                    // becomes -0.2 and then 0. With a top of 150 cm the base is -0.3, which is
                    // exported as 0.3.
                    if (DataType == "Pipe" + cd.sSep + vType[71])//Height of Pipe From Cover Inner Average Cover
                    {
                        hFromCoverToTop = -1 * hFromCoverToTop;
                        if (hFromCoverToTop < 0)
                            hFromCoverToTop = 0;
                    }

                    cd.AddData(us.GetZValue(hFromCoverToTop));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[30])//Pipe Profile Point
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", this, "m_nNumberOfPoints", "Number of points", 1));

                EVector3D p = new EVector3D();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    EVector3D nor = new EVector3D(getNormalAt(i));
                    nor.normalize((double)m_nProfileWidth_cm / (double)m_nNumberOfPoints);

                    string profileStr = "";
                    int nValidPoints = 0;
                    for (int n = -(m_nNumberOfPoints / 2); n < m_nNumberOfPoints / 2; n++)
                    {
                        p.x = m_vPoints_cm[i].x + nor.x * n;
                        p.y = m_vPoints_cm[i].y + nor.y * n;
                        p.z = GetSurvey().GetDTMZ(p.x, p.y);
                        if (p.z == int.MinValue)
                            continue;

                        double distanceFromSeeabt = -(m_vPoints_cm[i] - p).dot(getNormalAt(i)) / 100.0;
                        TransformDeltaX(cd, bAscending, ref distanceFromSeeabt);
                        distanceFromSeeabt = us.GetXYValue(cd.DoMathStuff(distanceFromSeeabt));
                        // The sign is opposite to Profile m.s: the value is positive where the DTM
                        // lies below the top of pipe. Example: a top of 500 cm and a DTM of 470 cm
                        // give 0.3 m.
                        double heightOfDTM = us.GetZValue(cd.DoMathStuff(-(p.z - getTOP_cm(i)) / 100.0));

                        var distanceFromSeeabtString = distanceFromSeeabt.ToString("F" + cd.DecimalCount.ToString(), ci);
                        var heightOfDTMString = heightOfDTM.ToString("F" + cd.DecimalCount.ToString(), ci);
                        profileStr += $"{distanceFromSeeabtString};";
                        profileStr += $"{heightOfDTMString};";
                        nValidPoints++;
                    }

                    string profileStr2 = "";
                    if (profileStr.Length > 0)
                        profileStr2 = profileStr.Substring(0, profileStr.Length - 1);

                    cd.AddData(profileStr2);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[31])//OK
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // The marker strings are "<blank>" for quality "OK" and "<remove>" otherwise.
                    if (m_PipeInformation[i].m_sQuality == "OK")
                        cd.AddData("<blank>");
                    else
                        cd.AddData("<remove>");
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[98])//<blanc>
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData("<blank>");
            }

            // This is a new if, not an else if. This chain is tested after the one above,
            // whichever branch matched there.
            if (DataType == "Pipe" + cd.sSep + vType[102])//Lin. TOP
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double top = 0;
                    // Nodes with quality "NA" take the level of their track record, or 0 if they
                    // have none. All other nodes use the top of pipe.
                    if (m_PipeInformation[i].m_sQuality == "NA")
                    {
                        EVector3D m_recordPosition = GetTrackRecord(i);
                        if (m_recordPosition != null)
                            top = m_recordPosition.z / 100.0;
                    }
                    else
                        top = getTOP_cm(i) / 100.0;
                    cd.AddData(us.GetZValue(top));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[32] || DataType == "Pipe" + cd.sSep + vType[43] || DataType == "Pipe" + cd.sSep + vType[47])//DepthOfBurie, Top of Pipe or DOB spans
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    double lVaLue = 0;
                    // This is the track record level minus the top of pipe, in metres, for nodes
                    // with quality "OK" only; vType[43] and vType[47] flip its sign. Example: a
                    // record at 480 cm and a top at 500 cm give -0.2 m, or 0.2 m when flipped.
                    if (m_PipeInformation[i].m_sQuality == "OK")
                    {
                        EVector3D m_recordPosition = GetTrackRecord(i);
                        if (m_recordPosition != null)
                        {
                            lVaLue = (m_recordPosition.z - getTOP_cm(i)) / 100.0;
                            if (DataType == "Pipe" + cd.sSep + vType[43] || DataType == "Pipe" + cd.sSep + vType[47])//Top of Pipe or DOB spans
                                lVaLue *= (-1.0);//Positive reading should indicate above...
                        }
                    }
                    cd.AddData(us.GetZValue(lVaLue));
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[41] || DataType == "Pipe" + cd.sSep + vType[63] || DataType == "Pipe" + cd.sSep + vType[106])//Latitude
            {
                var geodesy = GetDataModel().GetGeodesy();

                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Grid coordinates are scaled to metres before the conversion. This branch
                    // reads y of the result as the latitude.
                    var Location_m = new EVector2D(m_vPoints_cm[i].x, m_vPoints_cm[i].y) * 0.01;
                    var Location_deg = geodesy.EN2LonLat_deg(Location_m);

                    if (DataType == "Pipe" + cd.sSep + vType[63] || DataType == "Pipe" + cd.sSep + vType[106])//Latitude "DMS" or Latitude "ddmmss.cc"
                    {
                        // For degrees the absolute value is used and the sign goes into the
                        // hemisphere letter. The colon-separated variant has no letter, so it
                        // carries a minus sign instead. The seconds get 2 decimals, or 4 in that variant.
                        Geometry.getDegreesMinutesSeconds(Location_deg.y, out var gd, out var gm, out var gs);

                        var size = 2;
                        if (DataType == "Pipe" + cd.sSep + vType[106])//Latitude ddmmss.cc
                            size = 4;

                        // The seconds pattern has two integer digits and size decimals, for
                        // example {0:00.00}. With gd 59, gm 15 and gs 7.5, the DMS form is
                        // "591507.50N" and the colon form is "59:15:07.5000".
                        var secondsFormat = "{0:00." + new string('0', size) + "}";
                        var degreesFormat = string.Format(ci,"{0:00}", Math.Abs(gd));
                        var minutesFormat = string.Format(ci,"{0:00}", gm);
                        var secondsFormat2 = string.Format(ci,secondsFormat, gs);

                        var hemiFormat = Location_deg.y < 0 ? "S" : "N";

                        var separator = string.Empty;
                        if (DataType == "Pipe" + cd.sSep + vType[106])//Latitude hhmmss
                        {
                            separator = ":";
                            hemiFormat = string.Empty;
                            if (Location_deg.y < 0)
                                degreesFormat = "-" + degreesFormat;
                        }

                        var final = degreesFormat + separator + minutesFormat + separator + secondsFormat2 + hemiFormat;
                        cd.AddData(final);
                    }
                    else
                        cd.AddData(Location_deg.y);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[42] || DataType == "Pipe" + cd.sSep + vType[64] || DataType == "Pipe" + cd.sSep + vType[107])//Longitude
            {
                var geodesy = GetDataModel().GetGeodesy();

                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    var Location_m = new EVector2D(m_vPoints_cm[i].x, m_vPoints_cm[i].y) * 0.01;
                    var Location_deg = geodesy.EN2LonLat_deg(Location_m);

                    if (DataType == "Pipe" + cd.sSep + vType[64] || DataType == "Pipe" + cd.sSep + vType[107])//Longitude "DMS"
                    {
                        Geometry.getDegreesMinutesSeconds(Location_deg.x, out var gd, out var gm, out var gs);

                        var size = 2;
                        if (DataType == "Pipe" + cd.sSep + vType[107])//Longitude hhmmss
                            size = 4;

                        var secondsFormat = "{0:00." + new string('0', size) + "}";
                        // Longitude degrees are padded to three digits, so 5 prints as "005". The
                        // hemisphere letters are E and W, and the colon variant again carries a
                        // minus sign in place of a letter.
                        var degreesFormat = string.Format(ci, "{0:000}", Math.Abs(gd));
                        var minutesFormat = string.Format(ci, "{0:00}", gm);
                        var secondsFormat2 = string.Format(ci, secondsFormat, gs);
                        var hemiFormat = Location_deg.x < 0 ? "W" : "E";

                        var separator = string.Empty;
                        if (DataType == "Pipe" + cd.sSep + vType[107])//Longitude hhmmss
                        {
                            separator = ":";
                            hemiFormat = string.Empty;
                            if (Location_deg.x < 0)
                                degreesFormat = "-" + degreesFormat;
                        }

                        var final = degreesFormat + separator + minutesFormat + separator + secondsFormat2 + hemiFormat;
                        cd.AddData(final);
                    }
                    else
                        cd.AddData(Location_deg.x);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[60])//UTM Zone
            {
                // "-1" is exported when no zone can be found. For an EPSG projection whose name
                // contains "UTM", a name like "UTM zone 32N" loses the prefix and the letters N
                // and S, and then only digits are kept, giving "32". The zone is computed once and
                // repeated in every row.
                string UTMzone = "-1";
                var geodesy = GetDataModel().GetGeodesy();
                var alvetroRS = geodesy.GetAlvetroReferenceSystem();
                if (alvetroRS.EpsgSystem != null)
                {
                    if (alvetroRS.EpsgSystem.projection.name.Contains("UTM"))
                    {
                        UTMzone = alvetroRS.EpsgSystem.projection.name.Replace("UTM zone ", "").Replace("N", "").Replace("S", "");

                        var onlyNr = UTMzone.Where(char.IsNumber);
                        UTMzone = string.Join("", onlyNr);
                    }
                }
                else if (!string.IsNullOrEmpty(alvetroRS.Projection.ZoneLabel))
                    UTMzone = alvetroRS.Projection.Zone.ToString(System.Globalization.CultureInfo.InvariantCulture);

                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(UTMzone);
            }
            else if (DataType == "Pipe" + cd.sSep + vType[55])//PipeLock
            {
                double nTXY, nTZ = 0;
                for (int i = iBeg; i <= iEnd; ++i)
                {
                    // In view-only mode, a placeholder text is added so that Pipelock is not run.
                    if (cd.ForViewOnly)//this is used from the Curve/Profile Window, Visualisations panel, or the Export ascii dialog. Otherwise it's actually exported
                        cd.AddData("PipeLock Data (Calculated at export)");
                    else
                    {
                        // Pipelock is called with the same node as start and end. The first
                        // returned point's x is exported as a horizontal value and its y as a
                        // vertical value, both scaled from centimetres to metres, with three
                        // decimals and joined by ';'.
                        var pt = Pipelock(i, i);
                        nTXY = us.GetXYValue(pt[0].x * 0.01);
                        nTZ = us.GetZValue(pt[0].y * 0.01);
                        string lStr = $"{nTXY.ToString("F3", ci)};{nTZ.ToString("F3", ci)}";
                        cd.AddData(lStr);
                    }
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[59])//raw point
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Raw Point Gather Width", this, "m_dRawPointGatherWidth", "Raw Point Gather Width", 1));

                List<EVector3D> measuredPoints = new List<EVector3D>();
                EVector2D rectangleHeading = new EVector2D();
                BaseSurvey sur = GetSurvey();
                for (int i = iBeg; i <= iEnd; ++i)
                {
                    // This is the same quarter-turn rotation as the Heading branch. It gives the
                    // angle for the gather rectangle.
                    rectangleHeading.set(-getNormalAt(i).y, getNormalAt(i).x);
                    measuredPoints.Clear();
                    // The gather area is a square with side m_dRawPointGatherWidth, centred on the
                    // node and turned to that heading.
                    ERect gatherRectangle = new ERect(new EVector2D(m_vPoints_cm[i].x, m_vPoints_cm[i].y), m_dRawPointGatherWidth, m_dRawPointGatherWidth, rectangleHeading.heading_deg());
                    // A DBSurvey is queried from its database with an axis-aligned box whose
                    // lower-left corner lies half the width from the node. Other surveys fill
                    // measuredPoints from the rotated rectangle.
                    if (sur is DBSurvey)
                    {
                        int Left = (int)(m_vPoints_cm[i].x - (m_dRawPointGatherWidth * 0.5));
                        int Bottom = (int)(m_vPoints_cm[i].y - (m_dRawPointGatherWidth * 0.5));
                        int size = (int)Math.Ceiling(m_dRawPointGatherWidth);

                        var currentRecords = ((DBSurvey)sur).tree.db.getPointsInBox(Left, Bottom, size, int.MaxValue, true);
                        foreach (var item in currentRecords)
                            measuredPoints.Add(new EVector3D(item.E_cm_asInteger, item.N_cm_asInteger, item.Depth_cm_asInteger));
                    }
                    else
                        sur.GetRawPoints(gatherRectangle, measuredPoints);

                    // The point with the least squared distance, in square centimetres, is chosen,
                    // and on a tie the first one is kept. Because the search starts at
                    // Int32.MaxValue, a point counts only within about 46341 cm of the node.
                    double distance = Int32.MaxValue;
                    EVector3D closestMeasuredPoint = null;
                    foreach (var mp in measuredPoints)
                    {
                        var d = mp.SquaredDistance(m_vPoints_cm[i]);
                        if (d < distance)
                        {
                            distance = d;
                            closestMeasuredPoint = mp;
                        }
                    }

                    string lStr = "";
                    if (closestMeasuredPoint != null)
                    {
                        // The coordinates are scaled to metres and written as "x;y;z;" with three
                        // decimals. With no point found, the row is "; ; ;", which still has three
                        // fields.
                        closestMeasuredPoint *= 0.01;//cm -> m

                        lStr += $"{us.GetXYValue(closestMeasuredPoint.x).ToString("F3", ci)};";
                        lStr += $"{us.GetXYValue(closestMeasuredPoint.y).ToString("F3", ci)};";
                        lStr += $"{us.GetZValue(closestMeasuredPoint.z).ToString("F3", ci)};";
                    }
                    else
                        lStr += $"; ; ;";

                    cd.AddData(lStr);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[61])//DTR (Depth To Reference)
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(us.GetZValue((m_vPoints_cm[i].z + getPipeDiameterAt_cm(i) * 0.5) / 100.0));
            }
            else if (DataType == "Pipe" + cd.sSep + vType[95] || DataType == "Pipe" + cd.sSep + vType[96])//Slope (or old Across)
            {
                BaseSurvey sur = GetSurvey();
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    // Without a survey, int.MinValue is exported as it is. Neither that value nor
                    // the slopes pass through the unit scheme.
                    double val = int.MinValue;
                    if (sur != null)
                    {
                        EVector2D d = new EVector2D(getNormalAt(i)).hat();//Direction
                        double fAlong = 0;
                        double fAcross = 0;
                        double length = getPipeDiameterAt_cm(i);
                        // The survey gets the node position, the normal direction and two lengths
                        // derived from the diameter, 1.5 and 1.2 times it. For a 50 cm pipe those
                        // are 75 and 60.
                        sur.getSurfaceSlope(new EVector2D(m_vPoints_cm[i]), length * 0.5 * 3, length * 1.2, d, out fAlong, out fAcross);
                        if (DataType == "Pipe" + cd.sSep + vType[95])
                            val = fAlong;
                        if (DataType == "Pipe" + cd.sSep + vType[96])
                            val = fAcross;
                    }
                    cd.AddData(val);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[104])//Roughness
            {
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Window Width", this, "windowWidth", "With of window in number of pipe nodes. A value of 7 gives you 3 points before and 3 points after the current node.", "nodes"));
                for (int i = iBeg; i <= iEnd; i += ss)
                {
                    //Specifies the size of the window around a pipe node
                    int minIndex = i - _windowWidth;
                    // The window spans _windowWidth nodes on each side of i. Indices outside the
                    // line are dropped: with _windowWidth 3 and i = 1, only nodes 0 to 4 are used,
                    // five values.
                    int maxIndex = i + _windowWidth;

                    List<double> interpolatedTOPs = new List<double>(maxIndex - minIndex + 1);
                    //moving window, take max 'windowWidth' * 2 (default 3*2+1 = 7) number of points around the TOP: point nr - windowWidth to point nr + windowWidth. 
                    for (int n = minIndex; n <= maxIndex; n++)
                    {
                        if (n >= 0 && n < m_vPoints_cm.Count)
                            interpolatedTOPs.Add(m_vPoints_cm[n].z / 100);
                    }

                    EStatistics stat = new EStatistics(false);
                    stat.AddValue(interpolatedTOPs);
                    // The result is the standard deviation of the node levels in the window, in
                    // metres, and it is added without unit conversion.
                    var standardDeviation = stat.Stddev();

                    cd.AddData(standardDeviation);
                }
            }
            else if (DataType == "Pipe" + cd.sSep + vType[133])//Smart Pig Pipe Label Types
            {
                // The stored label type of each node is added as it is.
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(m_vPointList_Types[i]);
            }
            // These three are separate ifs, not else ifs, and each one is tested after the chains
            // above.
            if (DataType == "Pipe" + cd.sSep + vType[134])//Smart Pig Angle
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(m_PipeInformation[i].m_dAngle);
            }
            if (DataType == "Pipe" + cd.sSep + vType[135])//Smart Pig PH MF Horizontal
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(m_PipeInformation[i].m_dFlexH);
            }
            if (DataType == "Pipe" + cd.sSep + vType[136])//Smart Pig PV MF Vertical
            {
                for (int i = iBeg; i <= iEnd; i += ss)
                    cd.AddData(m_PipeInformation[i].m_dFlexV);
            }
        }


    }
		
}
