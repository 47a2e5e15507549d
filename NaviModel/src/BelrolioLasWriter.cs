/*
 * Writes points to a LAS file, compressed when the name ends in .laz, through the laszip.net
 * wrapper. open fills the header from the BlobStats destination box and point count, derives one
 * scale per axis, opens the writer and attaches the geodesy WKT. writepoint stores each point as
 * integer steps from the box centre plus 16-bit colour, and close finishes the file. The centre c
 * and the three scales set in open are read by writepoint, so open must come first.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using System;
using System.Text;
using static Alvetro.Common.MGeometry.Geometry;

namespace NaviModel
{
    public class BelrolioLasWriter : ISomeWriter
    {
        private laszip.net.laszip_dll _lasWriter = new laszip.net.laszip_dll();
        /// <summary>
        /// Centre of the destination box; it is the header offset and is subtracted from every
        /// point so the stored integers stay small.
        /// </summary>
        private EVector3D c;
        private double scalex, scaley, scalez;
        public BelrolioLasWriter()
        {
        }

        /// <summary>
        /// Integer units per coordinate unit for one axis; a zero or negative extent falls back to
        /// 1.
        /// </summary>
        private static double axisScale(double extent)
        {
            return extent > 0 ? 2e9 / extent : 1.0;
        }

        public void open(string fn, BlobStats stats, SimpleGeodesy geo)
        {
            // A null geodesy falls back to the data model's, whose WKT then goes into the file.
            if (geo == null)
                geo = GlobalSingleton.DataModel.GetGeodesy();


            String wkt = geo.ToWKT();
            long numpoints = stats.numpoints;
            EBoundingBox destinbox = stats.destinbox;
            c = destinbox.Center;
            bool isLAZ = fn.EndsWith(".laz", StringComparison.CurrentCultureIgnoreCase);
            // While TestRobotForm.playing is set, the creation date and the version string are
            // fixed, so the header does not depend on the clock or the build.
            DateTime dt = TestRobotForm.playing ? new DateTime(2023, 12, 31, 23, 59, 59) : DateTime.Now;
            String generatingSoftwarekStr = TestRobotForm.playing ? EUtil.GetApplicationName() + " XXXXXX" : EUtil.GetApplicationName() + " " + EUtil.GetApplicationVersionSVNRevCompensated();
            // Scales map the bounding box onto about plus or minus 1e9 integer units around the
            // centre, which stays inside the Int32 range of LAS coordinates. A 100 m wide box
            // gives a scale of 2e7 per metre, so the stored resolution is 5e-8 m. An axis with zero
            // extent gets a scale of 1, since all its values equal the centre.
            scalex = axisScale(destinbox.dx);
            scaley = axisScale(destinbox.dy);
            scalez = axisScale(destinbox.dz);
            _lasWriter.laszip_clean();
            // Point data format 2 carries RGB, which writepoint fills.
            _lasWriter.header.point_data_format = 2;
            _lasWriter.header.number_of_point_records = (uint)numpoints;
            _lasWriter.header.min_x = destinbox.xmin;
            _lasWriter.header.max_x = destinbox.xmax;
            _lasWriter.header.min_y = destinbox.ymin;
            _lasWriter.header.max_y = destinbox.ymax;
            _lasWriter.header.min_z = destinbox.zmin;
            _lasWriter.header.max_z = destinbox.zmax;
            // Readers decode X × factor + offset, so the factor is the reciprocal of the scale;
            // with scale 2e7, X = 1e9 decodes to centre + 50.
            _lasWriter.header.x_scale_factor = 1.0 / (scalex);
            _lasWriter.header.y_scale_factor = 1.0 / (scaley);
            _lasWriter.header.z_scale_factor = 1.0 / (scalez);
            _lasWriter.header.x_offset = c.x;
            _lasWriter.header.y_offset = c.y;
            _lasWriter.header.z_offset = c.z;

            _lasWriter.header.file_creation_year = (ushort)dt.Year;
            _lasWriter.header.file_creation_day = (ushort)dt.DayOfYear;
            EUtil.stringToByteArray("ALVETRO", _lasWriter.header.system_identifier);
            EUtil.stringToByteArray(generatingSoftwarekStr, _lasWriter.header.generating_software);

            _lasWriter.laszip_open_writer(fn, isLAZ);
            // Convert.ToUInt16 throws OverflowException for WKT longer than 65535 characters.
            _lasWriter.laszip_set_geoascii_params(Convert.ToUInt16(wkt.Length), Encoding.ASCII.GetBytes(wkt));

        }

        public void writepoint(EVector3D xyz, EVector3D rgb, float intensity)
        {
            laszip.net.laszip_point point = new laszip.net.laszip_point();
            // 255 × 257 = 65535, so 0–255 colours spread over the full 16-bit range; 128 becomes
            // 32896, and limit clamps anything outside.
            double EXTRAUINT16 = 257.0;
            point.X = (int)Math.Round(((xyz.x - c.x) * scalex));
            point.Y = (int)Math.Round(((xyz.y - c.y) * scaley));
            point.Z = (int)Math.Round(((xyz.z - c.z) * scalez));
            point.rgb[0] = (ushort)limit(rgb.x * EXTRAUINT16, 0, 65535);
            point.rgb[1] = (ushort)limit(rgb.y * EXTRAUINT16, 0, 65535);
            point.rgb[2] = (ushort)limit(rgb.z * EXTRAUINT16, 0, 65535);
            point.rgb[3] = 0; // NIR
            point.intensity = (ushort)intensity;

            _lasWriter.laszip_set_point(point);
            _lasWriter.laszip_write_point();
        }

        public void close(progressCallback cb)
        {
            _lasWriter.laszip_close_writer();
        }
    }
}
