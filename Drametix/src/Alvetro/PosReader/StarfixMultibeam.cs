/*
 * Represents one accepted multibeam ping: its time, ping counter and tide, plus per-beam use
 * flags, per-beam XYZ soundings and optional per-beam intensities, all in immutable lists built by
 * StarfixMultibeamReader.
 */
using System.Globalization;
using Drametix.Collections;
using JetBrains.Annotations;

namespace Drametix.Alvetro.PosReader
{
   [PublicAPI]
   public sealed class StarfixMultibeam : StarfixTimeBase
   {
      public readonly int PingCounter;
      public readonly double Tide;
      [NotNull]
      public readonly ImmutableList<bool> ShouldUseBeams;
      [NotNull]
      public readonly ImmutableList<StarfixBeamXyz> Xyz;
      /// <summary>
      /// Null when the source file has no Intensity field.
      /// </summary>
      [CanBeNull]
      public readonly ImmutableList<short> Intensity;

      internal StarfixMultibeam(System.DateTime time,
                                int pingCounter,
                                double tide,
                                [NotNull] ImmutableList<bool> shouldUseBeams,
                                [NotNull] ImmutableList<StarfixBeamXyz> xyz,
                                [CanBeNull] ImmutableList<short> intensity) : base(time)
      {
         PingCounter = pingCounter;
         Tide = tide;
         ShouldUseBeams = shouldUseBeams.NotNull("shouldUseBeams");
         Xyz = xyz.NotNull("xyz");
         Intensity = intensity;
      }

      public override string ToString()
      {
         // Integer division picks the middle beam: 256 beams give index 128, and 5 beams give
         // index 2. Xyz and ShouldUseBeams must each hold at least one entry for formatting to
         // work.
         int center = Xyz.Count/2;
         return string.Format(CultureInfo.CurrentCulture,
                              "{0} {1,5} Xyz[N/2]={{ {2,10:F3} {3,11:F3} {4,7:F3} }} {5}",
                              base.ToString(),
                              PingCounter,
                              Xyz[center].Easting,
                              Xyz[center].Northing,
                              Xyz[center].WaterDepth,
                              ShouldUseBeams[0]);
      }
   }
}
