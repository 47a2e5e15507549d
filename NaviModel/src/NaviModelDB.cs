/*
 * Holds the nested helper types of DBSurvey and a set of small per-point getters. ImportTemplate
 * saves the column names used to import points. connectionHandler answers a minimal HTTP-style
 * protocol on an accepted socket, each connection on its own thread, with tiles, file lists and
 * settings taken from the survey tree's database. The thread loops until survey.alive goes false
 * or the peer disconnects, then closes the socket and frees the pinned buffer. surface.create
 * gives a height lookup backed by database tiles for a DBSurvey and by the survey's DTM for any
 * other survey, and the getter classes turn a DatabaseRecord into a colour or an intensity.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Threading;
using System.Text;
using System.Net.Sockets;
using System.Runtime.InteropServices;

using Alvetro.Utils;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using Models3D;
using Alvetro.Common.DTM.Points;
using Alvetro.GeneralObject;
using CaltaTec;
using Alvetro.MGeodesy;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Common.PointCloud;
using Google.Protobuf.Collections;
using static Alvetro.AlvetroLock;

namespace NaviModel
{
	public partial class DBSurvey : BaseSurvey, PlaneCleaningForm.Host, Importable, IAnimatable, IPaletteHost, IPointDBHost
	{
      public partial class ImportTemplate : EImportTemplate
	  {
		  public ImportTemplate()
		  : base(null)
		  {
		  }
		  public override void Serialize(ESerializer ser)
		  {
			  // The base template is written first; each column name defaults to an empty string
			  // and Geographic defaults to false when the key is absent.
			  base.Serialize(ser);

			  ser.SerializeString(ref m_sE, "EastingColumn", "");
			  ser.SerializeString(ref m_sN, "NorthingColumn", "");
			  ser.SerializeString(ref m_sD, "DepthColumn", "");
			  ser.SerializeString(ref m_sI, "IntensityColumn", "");

			  ser.SerializeBool(ref m_bGeographic, "Geographic", false);
			}
	  
		  /// <summary>
		  /// column numbers
		  /// </summary>
		  public string m_sE = "";
		  public string m_sN = "";
		  public string m_sD = "";
		  public string m_sI = "";
		  /// <summary>True when the columns hold latitude and longitude, projected with the project geodesy on import.</summary>
		  public bool m_bGeographic;
      }
      private delegate void vdel();
      private class AcceptEverythingStats
      {
         public long totalPointsUndeleted;
         public long numPoints;
      }

      private class BeamCountTool : AreaTool
      {
         private DBSurvey sur;
         public BeamCountTool(DBSurvey sur)
         {
            this.sur = sur;
         }
         /// <summary>
         /// The area's vertices become a 2D polygon that is handed to the survey's beam-count
         /// statistics.
         /// </summary>
         protected override void execute(List<EVector3D> area_cm)
         {
            sur.onBeamCountStatistics(new EPolygon2D(area_cm));
         }
         public override string ToString()
         {
            return "Beam Count Statistics";
         }
      }
      public class CleanDTMSettings
      {
         public BaseSurvey reference;
         public double cleanDistance;
         public CleanDTMSettings(BaseSurvey reference, double cleanDistance)
         {
            this.reference = reference;
            this.cleanDistance = cleanDistance;
         }
      }
      public class Helper
      {
         public static SimpleGeodesy GetSimpleGeodesy()
         {
            SimpleGeodesy ret = null;
            // A missing DataModel and any exception thrown by GetGeodesy both end as null, so
            // callers test only for null.
            try { ret = GlobalSingleton.DataModel?.GetGeodesy(); }catch (System.Exception) { }
            return ret;
         }

         /// <summary>
         /// Returns false when no geodesy is available, showing an error box only when
         /// showMessageboxIfError is set; geodesy is null in that case.
         /// </summary>
         public static bool TryGetSimpleGeodesy(bool showMessageboxIfError, out SimpleGeodesy geodesy)
         {
            geodesy = GetSimpleGeodesy();
            if (geodesy == null)
            {
               if (showMessageboxIfError)
               {
                  EMessageBox.ShowError("The project contains no valid geodesy settings. Please assign a geodesy in the project settings.", "Invalid Geodesy settings");
               }
               return false;
            }
            return true;
         }
      }
      private delegate void failedStart_del(BaseSurvey.pluginParameters pip, string message);

      private class connectionHandler
      {
         private Socket s;
         private byte[] buf;
         private GCHandle gch;
         private DBTree tree;
         private DBSurvey survey;
         public connectionHandler(Socket s, DBSurvey sur)
         {
            this.survey = sur;
            this.tree = sur.tree;
            buf = new byte[65536];
            // The 64 KB buffer serves both receives and map replies, and its pinned handle stays
            // held until externalConnection ends.
            gch = GCHandle.Alloc(buf, GCHandleType.Pinned);
            this.s = s;
            this.s.NoDelay = true;
            // The constructor returns at once; all traffic on this socket is then handled by the
            // new thread.
            Thread th = new Thread(new ThreadStart(externalConnection));
            th.Start();
         }
         private void externalConnection()
         {
            int n;
            while (survey.alive)
            {
               // Waits up to 100 ms (100000 µs) for data; on a timeout the loop only goes round
               // again while the socket is connected, which lets survey.alive be checked again.
               if (!s.Poll(100000, SelectMode.SelectRead))
               {
                  if (s.Connected)
                     continue;
                  break;
               }
               try
               {
                  n = s.Receive(buf);
               }
               catch (Exception)
               {
                  break;
               }
               // A zero-byte receive means the peer closed the connection, so the loop ends.
               if (n <= 0)
                  break;
               try
               {
               // Only the request line is parsed, and only from what this one Receive returned, at
               // most 65536 bytes.
               string[] ss = Encoding.ASCII.GetString(buf, 0, n).Split(new char[] { '\r', '\n' });
               if (!ss[0].StartsWith("GET /") || !ss[0].EndsWith("HTTP/1.1"))
               {
                  // A request line that is not a GET ending in HTTP/1.1 gets "300 ERROR", and the
                  // connection stays open for the next request.
                  s.Send(Encoding.ASCII.GetBytes("300 ERROR\r\n"));
                  continue;
               }
               // Drops the 5 characters of "GET /" and the 9 of " HTTP/1.1". For example, "GET
               // /MAP/3/2/10/20 HTTP/1.1" becomes "MAP/3/2/10/20", which splits into five parts.
               ss = ss[0].Substring(5, ss[0].Length - 9 - 5).Split('/');
               // The command checks are independent, and an unknown command gets no reply at all.
               if (ss[0] == "MAP")
               {
                  getMap(s, ss);
               }
               if (ss[0] == "FILENAMES")
               {
                  getFileNames(s, ss);
               }
               if (ss[0] == "SETTING")
               {
                  getSetting(s, ss);
               }
               }
               catch (Exception)
               {
                  // Any exception while parsing or replying ends the connection rather than just
                  // the request.
                  break;
               }
            }

            s.Close();
            gch.Free();
         }
         private void getSetting(Socket s, string[] st)
         {
            // Expects SETTING/mapid/tY/tX/key. A wrong part count gets 404, while a non-numeric
            // number returns with no reply.
            if (st.Length != 5)
            {
               s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\n\r\n"));
               return;
            }
            int mapid;
            // The Y part comes before the X part in the path, but the database call takes X first.
            if (!int.TryParse(st[1], out mapid))
            {
               return;
            }
            int tY;
            if (!int.TryParse(st[2], out tY))
               return;
            int tX;
            if (!int.TryParse(st[3], out tX))
               return;
            string key = st[4];
            string setting = tree.db.getSettingExternalConnection(tX, tY, mapid, key);
            if (setting == null)
            {
               s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\n\r\n"));
               return;
            }
            byte[] sett = Encoding.ASCII.GetBytes(setting);
            s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 Found\r\nContent-Type: binary\r\nContent-Length: " + sett.Length + "\r\n\r\n"));
            s.Send(sett, sett.Length, SocketFlags.None);
         }
         private void getFileNames(Socket s, string[] st)
         {
            string fn = "";
            // Lists each file id from 0 up to but not including max as one "id|bbox|filename"
            // line; a missing bounding box leaves the middle field empty.
            int max = tree.db.getMaxFileID();
            int id;
            for (id = 0; id < max; id++)
            {
               string f = tree.db.getFileName(id);
               EBoundingBox bb = tree.db.getBoundingBox(id);
               string bbs = "";
               if (bb != null)
               {
                  bbs = bb.toString();
               }
               fn += id + "|" + bbs + "|" + f + "\n";
            }
            byte[] b = Encoding.ASCII.GetBytes(fn);
            s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 Found\r\nContent-Type: binary\r\nContent-Length: " + b.Length + "\r\n\r\n"));
            s.Send(b, b.Length, SocketFlags.None);
         }
         private void getMap(Socket s, string[] st)
         {
            // Expects MAP/mapid/level/tY/tX, parsed in that order.
            if (st.Length != 5)
            {
               s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\n\r\n"));
               return;
            }
            int mapid;
            if (!int.TryParse(st[1], out mapid))
            {
               return;
            }
            int level;
            if (!int.TryParse(st[2], out level))
               return;
            int tY;
            if (!int.TryParse(st[3], out tY))
               return;
            int tX;
            if (!int.TryParse(st[4], out tX))
            {
               return;
            }
            DBTree t = tree;
            int[] map = null;
            // The tree's in-memory map is tried only when mapid matches the file id of the current
            // geometry map. Otherwise, or when that lookup finds nothing, the tile is loaded from
            // the database, and a failed load is answered with 503 and an empty body.
            if (mapid == t.m_currentGeometryMap.getMapFileID(t.db))
            {
               map = t.tryGetMap(tX, tY, level);
            }
            if (map == null)
            {
               DTMTileInfo cacheKey = new DTMTileInfo { tX = tX, tY = tY, level = level, mapID = mapid };
               int[] mapTemp;
               if (!(t.db.tryLoadMap(cacheKey, out mapTemp)))
               {
                  s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 503 Delayed\r\nContent-Length: 0\r\n\r\n"));
                  return;
               }
               map = mapTemp;
            }
            if (map == null)
            {
               s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 404 Not Found\r\n\r\n"));
               return;
            }
            // The body is the raw bytes of the int array, four per value, in the machine's own
            // byte order as copied by Buffer.BlockCopy.
            s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 Found\r\nContent-Type: binary\r\nContent-Length: " + (map.Length * 4) + "\r\n\r\n"));
            int nbytes = map.Length * 4;
            // For example, 16384 ints make 65536 bytes and fit the receive buffer, which is reused
            // because this thread handles one request at a time; one more int needs a fresh array.
            byte[] outbuf = nbytes <= buf.Length ? buf : new byte[nbytes];
            Buffer.BlockCopy(map, 0, outbuf, 0, nbytes);
            s.Send(outbuf, nbytes, SocketFlags.None);
         }
      }
      public abstract class surface
      {
         /// <summary>
         /// Any survey that is not a DBSurvey falls back to tinsurface, which asks the survey's own
         /// DTM for each height.
         /// </summary>
         public static surface create(BaseSurvey sur, string surface, int samplingsize_cm)
         {
            DBSurvey dbs = sur as DBSurvey;
            if (dbs != null)
               return new dbsurface(dbs.tree.db, surface, samplingsize_cm);
            return new tinsurface(sur, surface);
         }
         public abstract double getz(double e, double n);
      }
      private class tinsurface : surface
      {
         private BaseSurvey sur;
         private String surface;
         public tinsurface(BaseSurvey sur, String surface)
         {
            this.sur = sur;
            this.surface = surface;
         }
         public override double getz(double e, double n)
         {
            return sur.GetDTMZ(e, n, surface);
         }
      }
      public class dbsurface : surface
      {
         private TileCache tc;
         public dbsurface(NaviModelBaseDB db, String surface, int samplingsize_cm)
         {
            int level, mapid;
            // The quad level comes from the sampling size, and the surface name is turned into its
            // file-name form before the tile cache is built.
            db.calculateQuadLevel(samplingsize_cm, out level, out mapid);
            surface = Alvetro.Common.DTM.Maps.TranslateSurfaceName.toFilename(surface);
            tc = new TileCache(db, level, surface);
         }
         public override double getz(double e, double n)
         {
            return tc.getInterpolatedz(e, n);
         }
      }
      public interface iCalDifferenceSurface
      {
         void GetDTMZ(List<EVector3D> vEN, int iBeg, int iEnd, int nCellSize, geometryProgress progressCallback);
         List<EBoundingBox> GetBoxesToProcess();
         string GetFileName();
      }
   }
   public abstract class AbstractSurfaceGetterIntensity
   {
      public abstract float getIntensity(DatabaseRecord p);
   }
   public abstract class AbstractSurfaceGetterColor
   {
      public abstract Color getColor(DatabaseRecord p);
   }
   public class CGetter : AbstractSurfaceGetterColor
   {
      public static CGetter create(DBSurvey sur, String rgb)
      {
         return new CGetter(RgbGetter.create(sur, rgb));
      }
      private RgbGetter cgetter;
      /// <summary>
      /// One vector is reused for every call, and each getColor overwrites its coordinates with the
      /// record's before passing it to the RGB getter.
      /// </summary>
      private EVector3D q = new EVector3D();
      private CGetter(RgbGetter g)
      {
         this.cgetter = g;
      }
      public override Color getColor(DatabaseRecord p)
      {
         q.x = p.X;
         q.y = p.Y;
         q.z = p.Z;
         return cgetter.getColor(q);
      }
   }
   public class PointBackscatterGetter : AbstractSurfaceGetterIntensity
   {
      public override float getIntensity(DatabaseRecord p)
      {
         return p.backscatter;
      }
   }
   public class PointQualityGetter : AbstractSurfaceGetterIntensity
   {
      public override float getIntensity(DatabaseRecord p)
      {
         return p.quality;
      }
   }
   public class CmvGetter : AbstractSurfaceGetterIntensity
   {
      private ColormodeValueGetter cmv;
      public CmvGetter(ColormodeValueGetter cmv)
      {
         this.cmv = cmv;
      }
      public override float getIntensity(DatabaseRecord p)
      {
         // Only the record's X and Y are used, so the intensity depends on position and not on
         // depth.
         return cmv.getIntensity(p.X, p.Y);
      }
   }
} // namespace NaviModel
