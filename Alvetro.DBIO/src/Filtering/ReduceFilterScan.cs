/*
 * Scan filters that each take one ScanToFilter and return it changed in place, or null to drop it.
 * Two of them thin whole scans by their ScanCount, two thin the points of a scan by list position,
 * and two flag points whose depth strays from the scan's median or mean depth. Each filter keeps
 * its parameters in public fields, which Serialize stores under a key with a default,
 * GetDynamicGrid exposes for editing, and GetTypeName labels with a fixed string.
 */
using System.Collections.Generic;
using System.Linq;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace Alvetro.DBIO.Filtering
{
   /// <summary>
   /// A scan filter is a saved, grid-editable step; DoFilter may return null to drop the whole
   /// scan.
   /// </summary>
   public abstract class ScanFilterBase : ESerializable, dynamicGridContent.IPropertyHost
   {

      /// <summary>
      /// Each subclass passes its fields by ref with a key and the same default that its
      /// parameterless constructor sets.
      /// </summary>
      public abstract void Serialize(ESerializer ser);

      /// <summary>
      /// No filter here has list-valued settings, and none overrides this empty body.
      /// </summary>
      public virtual void SerializeList(string sListName, System.Collections.Generic.List<ESerializable> v, bool bSaving)
      {
      }
      public abstract string GetTypeName();
      /// <summary>
      /// Every filter below returns either the instance it was given, with changes made on it, or
      /// null.
      /// </summary>
      public abstract ScanToFilter DoFilter(ScanToFilter s);

      public abstract void GetDynamicGrid(dynamicGridContent dgc);
   }

   //-------------------------------------------------------
   public class ReduceFilterScan : ScanFilterBase
   {
      /// <summary>
      /// The period N; the default of 2 drops every scan whose ScanCount is even.
      /// </summary>
      public int RemoveNScan;

      public ReduceFilterScan()
      {
         RemoveNScan = 2;
      }

      /// <summary>
      /// No range check is made here; the 2..100 clamp runs only after an edit through the grid.
      /// </summary>
      public ReduceFilterScan(int removeNScan)
      {
         RemoveNScan = removeNScan;
      }

      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         // With the value 3, scans 3, 6, 9 are dropped and the rest are kept; RemoveNScan 0 throws
         // DivideByZeroException.
         if (arg.ScanCount % RemoveNScan != 0L)
            return arg;
         return null;
      }

      public override string ToString()
      {
         return "Remove every N'th scan";
      }

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         // The grid allows values from 1, but the change handler then clamps them to 2..100.
         var refProp = dgc.addInt("N'th scan", "RemoveNScan", "", 1, "Remove every N'th scan");
         refProp.onChanged += delegate
         {
            if (RemoveNScan < 2)
               RemoveNScan = 2;
            if (RemoveNScan > 100)
               RemoveNScan = 100;
         };
      }

      public override void Serialize(ESerializer ser)
      {
         ser.SerializeInt(ref RemoveNScan, "RemoveNScan", 2);
      }

      /// <summary>
      /// Static so the name is available without an instance; GetTypeName forwards to it, so the
      /// two always agree.
      /// </summary>
      public static string s_GetTypeName()
      {
         return "ReduceFilterScan";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
   //-------------------------------------------------------
   public class ReduceFilterScan2 : ScanFilterBase
   {
      /// <summary>
      /// Same field name as in ReduceFilterScan, but Serialize stores it under "NScan".
      /// </summary>
      public int RemoveNScan;

      public ReduceFilterScan2()
      {
         RemoveNScan = 2;
      }

      public ReduceFilterScan2(int removeNScan)
      {
         RemoveNScan = removeNScan;
      }

      /// <summary>
      /// The exact complement of ReduceFilterScan for the same N: with 3, only scan counts that are
      /// multiples of 3, such as 3, 6 and 9, pass. RemoveNScan 0 throws DivideByZeroException here
      /// too.
      /// </summary>
      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         if (arg.ScanCount % RemoveNScan == 0L)
            return arg;
         return null;
      }

      public override string ToString()
      {
         return "Keep only every N'th scan";
      }

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         var refProp = dgc.addInt("N'th scan", "RemoveNScan", "", 1, "Keep every N'th scan");
         // The same 2..100 clamp as in ReduceFilterScan, applied only when the grid changes the
         // value.
         refProp.onChanged += delegate
         {
            if (RemoveNScan < 2)
               RemoveNScan = 2;
            if (RemoveNScan > 100)
               RemoveNScan = 100;
         };
      }

      public override void Serialize(ESerializer ser)
      {
         // This key differs from ReduceFilterScan's "RemoveNScan", so the two saved settings are
         // not interchangeable.
         ser.SerializeInt(ref RemoveNScan, "NScan", 2);
      }

      public static string s_GetTypeName()
      {
         return "ReduceFilterScan2";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
   public class ReduceFilterPointsScan : ScanFilterBase
   {
      /// <summary>
      /// The period within a scan; with the default 2, points at even positions are removed.
      /// </summary>
      public int RemoveNPoint;

      public ReduceFilterPointsScan()
      {
         RemoveNPoint = 2;
      }

      public ReduceFilterPointsScan(int removeNPointInScan)
      {
         RemoveNPoint = removeNPointInScan;
      }

      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         // The index is the position in this scan's list; with the value 3, points 0, 3, 6 are
         // removed. No clamp applies here, so 0 throws.
         arg.DbRawPoints = arg.DbRawPoints.Where((point, i) => (i % RemoveNPoint) != 0).ToList();
         return arg;
      }

      public override string ToString()
      {
         return "Remove every N'th point";
      }

      /// <summary>
      /// No change handler clamps this value; at 1 every index gives i % 1 == 0, so DoFilter
      /// removes all points and leaves an empty list.
      /// </summary>
      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         dgc.addInt("N'th point", "RemoveNPoint", "", 1, "Remove every N'th point in scan");
      }

      public override void Serialize(ESerializer ser)
      {
         ser.SerializeInt(ref RemoveNPoint, "removeNPoint", 2);
      }

      public static string s_GetTypeName()
      {
         return "ReduceFilterPointsScan";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
   //-------------------------------------------------------
   public class ReduceFilterPointsScan2 : ScanFilterBase
   {
      public int RemoveNPoint;

      public ReduceFilterPointsScan2()
      {
         RemoveNPoint = 2;
      }

      public ReduceFilterPointsScan2(int removeNPointInScan)
      {
         RemoveNPoint = removeNPointInScan;
      }

      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         // Keeps points 0, N, 2N; the first point always survives.
         arg.DbRawPoints = arg.DbRawPoints.Where((point, i) => (i % RemoveNPoint) == 0).ToList();
         // A value of 1 keeps every point; the list is replaced by a new one even when nothing is
         // removed.
         return arg;
      }

      public override string ToString()
      {
         return "Keep only every N'th point";
      }

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         // No clamp is applied here either, so 0 reaches DoFilter and throws.
         dgc.addInt("N'th point", "RemoveNPoint", "", 1, "Keep every N'th point in scan");
      }

      public override void Serialize(ESerializer ser)
      {
         ser.SerializeInt(ref RemoveNPoint, "NPoint", 2);
      }

      public static string s_GetTypeName()
      {
         return "ReduceFilterPointsScan2";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
   public class MedianFilterScan : ScanFilterBase
   {
      /// <summary>
      /// These are offsets from the median in centimetres; the range is [Min, Max], and points
      /// outside it are flagged deleted rather than removed.
      /// </summary>
      public double MinThreshold_cm;
      /// <summary>
      /// Default 100; with the Min default of 0, only points at or below the median, up to 100 cm
      /// deeper, are kept.
      /// </summary>
      public double MaxThreshold_cm;

      public MedianFilterScan()
      {
         this.MinThreshold_cm = 0;
         this.MaxThreshold_cm = 100;
      }

      public MedianFilterScan(double minThreshold_cm, double maxThreshold_cm)
      {
         this.MinThreshold_cm = minThreshold_cm;
         this.MaxThreshold_cm = maxThreshold_cm;
      }

      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         // Sorting by depth replaces the scan's point order; an empty scan makes ElementAt throw.
         List<DatabaseRecord> sorted = arg.DbRawPoints.OrderBy(x => x.depth_cm).ToList();
         int count = sorted.Count;
         int mid = count / 2;
         // With 5 points, mid is 2 and the third smallest depth is the median; with 4 points,
         // indices 2 and 1 are averaged below.
         int medianDepth = sorted.ElementAt(mid).Depth_cm_asInteger;
         if (count % 2 == 0)
         {
            // For an even count, the two middle depths are averaged with integer division; for 10
            // and 13 the median is 11.
            medianDepth = (medianDepth + sorted.ElementAt(mid - 1).Depth_cm_asInteger) / 2;
         }

         foreach (var point in sorted)
         {
            // The difference is signed: with a median of 11 and the defaults 0 and 100, a point at
            // 9 gives -2 and is flagged, one at 111 gives 100 and is kept, and one at 112 is
            // flagged.
            double diff = point.depth_cm - medianDepth;
            // Every point is rewritten, so points deleted earlier are restored when they fall
            // within the range.
            point.deleted = diff > MaxThreshold_cm || diff < MinThreshold_cm;
         }

         // The flags were written to the record objects themselves, so the sorted list carries
         // them back to the caller.
         arg.DbRawPoints = sorted;
         return arg;
      }

      public override string ToString()
      {
         return "Median depth";
      }

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         var refProp = dgc.addDoubleWithXYUnit("Min. threshold", "MinThreshold_cm", 0.01, "Define min. depth threshold value from median");
         // The handlers keep Min below Max by moving the other limit 100 away.
         refProp.onChanged += delegate { if (this.MinThreshold_cm >= MaxThreshold_cm) MaxThreshold_cm = MinThreshold_cm + 100; };
         refProp = dgc.addDoubleWithXYUnit("Max. threshold", "MaxThreshold_cm", 0.01, "Define max. depth threshold value from median");
         // Setting Max to 50 while Min is 60 moves Min to -50.
         refProp.onChanged += delegate { if (this.MaxThreshold_cm <= MinThreshold_cm) MinThreshold_cm = MaxThreshold_cm - 100; };
      }

      public override void Serialize(ESerializer ser)
      {
         // These keys are the same as AverageFilterScan's, so the two filters save their
         // thresholds alike.
         ser.SerializeDouble(ref MinThreshold_cm, "minThresHoldCm", 0);
         ser.SerializeDouble(ref MaxThreshold_cm, "maxThresHoldCm", 100);
      }

      public static string s_GetTypeName()
      {
         return "MedianFilterScan";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
   //-------------------------------------------------------
   public class AverageFilterScan : ScanFilterBase
   {
      public double MinThreshold_cm;
      public double MaxThreshold_cm;

      public AverageFilterScan()
      {
         this.MinThreshold_cm = 0;
         this.MaxThreshold_cm = 100;
      }

      public AverageFilterScan(double minThreshold_cm, double maxThreshold_cm)
      {
         this.MinThreshold_cm = minThreshold_cm;
         this.MaxThreshold_cm = maxThreshold_cm;
      }

      public override ScanToFilter DoFilter(ScanToFilter arg)
      {
         // Truncated toward zero; Average throws on an empty scan. The original point order is
         // kept.
         int averageDepth = (int)arg.DbRawPoints.Average(x => x.depth_cm);
         // The same signed test as MedianFilterScan: an average of 10.8 becomes 10, so a point at
         // 9 gives -1 and is flagged under the default Min of 0.
         foreach (var point in arg.DbRawPoints)
         {
            double diff = point.depth_cm - averageDepth;
            point.deleted = diff > MaxThreshold_cm || diff < MinThreshold_cm;
         }
         return arg;
      }

      public override string ToString()
      {
         return "Average depth";
      }

      public override void GetDynamicGrid(dynamicGridContent dgc)
      {
         // The fields are doubles but are edited through the integer control.
         var refProp = dgc.addIntWithXYUnit("Min. threshold", "MinThreshold_cm", 0.01, "Define min. depth threshold value from average");
         refProp.onChanged += delegate { if (this.MinThreshold_cm >= MaxThreshold_cm) MaxThreshold_cm = MinThreshold_cm + 100; };
         refProp = dgc.addIntWithXYUnit("Max. threshold", "MaxThreshold_cm", 0.01, "Define max. depth threshold value from average");
         refProp.onChanged += delegate { if (this.MaxThreshold_cm <= MinThreshold_cm) MinThreshold_cm = MaxThreshold_cm - 100; };
      }

      public override void Serialize(ESerializer ser)
      {
         // Same keys and defaults as MedianFilterScan.
         ser.SerializeDouble(ref MinThreshold_cm, "minThresHoldCm", 0);
         ser.SerializeDouble(ref MaxThreshold_cm, "maxThresHoldCm", 100);
      }

      public static string s_GetTypeName()
      {
         return "AverageFilterScan";
      }

      public override string GetTypeName()
      {
         return s_GetTypeName();
      }
   }
   //-------------------------------------------------------
}
