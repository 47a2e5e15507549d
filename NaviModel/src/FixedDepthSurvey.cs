/*
 * Models a flat level at a fixed depth as a survey. Every height query returns m_dDepth, and the
 * bounding box spans the whole int range in X and Y at that height. The level has no raw points,
 * no files and no cell size, and it always reports itself valid. Differences against DB or TIN
 * surveys are computed by those surveys against this level. Against another fixed level, the
 * result marks one side as infinite.
 */
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel {
    public class FixedDepthSurvey : BaseSurvey
    {
        public FixedDepthSurvey(double depth)
        {
            m_dDepth = depth;
            // Example: a depth of 12.5 is named "12.50 level".
            EModel.Name = depth.ToString("F2") + " level";
        }

        public override VolumeReportResult CalculateDifference(BaseSurvey sur, progressCallback cb)
        {
            // Handing the work to the other survey, with this level as the argument, reuses that
            // survey's own difference code.
            if (sur is DBSurvey)
                return sur.CalculateDifference(this, cb);
            else if (sur is TinSurvey)
                return sur.CalculateDifference(this, cb);
            else
            {
                VolumeReportResult ret = new VolumeReportResult();
                if (sur is FixedDepthSurvey)
                {
                    FixedDepthSurvey s = (FixedDepthSurvey)sur;
                    // Example: this level at 5 and the other at 3 gives infinite area and volume
                    // above. Equal depths set only aEqual, and survey types not matched here
                    // return the unfilled result.
                    if (this.m_dDepth > s.m_dDepth)
                    {
                        ret.aAbove = ret.vAbove = double.PositiveInfinity;
                    }
                    if (this.m_dDepth < s.m_dDepth)
                    {
                        ret.aBelow = ret.vBelow = double.PositiveInfinity;
                    }
                    if (this.m_dDepth == s.m_dDepth)
                    {
                        ret.aEqual = double.PositiveInfinity;
                    }
                    return ret;
                }
                else return ret;
            }
        }
        /// <summary>
        /// This writes z = m_dDepth into the caller's points and ignores the surface, range and sample
        /// size.
        /// </summary>
        public override void GetDTMZ(List<EVector3D> vEND_cm, string surface, int iBeg, int iEnd, int nSampleSize, geometryProgress progressCallback)
        {
            // The heights are written into the caller's point objects; nothing is returned.
            foreach (EVector3D P in vEND_cm)
            {
                P.z = m_dDepth;
            }
        }

        public override EBoundingBox GetBoundingBox()
        {
            EBoundingBox bb = new EBoundingBox();
            // Corners at the int limits make the box cover any X and Y, so it is flat only in Z.
            bb.Add(int.MinValue, int.MinValue, m_dDepth);
            bb.Add(int.MaxValue, int.MinValue, m_dDepth);
            bb.Add(int.MaxValue, int.MaxValue, m_dDepth);
            bb.Add(int.MinValue, int.MaxValue, m_dDepth);
            return bb;
        }

        public override double GetFastZ(double x, double y) { return m_dDepth; }
        public override void GetRawPoints(EPolygon2D boundary, RawPointEater eaterGetRawPoints, geometryProgress progress = null)
        {

        }
        public override bool IsValid()
        {
            return true;
        }

        public override int GetCellsize()
        {
            return 0;
        }

        public override void LoadFiles(List<string> files) { }
        public override EMouseIntersectionPoint3D getMouseIntersection(GLParameters Glp) { return new EMouseIntersectionPoint3D(); }
        public override string GetTypeName() { return "FixedDepth"; }

        public double m_dDepth;
    }
}
