/*
 * Turns one point of an EPipeLine, chosen by index at construction, into display strings for its
 * position, measurements and condition. Methods that read a pipe list check the index themselves
 * and return NA when it is out of range. Methods that read PipeInformation rely on the constructor
 * having indexed that array. addStatus writes labelled rows into a HoverTextFormatter, either
 * measuring against the survey surface when the burial status is Unknown or reporting the stored
 * classification.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    class PipeInformationFormater
    {
        IEnumerable<double> m_vKPList;
        EPipeLine pipe;
        EPipeLine.PipeInformation pi;
        int i;
        List<string> m_vPointList_Types;
        private List<EVector3D> m_vPoints_cm;

        /// <summary>
        /// Indexes m_PipeInformation directly, so i must be valid for that array or construction
        /// throws; the other lists are kept and checked per call.
        /// </summary>
        public PipeInformationFormater(EPipeLine pipe, int i)
        {
            m_vKPList = pipe.m_vKPList;
            this.pipe = pipe;
            pi = pipe.m_PipeInformation[i];
            this.i = i;
            m_vPointList_Types = pipe.m_vPointList_Types;
            m_vPoints_cm = pipe.m_vPoints_cm;
        }

        /// <summary>
        /// ElementAt walks the sequence, so an out-of-range i is caught first and gives NA.
        /// </summary>
        public string kp()
        {
            if (0 <= i && i < m_vKPList.Count())
            {
                return EUtil.FormatWithKPUnit(m_vKPList.ElementAt(i), 5, false);
            }
            return "NA";
        }

        public string diameter()
        {
            return GlobalUnitScheme.GetXYValueText(pipe.getPipeDiameterAt_cm(i) * 0.01, 2, true, true);
        }

        /// <summary>
        /// time, date and clock format the same track time three ways, each returning N/A when the
        /// point has no track record.
        /// </summary>
        public string time()
        {
            if (pi.trackRecord == null) return "N/A";
            return pi.trackRecord.time.ToStringAA();
        }
        public string date()
        {
            if (pi.trackRecord == null) return "N/A";
            return pi.trackRecord.time.ToStringVV();
        }
        public string clock()
        {
            if (pi.trackRecord == null) return "N/A";
            return pi.trackRecord.time.ToStringZZ();
        }
        public string quality()
        {
            // With quality OK and no user override, this reads OK (Calc).
            return $"{pi.m_sQuality} ({(pi.m_bUserQuality ? "User" : "Calc")})";
        }

        public string flexion()
        {
            // N2 with the invariant culture gives two decimals and comma grouping in any locale;
            // for example, 1234.5 becomes 1,234.50 deg.
            return pi.m_dAngle.ToString("N2", CultureInfo.InvariantCulture) + " deg";
        }
        public string flexH()
        {
            return pi.m_dFlexH.ToString("N2", CultureInfo.InvariantCulture) + " deg";
        }
        public string flexV()
        {
            return pi.m_dFlexV.ToString("N2", CultureInfo.InvariantCulture) + " deg";
        }
        public string distanceToNearestPipetracker()
        {
            // int.MaxValue marks a point with no stored distance and shows NA.
            if (pi.m_dDistanceToPipeObservation_m == int.MaxValue)
            {
                return "NA";
            }
            return GlobalUnitScheme.GetXYValueText(pi.m_dDistanceToPipeObservation_m, 2, true, true);
        }

        public string basedon()
        {
            if (0 <= i && i < m_vPointList_Types.Count)
            {
                string res = m_vPointList_Types[i];
                // Stored type User is shown as Manual; other types pass through, so points made by
                // PipeImporter show Unknown.
                if (res == "User")
                {
                    res = "Manual";
                }
                return res;
            }
            return "NA";
        }

        public string easting()
        {
            if (0 <= i && i < m_vPoints_cm.Count)
            {
                return (m_vPoints_cm[i].x * 0.01).FormatWithXYUnit(true);
            }
            return "NA";
        }

        public string northing()
        {
            if (0 <= i && i < m_vPoints_cm.Count)
            {
                return (m_vPoints_cm[i].y * 0.01).FormatWithXYUnit(true);
            }
            return "NA";
        }

        public string depth()
        {
            return (pi.m_dTopOfPipe_cm * 0.01).FormatWithZUnit();
        }

        public string status()
        {
            return pi.m_sBurialStatus;
        }

        /// <summary>
        /// A value of 1e300 from getDccAt is shown as NA, as is any exception it throws.
        /// </summary>
        public string dcc()
        {
            string sNA = "NA";
            try
            {
                double dDCC = pipe.getDccAt(i);
                if (dDCC == 1e300)
                {
                    return sNA;
                }
                return dDCC.FormatWithXYUnit(true);
            }
            catch (Exception)
            {
            }
            return sNA;
        }

        public void addStatus(HoverTextFormatter hf)
        {
            // Any exception ends the method silently, keeping rows already added to hf.
            try
            {
                EFlagLine lineCOV = null;
                EFlagLine lineInnerLeft = null;
                EFlagLine lineInnerRight = null;

                // Picks the cover line and both inner seabed lines. If several share a type, the
                // last one seen wins; a type not found stays null for GetDepthOfBurial_cm.
                foreach (var child in pipe.getSelectables<EFlagLine>())
                {
                    EFlagLine line = child as EFlagLine;
                    switch (line.lineType)
                    {
                        case EDigitizedLine.Types.Cover:
                            lineCOV = line;
                            break;

                        case EDigitizedLine.Types.LeftSeabedInner:
                            lineInnerLeft = line;
                            break;

                        case EDigitizedLine.Types.RightSeabedInner:
                            lineInnerRight = line;
                            break;
                    }
                }

                double pipeDiameter = pipe.getPipeDiameterAt_cm(i);

                // With no stored classification, the condition is measured. The survey is sampled
                // two diameters to each side along the pipe normal, and the two values are
                // averaged. This is compared with zPipe, the point z minus half a diameter. For
                // imported points, that recovers the file depth times 100, because
                // createPipeFromRecords added the same half diameter.
                if (pi.m_sBurialStatus == "Unknown")
                {
                    // get the outer points
                    EVector3D vOuterLeftPoint = new EVector3D(m_vPoints_cm[i] + pipe.getNormalAt(i) * (pipeDiameter * 2.0));
                    EVector3D vOuterRightPoint = new EVector3D(m_vPoints_cm[i] - pipe.getNormalAt(i) * (pipeDiameter * 2.0));

                    BaseSurvey survey = pipe.getParent<DataModel>()?.GetSurvey();
                    // Without a parent DataModel or survey, nothing is added for an Unknown point.
                    if (survey != null)
                    {
                        double zLeft = survey.GetFastZ(vOuterLeftPoint.x, vOuterLeftPoint.y);
                        double zRight = survey.GetFastZ(vOuterRightPoint.x, vOuterRightPoint.y);

                        double zSurvey = (zLeft + zRight) / 2.0;

                        double zPipe = m_vPoints_cm[i].z - pipeDiameter * 0.5;

                        hf.add("Condition", pi.m_sBurialSource);
                        // Example with diameter 50 and zPipe 200: a survey average of 150 gives
                        // Cover 0.50. An average of 230 gives a gap of 30, which is not over 50,
                        // so Exposed 0.30. An average of 280 gives a gap of 80, so Free span
                        // (80−50)×0.01 = 0.30.
                        if (zSurvey < zPipe)
                        {
                            double zBurialDepth = (zPipe - zSurvey) * 0.01;
                            hf.add("Cover", GlobalUnitScheme.GetZValueText(zBurialDepth, 2, true, true));
                        }
                        else
                        {
                            double zFreespanHeight = zSurvey - zPipe;
                            if (zFreespanHeight > pipeDiameter)
                            {
                                // is freespan m
                                double zReveal = (zFreespanHeight - pipeDiameter) * 0.01;
                                hf.add("Free span", GlobalUnitScheme.GetZValueText(zReveal, 2, true, true));
                            }
                            else
                            {
                                // is exposed m
                                hf.add("Exposed", GlobalUnitScheme.GetZValueText(zFreespanHeight * 0.01, 2, true, true));
                            }
                        }
                    }
                }
                else
                {
                    // Covered, Exposed and Freespan each add one height row; any other status adds
                    // only the Condition row.
                    hf.add("Condition", $"{pi.m_sBurialStatus} ({pi.m_sBurialSource})");
                    if (pi.m_sBurialStatus == "Covered")
                    {
                        double zBurialDepth = (pipe.GetDepthOfBurial_cm(i, lineCOV, lineInnerLeft, lineInnerRight)) * 0.01;
                        hf.add("Depth of Burial", GlobalUnitScheme.GetZValueText(zBurialDepth, 2, true, true));
                    }

                    if (pi.m_sBurialStatus == "Exposed")
                    {
                        double height = (pi.m_dInnerAverage_cm - pi.m_dTopOfPipe_cm) * 0.01;
                        hf.add("Exposed Height", GlobalUnitScheme.GetZValueText(height, 2, true, true));
                    }
                    if (pi.m_sBurialStatus == "Freespan")
                    {
                        // Freespan height also subtracts the diameter. Inner average 300, top 200
                        // and diameter 50 give (300−250)×0.01 = 0.50.
                        double height = (pi.m_dInnerAverage_cm - (pi.m_dTopOfPipe_cm + pipeDiameter)) * 0.01;
                        hf.add("Free Span Height", GlobalUnitScheme.GetZValueText(height, 2, true, true));
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
