/*
 * Places each pipe point in a KP range and then derives per-point status from the result.
 * Alignment takes the first source that covers the point, in this order: a digitized pipe line, a
 * digitized cover line, pipetracker observations, and finally the runline over the survey surface.
 * The collection step then fills m_PipeInformation with top-of-pipe, quality, burial-error,
 * flexion and KP values. It reads the source tags that alignment writes into m_vPointList_Types,
 * so it runs after alignment. It ends by folding the per-point statuses into KP ranges for the
 * axis window. All steps index the same parallel per-point lists: m_vPoints_cm, m_vKPList,
 * m_vPointList_Types, m_vDirtyPointList and m_PipeInformation. Flag-line creation and pipe file
 * saving sit alongside.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Model.Line;
using SelroNor;
using Alvetro.Utils;
using NaviModel.ProjectTree;
using NaviModel.Runline;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        #region Aligning points

        /// <summary>
        /// Same source priority as AlignToObservations, with three differences: it uses the runline
        /// passed in, it writes straight into m_vPoints_cm, and it leaves any z still invalid after
        /// interpolation as the invalid marker instead of setting it to 0.
        /// </summary>
        public void AlignScanSetToObservations(double kp0, double kp1, bool bAlignChildren, Runline.NMRunline kpp)
        {
            // Without the pipe feature the method returns before anything is changed.
            if(!CheckForPipeDongle())
                return;
            int iBeg, iEnd;
            // Converts the KP interval to point indices; when no point falls inside, iBeg ends up
            // greater than iEnd and nothing is aligned.
            CalculateIndexRange(kp0, kp1, out iBeg, out iEnd);
            if (iBeg > iEnd)
                return;
            GlobalSingleton.LogMessage("Aligning pipe points [" + iBeg + ".." + iEnd + "] to observations");
            // Both candidate lists are collected once for the whole KP range and reused for every
            // point, so only lines and ranges overlapping kp0..kp1 are ever considered.
            List<EDigitizedLine> vDigiLines = getDigitizedLinesInRange(kp0, kp1);
            List<PipeTrackerRange> vRangeLines = getPipetrackerRangesInRange(kp0, kp1);
            PipetrackerManager ptm = GlobalSingleton.DataModel.GetPipeTrackerManager(false);
            ECrashLog.sLogMessage(vDigiLines.Count + " digitized lines in range");
            ECrashLog.sLogMessage(vRangeLines.Count + " pipetracker ranges");
            for (int i = iBeg; i <= iEnd; i++)
            {
                // A point whose m_vDirtyPointList entry is true is skipped unless the recalc flag
                // on RecalcPipeRangeForm is set. Every point that gets aligned ends with the entry
                // false, so it is processed again on the next call.
                if (!m_vDirtyPointList[i] || RecalcPipeRangeForm.m_bRecalcUserMovedFlags)
                {
                    double kp = m_vKPList[i];
                    EPlane plane = kpp.getPlaneAtKp(kp);
                    bool bAligned = false; // Used instead of break; statements = to easier mod of code
                    bool bKeepTrying = false;
                    // Cleared first so that only a digitized pipe line match leaves a burial
                    // status; the other sources keep it empty.
                    m_PipeInformation[i].m_sAlignedBurialStatus = "";
                    // The maximum flag distance is converted from metres to centimetres and
                    // squared, to compare against squared distances without a square root.
                    // Example: 2 m gives 200 cm and 40000 cm².
                    double dMaxDistSq = GetDataModel().projectSettings.pipeSettings.m_dMaximumFlagDistance_m * 100.0 * GetDataModel().projectSettings.pipeSettings.m_dMaximumFlagDistance_m * 100.0;
                    // Find if observation is from a digitized pipe line
                    if (!bAligned)
                    {
                        // Starts at the largest double so the first in-limit pipe line is always
                        // taken; after that, a later line replaces it only if it is no farther
                        // away.
                        double dMinDistSq = double.MaxValue;
                        // The runline position is in metres and is scaled to centimetres. The
                        // candidates are compared to it horizontally only, so z differences do not
                        // affect which line wins.
                        EVector3D poscm = kpp.KpToPosition(kp) * 100.0;
                        
                        foreach (EDigitizedLine digiLine in vDigiLines)
                        {
                            if (digiLine.m_type == EDigitizedLine.Types.Pipe && digiLine.m_dMinKP <= kp && kp <= digiLine.m_dMaxKP)
                            {
                                // The point on the digitized line at this point's KP, obtained
                                // from the line's KP-sorted vertices.
                                EVector3D pointcm = Geometry.PointAlongLine(digiLine.m_vSortedPoints, digiLine.m_vSortedKps, m_vKPList[i]);
                                double dHorizontalDistSq = poscm.squaredHorizontalDistance(pointcm);
                                // Skips lines beyond the limit or farther than the best so far.
                                // The braced block below is the body that runs for the new closest
                                // line, and an equal distance lets the later line win.
                                if (dHorizontalDistSq > dMaxDistSq || dHorizontalDistSq > dMinDistSq) continue;
                                {
                                    dMinDistSq = dHorizontalDistSq;
                                    m_vPoints_cm[i] = pointcm;
                                    ECrashLog.sLogAssert(m_vPoints_cm[i] != null, 67758431);
                                    // InterpolateZ keeps x and y but marks z invalid so it is
                                    // filled after the loop. PipetrackerZ keeps the point but asks
                                    // the pipetracker step to replace only its z.
                                    switch (digiLine.EModel.m_GetZFrom)
                                    {
                                        case GetZOptions.InterpolateZ:
                                            m_vPoints_cm[i].z = EVector3D.INVALID_Z_COORD;
                                            break;
                                        case GetZOptions.PipetrackerZ:
                                            bKeepTrying = true;
                                            break;
                                    }
                                    m_PipeInformation[i].m_sAlignedBurialStatus = digiLine.EModel.burialMode;
                                    m_vPointList_Types[i] = "Digitized";
                                    bAligned = true;
                                }
                            }
                        }
                    }
                    // Check for cover digitized line if pipe is not digitized
                    if (!bAligned)
                    {
                        foreach (EDigitizedLine digiLine in vDigiLines)
                        {
                            if (digiLine.m_type == EDigitizedLine.Types.Cover && digiLine.m_dMinKP <= kp && kp <= digiLine.m_dMaxKP)
                            {
                                // Only the first cover line covering this KP is used. Its z is
                                // raised by the model's distance, converted from metres to
                                // centimetres; for example, 0.5 m adds 50 cm.
                                m_vPoints_cm[i] = Geometry.PointAlongLine(digiLine.m_vSortedPoints, digiLine.m_vSortedKps, m_vKPList[i]);
                                m_vPoints_cm[i].z += digiLine.EModel.m_GetZDist * 100.0;
                                m_vPointList_Types[i] = "CoverLine";
                                bAligned = true;
                                break;
                            }
                        }
                    }
                    // Reached when nothing has matched yet, or when a digitized pipe line asked
                    // for pipetracker z. In the second case bAligned is already true, so the
                    // tracker replaces only z.
                    if (!bAligned || bKeepTrying)
                    {
                        // The result overwrites bAligned. When there is no tracker manager or no
                        // range has an observation here, the incoming value comes back unchanged.
                        bAligned = alignToPipetracker(vRangeLines, ptm, plane, i, bAligned, kp);
                    }
                    if (!bAligned)
                    {
                        // Last resort. It succeeds whenever the project has a runline, so a point
                        // stays unaligned only without one.
                        bAligned = alignToRunline(i, bAligned, kp);
                    }
                    if (bAligned)
                    {
                        // Marks the point as handled; see the skip condition at the top of the
                        // loop.
                        m_vDirtyPointList[i] = false;
                    }
                    ECrashLog.sLogAssert(m_vPoints_cm[i] != null, 45832432);
                    // -2147483648 = EVector.INVALID_Z_COORD
                    if (m_vPoints_cm[i].z != -2147483648)
                    {
                        // Adds half the pipe diameter to every z except the invalid marker.
                        // Example: a 40 cm pipe raises z by 20 cm. GetDistanceToPipetracker
                        // subtracts this offset again.
                        m_vPoints_cm[i].z += getPipeDiameterAt_cm(i) * 0.5;
                    }
                }
            }

            // Runs after the loop so invalid z values are handled against the finished point list;
            // any it cannot fill remain invalid here.
            Geometry.InterpolateInvalid_z(m_vPoints_cm, EVector3D.INVALID_Z_COORD);
            m_polyline.m_vPoints = m_vPoints_cm;
            // The polyline receives the whole list but is only told that the aligned index range
            // changed.
            m_polyline.UpdateRange(iBeg, iEnd);
            if (bAlignChildren)
            {
                // Child flag lines are realigned over the same KP range, passing on the recalc
                // flag.
                var vFlags = getSelectables<EFlagLine>();
                foreach (EFlagLine flag in vFlags)
                {
                    flag.AlignFlags_kp(kp0, kp1, RecalcPipeRangeForm.m_bRecalcUserMovedFlags);
                }
            }
            // The bounding box is rebuilt from every point, not just the aligned range, because
            // points outside the range still belong to the pipe.
            m_BoundingBox_cm.Reset();
            m_BoundingBox_cm.Add(m_vPoints_cm);
        }

        /// <summary>
        /// Main alignment entry point. It looks up the runline itself and delegates cover lines and
        /// child flags to helpers. After interpolation it sets any z that is still invalid to 0.
        /// </summary>
        public void AlignToObservations(double kp0, double kp1, bool bAlignChildren)
        {
            if (!CheckForPipeDongle())
                return;
            
            Runline.NMRunline kpp = GetKpProvider();
            // Every source falls back on runline positions and planes, so without a runline the
            // method returns before changing anything.
            if (kpp == null)
            {
                GlobalSingleton.LogError("No runline in project, cannot calculate pipeline.");
                return;
            }
            // This copies only the reference: tempvPoints_cm and m_vPoints_cm are the same list.
            // Writes made here and writes made by alignToPipetracker and alignToRunline through
            // m_vPoints_cm all land in it.
            List<EVector3D> tempvPoints_cm = m_vPoints_cm;
            int iBeg, iEnd;
            CalculateIndexRange(kp0, kp1, out iBeg, out iEnd);
            if (iBeg > iEnd)
                return;
            GlobalSingleton.LogMessage("Aligning pipe points [" + iBeg + ".." + iEnd + "] to observations");
            List<EDigitizedLine> vDigiLines = getDigitizedLinesInRange(kp0, kp1);
            List<PipeTrackerRange> vRangeLines = getPipetrackerRangesInRange(kp0, kp1);
            PipetrackerManager ptm = GlobalSingleton.DataModel.GetPipeTrackerManager(false);
            ECrashLog.sLogMessage(vDigiLines.Count + " digitized lines in range");
            ECrashLog.sLogMessage(vRangeLines.Count + " pipetracker ranges");
            for (int i = iBeg; i <= iEnd; i++)
            {
                if (!m_vDirtyPointList[i] || RecalcPipeRangeForm.m_bRecalcUserMovedFlags)
                {
                    double kp = m_vKPList[i];
                    EPlane plane = kpp.getPlaneAtKp(kp);
                    bool bAligned = false; // Used instead of break; statements = to easier mod of code
                    bool bKeepTrying = false;
                    m_PipeInformation[i].m_sAlignedBurialStatus = "";
                    double dMaxDistSq = GetDataModel().projectSettings.pipeSettings.m_dMaximumFlagDistance_m * 100.0 * GetDataModel().projectSettings.pipeSettings.m_dMaximumFlagDistance_m * 100.0;
                    
                    // Find if observation is from a digitized pipe line
                    if (!bAligned)
                    {
                        double dMinDistSq = double.MaxValue;
                        EVector3D poscm = kpp.KpToPosition(kp) * 100.0;
                        
                        foreach (EDigitizedLine digiLine in vDigiLines)
                        {
                            if (digiLine.m_type == EDigitizedLine.Types.Pipe && digiLine.m_dMinKP <= kp && kp <= digiLine.m_dMaxKP)
                            {
                                EVector3D pointcm = Geometry.PointAlongLine(digiLine.m_vSortedPoints, digiLine.m_vSortedKps, m_vKPList[i]);
                                double dHorizontalDistSq = poscm.squaredHorizontalDistance(pointcm);
                                if (dHorizontalDistSq > dMaxDistSq || dHorizontalDistSq > dMinDistSq) continue;
                                {
                                    dMinDistSq = dHorizontalDistSq;
                                    tempvPoints_cm[i] = pointcm;
                                    ECrashLog.sLogAssert(tempvPoints_cm[i] != null, 67758431);
                                    
                                    switch (digiLine.EModel.m_GetZFrom)
                                    {
                                        case GetZOptions.InterpolateZ:
                                            tempvPoints_cm[i].z = EVector3D.INVALID_Z_COORD;
                                            break;
                                        case GetZOptions.PipetrackerZ:
                                            bKeepTrying = true;
                                            break;
                                    }

                                    m_PipeInformation[i].m_sAlignedBurialStatus = digiLine.EModel.burialMode;
                                    
                                    m_vPointList_Types[i] = "Digitized";
                                    bAligned = true;
                                }
                            }
                        }
                    }
                    // Check for cover digitized line if pipe is not digitized
                    if (!bAligned)
                    {
                        // Falls back to a digitized cover line only when no pipe line was within
                        // range.
                        bAligned = alignToCoverLines(vDigiLines, tempvPoints_cm, i, kp);
                    }
                    if (!bAligned || bKeepTrying)
                    {
                        bAligned = alignToPipetracker(vRangeLines, ptm, plane, i, bAligned, kp);
                    }
                    if (!bAligned)
                    {
                        bAligned = alignToRunline(i, bAligned, kp);
                    }
                    if (bAligned)
                    {
                        m_vDirtyPointList[i] = false;
                    }
                    
                    ECrashLog.sLogAssert(tempvPoints_cm[i] != null,45832432);
                    
                    // -2147483648 = EVector.INVALID_Z_COORD
                    if (tempvPoints_cm[i].z != -2147483648)
                    {
                        tempvPoints_cm[i].z += getPipeDiameterAt_cm(i) * 0.5;
                    }
                }
            }
            
            Geometry.InterpolateInvalid_z(tempvPoints_cm, EVector3D.INVALID_Z_COORD);
            // Any point that interpolation left with the invalid marker gets z = 0. After this
            // loop no point in the list carries the marker.
            foreach (var point in tempvPoints_cm)
            {
                if (point.z == EVector3D.INVALID_Z_COORD)
                {
                    point.z = 0;
                }
            }
            
            m_polyline.m_vPoints = tempvPoints_cm;
            m_polyline.UpdateRange(iBeg, iEnd);
            if (bAlignChildren)
            {
                // Realigns child flag lines after the pipe polyline has been updated, so they see
                // the new points.
                AlignChildren(kp0, kp1);
            }
            m_BoundingBox_cm.Reset();
            // Reassigns the same list object. The bounding box below is then rebuilt from all
            // points.
            m_vPoints_cm = tempvPoints_cm;
            m_BoundingBox_cm.Add(m_vPoints_cm);
        }
        // Helperfunctions for AlignToObservations
        #region Helperfunctions

        private bool alignToCoverLines(List<EDigitizedLine> vDigiLines, List<EVector3D> tempvPoints_cm, int i, double kp)
        {
            // Returns at the first cover line whose KP span contains kp. The list order decides
            // between overlapping cover lines, and false means none covers this point.
            foreach (EDigitizedLine digiLine in vDigiLines)
            {
                if (digiLine.m_type == EDigitizedLine.Types.Cover && digiLine.m_dMinKP <= kp && kp <= digiLine.m_dMaxKP)
                {
                    tempvPoints_cm[i] = Geometry.PointAlongLine(digiLine.m_vSortedPoints, digiLine.m_vSortedKps, m_vKPList[i]);
                    // The model's z distance is in metres and is added in centimetres.
                    tempvPoints_cm[i].z += digiLine.EModel.m_GetZDist * 100.0;
                    m_vPointList_Types[i] = "CoverLine";
                    return true;
                }
            }

            return false;
        }

        private void AlignChildren(double kp0, double kp1)
        {
            // ToArray takes a snapshot, so the loop does not run over the live child collection
            // while each flag realigns.
            var vFlags = getSelectables<EFlagLine>().ToArray();
                    foreach (EFlagLine flag in vFlags)
                    {
                        flag.AlignFlags_kp(kp0, kp1, RecalcPipeRangeForm.m_bRecalcUserMovedFlags);
                    }
        }

        /// <summary>
        /// Places the point on the runline at kp. z comes from the survey surface plus
        /// m_dAlignBelowDTM_m. With no runline it returns bAligned unchanged.
        /// </summary>
        private bool alignToRunline(int i, bool bAligned, double kp)
        {
            Runline.NMRunline kpp = GetKpProvider();
            if (kpp != null)
            {
                BaseSurvey survey = GetDataModel().GetSurvey();
                EVector3D poscm = kpp.KpToPosition(kp) * 100.0;
                if (survey != null)
                {
                    // When the survey has no valid z at this position, 0 is used as the surface
                    // level.
                    double z = survey.GetBestZ(poscm.x, poscm.y, "Average", 100000);
                    if (z == EVector3D.INVALID_Z_COORD)
                    {
                        z = 0.0;
                    }
                    // Example: a surface at -5000 cm and an offset of -1.5 m give z = -5150 cm.
                    poscm.z = z + ((m_dAlignBelowDTM_m) * 100.0);
                }
                else
                {
                    // Without a survey, z is set to 0 and no below-surface offset is applied.
                    poscm.z = 0.0;
                }

                m_vPoints_cm[i] = poscm;
                m_vPointList_Types[i] = "Runline";
                bAligned = true;
            }

            return bAligned;
        }

        /// <summary>
        /// Returns the incoming aligned state when there is no tracker manager.
        /// Callers may overwrite their aligned state with the result.
        /// </summary>
        private bool alignToPipetracker(List<PipeTrackerRange> vRangeLines, PipetrackerManager ptm, EPlane plane, int i, bool bAligned, double kp)
        {
            // Tracker alignment needs a manager; without one the caller's state is returned as is.
            if (ptm == null)
            {
                return bAligned;
            }
            // With the filter on, the plane at kp is used instead of the per-range KP
            // observations, and vRangeLines is ignored.
            if (m_bUseFilter)
            {
                return alignToFilteredPipetracker(ptm, plane, i, bAligned);
            }
            foreach (PipeTrackerRange pipeTrackerRange in vRangeLines)
            {
                // A null return means this range has no observation at kp, so the next range is
                // tried.
                EVector3D pointcm = pipeTrackerRange.getObservationAtKp(kp);
                if (pointcm == null) continue;
                // Only the first range with an observation is used. It replaces the whole point
                // when nothing was aligned; otherwise it replaces only z and keeps the x and y
                // from the digitized line.
                if (!bAligned)
                {
                    m_vPoints_cm[i] = pointcm;
                    m_vPointList_Types[i] = "Pipe_tracker";
                    bAligned = true;
                    break;

                }
                m_vPoints_cm[i].z = pointcm.z;
                m_vPointList_Types[i] = "Pipe_tracker";
                break;
            }
            return bAligned;
        }
        
        private bool alignToFilteredPipetracker(PipetrackerManager ptm, EPlane plane, int i, bool bAligned)
        {
            // Asks the manager for the filtered tracker position where the runline plane at this
            // KP cuts it; null leaves the point and the aligned state untouched.
            EVector3D vPointAtPlane = ptm.getFilteredPointAtPlane(plane);
            if (vPointAtPlane == null)
            {
                return bAligned;
            }
            // if not aligned then aligned
            if (bAligned == false)
            {
                // Not yet aligned, so the whole filtered point is taken.
                m_vPoints_cm[i] = vPointAtPlane;
            }
            // else aligned
            else
            {
                // Already placed by a digitized line, so only the tracker z is taken.
                m_vPoints_cm[i].z = vPointAtPlane.z;
            }
            m_vPointList_Types[i] = "Pipe_tracker";
            // aligned
            return true;
        }

        #endregion
        #endregion
        #region Pipe information functions

        /// <summary>
        /// Nothing is done for an empty pipe. The extra true argument is passed on to
        /// CalculateIndexRange, and an empty index range is skipped.
        /// </summary>
        public void CollectPipeInformation_kp(double kpbeg, double kpend, bool findQuality, bool findBurial)
        {
            if (m_vKPList.Count > 0)
            {
                int iBeg, iEnd;
                CalculateIndexRange(kpbeg, kpend, out iBeg, out iEnd, true);
                if (iBeg <= iEnd)
                {
                    CollectPipeInformation_index(iBeg, iEnd, findQuality, findBurial, true);
                }
            }
        }

        public void CollectPipeInformation(bool findQuality, bool findBurial)
        {
            // Covers every point. For an empty pipe, iEnd is -1 and the per-point loop in
            // UpdatePipeInfo does not run.
            CollectPipeInformation_index(0, m_vPoints_cm.Count - 1, findQuality, findBurial, true);
        }

        private void calculateTrackRecords()
        {
            // Recomputes the track record for every point, independent of any KP range.
            for (int i = 0; i <= m_vPoints_cm.Count - 1; i++)
            {
                m_PipeInformation[i].trackRecord = CalculateTrackRecord(i);
            }
        }
        
        public void CollectPipeInformation_index(int iBeg, int iEnd, bool findQuality, bool findBurial, bool calcdcc = true)
        {
            // Per-point information must exist before anything can be filled in.
            if (m_PipeInformation == null)
            {
                return;
            }

            // The per-point lists are indexed in parallel, so their lengths are checked against
            // each other before any index is used.
            ECrashLog.sLogAssert(m_vPoints_cm.Count == m_PipeInformation.Length, 57834231);
            ECrashLog.sLogAssert(m_vPoints_cm.Count == m_vPointList_Types.Count, 78456213);
            ECrashLog.sLogAssert(m_vPoints_cm.Count == m_vKPList.Count, 87626587);
            
            var flags = wGetChildsOfType(typeof(EFlagLine));
            if (flags != null && flags.Count > 0)
            {
                // Burial status is derived from flag lines only when the pipe has at least one
                // EFlagLine child.
                FindBurialStatus(iBeg, iEnd, findBurial);
            }

            bool bOverwriteBurial = false;
            // Both null-conditional steps matter: with no data model or settings, burial status is
            // not overwritten from point sources.
            ProjectSettings.PipeSettings pipeSettings = GetDataModel()?.projectSettings?.pipeSettings;
            if (pipeSettings != null)
            {
                bOverwriteBurial = pipeSettings.m_bManuelBurialFromLines;
            }

            EFlagLine flagL, flagR, tempFlag;
            // Only the left and right flags are passed on; tempFlag is not used here.
            getFlags(out flagL, out flagR, out tempFlag);

            UpdatePipeInfo(iBeg, iEnd, findQuality, bOverwriteBurial, calcdcc, flagL, flagR);

            // Rebuilds the KP-axis status ranges over the whole pipe, not only iBeg..iEnd.
            UpdateKpAxisWindow();
        }

        private void UpdatePipeInfo(int iBeg, int iEnd, bool findQuality, bool bOverWriteBurial, bool calcdcc, EFlagLine flagL, EFlagLine flagR)
        {
            // The manager, range list and box list are all null when no tracker manager exists;
            // GetDistanceToPipetracker then skips the search.
            PipetrackerManager ptm = GetDataModel()?.GetPipeTrackerManager(false);
            List<PipeTrackerRange> ranges = ptm?.getSelectables<PipeTrackerRange>();
            List<EBoundingBox> nodeboxes = ranges?.Select(x => x.GetBoundingBox()).ToList();

            // A box tree over the tracker ranges' bounding boxes is built once for the whole loop
            // and shared by the nearest-point searches.
            EBoxTree bt = new EBoxTree();
            bt.SetNodeBoxes(nodeboxes);

            for (int i = iBeg; i <= iEnd; i++)
            {
                // Indices are clamped: negative ones are skipped and the loop stops at the end of
                // m_PipeInformation, so callers may pass a loose range.
                if (i < 0) continue;
                if (i >= m_PipeInformation.Length) break;
                PipeInformation pi = m_PipeInformation[i];
                pi.m_dTopOfPipe_cm = getTOP_cm(i);
                pi.trackRecord = CalculateTrackRecord(i);

                double dMinDist_cm = GetDistanceToPipetracker(i, pi, ptm, bt, ranges);

                // Must run before CalcPossibleBurialError, because it may overwrite the burial
                // status that the error check reads.
                AsignQuality(i, pi, dMinDist_cm, findQuality, bOverWriteBurial);

                CalcPossibleBurialError(i, pi, flagL, flagR);

                CalcAngleBetweenPoints(i, pi);

                if (calcdcc)
                    CalcDcc(i, pi);
            }
        }

        private double GetDistanceToPipetracker(int i, PipeInformation pi, PipetrackerManager ptm, EBoxTree bt, List<PipeTrackerRange> ranges)
        {
            double dMinDist_cm = double.MaxValue;
            if (ptm != null)
            {
                int index;
                // Searches the tracker ranges through the box tree for the nearest good point;
                // null means none was found.
                EVector3D closestGoodPoint = ptm.FindNearestGoodPoint(m_vPoints_cm[i], ranges, bt, out index);
                if (closestGoodPoint != null)
                {
                    EVector3D point = new EVector3D(m_vPoints_cm[i]);
                    // Removes the half-diameter offset added during alignment, so the point is
                    // compared at the level the tracker observed.
                    point.z = point.z - (getPipeDiameterAt_cm(i) * 0.5);
                    dMinDist_cm = closestGoodPoint.Distance(point);
                }
            }

            // Stored in metres when a point was found, otherwise int.MaxValue. The returned value
            // stays in centimetres, or double.MaxValue when nothing was found.
            if (dMinDist_cm != double.MaxValue)
            {
                pi.m_dDistanceToPipeObservation_m = dMinDist_cm / 100.0;
            }
            else
            {
                pi.m_dDistanceToPipeObservation_m = int.MaxValue;
            }

            return dMinDist_cm;
        }



        private void AsignQuality(int i, PipeInformation pi, double dMinDist_cm, bool findQuality, bool bOverWriteBurial)
        {
            // With findQuality false the existing quality, the user-quality flag and the burial
            // status are all left as they are.
            if (findQuality)
            {
                // Quality follows the alignment source tag. Digitized points are OK and cover-line
                // points are NA, and either may force the burial status when manual burial from
                // lines is on.
                if (m_vPointList_Types[i].Contains("Digitized"))
                {
                    pi.m_sQuality = "OK";
                    if (bOverWriteBurial)
                    {
                        pi.m_sBurialStatus = "Exposed";
                    }
                }
                else if (m_vPointList_Types[i].Contains("CoverLine"))
                {
                    pi.m_sQuality = "NA";
                    if (bOverWriteBurial)
                    {
                        pi.m_sBurialStatus = "Covered";
                    }
                }
                else if (dMinDist_cm <= m_dAcceptableDistanceToPiP_m * 100.0)
                {
                    pi.m_sQuality = "OK";
                }
                else
                {
                    pi.m_sQuality = "NA";
                }

                // Quality computed here counts as automatic.
                pi.m_bUserQuality = false;
            }
        }

        private void CalcPossibleBurialError(int i, PipeInformation pi, EFlagLine flagL, EFlagLine flagR)
        {
            if (i < 0)
                return;
            if (i >= m_vPoints_cm.Count)
                return;
            // Needs both side flags. Each early return leaves the previous error flag untouched.
            if (flagL == null || flagR == null)
                return;
            // The flag point lists are indexed with the pipe index, so their lengths must match
            // the pipe; otherwise the counts are logged and the point is skipped.
            if (flagL.m_vPointList_cm.Count != m_vPoints_cm.Count || flagR.m_vPointList_cm.Count != m_vPoints_cm.Count)
            {
                ECrashLog.sLogMessage("Error!!");
                ECrashLog.sLogMessage($"Pipe points: {m_vPoints_cm.Count}\n" +
                    $"FlagL points: {flagL.m_vPointList_cm.Count}\n" +
                    $" FlagR points: {flagR.m_vPointList_cm.Count}");
                return;
            }
            double dTopOfPipe_cm = getTOP_cm(i);
            double dLeftIntersect = flagL.m_vPointList_cm[i].z;
            double dRightIntersect = flagR.m_vPointList_cm[i].z;
            // The seabed level at this point is taken as the mean of the left and right flag z.
            double DepthFlag_cm = (dLeftIntersect + dRightIntersect) * 0.5;
            // Covered is flagged when the pipe top lies below the flags; Exposed and Freespan are
            // flagged when the flags lie below the pipe top. Example: top -470 cm and flags
            // -500/-480 (mean -490) is fine for Covered but flagged for Exposed. Any other status
            // leaves the flag unchanged.
            switch (pi.m_sBurialStatus)
            {
                case "Covered":
                    pi.m_bPossibleBurialError = dTopOfPipe_cm - DepthFlag_cm < 0;
                    break;
                case "Exposed":
                    pi.m_bPossibleBurialError = DepthFlag_cm - dTopOfPipe_cm < 0;
                    break;
                case "Freespan":
                    pi.m_bPossibleBurialError = DepthFlag_cm - dTopOfPipe_cm < 0;
                    break;
            }
        }
        
        private void CalcAngleBetweenPoints(int i, PipeInformation pi)
        {
            double dAngle = 0.0;
            double dFlexH = 0.0;
            double dFlexV = 0.0;
            // Needs a neighbour on each side, so the first and last points get 0 for all three
            // values.
            if (i >= 1 && i < m_vPoints_cm.Count - 1)
            {
                // a is the outgoing segment and b the incoming one; the turn is measured from b to
                // a.
                EVector3D a = new EVector3D(m_vPoints_cm[i + 1] - m_vPoints_cm[i]);
                EVector3D b = new EVector3D(m_vPoints_cm[i] - m_vPoints_cm[i - 1]);
                dAngle = b.Angle(a);
                // Horizontal flexion uses only the x and y of the two segments.
                EVector2D ah = new EVector2D(b.x, b.y);
                EVector2D bh = new EVector2D(a.x, a.y);
                dFlexH = ah.angleDEG(bh);
                // Vertical flexion works in the profile plane: each segment becomes (horizontal
                // length, height change), so the heading does not matter.
                EVector2D av = new EVector2D(b.lenXY(), b.z);
                EVector2D bv = new EVector2D(a.lenXY(), a.z);
                dFlexV = av.angleDEG(bv);
            }

            pi.m_dAngle = dAngle;
            pi.m_dFlexH = dFlexH;
            pi.m_dFlexV = dFlexV;
        }

        /// <summary>
        /// Calulates distance from starting kp of runline to kp of position i
        /// </summary>
        /// <param name="i">Index of position</param>
        /// <param name="pi">the pipeline info to store calculated distance in</param>
        private void CalcDcc(int i, PipeInformation pi)
        {
            // Stays NaN when there is no runline or the position cannot be projected onto it.
            double dcc = double.NaN;
            NMRunline kpp = GetKpProvider();
            if (kpp != null)
            {
                EVector3D tempPoint = null;
                double kp = 0.0;
                double dcc2 = 0.0;
                // The point is converted from centimetres to metres before projection; only the
                // returned kp is used.
                kpp.positionToEverything(m_vPoints_cm[i] * 0.01, ref tempPoint, ref kp, ref dcc2);
                // 1e300 is the no-result value for kp, which keeps dcc as NaN.
                if (kp != 1e300)
                {
                    dcc = kp;
                }
            }

            pi.dcc = dcc;
        }

        public void calculateFlexionAt(int i)
        {
            // Recomputes only the three angle values of one point, for example after it is moved;
            // the other fields are left alone.
            CalcAngleBetweenPoints(i, m_PipeInformation[i]);
        }

        /// <summary>
        /// A KP interval; kp1 is filled in when the run that opened it ends.
        /// </summary>
        public class StatusRange
        {
            public double kp0 = 0.0;
            public double kp1 = 0.0;
        }

        public void UpdateKpAxisWindow()
        {
            // Locks m_vFreeSpanRanges; as the comment below says, the drawing code takes the same
            // lock while it reads the ranges.
            lock (m_vFreeSpanRanges)
            {
                // Make sure that EKpAxisWindow.Draw() doesn't use EPipeLine.m_vFreeSpanRanges while EPipeLine.UpdateKpAxisWindow() is calcutaling it.
                string prev_BurialStatus = "";
                // The previous values start empty, so a first point with an empty status or
                // quality opens no run.
                string prev_Quality = "";
                StatusRange freeSpanRange = null;
                StatusRange burialRange = null;
                StatusRange possibleAlignmentErrorRange = null;

                // All range lists are rebuilt from scratch from every point.
                m_vFreeSpanRanges.Clear();
                m_vExposedRanges.Clear();
                m_vBurriedRanges.Clear();
                m_vNaRanges.Clear();
                m_vOkRanges.Clear();
                m_vPossibleErrorRanges.Clear();
                
                for (int i = 0; i < m_vKPList.Count; i++)
                {
                    PipeInformation pi = m_PipeInformation[i];
                    // Run-length grouping: each change of burial status closes the current run at
                    // the previous point's KP and opens a new one. Example: Covered, Covered,
                    // Exposed at KP 0, 1, 2 give Covered [0,1] and Exposed [2,2].
                    if (pi.m_sBurialStatus != prev_BurialStatus)
                    {
                        prev_BurialStatus = pi.m_sBurialStatus;

                        if (freeSpanRange != null)
                        {
                            freeSpanRange.kp1 = m_vKPList[i - 1];
                        }

                        freeSpanRange = new StatusRange();
                        freeSpanRange.kp0 = m_vKPList[i];
                        // Runs with any other status are still opened and closed but are added to
                        // no list.
                        if (pi.m_sBurialStatus == "Freespan")
                        {
                            m_vFreeSpanRanges.Add(freeSpanRange);
                        }

                        if (pi.m_sBurialStatus == "Exposed")
                        {
                            m_vExposedRanges.Add(freeSpanRange);
                        }

                        if (pi.m_sBurialStatus == "Covered")
                        {
                            m_vBurriedRanges.Add(freeSpanRange);
                        }
                    }

                    // Same grouping for quality; despite the name, burialRange tracks quality
                    // runs.
                    if (pi.m_sQuality != prev_Quality)
                    {
                        prev_Quality = pi.m_sQuality;

                        if (burialRange != null)
                        {
                            burialRange.kp1 = m_vKPList[i - 1];
                        }

                        burialRange = new StatusRange();
                        burialRange.kp0 = m_vKPList[i];
                        if (pi.m_sQuality == "NA")
                        {
                            m_vNaRanges.Add(burialRange);
                        }

                        if (pi.m_sQuality == "OK")
                        {
                            m_vOkRanges.Add(burialRange);
                        }
                    }

                    // A run of possible burial errors starts at its first flagged point and is
                    // added to the list only when it ends.
                    if (pi.m_bPossibleBurialError)
                    {
                        if (possibleAlignmentErrorRange == null)
                        {
                            possibleAlignmentErrorRange = new StatusRange();
                            possibleAlignmentErrorRange.kp0 = m_vKPList[i];
                        }
                    }
                    else if (possibleAlignmentErrorRange != null)
                    {
                        // i-1 is at least 0 here, because the run was opened at an earlier point.
                        possibleAlignmentErrorRange.kp1 = m_vKPList[i - 1];
                        m_vPossibleErrorRanges.Add(possibleAlignmentErrorRange);
                        possibleAlignmentErrorRange = null;
                    }
                }

                // Runs still open after the last point end at the last KP.
                if (freeSpanRange != null)
                {
                    freeSpanRange.kp1 = m_vKPList[m_vKPList.Count - 1];
                }

                if (burialRange != null)
                {
                    burialRange.kp1 = m_vKPList[m_vKPList.Count - 1];
                }

                if (possibleAlignmentErrorRange != null)
                {
                    possibleAlignmentErrorRange.kp1 = m_vKPList[m_vKPList.Count - 1];
                    m_vPossibleErrorRanges.Add(possibleAlignmentErrorRange);
                }
            }
        }
        #endregion
        #region FlagLines
        public enum missing
        {
            None,
            All,
            Some
        };

        /// <summary>
        /// Counts child flag lines of the five seabed and cover types. It returns None when every
        /// type has at least one flag, All when none does, and Some otherwise. Flags of other
        /// types, such as trench lines, are ignored.
        /// </summary>
        public missing MissingFlags()
        {
            int[] counts = new int[5];

            for (int i = 0; i < m_Children.Count; i++)
            {
                if (m_Children[i] is EFlagLine)
                {
                    switch (((EFlagLine)m_Children[i]).lineType)
                    {
                        case EDigitizedLine.Types.Cover:
                            counts[0]++;
                            break;
                        case EDigitizedLine.Types.LeftSeabedInner:
                            counts[1]++;
                            break;
                        case EDigitizedLine.Types.RightSeabedInner:
                            counts[2]++;
                            break;
                        case EDigitizedLine.Types.LeftSeabedOuter:
                            counts[3]++;
                            break;
                        case EDigitizedLine.Types.RightSeabedOuter:
                            counts[4]++;
                            break;
                    }
                }
            }
            //count how many missing
            int missingCount = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                if (counts[i] == 0)
                {
                    missingCount++;
                }
            }
            //Return Options
            if (missingCount == 0)
            {
                return missing.None;
            }
            if (missingCount == counts.Length)
            {
                return missing.All;
            }
            return missing.Some;
        }

        public void onAddTrenchFlags()
        {
            if(!CheckForPipeDongle())
                return;

            // One flag line of each of the four trench types is added, then the pipe is refreshed
            // once.
            EDigitizedLine.Types[] trenches =
            {
                EDigitizedLine.Types.RightTrenchBottom,
                EDigitizedLine.Types.RightTrenchTop,
                EDigitizedLine.Types.LeftTrenchBottom,
                EDigitizedLine.Types.LeftTrenchTop
            };
            foreach (EDigitizedLine.Types type in trenches)
            {
                AddFlag(type);
            }
            Refresh();
        }
        public void AddMissingFlags()
        {
            if(!CheckForPipeDongle())
                return;
            // Each of these five types gets a flag only if no child flag line of that type exists
            // yet.
            EDigitizedLine.Types[] missingTypes = { EDigitizedLine.Types.LeftSeabedInner, EDigitizedLine.Types.RightSeabedInner, EDigitizedLine.Types.LeftSeabedOuter, EDigitizedLine.Types.RightSeabedOuter, EDigitizedLine.Types.Cover };
            for (int i = 0; i < missingTypes.Length; i++)
            {
                bool hastype = false;
                for (int c = 0; c < m_Children.Count; c++)
                {
                    if (((EFlagLine)m_Children[c]).lineType == missingTypes[i])
                    {
                        hastype = true;
                        break;
                    }
                }
                if (!hastype)
                {
                    AddFlag(missingTypes[i]);
                }
            }
            Refresh();
        }

        /// <summary>
        /// 1e300 means no distance was given, so each case falls back to the distance from the flag
        /// settings for that type.
        /// </summary>
        public void AddFlag(EDigitizedLine.Types type, double dist = 1e300)
        {
            EFlagLine flagLine = new EFlagLine(this);
            // The flag is added as a child before its type is set; the type must be set before the
            // switch reads the settings.
            AddChild(flagLine);
            flagLine.lineType = type;

            ProjectSettings.FlagSettings settings = GetDataModel().projectSettings.flagSettings;
            switch (type)
            {
                case EDigitizedLine.Types.Cover:
                    flagLine.SetDistance(dist == 1e300 ? settings.cov.distance : dist);
                    // ORing with 0xff000000 forces the alpha byte to full, so the flag colour is
                    // always opaque. Types not listed keep the flag line's own default distance
                    // and colour.
                    flagLine.m_nColor = settings.cov.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.LeftSeabedInner:
                    flagLine.SetDistance(dist == 1e300 ? settings.lsi.distance : dist);
                    flagLine.m_nColor = settings.lsi.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.RightSeabedInner:
                    flagLine.SetDistance(dist == 1e300 ? settings.rsi.distance : dist);
                    flagLine.m_nColor = settings.rsi.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.LeftSeabedOuter:
                    flagLine.SetDistance(dist == 1e300 ? settings.lso.distance : dist);
                    flagLine.m_nColor = settings.lso.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.RightSeabedOuter:
                    flagLine.SetDistance(dist == 1e300 ? settings.rso.distance : dist);
                    flagLine.m_nColor = settings.rso.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.LeftTrenchBottom:
                    flagLine.SetDistance(dist == 1e300 ? settings.ltb.distance : dist);
                    flagLine.m_nColor = settings.ltb.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.RightTrenchBottom:
                    flagLine.SetDistance(dist == 1e300 ? settings.rtb.distance : dist);
                    flagLine.m_nColor = settings.rtb.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.LeftTrenchTop:
                    flagLine.SetDistance(dist == 1e300 ? settings.ltt.distance : dist);
                    flagLine.m_nColor = settings.ltt.color.ToArgb() | unchecked((int)0xff000000);
                    break;
                case EDigitizedLine.Types.RightTrenchTop:
                    flagLine.SetDistance(dist == 1e300 ? settings.rtt.distance : dist);
                    flagLine.m_nColor = settings.rtt.color.ToArgb() | unchecked((int)0xff000000);
                    break;
            }
            // Called after the distance and colour are set.
            flagLine.NewFlagLine();
            m_Parent.Refresh(m_Parent);
        }
        #endregion

        #region File Handling
        public override string GetFileExtension()
        {
            return EPipesManager.fileExtension;
        }

        protected override string GetSaveFolderName()
        {
            return EPipesManager.savefolder;
        }

        protected override bool DoFileSave(string absolutePath)
        {
            // Saving needs the SaveProject program feature. Without it the refusal is logged and
            // false is returned.
            if (!DataModel.CheckProgramFeature(false, DataModel.programFeatures.SaveProject))
            {
                GlobalSingleton.LogMessage("Pipe object not saved! Pipes can't be saved without dongle.");
                return false;
            }

            EPipeLineSaveLoad.Save(this, absolutePath);
            return true;
        }

        protected override void Save()
        {
        }

        #endregion
    }
}
