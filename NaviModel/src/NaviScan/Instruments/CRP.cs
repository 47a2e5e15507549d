/*
 * CRP is a 3D link that receives CommonInstrumentData through set. It pushes each motion value to
 * live data and feeds three ForwardLooking histories: tt pairs local UTC ticks with package time,
 * and xx and yy pair package time with easting and northing. When smooth is on, GetDrawCenter
 * reads those histories at the tick captured by DrawTransparentGL, and OnTimer keeps asking every
 * view to redraw. The selected water painter then draws at that center. The CRP painter draws a
 * transparent circle at a running-average depth shifted by a configurable offset.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils.LiveData;
using static NaviScanCommunication.NaviScanPackages;
using System;

namespace NaviModel.NaviScan.Instruments
{
    public class CRP : E3DLink, NSChild
    {
        /// <summary>
        /// Written at the start of each transparent draw and read by GetDrawCenter when smoothing.
        /// </summary>
        private long now;
        /// <summary>
        /// When set, GetDrawCenter uses the time-keyed histories and OnTimer requests a redraw of
        /// all views.
        /// </summary>
        private bool smooth;
        private WaterPainter waterpainter;
        /// <summary>
        /// Index 0 is the painter that draws nothing, and the constructor selects it. The same
        /// array supplies the grid's option list and the serialized choice.
        /// </summary>
        private WaterPainter[] waterpainters = new WaterPainter[] {new NoneWaterPainter(), new CrpWaterPainter()};

        public CRP ()
        {
            waterpainter = waterpainters [0];
        }

        /// <summary>
        /// A grid-editable option that draws a water marker at the center point that
        /// DrawTransparentGL passes in.
        /// </summary>
        private abstract class WaterPainter : DynamicGridOption
        {
            abstract internal void draw (CaltaTec.GLParameters glp, EVector3D p);
        }

        private class NoneWaterPainter : WaterPainter
        {
            public override void GetDynamicGrid (dynamicGridContent dgc)
            { }

            public override void Serialize (ESerializer ser)
            { }

            internal override void draw (CaltaTec.GLParameters glp, EVector3D p)
            { }

            public override string getOptionName ()
            {
                return "NONE";
            }
        }

        private class CrpWaterPainter : WaterPainter
        {
            private double crpdepth_m;

            public override void GetDynamicGrid (dynamicGridContent dgc)
            {
                dgc.addSliderWithXYUnit ("CRP depth", "crpdepth_m", -5, 5, "The CRP sits this deep under water.");
            }

            public override void Serialize (ESerializer ser)
            {
                // Stored under the key crpdepth, not under the field name.
                ser.SerializeDouble (ref crpdepth_m, "crpdepth");
            }

            internal override void draw (CaltaTec.GLParameters glp, EVector3D p)
            {
                // The sample is gated through DirtyCheck on the current UTC second, so z is added
                // per change of that second rather than once per frame.
                if (DirtyCheck.begin (this, "everysecond").add (DateTime.UtcNow.Second).isDirty ()) {
                    ra.add (p.z);
                    Console.WriteLine ("avg=" + (ra.getAverage () * 0.01).ToString ("F2"));
                }
                // Coordinates here are centimetres, so the depth in metres is scaled by 100. With
                // an average z of -300 and crpdepth_m of 2, the circle is drawn at -500.
                double z = ra.getAverage () - crpdepth_m * 100;
                EVector3D p2 = new EVector3D (p.x, p.y, z);
                scanpainter.drawTransparentCircle (glp, p2);
            }

            /// <summary>
            /// Holds the sampled z values in centimetres across successive draws.
            /// </summary>
            RunningAverage ra = new RunningAverage ();

            public override string getOptionName ()
            {
                return "CRP";
            }
        }

        public int GetSortId ()
        {
            return 0;
        }

        /// <summary>
        /// The heading to follow is the link's Gyro value.
        /// </summary>
        public override double getFollowHeading ()
        {
            return this.Gyro;
        }

        /// <summary>
        /// tt maps local UTC ticks to package seconds, while xx and yy map package seconds to
        /// easting and northing. Together they turn a draw tick into a position.
        /// </summary>
        Alvetro.Common.MGeometry.ForwardLooking tt = new Alvetro.Common.MGeometry.ForwardLooking ();
        Alvetro.Common.MGeometry.ForwardLooking xx = new Alvetro.Common.MGeometry.ForwardLooking ();
        Alvetro.Common.MGeometry.ForwardLooking yy = new Alvetro.Common.MGeometry.ForwardLooking ();

        public void AddLiveData (DateTime t)
        {
            // The center is in centimetres and is scaled to metres for the live data handler.
            GlobalSingleton.LiveDataHandler.AddPosition (this, GetCenterPositionENZ_cm () * .01, "CRP", "OnlineConnection", t);
        }

        public override void DrawTransparentGL (CaltaTec.GLParameters Glp)
        {
            // Captured before the base draw, so the GetDrawCenter call that follows sees this
            // frame's tick.
            now = DateTime.UtcNow.Ticks;
            base.DrawTransparentGL (Glp);
            EVector3D p = GetDrawCenter ();
            waterpainter.draw (Glp, p);
        }

        public override bool OnTimer (int ticks)
        {
            // Returning true while smoothing keeps the views redrawing, so the smoothed position
            // moves between packages.
            if (smooth) {
                GlobalSingleton.updateAllViews ();
                return true;
            }
            return false;
        }

        public override void GetDynamicGrid (dynamicGridContent dgc)
        {
            base.GetDynamicGrid (dgc);
            dgc.addCategory ("Drawing");
            dgc.addBool ("Smooth position", "smooth", "");
            dgc.addList ("Water surface", "waterpainter", waterpainters);
            // Appends the selected painter's own fields, so the CRP depth slider appears only
            // while the CRP painter is chosen.
            dgc.addClass (waterpainter);
        }

        public override void Serialize (ESerializer ser)
        {
            base.Serialize (ser);
            // Stores which painter is selected, out of the same waterpainters array the grid uses.
            ser.SerializeOptions ("WaterPainter", ref waterpainter, waterpainters);
        }


        internal void set (CommonInstrumentData cd)
        {
            // Every live-data entry below is stamped with the package time, not the arrival time.
            DateTime t = cd.TimeUTC;

            var l = GlobalSingleton.LiveDataHandler;
            l.AddDoubleWithXYUnit (this, cd.crp_easting, "Easting", "Motion", t);
            l.AddDoubleWithXYUnit (this, cd.crp_northing, "Northing", "Motion", t);
            l.AddDoubleWithZUnit (this, cd.crp_depth, "Depth", "Motion", t);
            l.AddData (this, cd.crp_gyro, "Gyro", "Motion", "°", t);
            l.AddData (this, cd.crp_roll, "Roll", "Motion", "°", t);
            l.AddData (this, cd.crp_pitch, "Pitch", "Motion", "°", t);

            // Records the arrival tick against the package time, so a later draw tick can be
            // mapped back to a package time.
            tt.addPosition ((double)DateTime.UtcNow.Ticks, cd.SecondsSinceEpoch);
            xx.addPosition (cd.SecondsSinceEpoch, cd.crp_easting);
            yy.addPosition (cd.SecondsSinceEpoch, cd.crp_northing);
        }

        public override EVector3D GetDrawCenter ()
        {
            if (smooth) {
                // Maps the frame tick to a package time and reads easting and northing at that
                // time. Depth comes from position_m and is not smoothed.
                double t = tt.getValueAtTime ((double)now);
                double x = xx.getValueAtTime (t);
                double y = yy.getValueAtTime (t);
                double z = position_m.Z;

                // The histories hold metres, while the draw center is in centimetres.
                return new EVector3D (x * 100, y * 100, z * 100);
            }
            return base.GetDrawCenter ();
        }
    }
}
