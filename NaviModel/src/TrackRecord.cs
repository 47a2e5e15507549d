/*
 * Stores one time-stamped pose sample: a position inherited from the vector base, in units 100
 * times the metre values used by the pose matrices, plus roll, pitch, heading in degrees and tide,
 * all NaN until set. Records can be interpolated and converted to and from a pose-to-world matrix,
 * and TimeSorter orders them by time for binary searches.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace NaviModel {
    public class TrackRecord:EVector3D {
        /// <summary>
        /// Compares position, angles, tide and time, but not sourcedesc. Because NaN != NaN, two
        /// records with an unset angle or tide are never equal.
        /// </summary>
        public bool equalTo(TrackRecord r) {
            if(!base.equalTo(r)){
                return false;
            }
            if (m_roll!=r.m_roll){
                return false;
            }
            if (m_pitch!=r.m_pitch){
                return false;
            }
            if (m_heading!=r.m_heading){
                return false;
            }
            if (m_tide!=r.m_tide){
                return false;
            }

            if (time != r.time){
                return false;
            }

            return true;
        }
        public double m_roll = double.NaN;
        public double m_pitch = double.NaN;
        public double m_heading = double.NaN;

        public double m_tide = double.NaN;

        public DateTime time;

        public string sourcedesc=string.Empty;
        /// <summary>
        /// Goes through pose-matrix interpolation, not the component-wise static Interpolate below.
        /// </summary>
        public TrackRecord Interpolate(TrackRecord to, double fraction){
            return interpolatePosRot(this, to, fraction);
        }
        /// <summary>
        /// Interpolates each part separately: position linearly, angles through InterpolateAngle,
        /// tide and time through their helpers.
        /// </summary>
        public static TrackRecord Interpolate(TrackRecord from, TrackRecord to, double fraction){
            var i=new TrackRecord();
            var v=Geometry.interpolate(from, to, fraction);
            i.x=v.x;
            i.y=v.y;
            i.z=v.z;
            i.m_heading=Geometry.InterpolateAngle(from.m_heading, to.m_heading, fraction);
            i.m_pitch=Geometry.InterpolateAngle(from.m_pitch, to.m_pitch, fraction);
            i.m_roll=Geometry.InterpolateAngle(from.m_roll, to.m_roll, fraction);
            i.m_tide=Geometry.InterpolateValue(from.m_tide, to.m_tide, fraction);
            i.time=Geometry.InterpolateDateTime(from.time, to.time, fraction);
            return i;
        }
        public EMatrix H_pose_world(){
            return SE3.TF.H_waypoint_world(m_roll, m_pitch, m_heading, x*0.01, y*0.01, z*0.01);
        }
        public TrackRecord(){

        }

        /// <summary>
        /// Takes a pose-to-world matrix. Inverting it gives the position in the last column, which
        /// is scaled by 100 into record units, and the 3x3 block gives the angles in degrees.
        /// </summary>
        public TrackRecord(EMatrix H_pose_world, double tide, DateTime time) {
            var H=SE3.invH(H_pose_world);
            x=H[0, 3]*100;
            y=H[1, 3]*100;
            z=H[2, 3]*100;
            ((EMatrix3D)H.block(3, 3)[0, 0]).calcRotationDEG(out m_roll, out m_pitch, out m_heading);
            this.time=time;
            m_tide=tide;
        }

        /// <summary>
        /// Same as the tide overload, except that tide is set to 0 rather than left as NaN.
        /// </summary>
        public TrackRecord(EMatrix H_pose_world, DateTime time) {
            var H=SE3.invH(H_pose_world);
            x=H[0, 3]*100;
            y=H[1, 3]*100;
            z=H[2, 3]*100;
            ((EMatrix3D)H.block(3, 3)[0, 0]).calcRotationDEG(out m_roll, out m_pitch, out m_heading);
            this.time=time;
            m_tide=0;
        }

        public class TimeSorter:IComparer<TrackRecord> {
            public int Compare(TrackRecord x, TrackRecord y) {
                return (x.time).CompareTo(y.time);
            }
        }
        public static TrackRecord interpolatePosRot(TrackRecord from, TrackRecord to, double fraction) {
            return new TrackRecord(
                SE3.interpolatePosRot(to.H_pose_world() , from.H_pose_world(), fraction),
                Geometry.InterpolateValue(from.m_tide, to.m_tide, fraction),
                Geometry.InterpolateDateTime(from.time, to.time, fraction));
        }
        /// <summary>
        /// Turns a target time into a fraction of the from-to interval. Example: from at 10 s, to
        /// at 14 s and a target of 11 s give 0.25. The result is stamped with the target time
        /// itself.
        /// </summary>
        public static TrackRecord interpolatePosRot(TrackRecord from, TrackRecord to, DateTime target_time) {
            var dt=(to.time-from.time).TotalSeconds;
            var dif_to=((target_time-from.time).TotalSeconds)/dt;
            return new TrackRecord(
                SE3.interpolatePosRot(to.H_pose_world() , from.H_pose_world(), dif_to),
                Geometry.InterpolateValue(from.m_tide, to.m_tide, dif_to),
                target_time);
        }
        /// <summary>
        /// Rotates the +y axis by pitch about x and then by heading about z; roll does not affect
        /// the result.
        /// </summary>
        internal EVector3D getHeadingVector3D() {
            return new EVector3D(0, 1, 0).rotate(m_pitch, new EVector3D(1, 0, 0))
                .rotate(m_heading, new EVector3D(0, 0, 1));
        }
        /// <summary>
        /// Copies everything except sourcedesc, which stays empty.
        /// </summary>
        internal TrackRecord clone() {
            return new TrackRecord{
                x=this.x,
                y=this.y,
                z=this.z,
                time=this.time,
                m_roll=this.m_roll,
                m_pitch=this.m_pitch,
                m_heading=this.m_heading,
                m_tide=this.m_tide
            };
        }
    }
}
