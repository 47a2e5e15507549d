/*
 * Plain containers filled by eboss_reader: the model holds a time-sorted list of navigation
 * records and a list of volumes.
 */
using System;
using System.Collections.Generic;



namespace NaviModel.eboss {
    public class eboss_model {
        public List<track_record> track = new List<track_record>();
        public List<volume> volumes = new List<volume>();
    }
    /// <summary>
    /// After reading, the angles and lat/lon are in degrees, and time_s is whole seconds plus
    /// microseconds from the record.
    /// </summary>
    public class track_record {
        public UInt32 tel_mg;
        public UInt32 tel_ln;
        public UInt32 tel_id;
        public double time_s;
        public Int16 nav_mode;
        public Int16 validity_bits;
        public double lat_deg;
        public double lon_deg;
        public float depth;
        public float alt;
        public float roll;
        public float pitch;
        public float heading;
        public float speedx_mps;
        public float speedy_mps;
        public float speedz_mps;
        public float wx;
        public float wy;
        public float wz;
        public float accx;
        public float accy;
        public float accz;
        public float cur_x;
        public float cur_y;
        public float soundvel;
    }
    public class volume {
        public float dxv;
        public float dyv;
        public float dzv;
        public int numx;
        public int numy;
        public int numz;
        public double time_s;
        /// <summary>
        /// numx * numy * numz values, in the order they were read from the file.
        /// </summary>
        public float[] samples;
    }
}
