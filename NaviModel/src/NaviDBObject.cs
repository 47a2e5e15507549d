/*
 * Streams raw database points into pluggable consumers. RawPointEater is the consumer contract: it
 * declares which point categories it wants and whether it needs full beam context.
 * rawPointExporter is the DBPointHandler that filters each DatabaseRecord against those choices,
 * optionally enriches it with head, scan and beam data from the point's source block, and forwards
 * the result to the consumer's AddFull.
 */
using System;
using System.Linq;
using System.Windows.Forms;

using Alvetro.Common.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using CaltaTec;
using Alvetro.MGeodesy;
using Models3D;
using Grpc.Core;
using Newtonsoft.Json;

using Settings = NaviModel.Properties.Settings;
using Alvetro.Common.DTM.Points.Helpers;
using Alvetro.Common.ESerializer;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Points;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using Color = System.Drawing.Color;
using static NaviModel.DBSurvey;
using static SelroNor.NaviEditBlock;

namespace NaviModel
{
   public abstract class RawPointEater
   {
      public abstract void Add(EVector3D p);
      /// <summary>
      /// Default forwards only the point, so consumers that ignore beam context just override Add.
      /// </summary>
      public virtual void AddFull(BaseSurvey sur, fullData data)
      {
         Add(data.point);
      }

      public class fullData
      {
         public EVector3D point;
         public BeamCollection blockInformation;
         public int beamNumber;
         public int headNumber;
         public int scanNumber;
         public int fileid;

         /// <summary>
         /// Returns null when no block is attached or the scan index was marked invalid with a
         /// negative value.
         /// </summary>
         public BeamCollection.DBScan scan
         {
            get
            {
               if (blockInformation == null || scanNumber < 0)
                  return null;
               return blockInformation.scanData[scanNumber];
            }
         }
         /// <summary>
         /// Depends on scan, so an invalid scan also yields a null beam even if beamNumber is
         /// valid.
         /// </summary>
         public NERawBeam beam
         {
            get
            {
               var scan = this.scan;
               if (scan == null || beamNumber < 0)
                  return null;
               return scan.beams[beamNumber];
            }
         }
      }

      /// <summary>
      /// Defaults ask for accepted points only, without beam context.
      /// </summary>
      public virtual bool needFullData() { return false; }
      public virtual bool getAcceptedData() { return true; }
      public virtual bool getDeletedData() { return false; }
      public virtual bool getFilteredData() { return false; }
   }

   public class rawPointExporter : DBPointHandler
   {
      readonly RawPointEater output;
      readonly NaviModelBaseDB db;
      /// <summary>
      /// Single-entry cache of the last loaded block, keyed by source file id; -1 means nothing
      /// loaded yet.
      /// </summary>
      int lastBlockFileID = -1;
      BeamCollection lastBlock;

      public rawPointExporter(NaviModelBaseDB db, RawPointEater op)
      {
         this.output = op;
         this.db = db;
      }

      /// <summary>
      /// Always returns true, both for forwarded points and for those skipped by the consumer's
      /// category flags. A point that is neither accepted, deleted nor filtered passes every check.
      /// </summary>
      public bool handleRawPoint(DatabaseRecord p)
      {
         if (p.IsAccepted && !output.getAcceptedData())
            return true;
         if (p.deleted && !output.getDeletedData())
            return true;
         if (p.ne_filtered && !output.getFilteredData())
            return true;

         RawPointEater.fullData data;
         if (output.needFullData())
         {
            // When no raw point info exists, data stays null; extraInfo then returns at once and
            // the point is not forwarded.
            CreateFullData(p, db, out data);
            extraInfo(p, data);
         }
         else
         {
            // Without full data only the point is sent, scaled by 100 like the full-data path.
            var gpoints = p.ToEVector3D_m() * 100;
            data = new RawPointEater.fullData() { point = gpoints };
         }
         if (data != null)
         {
            // No survey is passed, so AddFull overrides must accept a null survey.
            output.AddFull(null, data);
         }
         return true;
      }

      /// <summary>
      /// Fills point, beam number, head and source file id from getRawPointInfo; block, scan and
      /// beam objects are added later by extraInfo.
      /// </summary>
      public static bool CreateFullData(DatabaseRecord p, NaviModelBaseDB db, out RawPointEater.fullData data)
      {
         data = null;
         rawPointInfo r = db.getRawPointInfo(p);
         if (r != null)
         {
            var gpoints = p.ToEVector3D_m() * 100;
            data = new RawPointEater.fullData()
            {
               point = gpoints,
               beamNumber = p.beamIndex,
               headNumber = (int)r.headIndex,
               fileid = p.sourceID,
            };
            return true;
         }
         return false;
      }

      public void extraInfo(DatabaseRecord p, RawPointEater.fullData data)
      {
         if (p == null || data == null)
            return;
         BeamCollection b = getBeamCollection(p.sourceID);
         if (b == null)
            return;
         data.blockInformation = b;
         int scan = p.scanIndex;
         data.scanNumber = scan;
         // For example, with ten scans in the block, scan index 10 fails the range check and both
         // indexes become -1, making the scan and beam properties return null.
         if (scan < 0 || scan >= b.scanData.Count)
         {
            data.scanNumber = -1;
            data.beamNumber = -1;
            return;
         }
         // An out-of-range beam index is cleared while the valid scan is kept.
         if (data.beamNumber < 0 || data.beamNumber >= b.scanData[data.scanNumber].beams.Length)
            data.beamNumber = -1;
      }
      BeamCollection getBeamCollection(int nmid)
      {
         // A null result is cached too, so a missing block is not reopened for following points of
         // the same file; points arriving in file order load each block once, while alternating
         // ids reload every time.
         if (nmid != lastBlockFileID)
         {
            lastBlockFileID = nmid;
            lastBlock = getBeamCollectionFromDatabase(nmid);
         }
         return lastBlock;
      }
      /// <summary>
      /// Forces a garbage collection before opening the block. A missing path, a failed open or any
      /// exception gives null instead of propagating.
      /// </summary>
      BeamCollection getBeamCollectionFromDatabase(int nmid)
      {
         try
         {
            GC.Collect();
            string p = db.getNaviEditPathForBlock(nmid);
            if (p == null)
               return null;
            NaviEditBlock ne = NEDBAccess.openBlock(p, false);
            if (ne == null)
               return null;
            return new BeamCollection(ne);
         }
         catch (Exception)
         {
         }
         return null;
      }
   }
}
