/*
 * Fills export columns with values computed per point of a polyline, and builds a test and
 * diagnostics menu with its click handlers. Each Check method acts only when the requested type
 * info.sType equals one or more particular entries of info.vType. It then walks the point indices
 * from info.i0 to info.i1 inclusive in steps of info.ss and appends one value per visited index to
 * the column cd. When the type does not match, cd is left untouched, so each column can be offered
 * to every Check method in turn. Any exception inside a Check method stops that column's filling
 * and is logged through GlobalSingleton.MF_Invoke. The menu part relies on the order of entries in
 * addTestItems matching the index counting in handleTestItemClick, and the same holds for each
 * submenu's get and handle pair.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DataModel
    {
        /// <summary>
        /// Normals are computed once for the whole polyline, and each visited index then uses the x
        /// and y of its normal. The result is made unit length with hat() before heading_deg()
        /// turns it into degrees.
        /// </summary>
        private static void CheckHeadingInDegree(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // A heading column needs the vType entry at index 12, and no other entry fills it.
                if (info.sType == info.vType[12])
                {
                    List<EVector3D> normals = Geometry.CalculateNormalList(info.vPoints);
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector2D normal = new EVector2D(normals[idx].x, normals[idx].y);
                        double heading = normal.hat().heading_deg();
                        cd.AddData(heading);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Heading data" + e.ToString())));
            }
        }

        private static void CheckDAL(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // distance_km is cumulative across rows, so each row holds the running distance
                // from the start of the walk, converted by cd.us.GetXYValue.
                if (info.sType == info.vType[52])
                {
                    double distance_km = 0.0;
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        // Every step from the previous sampled index up to idx is added, so points
                        // skipped by ss still count. At idx 0 the distance stays 0.
                        for (int j = Math.Max(idx > info.i0 ? idx - info.ss + 1 : idx, 1); j <= idx; j++)
                        {
                            EVector3D previous = info.vPoints[j - 1];
                            EVector3D current = info.vPoints[j];
                            double dx = current.x - previous.x;
                            double dy = current.y - previous.y;
                            // Only x and y are used, so height changes do not add length. A step
                            // of 150000 point units adds 1.5 after the divisions by 100 and 1000.
                            distance_km += Math.Sqrt(dx * dx + dy * dy) / 100.0 / 1000.0;
                        }
                        cd.AddData(cd.us.GetXYValue(distance_km));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DAL data" + e.ToString())));
            }
        }

        private static void CheckDAL3D(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // This differs from CheckDAL only in taking each step's length from
                // EVector3D.Distance instead of from x and y alone. The same running sum and
                // stepping apply.
                if (info.sType == info.vType[108])
                {
                    double distance_km = 0.0;
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        for (int j = Math.Max(idx > info.i0 ? idx - info.ss + 1 : idx, 1); j <= idx; j++)
                        {
                            EVector3D previous = info.vPoints[j - 1];
                            EVector3D current = info.vPoints[j];
                            distance_km += previous.Distance(current) / 100.0 / 1000.0;
                        }
                        cd.AddData(cd.us.GetXYValue(distance_km));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DAL 3D data" + e.ToString())));
            }
        }

        private static void CheckDateTime(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // One method serves three column formats, and all three share the time lookup
                // below.
                if (info.sType == info.vType[19] || info.sType == info.vType[20] || info.sType == info.vType[21])
                {
                    IRovInfo track = cd.track;
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        // The time comes from the track record found for the polyline plane at
                        // idx. It stays DateTime.MinValue when there is no plane, no track or no
                        // matching record.
                        EPlane plane = Geometry.getPolylinePlane(info.vPoints, idx);
                        DateTime time = DateTime.MinValue;
                        if (plane != null && track != null)
                        {
                            TrackRecord record = track.GetRovInfoFromPlane(plane);
                            if (record != null)
                            {
                                time = record.time;
                            }
                        }
                        // For a row with no time, DateTime.MinValue gives "0101000000" plus "0" in
                        // this form.
                        if (info.sType == info.vType[19])
                        {
                            // This is a compact MMDDhhmmss form followed by one millisecond digit.
                            // The digit is the tenths of a second, so 250 ms gives "2" and 7 ms
                            // gives "0".
                            cd.AddData(time, time.Month.ToString("D2") + time.Day.ToString("D2") + time.Hour.ToString("D2") + time.Minute.ToString("D2") + time.Second.ToString("D2") + time.Millisecond.ToString("D3")[0].ToString());
                        }
                        if (info.sType == info.vType[20])
                        {
                            // The year is not padded, so DateTime.MinValue prints as "01.01.1".
                            cd.AddData(time, time.Day.ToString("D2") + "." + time.Month.ToString("D2") + "." + time.Year.ToString());
                        }
                        if (info.sType == info.vType[21])
                        {
                            // In every branch the raw time is passed along with the text.
                            cd.AddData(time, time.ToString("HHmmss.ff"));
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Datetime data" + e.ToString())));
            }
        }

        /// <summary>
        /// Samples the surface across the line at each visited index. Type 9 writes offset and
        /// height pairs with height taken relative to the line point's z. Type 10 writes the same
        /// pairs with absolute height. Type 16 writes only the number of samples that had a surface
        /// value.
        /// </summary>
        private void CheckCrossProfile(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[9] || info.sType == info.vType[10] || info.sType == info.vType[16])
                {
                    List<EVector3D> normals = Geometry.CalculateNormalList(info.vPoints);
                    int profileWidth_cm = projectSettings.exportSettings.m_nProfileWidth_cm;
                    int numberOfPoints = projectSettings.exportSettings.m_nNumberOfPoints;
                    // The two export settings are registered as editable column properties each
                    // time this method fills a column.
                    cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", projectSettings.exportSettings, "m_nProfileWidth_cm", "Profile Width", 0.01));
                    cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Number of points", projectSettings.exportSettings, "m_nNumberOfPoints", "", "Number of points"));
                    // The width is split into numberOfPoints steps. For example, 1000 and 10 give
                    // a step of 100 and a search radius of 100.
                    double step = (double)profileWidth_cm / numberOfPoints;
                    int searchRadius = (int)Math.Round(step);
                    // A small step such as 3 / 10 = 0.3 rounds to a radius of 0, so the radius is
                    // raised to 1 to keep the surface lookup searching at least one unit.
                    if (searchRadius < 1)
                    {
                        searchRadius = 1;
                    }
                    // This one vector is reused for every sample. Only its components are read
                    // before they are overwritten.
                    EVector3D sample = new EVector3D();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector3D offset = new EVector3D(normals[idx]);
                        // The offset keeps the normal's direction but is scaled to one step, so
                        // sample k lies k steps from the line point.
                        offset.normalize(step);
                        int validCount = 0;
                        string profile = "";
                        // Integer division makes k run from -(n/2) to n/2 - 1. With 10 points k
                        // goes from -5 to 4, and with 11 points it also gives ten samples.
                        for (int k = -(numberOfPoints / 2); k < numberOfPoints / 2; k++)
                        {
                            sample.x = info.vPoints[idx].x + offset.x * k;
                            sample.y = info.vPoints[idx].y + offset.y * k;
                            sample.z = info.sur.GetDTMZ(sample.x, sample.y, searchRadius, false, "Average");
                            // Samples without a surface value are neither counted nor written, so
                            // rows can hold different numbers of pairs.
                            if (sample.z != int.MinValue)
                            {
                                validCount++;
                                if (!(info.sType == info.vType[16]))
                                {
                                    double referenceZ = 0.0;
                                    if (info.sType == info.vType[9])
                                    {
                                        referenceZ = info.vPoints[idx].z;
                                    }
                                    string format = "F" + cd.DecimalCount.ToString();
                                    // The signed across-line offset is the sample minus the line
                                    // point, projected on the normal and divided by 100. It is
                                    // then unit-converted and formatted with cd.DecimalCount
                                    // decimals in info.ci.
                                    string xy = GlobalUnitScheme.GetXYValue(-(info.vPoints[idx] - sample).dot(normals[idx]) / 100.0).ToString(format, info.ci);
                                    string z = GlobalUnitScheme.GetZValue((sample.z - referenceZ) / 100.0).ToString(format, info.ci);
                                    profile = profile + xy + ";";
                                    profile = profile + z + ";";
                                }
                            }
                        }
                        if (info.sType == info.vType[16])
                        {
                            cd.AddData((double)validCount);
                        }
                        else
                        {
                            string text = "";
                            // Each pair ends with ";", so the trailing separator is cut off,
                            // giving "x;z;x;z". When no sample had a value, the row text is empty.
                            if (profile.Length > 0)
                            {
                                text = profile.Substring(0, profile.Length - 1);
                            }
                            cd.AddData(text);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Cross Profile data" + e.ToString())));
            }
        }

        private void CheckCrossProfileNumber(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[11])
                {
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        // The row value is the point index itself, so i0 = 0 and ss = 5 give 0, 5,
                        // 10 and so on.
                        cd.AddData((double)idx);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Cross Profile Number data" + e.ToString())));
            }
        }

        private void CheckDistanceToRunline(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[15])
                {
                    // The provider is fetched once. When there is none, every row gets "NA".
                    var runline = GetDataModel().GetKpProvider(null);
                    EVector2D position = new EVector2D();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        if (runline == null)
                        {
                            cd.AddData("NA");
                        }
                        else
                        {
                            // Point coordinates are divided by 100 before the runline lookup.
                            position.x = info.vPoints[idx].x / 100.0;
                            position.y = info.vPoints[idx].y / 100.0;
                            double dol = runline.PositionToDol(position);
                            // PositionToDol returns 1e300 when it has no distance for the
                            // position, and that row is written as "NA" instead of a number.
                            if (dol == 1e300)
                            {
                                cd.AddData("NA");
                            }
                            else
                            {
                                cd.AddData(GlobalUnitScheme.GetXYValue(dol));
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Distance to Runline data" + e.ToString())));
            }
        }

        /// <summary>
        /// The point's x and y, scaled by 0.01, are converted to longitude and latitude, and y of
        /// the result is the latitude. Type 41 writes decimal degrees, type 63 a packed
        /// degree-minute-second text with N or S, and type 106 a colon-separated text with a sign.
        /// </summary>
        private void CheckLatitude(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[41] || info.sType == info.vType[63] || info.sType == info.vType[106])
                {
                    var geodesy = GetGeodesy();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector2D easting_northing = new EVector2D(info.vPoints[idx].x, info.vPoints[idx].y) * 0.01;
                        EVector2D lonLat = geodesy.EN2LonLat_deg(easting_northing);
                        if (info.sType == info.vType[63])
                        {
                            int degrees, minutes, seconds, fraction;
                            // Degrees, minutes, seconds and a fraction come back as integers from
                            // this helper.
                            Geometry.getDegreesMinutesSeconds(lonLat.y, out degrees, out minutes, out seconds, out fraction);
                            // The degrees are written without sign because the hemisphere letter
                            // added at the end carries it.
                            string deg = string.Format(info.ci, "{0:00}", Math.Abs(degrees));
                            string min = string.Format(info.ci, "{0:00}", minutes);
                            string sec = string.Format(info.ci, "{0:00}", seconds);
                            string frac = string.Format(info.ci, "{0:00}", Math.Round(fraction * 0.1, 2));
                            cd.AddData(deg + min + sec + "." + frac + (lonLat.y < 0.0 ? "S" : "N"));
                        }
                        else if (info.sType == info.vType[106])
                        {
                            int degrees, minutes, seconds, fraction;
                            Geometry.getDegreesMinutesSeconds(lonLat.y, out degrees, out minutes, out seconds, out fraction);
                            // This form has no hemisphere letter, so a southern latitude carries
                            // a minus sign.
                            string deg = (lonLat.y < 0.0 ? "-" : "") + string.Format(info.ci, "{0:00}", Math.Abs(degrees));
                            string min = string.Format(info.ci, "{0:00}", minutes);
                            string sec = string.Format(info.ci, "{0:00}", seconds);
                            string frac = fraction.ToString(info.ci);
                            cd.AddData(deg + ":" + min + ":" + sec + ":" + frac);
                        }
                        else
                        {
                            cd.AddData(lonLat.y);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Latitude data" + e.ToString())));
            }
        }

        /// <summary>
        /// Mirrors CheckLatitude but uses x of the converted position as the longitude. The packed
        /// form uses E or W instead of a sign.
        /// </summary>
        private void CheckLongtitude(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[42] || info.sType == info.vType[64] || info.sType == info.vType[107])
                {
                    var geodesy = GetGeodesy();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector2D easting_northing = new EVector2D(info.vPoints[idx].x, info.vPoints[idx].y) * 0.01;
                        EVector2D lonLat = geodesy.EN2LonLat_deg(easting_northing);
                        if (info.sType == info.vType[64])
                        {
                            int degrees, minutes, seconds, fraction;
                            Geometry.getDegreesMinutesSeconds(lonLat.x, out degrees, out minutes, out seconds, out fraction);
                            // Degrees are padded to three digits here, since longitude can exceed
                            // 99.
                            string deg = string.Format(info.ci, "{0:000}", Math.Abs(degrees));
                            string min = string.Format(info.ci, "{0:00}", minutes);
                            string sec = string.Format(info.ci, "{0:00}", seconds);
                            string frac = string.Format(info.ci, "{0:00}", Math.Round(fraction * 0.1, 2));
                            cd.AddData(deg + min + sec + "." + frac + (lonLat.x < 0.0 ? "W" : "E"));
                        }
                        else if (info.sType == info.vType[107])
                        {
                            int degrees, minutes, seconds, fraction;
                            Geometry.getDegreesMinutesSeconds(lonLat.x, out degrees, out minutes, out seconds, out fraction);
                            // "{0:00}" is a minimum width, so 5 prints as "05" while 123 still
                            // prints all three digits.
                            string deg = (lonLat.x < 0.0 ? "-" : "") + string.Format(info.ci, "{0:00}", Math.Abs(degrees));
                            string min = string.Format(info.ci, "{0:00}", minutes);
                            string sec = string.Format(info.ci, "{0:00}", seconds);
                            string frac = fraction.ToString(info.ci);
                            cd.AddData(deg + ":" + min + ":" + sec + ":" + frac);
                        }
                        else
                        {
                            cd.AddData(lonLat.x);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add Longtitude data" + e.ToString())));
            }
        }

        /// <summary>
        /// One zone value is computed once and written to every row. It stays "-1" when neither
        /// source below yields one.
        /// </summary>
        private void CheckUTMZone(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[60])
                {
                    string zone = "-1";
                    var referenceSystem = GetGeodesy().GetAlvetroReferenceSystem();
                    if (referenceSystem.EpsgSystem != null)
                    {
                        // A projection name such as "UTM zone 31N" becomes "31" after removing the
                        // prefix and the N and S letters. After that, only digit characters are
                        // kept.
                        if (referenceSystem.EpsgSystem.projection.name.Contains("UTM"))
                        {
                            zone = referenceSystem.EpsgSystem.projection.name.Replace("UTM zone ", "").Replace("N", "").Replace("S", "");
                            IEnumerable<char> digits = zone.Where(char.IsNumber);
                            zone = string.Join("", digits);
                        }
                    }
                    else if (!string.IsNullOrEmpty(referenceSystem.Projection.ZoneLabel))
                    {
                        zone = referenceSystem.Projection.Zone.ToString(CultureInfo.InvariantCulture);
                    }
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        cd.AddData(zone);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add UTM Zone data" + e.ToString())));
            }
        }

        private void CheckDTMDepth(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // Each point is looked up on its own at its x and y, and a found value is divided
                // by 100 before the Z unit conversion.
                if (info.sType == info.vType[68])
                {
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        // int.MinValue is the no-data marker, and it is exported when no surface
                        // is set or the surface has no value there. Note that it is still passed
                        // through the Z unit conversion.
                        double depth = int.MinValue;
                        if (info.sur != null)
                        {
                            depth = info.sur.GetDTMZ(info.vPoints[idx].x, info.vPoints[idx].y);
                            if (depth != int.MinValue)
                                depth /= 100.0;
                        }
                        cd.AddData(GlobalUnitScheme.GetZValue(depth));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DTM Depth data" + e.ToString())));
            }
        }

        private void CheckDTMDepthInterpolated(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // Unlike CheckDTMDepth, all visited points are sent to the surface in one batch
                // call.
                if (info.sType == info.vType[105])
                {
                    // The capacity is the full index span, which is an upper bound when ss is
                    // greater than 1.
                    List<EVector3D> points = new List<EVector3D>(info.i1 - info.i0 + 1);
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector3D point = new EVector3D(info.vPoints[idx]);
                        // z is preset to int.MinValue so that points the surface does not fill
                        // keep the no-data value.
                        point.z = int.MinValue;
                        points.Add(point);
                    }
                    if (info.sur != null)
                    {
                        // The z values are read back from the same list afterwards, so the results
                        // depend on this call writing into the listed points.
                        info.sur.GetDTMZ(points, -1, (geometryProgress)null);
                    }
                    for (int i = 0; i < points.Count; i++)
                    {
                        // A point left unfilled, or all points when there is no surface, gives
                        // int.MinValue * 0.01 = -21474836.48 before the Z conversion.
                        cd.AddData(GlobalUnitScheme.GetZValue(points[i].z * 0.01));
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DTM Depth Interpolated data" + e.ToString())));
            }
        }

        /// <summary>
        /// Types 95 and 96 both call getSurfaceSlope and keep its first or its second output value.
        /// </summary>
        private void CheckDTMSlope(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[95] || info.sType == info.vType[96])
                {
                    // 300 is the default sample size. A DBSurvey surface replaces it with five
                    // times its cell size.
                    double sampleSize = 300.0;
                    DBSurvey survey = info.sur as DBSurvey;
                    if (survey != null)
                    {
                        sampleSize = survey.GetCellsize() * 5;
                    }
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        // int.MinValue is written when there is no surface or the polyline gives
                        // no normal at idx.
                        double slope = int.MinValue;
                        if (info.sur != null)
                        {
                            // The null-conditional call makes normal null when getNormal returns
                            // null, so that row keeps the no-data value.
                            EVector2D normal = Geometry.getNormal(info.vPoints, idx)?.hat();
                            if (normal != null)
                            {
                                double slopeAlong, slopeAcross;
                                info.sur.getSurfaceSlope(new EVector2D(info.vPoints[idx]), sampleSize, 0.0, normal, out slopeAlong, out slopeAcross);
                                if (info.sType == info.vType[95])
                                {
                                    slope = slopeAlong;
                                }
                                if (info.sType == info.vType[96])
                                {
                                    slope = slopeAcross;
                                }
                            }
                        }
                        cd.AddData(slope);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DTM Slope data" + e.ToString())));
            }
        }

        private void CheckDTMSlopeAlongLine(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                // All sample points are gathered first and interpolated in one call, then read
                // back two per row in the same order.
                if (info.sType == info.vType[109])
                {
                    // The sample distance is an editable property of this DataModel in metres, and
                    // it is multiplied by 100 for use with point coordinates.
                    cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Sample Distance Along", this, "DTMSlopeAlongLineSampledistance_m", "Two samples are taken out of the DTM to represent a profile of the DTM. The profile size if the distance between the two sampling points.", 1.0));
                    double sampleDistance_cm = DTMSlopeAlongLineSampledistance_m * 100.0;
                    List<EVector3D> samples = new List<EVector3D>();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector3D first = null;
                        EVector3D second = null;
                        EVector2D normal = Geometry.getNormal(info.vPoints, idx);
                        if (normal != null)
                        {
                            EVector3D direction = new EVector3D(normal).hat();
                            if (direction != null)
                            {
                                // The two samples sit half the sample distance on each side of the
                                // line point along the unit normal.
                                first = info.vPoints[idx] - direction * sampleDistance_cm * 0.5;
                                second = info.vPoints[idx] + direction * sampleDistance_cm * 0.5;
                            }
                        }
                        // Both entries are added for every row, even as null, so the pairs stay
                        // aligned with the rows during read-back.
                        samples.Add(first);
                        samples.Add(second);
                    }
                    // The surface fills the z of each listed sample in place, using the "Average"
                    // mode.
                    info.sur.getdtmz_interpolated(samples, "Average");
                    int i = 0;
                    while (i < samples.Count)
                    {
                        EVector3D first = samples[i++];
                        EVector3D second = samples[i++];
                        double dz = second.z - first.z;
                        // For example, a second sample 100 lower than the first over a distance of
                        // 200 gives atan(0.5), about 26.57 degrees. The angle is positive when the
                        // second sample is lower.
                        double angle_deg = 180.0 * Math.Atan(-dz / sampleDistance_cm) / Math.PI;
                        cd.AddData(angle_deg);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DTM Slope Along Line data" + e.ToString())));
            }
        }

        private void CheckDTMSlopeAcrossLine(DataTypeInfo info, ENMSelectable.ColumnData cd)
        {
            try
            {
                if (info.sType == info.vType[110])
                {
                    // This has the same structure as CheckDTMSlopeAlongLine but with its own
                    // sample-distance property.
                    cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Sample Distance Across", this, "DTMSlopeAcrossLineSampledistance_m", "Two samples are taken out of the DTM to represent a profile of the DTM. The profile size if the distance between the two sampling points.", 1.0));
                    double sampleDistance_cm = DTMSlopeAcrossLineSampledistance_m * 100.0;
                    List<EVector3D> samples = new List<EVector3D>();
                    for (int idx = info.i0; idx <= info.i1; idx += info.ss)
                    {
                        EVector3D first = null;
                        EVector3D second = null;
                        EVector2D normal = Geometry.getNormal(info.vPoints, idx);
                        if (normal != null)
                        {
                            // As in the along-line version, the normal is normalised here, so the
                            // sample spacing matches the sample distance.
                            EVector3D direction = new EVector3D(normal).hat();
                            first = info.vPoints[idx] - direction * sampleDistance_cm * 0.5;
                            second = info.vPoints[idx] + direction * sampleDistance_cm * 0.5;
                        }
                        samples.Add(first);
                        samples.Add(second);
                    }
                    // The interpolated heights are written into the sample list, which is then
                    // read back in pairs as in the along-line version.
                    info.sur.getdtmz_interpolated(samples, "Average");
                    int i = 0;
                    while (i < samples.Count)
                    {
                        EVector3D first = samples[i++];
                        EVector3D second = samples[i++];
                        double dz = second.z - first.z;
                        double angle_deg = 180.0 * Math.Atan(-dz / sampleDistance_cm) / Math.PI;
                        cd.AddData(angle_deg);
                    }
                }
            }
            catch (Exception e)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => GlobalSingleton.LogError("Something went wrong when tried to add DTM Slope Across Line data" + e.ToString())));
            }
        }

        /// <summary>
        /// Separators are not counted by handleTestItemClick. Indices cover the other 17 entries in
        /// this order, with 0 for "New Feature Recording" and 16 for "New Waypoint Profile", so
        /// adding, removing or reordering an entry here needs the same change there.
        /// </summary>
        public void addTestItems(ToolStripItemCollection items)
        {
            items.Add(new ToolStripSeparator());
            items.Add("New Feature Recording");
            ENMSelectable.addSubMenu("NaviPac", items, getNaviPacTestItems, handleNaviPacTestItems);
            ENMSelectable.addSubMenu("Diagnostics", items, getDiagnosticsItems, handleDiagnosticsItemClick);
            ENMSelectable.addSubMenu("Test Forms", items, getFormTestItems, handleFormTestItemClick);
            ENMSelectable.addSubMenu("Test Misc", items, getMiscTestItems, handleMiscTestItemClick);
            ENMSelectable.addSubMenu("Window Layout...", items, getSaveWindowLayoutItems, handleSaveWindowLayoutClick);
            items.Add(new ToolStripSeparator());
            items.Add("Fire Command...");
            items.Add(new ToolStripSeparator());
            items.Add("Dongle Licenses");
            items.Add("Save project to workbench...");
            ToolStripMenuItem masterItem = items.Add("master.csv") as ToolStripMenuItem;
            masterItem.DropDownItems.Add("Workspace Designer", null, (sender, args) => onWorkspaceDesigner());
            ToolStripMenuItem workspacesItem = items.Add("ProgramData Workspaces") as ToolStripMenuItem;
            workspacesItem.DropDownItems.Add("Workspace Editor", null, (sender, args) => onWorkspaceEditor());
            items.Add(new ToolStripSeparator());
            items.Add("New 3D Window");
            items.Add("New Graph View");
            items.Add("New Data View");
            items.Add("New Left/Right Indicator");
            items.Add("New Cross Profile");
            items.Add("New Waypoint Profile");
        }

        /// <summary>
        /// Each check compares the old value and then decrements, so once one action runs, every
        /// later check sees a negative value and is skipped.
        /// </summary>
        public int handleTestItemClick(int nIndex)
        {
            if (nIndex-- == 0)
            {
                onNewFeatureRecording();
            }
            // These five decrements skip the five submenu entries, which have their own handlers.
            nIndex--;
            nIndex--;
            nIndex--;
            nIndex--;
            nIndex--;
            if (nIndex-- == 0)
            {
                onFireCommand();
            }
            if (nIndex-- == 0)
            {
                // Index 7, "Dongle Licenses", opens this designer.
                onDongleDesigner();
            }
            if (nIndex-- == 0)
            {
                onSaveProjectToWorkbench();
            }
            // These two skip the "master.csv" and "ProgramData Workspaces" entries, whose dropdown
            // items have their own click handlers.
            nIndex--;
            nIndex--;
            if (nIndex-- == 0)
            {
                // Index 11, "New 3D Window", opens a new map view.
                onNewMapView();
            }
            if (nIndex-- == 0)
            {
                onNewGraphView();
            }
            if (nIndex-- == 0)
            {
                onNewDataView();
            }
            if (nIndex-- == 0)
            {
                onNewLeftRightIndicator();
            }
            if (nIndex-- == 0)
            {
                onNewCrossProfile();
            }
            if (nIndex-- == 0)
            {
                onNewWaypointProfile();
            }
            // The return value is the input minus 17, so 20 returns 3 and any handled index
            // returns a negative value.
            return nIndex;
        }

        private void onSaveProjectToWorkbench()
        {
            try
            {
                // A null result ends the method without creating anything, as happens when the
                // prompt is cancelled.
                string projectName = EUtil.GetUserString("Name of project?", "Save to workbench", "SomeProject", null);
                if (projectName == null)
                {
                    return;
                }
                // The folder name starts with the current time, so saving the same name twice
                // gives two folders.
                string folder = Path.Combine(getWorkbenchFolder(), DateTime.Now.ToStringVV() + " " + projectName);
                Directory.CreateDirectory(folder);
                // The project path is set before onSaveProject so that the save writes into the
                // new folder.
                _projectFilePath = Path.Combine(folder, projectName + ".nmp");
                onSaveProject();
            }
            catch (Exception ex)
            {
                // Any failure, including a missing workbench folder, is shown to the user instead
                // of being thrown on.
                EMessageBox.ShowError(ex.Message, "Save project to workbench");
            }
        }

        private string getWorkbenchFolder()
        {
            // This is a fixed subfolder of the user profile folder. It is never created here, and
            // an exception is thrown when it does not exist.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "OneDrive - Alvetro A S\\Workbench");
            if (Directory.Exists(folder))
            {
                return folder;
            }
            throw new Exception("Workbench folder does not exist");
        }

        private void onFireCommand()
        {
            FireCommand.s_onFireCommand(null);
        }

        /// <summary>
        /// The order of these names must match the index checks in handleNaviPacTestItems.
        /// </summary>
        private void getNaviPacTestItems(List<string> v)
        {
            v.Add("Enable Live Data Manager");
            v.Add("Connect to NaviPac");
        }

        private void handleNaviPacTestItems(int nIndex)
        {
            if (nIndex-- == 0)
            {
                onEnableLiveDataManager();
            }
            if (nIndex-- == 0)
            {
                // The connection goes to a fixed local host and port.
                onConnectToNaviPac("127.0.0.1", 4884);
            }
        }

        /// <summary>
        /// The order of these names must match the index checks in handleDiagnosticsItemClick.
        /// </summary>
        private void getDiagnosticsItems(List<string> v)
        {
            v.Add("Show timing histograms");
            v.Add("Clear timing histograms");
            v.Add("Open Diagnostics Folder");
            v.Add("SourceCode Issues");
            v.Add("SourceCode Issue count");
        }

        private void handleDiagnosticsItemClick(int nIndex)
        {
            if (nIndex-- == 0)
            {
                onShowTimingHistograms();
            }
            if (nIndex-- == 0)
            {
                onClearTimingHistograms();
            }
            if (nIndex-- == 0)
            {
                onOpenDiagnosticsFolder();
            }
            if (nIndex-- == 0)
            {
                // The last two entries call static SourceCodeChecker members, with null passed as
                // the argument to s_onCodeIssues.
                NaviModel.SourceCodeChecking.SourceCodeChecker.s_onCodeIssues(null);
            }
            if (nIndex-- == 0)
            {
                NaviModel.SourceCodeChecking.SourceCodeChecker.onShowSourceCodeErrorCount();
            }
        }
    }
}
