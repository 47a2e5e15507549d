/*
 * Two exporters write the same track records as text tables with different columns. ExportAsciiNav
 * writes a .nav file with split hour, minute and second columns plus roll and pitch.
 * ExportVisualSoftCsv writes a .csv with date, time, longitude and latitude. Both take the KP
 * provider and geodesy from the data model at construction. In execute, each builds one DTM sample
 * per record, computes KP and DCC against the runline, and derives altitude as DTM height minus
 * record z. Positions are divided by 100 on output.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.GDAL;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.MGeodesy;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace NaviModel {
    class ExportAsciiNav {
        List<TrackRecord> records;
        NaviModel.Runline.NMRunline kpp;
        SimpleGeodesy geo;

        public ExportAsciiNav(List<TrackRecord> m_vAllRecords) {
            this.records = m_vAllRecords;
            kpp = GlobalSingleton.DataModel.GetKpProvider();
            geo = GlobalSingleton.DataModel.GetGeodesy();
        }

        public void execute() {
            String fn = EFile.saveFileDialog("Ascii Nav (*.nav)|*.nav|All Files|*.*");
            if (fn == null) return;

            CsvWriter cw = new CsvWriter(new String[] { "Date", "H", "M", "S", "$KP|$KP", "Easting|$XY", "Northing|$XY", "Depth|$Z", "Alt|$Z", "Gyro|deg", "Dcc|$XY", "Roll|Deg", "Pitch|Deg" });

            // dtmz has one entry per record in the same order, so dtmz[ti] pairs with records[ti].
            var dtmz = getDTMz();

            for (int ti = 0; ti < records.Count; ti++) {
                TrackRecord t = records[ti];

                var row = cw.addrow();
                var datetimeStr = t.time.ToStringTT();
                var hh = t.time.Hour.ToString("00");
                var mm = t.time.Minute.ToString("00");
                // Seconds carry milliseconds, e.g. 9 s and 45 ms give 09.045.
                var ss = t.time.Second.ToString("00") + "." + t.time.Millisecond.ToString("000");

                double kp;
                double dcc;
                // The position is scaled by 0.01 before the runline lookup, the same factor used
                // for the Easting and Northing columns.
                getkpdcc(((EVector3D)t) * 0.01, out kp, out dcc);

                var dtmz_t = dtmz[ti];
                // DTM z minus record z, both in stored units, is scaled by 0.01 only when written;
                // e.g. DTM -5300 and record -5000 give -300, written as -3. With no survey it is
                // 0, and where the DTM has no value it is NaN.
                var alt = dtmz_t.z - t.z;
                EVector3D ll = geo.EN2LonLat_deg(((EVector3D)t) * 0.01);

                row.add(datetimeStr);
                row.add(hh);
                row.add(mm);
                row.add(ss);

                row.add(kp);
                row.add(t.x * 0.01);
                row.add(t.y * 0.01);
                row.add(t.z * 0.01);
                row.add(alt*.01);
                row.add(t.m_heading);
                row.add(dcc);
                row.add(t.m_roll);
                row.add(t.m_pitch);
            }
            cw.separator = ",  ";
            cw.write(fn, "Save as Visualsoft csv");
        }



        /// <summary>
        /// Copies each record position, then lets the survey overwrite z in place with the
        /// interpolated DTM height using the Average method; with no survey, the record's own z is
        /// kept.
        /// </summary>
        private List<EVector3D> getDTMz() {
            var v = records.Select((k) => new EVector3D(k)).ToList();
            var dbsurvey = GlobalSingleton.DataModel.getDbSurvey();
            if (dbsurvey == null) return v;
            dbsurvey.getdtmz_interpolated(v, "Average");

            foreach (EVector3D p in v) {
                // int.MinValue marks points the survey could not interpolate; turning it into NaN
                // makes the derived altitude NaN rather than a huge number.
                if (p.z == int.MinValue) p.z = double.NaN;
            }
            return v;
        }

        /// <summary>
        /// KP and DCC stay NaN when no runline provider exists; otherwise positionToEverything
        /// returns KP and fills DCC through a ref parameter, and its other two outputs are
        /// discarded.
        /// </summary>
        private void getkpdcc(EVector3D pos_m, out double kp, out double dcc) {
            kp = double.NaN;
            dcc = double.NaN;
            if (kpp == null) return;
            EVector3D posproj = null;
            double seg_alpha = 0;
            kp = kpp.positionToEverything(pos_m, ref posproj, ref dcc, ref seg_alpha);
        }
    }



    class ExportVisualSoftCsv {
        List<TrackRecord> records;
        NaviModel.Runline.NMRunline kpp;
        SimpleGeodesy geo;

        public ExportVisualSoftCsv(List<TrackRecord> m_vAllRecords) {
            this.records = m_vAllRecords;
            kpp = GlobalSingleton.DataModel.GetKpProvider();
            geo = GlobalSingleton.DataModel.GetGeodesy();
        }

        public void execute() {
            String fn = EFile.saveFileDialog("Visualsoft (*.csv)|*.csv|All Files|*.*");
            if (fn == null) return;

            CsvWriter cw = new CsvWriter(new String[] { "Date", "Time", "Easting|$XY", "Northing|$XY", "$KP|$KP", "Dcc|$XY", "Gyro|deg", "Alt|$Z", "Depth|$Z", "GeographicalEast|$LL", "GeographicalNorth|$LL" });

            var dtmz = getDTMz();

            for (int ti = 0; ti < records.Count; ti++) {
                TrackRecord t = records[ti];

                var row = cw.addrow();
                var date = formatdate(t.time);
                var time = formattime(t.time);

                double kp;
                double dcc;
                // Same per-record steps as the nav export: runline lookup in meters, then altitude
                // from the matching DTM sample.
                getkpdcc(((EVector3D)t) * 0.01, out kp, out dcc);

                var dtmz_t = dtmz[ti];
                var alt = dtmz_t.z - t.z;
                EVector3D ll = geo.EN2LonLat_deg(((EVector3D)t) * 0.01);

                row.add(date);
                row.add(time);
                row.add(t.x * 0.01);
                row.add(t.y * 0.01);
                row.add(kp);
                row.add(dcc);
                row.add(t.m_heading);
                row.add(alt * 0.01);
                row.add(t.z * 0.01);
                row.add(ll.x);
                row.add(ll.y);
            }
            cw.separator = ",  ";
            cw.write(fn, "Save as Visualsoft csv");
        }



        private List<EVector3D> getDTMz() {
            var v = records.Select((k) => new EVector3D(k)).ToList();
            var dbsurvey = GlobalSingleton.DataModel.getDbSurvey();
            if (dbsurvey == null) return v;
            dbsurvey.getdtmz_interpolated(v, "Average");

            foreach (EVector3D p in v) {
                if (p.z == int.MinValue) p.z = double.NaN;
            }
            return v;
        }

        private void getkpdcc(EVector3D pos_m, out double kp, out double dcc) {
            kp = double.NaN;
            dcc = double.NaN;
            if (kpp == null) return;
            EVector3D posproj = null;
            double seg_alpha = 0;
            kp = kpp.positionToEverything(pos_m, ref posproj, ref dcc, ref seg_alpha);
        }

        /// <summary>
        /// The literal | is swapped for : afterwards because : in a .NET format string is the
        /// culture's time separator, which need not be a colon.
        /// </summary>
        private string formattime(DateTime t) {
            return t.ToString("HH|mm|ss.fff").Replace('|',':');
        }
        /// <summary>
        /// Builds day/month/year with a two-digit day and month and an unpadded year.
        /// </summary>
        private string formatdate(DateTime t) {
            StringBuilder tarr = new StringBuilder();
            tarr.Append(t.Day.ToString("00"));
            tarr.Append("/");
            tarr.Append(t.Month.ToString("00"));
            tarr.Append("/");
            tarr.Append(t.Year.ToString());
            return tarr.ToString();
        }

    }

}
