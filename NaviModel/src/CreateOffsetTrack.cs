/*
 * Previews and creates a copy of a track whose positions are shifted by fixed right, forward and
 * down amounts in each record's own attitude frame. The constructor turns each record's roll,
 * pitch and heading into three axis vectors once. Every slider change in ExposeGui flags any
 * running job as cancelled and starts calcTrack on a background task with a new CalcParms. The
 * state field of that CalcParms links the threads: onTimer promotes a finished job to ready for
 * DrawGL, and onok waits through wait() before copying the original records, with new positions,
 * into a new track added to the project.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Alvetro.Common.MGeometry;
using CaltaTec;
using SelroNor;
using Alvetro.Utils;

namespace NaviModel {
    public class CreateOffsetTrack:FloatingTool {
        /// <summary>
        /// Slider values in the current display unit, each kept in -5..5 by ExposeGui; they are
        /// converted only when a job is started.
        /// </summary>
        double dx, dy, dz;
        IReadOnlyList<TrackRecord> records;
        /// <summary>
        /// Built once in the constructor and read by every background job; entry i matches
        /// records[i].
        /// </summary>
        List<Rec> recs;
        ETrack t;
        /// <summary>
        /// prepare is the job still running or not yet promoted, ready the last job promoted after
        /// reaching state 2; DrawGL and onok read only ready.
        /// </summary>
        CalcParms prepare;
        CalcParms ready;


        public CreateOffsetTrack(ETrack t,IReadOnlyList<TrackRecord> records) {
            this.t = t;
            this.records = records;
            recs = createRecords(records);
        }

        public override ENMSelectable getOwner() {
            return t;
        }

        /// <summary>
        /// On each tick, a pending job in state 0 leaves everything unchanged. A finished job
        /// becomes ready, while a cancelled or failed one is dropped so the previous preview stays.
        /// Views are redrawn in both of these cases.
        /// </summary>
        public override void onTimer() {
            if(prepare != null) {
                if (prepare.state == 0) {
                    return;
                } else if (prepare.state == 2) {
                    ready = prepare;
                }
                prepare = null;
                GlobalSingleton.updateAllViews();
            }
           
        }

        /// <summary>
        /// Columns 0, 1 and 2 of the rotation matrix built from roll, pitch and heading in degrees
        /// are stored as the record's right, forward and down axes, so an offset can later be added
        /// as a weighted sum of them.
        /// </summary>
        static List<Rec> createRecords(IReadOnlyList<TrackRecord> v) {
            List<Rec> result = new List<Rec>();
            foreach(var r in v) {
                EMatrix3D m = EMatrix3D.rotationMatrixDEG(r.m_roll, r.m_pitch, r.m_heading);
                Rec rec = new Rec();
                rec.p = new EVector3D(r);

                rec.right = m.col(0);
                rec.forward = m.col(1);
                rec.down = m.col(2);

                result.Add(rec);
            }
            return result;
        }


        class Rec {
            public EVector3D p; // position
            public EVector3D right;
            public EVector3D forward;
            public EVector3D down;
        }

        /// <summary>
        /// One calculation job with its own copy of the offsets, so later slider moves do not alter
        /// a job that is already running.
        /// </summary>
        class CalcParms {
            public int state; // 0 = preparing, 1 = cancelled, 2 = ready
            public List<Rec> recs;
            public double dx, dy, dz;
            public EPolyline3D newlineq;
        }

        public override void DrawGL(GLParameters glp) {
            if (ready != null) {
                if (ready.state == 2) {
                    ready.newlineq.DrawGL(glp);
                }
            }
        }

        public override void ExposeGui(AutoControl.Handler v) {
            v.Slider("Right", ref dx, -5, 5, false, true, "", 5);
            v.Slider("Forward", ref dy, -5, 5, false, true, "", 5);
            v.Slider("Down", ref dz, -5, 5, false, true, "", 5);
            // Only a slider change starts work: the previous job is flagged state 1 so calcTrack
            // stops early, and the new job replaces it as prepare.
            if (v.varsChanged()) {
                if (prepare != null) {
                    prepare.state = 1;
                }
                CalcParms cp = new CalcParms();
                cp.state = 0;
                cp.recs = recs;
                // Offsets are converted to meters and multiplied by 100 to match the scale of the
                // stored positions; e.g. with meters as the unit, Right = 1.5 gives cp.dx = 150.
                cp.dx = GlobalUnitScheme.GetXYValueInMeter(dx) * 100;
                cp.dy = GlobalUnitScheme.GetXYValueInMeter(dy) * 100;
                cp.dz = GlobalUnitScheme.GetXYValueInMeter(dz) * 100;
                prepare = cp;
                // The task captures cp rather than the prepare field, so it keeps working on its
                // own job even after prepare is replaced.
                Task.Factory.StartNew(() => {
                    calcTrack(cp);
                });
                
            }
        }

        /// <summary>
        /// Each new point is the record position plus dx along right, dy along forward and dz along
        /// down; e.g. p = (1000, 2000, 300), right = (1, 0, 0), cp.dx = 150 and the other offsets 0
        /// gives (1150, 2000, 300).
        /// </summary>
        void calcTrack(CalcParms cp) {
            try {
                List<EVector3D> newpoints = new List<EVector3D>();
                foreach (var r in cp.recs) {
                    EVector3D p = new EVector3D();
                    p.x = r.p.x + r.right.x * cp.dx + r.forward.x * cp.dy + r.down.x * cp.dz;
                    p.y = r.p.y + r.right.y * cp.dx + r.forward.y * cp.dy + r.down.y * cp.dz;
                    p.z = r.p.z + r.right.z * cp.dx + r.forward.z * cp.dy + r.down.z * cp.dz;
                    newpoints.Add(p);
                    // Checked after each point, so a cancelled job returns without building a
                    // polyline or reaching state 2.
                    if(cp.state == 1) {
                        return;
                    }
                }
                EPolyline3D newline = new EPolyline3D(newpoints, 0.01);
                cp.newlineq = newline;
                cp.state = 2;
            } catch(Exception) {
                cp.state = 1;
            }
        }

        /// <summary>
        /// Blocks the caller for about ten seconds at most, checking once a second. With no pending
        /// job, it reports whether an earlier result exists. A finished job is promoted to ready,
        /// and a cancelled one is dropped and fails. A job still running after ten checks fails but
        /// stays pending.
        /// </summary>
        bool wait() {
            if (prepare == null) return ready != null;
            for(int i=0;i<10;i++) {
                if(prepare.state == 0) {
                    Thread.Sleep(1000);
                }else if (prepare.state == 2) {
                    ready = prepare;
                    prepare = null;
                    return true;
                } else {
                    prepare = null;
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Point i of the new polyline replaces x, y and z in a clone of record i, so all other
        /// fields are kept. If the user cancels the name prompt, no track is created.
        /// </summary>
        void onok() {
            if (!wait()) {
                EMessageBox.ShowError("Not ready", "Offset track");
                return;
            }
            // ready is set here, since wait() fails until a calculation has completed.
            EPolyline3D newline = ready.newlineq;
            List<TrackRecord> newRecords = new List<TrackRecord>();

            for (int i = 0; i < records.Count; i++) {
                TrackRecord tr = records[i].clone(); // these values are dates, flags and signal strengths as well
                tr.x = newline.m_vPoints[i].x; // but we change position
                tr.y = newline.m_vPoints[i].y;
                tr.z = newline.m_vPoints[i].z;
                newRecords.Add(tr);
            }
            String name = EUtil.GetUserString("Name of track", "Create offset track", "Track", "RecentTrackName");
            if (name == null) return;
            // This local t is the new track and hides the field holding the source track.
            ETrack t = new ETrack();
            t.EModel.Name = name;
            t.addToProject();
            t.addData(newRecords);
        }

        /// <summary>
        /// Entry point that opens the tool with its OK button bound to onok.
        /// </summary>
        public static void onCreateOffsetTrack(ETrack t, IReadOnlyList<TrackRecord> v) {
            CreateOffsetTrack p = new CreateOffsetTrack(t, v);
            p.ShowWithOKButton("Offset track", p.onok);
        }

        

    }


}
