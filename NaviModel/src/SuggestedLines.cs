/*
 * Computes suggested survey lines from smoothed depth lines on a background task. The caller polls
 * update: it returns early when every input is unchanged, adopts a finished job's results and
 * bumps revision, or stops the previous job and starts a new one. Job.run moves each line point
 * sideways by the sonar half-swath at that point's depth, smooths the result and, when a vessel is
 * given, reroutes the line through ExclusionZone.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using NaviModel.Geofences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MGeometry = Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    public class SuggestedLines
    {
        // Settings can be changed by external objects. Since they are (derivably) immutable 
        // we needn't write a getter.
        public class Settings
        {
            /// <summary>
            /// Degrees of the full beam; run halves it and converts it to radians.
            /// </summary>
            public int openingAngle = 90;
            public int smooth = 10;
            /// <summary>
            /// Metres; run multiplies it by 100 and subtracts it from the half-swath, so a larger
            /// overlap moves lines closer to their source line.
            /// </summary>
            public double overlap_m = 0.0;
            public double sonarz_cm = 100.0;
            /// <summary>
            /// Compares all four fields by value; update uses this to decide whether the running or
            /// finished job still matches.
            /// </summary>
            public bool equals(Settings s)
            {
                if (openingAngle != s.openingAngle)
                    return false;
                if (smooth != s.smooth)
                    return false;
                if (overlap_m != s.overlap_m)
                    return false;
                if (sonarz_cm != s.sonarz_cm)
                    return false;
                return true;
            }
            /// <summary>
            /// Gives the job its own copy, so later edits to the caller's Settings object cannot
            /// change a running job's parameters.
            /// </summary>
            public Settings clone()
            {
                return new Settings() { openingAngle = openingAngle, smooth = smooth, overlap_m = overlap_m, sonarz_cm = sonarz_cm };
            }
        }
        public Settings settings = new Settings();
        public List<List<EVector3D>> suggestedLines = new List<List<EVector3D>>();
        public List<List<EVector3D>> smoothLines;
        private Vessel CurrentVessel;
        private int TurnRadius_cm;
        private int OffsetFromExclusionZone_cm;
        private List<EVector3D> Boundary_cm;
        /// <summary>
        /// Increments only when a finished job's results are adopted, so readers can compare it to
        /// detect a new suggestedLines.
        /// </summary>
        public int revision = 0;
        private class Job
        {
            public List<List<EVector3D>> smoothLines;
            public Settings settings;
            /// <summary>
            /// Set by stop from the update caller's thread and polled once per line in run.
            /// </summary>
            public bool stopRequest = false;
            public Vessel CurrentVessel;
            public int TurnRadius_cm;
            public List<EVector3D> Boundary_cm;
            public int OffsetFromExclusionZone_cm;
            public List<List<EVector3D>> suggestedLines = null;
            public bool done = false;
            public void stop()
            {
                stopRequest = true;
            }
            public void run()
            {
                // Tangent of half the opening angle, after limit with bounds 1 and 170; 90 degrees
                // gives tan(45°) = 1.
                double tanOpeningAngle = Math.Tan(MGeometry.limit(settings.openingAngle, 1, 170) * 0.5 * Math.PI / 180.0);
                double sonarz_cm = settings.sonarz_cm;
                suggestedLines = new List<List<EVector3D>>();
                foreach (var line in smoothLines)
                {
                    // A stopped job is no longer referenced by update, so its partial list is
                    // never adopted.
                    if (stopRequest)
                        break;
                    // Calculate 
                    var p = new List<EVector3D>();
                    for (int i = 0; i < line.Count; i++)
                    {
                        var normal = MGeometry.getNormal(line, i);
                        if (normal == null)
                            continue;
                        // Half swath width at this depth, e.g. z = 1100, sonarz_cm = 100, tan = 1
                        // gives 1000 cm.
                        double pixw = (line[i].z - sonarz_cm) * tanOpeningAngle;
                        // With overlap_m = 2 the point moves 1000 - 200 = 800 cm against the
                        // normal.
                        EVector3D r = line[i] - normal * (pixw - (settings.overlap_m * 100.0));
                        r.z = sonarz_cm;
                        p.Add(r);
                    }

                    p = MGeometry.smooth(p, settings.smooth);

                    try
                    {
                        if (CurrentVessel != null)
                        {
                            // The boundary is deduplicated and reduced to 2D points; if rerouting
                            // throws, p stays as the smoothed offset line.
                            p = ExclusionZone.GetReRoutedLine(p, CurrentVessel, TurnRadius_cm, OffsetFromExclusionZone_cm, Boundary_cm.Distinct().Select(o => new EVector2D(o)).ToList(), GlobalSingleton.DataModel.getDbSurvey(null));
                        }
                    }
                    catch (Exception)
                    {
                    }
                    suggestedLines.Add(p);
                }

                done = true;
            }
        }
        private Job job = null;

        public void update(List<List<EVector3D>> smoothLines, Settings userSuggestedLineSettings, Vessel currentVessel, int turnRadius_cm, int offsetFromExclusionZone_cm, List<EVector3D> boundary_cm)
        {
            if (this.smoothLines == smoothLines && settings.equals(userSuggestedLineSettings) && CurrentVessel == currentVessel && TurnRadius_cm == turnRadius_cm && OffsetFromExclusionZone_cm == offsetFromExclusionZone_cm && Boundary_cm == boundary_cm)
                return;

            // A job counts as matching on its lines and settings only, not on vessel, turn radius,
            // offset or boundary.
            if (jobRunningFor(smoothLines, userSuggestedLineSettings))
            {
                // While the job is still running, the previous results stay in place until a later
                // call.
                if (job.done) // we hare just informed of state
                {
                    settings = job.settings;
                    this.smoothLines = job.smoothLines;
                    suggestedLines = job.suggestedLines;
                    Boundary_cm = job.Boundary_cm;
                    CurrentVessel = job.CurrentVessel;
                    TurnRadius_cm = job.TurnRadius_cm;
                    OffsetFromExclusionZone_cm = job.OffsetFromExclusionZone_cm;
                    revision++;
                    job = null;
                }
                return;
            }
            job?.stop();

            // Launch a new job
            job = new Job();
            job.settings = userSuggestedLineSettings.clone(); // Prepare the job launch by setting setting parameters
            job.smoothLines = smoothLines;
            job.CurrentVessel = currentVessel;
            job.TurnRadius_cm = turnRadius_cm;
            job.Boundary_cm = boundary_cm;
            job.OffsetFromExclusionZone_cm = offsetFromExclusionZone_cm;
            // The result is not returned here; a later update call collects it once done is set.
            Task.Factory.StartNew(job.run); // Launch task
        }

        private bool jobRunningFor(List<List<EVector3D>> smoothLines, Settings userSettings)
        {
            if (job == null)
                return false;
            if (job.smoothLines != smoothLines)
                return false;
            if (!job.settings.equals(userSettings))
                return false;
            return true;
        }
    }
}
