/*
 * Traces a pipe across the survey surface from a start point by repeated cross-section fits.
 * topPoint samples heights across a line, fits z = a + b·t + c·t² by least squares and returns the
 * fitted vertex. FindPipeFromDirection steps ahead along the current heading until a vertex passes
 * curvature, slope and offset checks. run chains these steps with a heavily smoothed heading until
 * the search fails, crosses the end plane or hits the step limit, then thins the points to the
 * node interval and adds them as an automatic pipe line. run_async queues that work as a named
 * command.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel
{
    class PipeAutoDetector
    {
        private ENMSelectable resultNote;

        public double maxSearchAheadDistance_cm = 1000;
        public double OutputPointDistance_cm = 100;
        public double Radius_cm = 40;

        /// <summary>
        /// Halves the diameter into a radius and turns the node interval from metres into
        /// centimetres, so 1 m gives 100 cm node spacing and a 1000 cm search limit; this
        /// overwrites the field defaults.
        /// </summary>
        public PipeAutoDetector(ENMSelectable result_root, double pipe_diameter, double nodeInterval_m)
        {
            this.resultNote = result_root;
            this.Radius_cm = pipe_diameter / 2.0;
            this.OutputPointDistance_cm = nodeInterval_m * 100;
            this.maxSearchAheadDistance_cm = this.OutputPointDistance_cm * 10;
        }

        private List<EVector3D> points;

        public void run_async(BaseSurvey sur, EVector3D start_point, EVector3D end_point, double start_direction)
        {
            // The array order must match the casts in run(object, progressCallback), and the
            // direction must be a boxed double for its unboxing cast to succeed.
            ECmdManager.GlobalManager.Add("Pipe Auto Place", run, new object[] {sur, start_point, end_point, start_direction});
        }

        private void run(object obj, progressCallback cb)
        {
            object[] param = (object[])obj;
            run(
                (BaseSurvey)param[0],
                (EVector3D)param[1],
                (EVector3D)param[2],
                (double)param[3],
                cb
            );
        }

        private void run(BaseSurvey sur, EVector3D startPoint, EVector3D endPoint, Double predDirection, progressCallback cb)
        {
            // The heading in degrees becomes (sin, cos), so 0° gives (0, 1) and 90° gives (1, 0).
            var predV = new EVector2D(System.Math.Sin(predDirection *  Math.PI / 180), System.Math.Cos(predDirection * Math.PI / 180));

            List<EVector3D> pipePoints = new List<EVector3D>();

            EPlane endSide = null;
            // The plane's normal points from the end back toward the start; tracing stops at the
            // first found point with a negative distance to it.
            if (endPoint != null)
                endSide = new EPlane(endPoint, (startPoint - endPoint).normalize());
                
            double r = this.OutputPointDistance_cm / 10.0;
            double totalLength = 0;
            
            EVector3D lastCorrectedStartPoint = new EVector3D(predV).normalize();
            // The step is a tenth of the node spacing, e.g. 10 cm for 100 cm; the search starts
            // one step behind the start point so that the first look-ahead lands on the start
            // itself.
            EVector3D correctedStartPoint = startPoint - lastCorrectedStartPoint * r;
            EVector3D pipeStartPointV = FindPipeFromDirection(sur, Radius_cm, correctedStartPoint, lastCorrectedStartPoint, r, maxSearchAheadDistance_cm);
            // If no pipe is found near the start, nothing is added to the tree.
            if (pipeStartPointV == null)
            {
                sur = null;
                return;
            }
            pipePoints.Add(pipeStartPointV);
            
            EVector3D lastPipePointV = lastCorrectedStartPoint;
            for (int foundPoints = 0; foundPoints < 1000000; foundPoints++)
            {
                // Progress is reported every 64 steps, with NaN as the fraction and the traced
                // length divided by 100.
                if ((foundPoints & 63) == 0)
                {
                    cb(Double.NaN, "Pipe Detect: [ " + (totalLength / 100).ToString("F0") + "m ]");
                }

                EVector3D nextCorrectedStartPoint = new EVector3D(pipeStartPointV - correctedStartPoint);
                nextCorrectedStartPoint.normalize(1);
                // The heading blends 50 parts old direction with 1 part of the newest step's
                // direction, so a single outlier turns it only slightly.
                lastPipePointV = (lastPipePointV * 50 + nextCorrectedStartPoint) * (1.0 / 51.0);
                lastPipePointV.normalize(1);

                correctedStartPoint = pipeStartPointV;
                pipeStartPointV = FindPipeFromDirection(sur, Radius_cm, pipeStartPointV, lastPipePointV, r, maxSearchAheadDistance_cm);
                if (pipeStartPointV == null || (endSide != null && endSide.DistanceToPoint(pipeStartPointV) < 0))
                {
                    break;
                }

                totalLength += correctedStartPoint.Distance(pipeStartPointV);
                pipePoints.Add(pipeStartPointV);
            }


            List<EVector3D> pipeNodes = new List<EVector3D>();
            pipeNodes.Add(pipePoints[0]);
            // Keeps the first point and each later point at least the node spacing from the last
            // kept one, comparing squared distances; the last traced point is then appended so the
            // line reaches the end of the trace.
            foreach (var p in pipePoints)
            {
                if (p.SquaredDistance(pipeNodes[pipeNodes.Count - 1]) >= this.OutputPointDistance_cm * this.OutputPointDistance_cm)
                    pipeNodes.Add(p);
            }
            pipeNodes.Add(pipePoints[pipePoints.Count - 1]);

            // The line is added through GlobalSingleton.MF_Invoke; without a given root it goes
            // under the digitized line manager requested with true.
            GlobalSingleton.MF_Invoke(() =>
            {
                if (this.resultNote == null)
                    this.resultNote = GlobalSingleton.DataModel.GetDigitizedLineManager(true);
                if (this.resultNote != null)
                {
                    EDigitizedLine newPipeLine = new EDigitizedLine(EDigitizedLine.Types.Pipe, pipeNodes);
                    newPipeLine.m_bAutoLine = true;
                    this.resultNote.AddChild(newPipeLine);
                    this.resultNote.Refresh(this.resultNote);
                }
            });
            this.points = pipeNodes;

            startPoint = null;
            sur = null;
        }

        /// <summary>
        /// Samples cross-sections from one lookahead onward in steps of a tenth of the initial
        /// lookahead, returning null once the lookahead exceeds max_lookahead. An accepted fit has
        /// a radius estimate in (0, 5 × pipe radius], a height within a quarter of the lookahead of
        /// the height extrapolated with direction.z, and a vertex offset under a quarter of the
        /// lookahead; e.g. at 20 cm ahead both limits are 5 cm.
        /// </summary>
        private static EVector3D FindPipeFromDirection(BaseSurvey survey, Double pipe_radius, EVector3D point, EVector3D direction, Double lookahead, Double max_lookahead)
        {
            var delta = (lookahead) / 10.0;
            EVector3D projection;
            while (true)
            {
                Double d, offCenter;
                projection = topPoint(survey, pipe_radius, point + new EVector3D(direction * lookahead), new EVector2D(direction).hat(), out d, out offCenter);
                lookahead += delta;
                if (lookahead > max_lookahead)
                    break;

                if (projection == null)
                    continue;
                if (d < 0)
                    continue;
                if (d > pipe_radius * 5)
                    continue;
                double dz = lookahead * direction.z;
                if (Math.Abs(projection.z - point.z - dz) > 0.25 * lookahead)
                    continue;
                if (Math.Abs(offCenter) >= lookahead / 4)
                    continue;

                break;
            }

            if (lookahead > max_lookahead)
                return null;
            return projection;
        }


        /// <summary>
        /// Sweeps sections through startPoint at whole degrees from 0 to 179, since a line and its
        /// reverse give the same section, and keeps the smallest positive radius estimate, the
        /// tightest curve. The axis is that direction's hat(), flipped when it points against the
        /// camera heading; with no positive estimate, 0° is used. topPoint sets the estimate even
        /// when it rejects an off-centre vertex, so those sections still count here.
        /// </summary>
        public static EVector3D GuessDirectionAtLocation(BaseSurvey survey, double radius, EVector3D startPoint, double camera_heading_deg)
        {
            double degree;
            
            // Find the best direction
            double smallest_radius_estimate = int.MaxValue;
            double smallest_radius_estimate_direction = 0;
            for (degree = 0; degree < 180; degree++)
            {
                double radius_estimate;

                EVector2D v;

                v = new EVector2D(Math.Cos(degree * Math.PI / 180), Math.Sin(degree * Math.PI / 180));

                EVector3D result;

                double offCenter;

                result = topPoint(survey, radius, startPoint, v, out radius_estimate, out offCenter);

                if (radius_estimate < smallest_radius_estimate && radius_estimate > 0)
                {
                    smallest_radius_estimate_direction = degree;
                    smallest_radius_estimate = radius_estimate;
                }

            }

            EVector2D pipeAxisV;
            EVector2D viewAxisV;

            pipeAxisV = new EVector2D(Math.Cos(smallest_radius_estimate_direction * Math.PI / 180), Math.Sin(smallest_radius_estimate_direction * Math.PI / 180));
            pipeAxisV = pipeAxisV.hat();

            viewAxisV = new EVector2D(Math.Sin(camera_heading_deg * Math.PI / 180), Math.Cos(camera_heading_deg * Math.PI / 180));

            if (pipeAxisV.dot(viewAxisV) < 0)
                pipeAxisV = pipeAxisV.invert();

            return new EVector3D(pipeAxisV);
        }


        /// <summary>
        /// Samples 100 heights across ±radius_cm along normal in steps of 2·radius/100 (0.8 cm for
        /// a 40 cm radius), using GetDTMZ to write z into the sampled vectors. Fewer than 20 valid
        /// samples, a failed inversion or a vertex outside ±radius gives null. radiusEstimat is 1/c
        /// and the vertex lies at -b/(2c).
        /// </summary>
        static EVector3D topPoint(BaseSurvey survey, double radius_cm, EVector3D point, EVector2D normal, out Double radiusEstimat, out Double offCenter)
        {
            // lstsq uses the tip c*x^2, which looks like this
            // __
            //   \/
            //
            // We wish to find all point on cross section that are under the x-axis (z=0)
            int i;

            List<EVector3D> vectors = new List<EVector3D>();
            double d;
            double test = -radius_cm;
            offCenter = 0;
            radiusEstimat = 0;
            if (survey == null)
                return null;
            double delta = radius_cm * 2 / 100.0;
            for (i = 0; i < 100; i++)
            {
                EVector3D correctedNormal = new EVector3D(normal * test);
                vectors.Add(correctedNormal + point);
                test += delta;
            }
            survey.GetDTMZ(vectors, survey.GetCellsize(), null);

            EMatrix S2;
            EMatrix Z2;

            S2 = new EMatrix(vectors.Count, 3);
            Z2 = new EMatrix(vectors.Count, 1);

            test = -radius_cm;

            int hits = 0;
            for (i = 0; i < vectors.Count; i++)
            {
                // Rows of skipped samples keep the matrix's initial values, while t still advances
                // so that the remaining samples keep their true positions.
                if (vectors[i].z == Int32.MinValue)
                {
                    test += delta;
                    continue;
                }
                S2[i, 0] = 1;
                S2[i, 1] = test;
                S2[i, 2] = test * test;

                Z2[i, 0] = vectors[i].z;
                hits++;
                test += delta;
            }

            if (hits < 20)
            {
                radiusEstimat = 0;
                return null;
            }

            try
            {
                // Normal equations: (SᵀS)⁻¹SᵀZ puts the coefficients a, b and c in rows 0, 1 and
                // 2.
                S2 = (S2.t() * S2).i() * (S2.t() * Z2);
            }
            catch (Exception)
            {
                radiusEstimat = 0;
                return null;
            }


            radiusEstimat = 1 / S2[2, 0];
            d = -S2[1, 0] / (2 * S2[2, 0]);

            for (test = -radius_cm; test < radius_cm; test += (delta * 5))
            {
                double z = S2[0, 0] + S2[1, 0] * test + S2[2, 0] * test * test;
                EVector3D correctedNormal = new EVector3D(normal * test);
                EVector3D fixz_and_view = correctedNormal + point;
                fixz_and_view.z = z;
            }

            if (d < -radius_cm) return null;
            if (d > radius_cm) return null;

            // The returned point lies offCenter along the normal from the input point, with z
            // taken from the fitted curve at the vertex.
            offCenter = d;

            {
                d = S2[0, 0] + S2[1, 0] * d + S2[2, 0] * d * d;

                EVector3D correctedNormal = new EVector3D(normal * offCenter);
                EVector3D fixz_and_view = correctedNormal + point;
                fixz_and_view.z = d;
                return fixz_and_view;
            }
        }

    }
}
