/*
 * Keeps a cable shape as a 3D polyline built from $MOECS telegrams. The telegrams come either from
 * the first line of a file or from a network reader that is polled on each timer tick. Each
 * accepted telegram is checked against its checksum and split into per-point latitude, longitude,
 * height, flag and name fields. The points are projected into local east/north metres, and the
 * result replaces the point list, line and touchdown index together. Drawing, touch picking,
 * bounds, polyline export and the profile view all read that shared line and point list, so they
 * do nothing until one telegram has been parsed.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.MGeodesy;
using Alvetro.Utils.AlvetroIO;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using System.IO;

namespace NaviModel
{
    public class NMMakaiCable : ENMSelectable
    {
        /// <summary>
        /// Cable points in local metres, with z holding the negated height, replaced as a whole by
        /// each parsed telegram.
        /// </summary>
        public List<EVector3D> pts;
        /// <summary>
        /// Starts as a reader that gets no messages; OnTimer closes it and creates a new one
        /// whenever the connection string changes.
        /// </summary>
        JekNetworkTextReader reader = new JekNoReader();
        private List<string> flag;
        private List<string> type;
        /// <summary>
        /// Index into pts of the point marked with a sphere, taken from the telegram's
        /// current-message field.
        /// </summary>
        private int touchdownindex;
        private EPolyline3D line;
        private string connectstring;

        public NMMakaiCable()
        {
            EModel.Name = "Makai cable";
        }
        public NMMakaiCable(string connectstring) : this()
        {
            this.connectstring = connectstring;
        }
        public override void DrawGL(GLParameters Glp)
        {
            if (line == null)
                return;
            eGl.PushAttributes(
                eGl.AttributeMask.LineBit
                );
            // The line-width change is wrapped in push/pop so objects drawn later keep their own
            // width.
            eGl.LineWidth(getCurrentLineWidth(this, 1));
            line.DrawGL(Glp);
            eGl.PopAttributes();
            // The telegram value is not range-checked when stored, so the sphere is drawn only
            // when the index falls inside the point list; points are scaled by 100 from metres for
            // drawing.
            if(0 <= touchdownindex && touchdownindex < pts.Count)
            {
                Glp.DrawSphereManip(pts[touchdownindex]* 100, 1);
            }
        }
        public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            // line is null until a telegram is parsed, so there is nothing to touch before that.
            if (line == null)
                return null;
            var p = line.TouchAlong(glp);
            if (p == null)
                return null;
            return new TouchedObject(p, this, null);
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            new ContextWrap(this, items)
                .add("Show profile", onShowProfile, true);
        }

        /// <summary>
        /// Creates a profile view that references this cable, adds it to the data model's views and
        /// attaches its form.
        /// </summary>
        private void onShowProfile()
        {
            EMakaiProfile p = new EMakaiProfile();
            p.eee.Target = this;
            p.EModel.Name = GetLabel() + " profile";
            p.m_thickness = 1;
            GetDataModel().GetViews().AddChild(p, true);
            GetDataModel().Attach(p.frm);
        }
        public override EBoundingBox GetBoundingBox()
        {
            if (line == null)
                return null;
            var bb = new EBoundingBox();
            line.ExpandBounds(bb);
            return bb;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.ConnectSting("Connection", nameof(connectstring), "");
        }

        /// <summary>
        /// Only the first line of the file is parsed; read or parse errors are logged instead of
        /// thrown, so one bad file does not stop the loop in onDropFiles.
        /// </summary>
        public void load(string fn)
        {
            try
            {
                var lines = System.IO.File.ReadAllLines(fn);
                if (lines.Length == 0)
                    return;

                //$MOECS,1,1,1,28,19*0A
                setNmeaMoecs(lines[0]);
            }
            catch (Exception ex)
            {
                GlobalSingleton.LogMessage("Error E8831: " + ex.Message);
            }
        }

        /// <summary>
        /// Reports itself as a single polyline; before any telegram the points passed on are null.
        /// </summary>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
            {
                pcp.isSingleLine = true;
                return true;
            }
            else if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
            {
                pcp.addLine(this, line?.m_vPoints, EModel.Name);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Two independent dirty checks run on each tick, one for the connection string and one for
        /// the connection state; the method always returns false.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            {
                DirtyCheck DC = DirtyCheck.begin(this, "connect_string").add(connectstring);
                if (DC.isDirty())
                {
                    // The old reader is closed before the replacement is created, so only one
                    // connection is open for this cable.
                    reader.close();
                    reader = JekNetworkTextReader.createReader(connectstring);
                }
                string message = null;
                // Drains every queued message in one tick; each is parsed on its own, so a bad one
                // only raises an alert and the last valid telegram decides the shape.
                while (reader.TryDequeue(out message))
                {
                    try
                    {
                        setNmeaMoecs(message);
                    }
                    catch (Exception)
                    {
                        AlertAbout.Error("MAKAI", "Could not recognize message as cable shape telegram");
                    }
                }
            }
            {
                // Refreshes only when the connection state flips, not on every tick.
                DirtyCheck DC = DirtyCheck.begin(this, "connection_status").add(reader.isConnected());
                if (DC.isDirty())
                    Refresh(this);
            }
            return false;
        }
        public override void drawProfile(GraphicsWrapper g, EProfile.profileDefinition profile)
        {
            base.drawProfile(g, profile);

            profile.drawPolyline(this, g, line, "Cable", EProfile.profileDefinition.PointSymbol.Cross, true);
        }

        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            base.GetTreeNodeInfo(tni);
            tni.status_bulps.Add(reader.isConnected(),
                reader.getStatus(),
                reader.getStatus()
                );
        }
        public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);
            iw.addStatus("Connection status", reader.getStatus(), reader.isConnected() ? Color.Green : Color.Red);
        }
        /// <summary>
        /// Only the connection string is stored; the cable points are not serialized.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            {
                ser.SerializeString(ref connectstring, "ConnectString");
            }
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            base.OnRemoved(mode);
            // The reader is closed so its connection does not outlive the removed cable.
            reader.close();
        }

        private void setNmeaMoecs(string nmea_moesc_string)
        {
            // Example:
            // $MOECS,5,1,0,3,1,369844600,119907900,-17230,0,0,95.25,0,5,4066400,11980078172,-210,110,193.435,11.417,45,0,49,57,11.178,E,0,142,2.7,T,,M,5.4,N,2.7,K,A,2.1,28.06,M,406,0,1,1,28,25*05
            // $MOECS,5,1,0,2,1,369844524,119907841,-17230,0,0,809.625,0,5,4066600,11980078172,-210,35,193.255,11.317,45,0,49,57,11.18,E,0,142,2.2,T,,M,4.2,N,2.1,K,A,2.1,28.06,M,406,0,1,1,28,26*06
            if (!nmea_moesc_string.StartsWith("$MOECS,"))
                throw new Exception("Not a $MOECS string");

            // The text after the last '*' must equal the checksum computed over everything before
            // it; a telegram without any '*' is accepted unchecked.
            var data_string = nmea_moesc_string;
            // remove checksum
            int ii = nmea_moesc_string.LastIndexOf('*');
            if (ii >= 0)
            {
                data_string = nmea_moesc_string.Substring(0, ii);
                if (nmea_moesc_string.Substring(ii + 1) != NaviModel.Vehicles.NaviScanVehicle.GetChecksumForNMEA(data_string))
                    throw new Exception("Checksum error");
            }
            // ss[0] is the tag and ss[1] to ss[5] are header fields, after which points follow in
            // groups of five fields starting at ss[6]; for example num_messages 3 gives 4 points
            // in fields 6 to 25, and too few fields throws out of the indexer.
            var ss = data_string.Split(',');
            int i = 1;
            var head = ss[i++];
            var type = ss[i++];
            var num_telegram = ss[i++];
            int num_messages = Int32.Parse(ss[i++]);
            int current_message = Int32.Parse(ss[i++]);

            int count = num_messages + 1;

            var pts = new List<EVector3D>();
            var flags = new List<string>();
            var types = new List<string>();
            var localGeodesy = GlobalSingleton.DataModel.GetGeodesy();

            for (int k = 0; k < count; k++)
            {
                string DDMMSSS_str0 = ss[i++];
                string DDMMSSS_str1 = ss[i++];
                string HEIGHT_cm = ss[i++];
                string FLAGS = ss[i++];
                string NAME = ss[i++];
                double lat_deg = LocalGeometry.parseDegreesMinutesSeconds_deg(DDMMSSS_str0);
                double lon_deg = LocalGeometry.parseDegreesMinutesSeconds_deg(DDMMSSS_str1);
                // The vector is built in longitude, latitude order for the WGS84 to east/north
                // conversion.
                var N8D8 = new EVector3D(lon_deg, lat_deg, 0);
                var localGeopos = localGeodesy.WGS84LonLat2EN_m(N8D8);
                // Height is given in cm below the surface and stored negated as z, e.g. "-210"
                // becomes 2.1, converted to metres like x and y.
                localGeopos.z = Double.Parse(HEIGHT_cm, CultureInfo.InvariantCulture) * -1 / 100.0;
                pts.Add(localGeopos);
                flags.Add(FLAGS);
                types.Add(NAME);

            }

            // The new lists are built locally and assigned only after every point parsed, so a
            // telegram that fails partway leaves the previous shape untouched.
            this.pts = pts;
            this.flag = flags;
            this.type = types;
            this.touchdownindex = current_message;
            line = new EPolyline3D(pts, 1);
            // Vertex colours come from cc, looked up by point index in the type names.
            line.getColorAtIndexFunc = cc;
        }

        /// <summary>
        /// An empty name gives red; otherwise the low three bits of the name's hash pick full or
        /// zero red, green and blue, e.g. bits 101 give 0xFFFF00FF, so points with equal names
        /// share a colour.
        /// </summary>
        private int cc(int i)
        {
            var n = type[i];
            if (string.IsNullOrEmpty(n))
                return Color.Red.ToArgb();
            Hash h;
            h = default(Hash);
            h.add(n);
            var v = (h.val & 0b111);
            var r = (v >> 2 & 1) * 255;
            var g = (v >> 1 & 1) * 255;
            var b = (v >> 0 & 1) * 255;
            return (int)(0xFF000000 | r << 16 | g << 8 | b);
        }

        /// <summary>
        /// Asks the user for connection settings; cancelling adds nothing, otherwise a new cable
        /// with that connection string is added and connects on its timer.
        /// </summary>
        public static void s_onConnectToMakai()
        {
            var opts = AutoForm.getFromUser<ConnectSettings>("Connect to Makai");
            if (opts is null)
                return;
            var connectstring = opts.getConnectString();
            var m = new NMMakaiCable(connectstring);
            m.addToProject();
        }
    }

    public class EMakaiProfile : EProfile
    {
        public NMReference<NMMakaiCable> eee = new NMReference<NMMakaiCable>();

        /// <summary>
        /// The section runs straight from the first to the last cable point, scaled by 100; it is
        /// null without a target cable or with fewer than two points.
        /// </summary>
        public override List<EVector3D> getProfilePath(ref double xmin, ref double xmax)
        {
            var pts = eee.Target?.pts;
            if (pts==null || pts.Count<2)
                return null;
            var a = pts.First() * 100;
            var b = pts.Last() * 100;

            return new List<EVector3D> { a, b };
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(eee, "MakaiCable");
        }
    }
}
