using System;
using System.Diagnostics.CodeAnalysis;

namespace Drametix.MsgFormat
{
   /// <summary>
   /// Styles for determining whether a beam or sidescan pixel has been
   /// accepted by proc or not.
   /// For values D8 in the first 1024 have the same meaning.
   /// </summary>
   [Flags]
   [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
   public enum MultibeamBeamProcFlags : ushort
   {
      /// <summary>
      /// No rejection, direct good process.
      /// </summary>
      Good = 0,

      /// <summary>
      /// Data is not known to be good or bad.
      /// </summary>
      ProbablyGood = 1,

      /// <summary>
      /// Combination flag indicating probably bad data or bad data.
      /// </summary>
      ProbablyBad = 2,

      /// <summary>
      /// Total rejection of the data point.
      /// </summary>
      Bad = 3,

      /// <summary>
      /// Amplitude backscatter.
      /// </summary>
      Amplitude = 4,

      /// <summary>
      /// Phase backscatter.
      /// </summary>
      Phase = 8,

      /// <summary>
      /// Rejected on niside/outside bearing line.
      /// </summary>
      RejectedOnTracePolar = 16,

      /// <summary>
      /// Rejected on outer clip angle (too far from nadir).
      /// </summary>
      RejectedOnOuterClipAngle = 32,

      /// <summary>
      /// Rejected on inner clip angle (too close to nadir).
      /// </summary>
      RejectedOnInnerClipAngle = 64,

      /// <summary>
      /// Rejected on conversion (division by zero and the like).
      /// </summary>
      RejectedOnConvert = 128,

      /// <summary>
      /// Rejected on polar clipping.
      /// </summary>
      RejectedOnDxyzClip = 256,

      /// <summary>
      /// Rejected on three point trace.
      /// </summary>
      RejectedOnThreePointTrace = 512,

      /// <summary>
      /// Rejected on four point trace.
      /// </summary>
      RejectedOnFourPointTrace = 1024,

      /// <summary>
      /// Rejected by the user.
      /// </summary>
      RejectedOnUser = 0x800,

      /// <summary>
      /// Rejected by quality (color) set in SSEditSetup.
      /// </summary>
      RejectedOnQuality = 0x1000,

      /// <summary>
      /// Rejected by least squares trace.
      /// </summary>
      RejectedOnLsqTrace = 0x2000,

      /// <summary>
      /// Rejected by anyone.
      /// </summary>
      Rejected = RejectedOnTracePolar | RejectedOnOuterClipAngle |
         RejectedOnInnerClipAngle | RejectedOnConvert | RejectedOnDxyzClip |
         RejectedOnThreePointTrace | RejectedOnFourPointTrace |
         RejectedOnUser | RejectedOnQuality | RejectedOnLsqTrace,

      /// <summary>
      /// This beam is selected by the user.
      /// </summary>
      Selected = 0x4000,

      /// <summary>
      /// This beam is accepted by the user.
      /// </summary>
      AcceptedByUser = 0x8000
   }

   /// <summary>
   /// Procedure flags that have been stored with a multibeam ping.
   /// </summary>
   [Flags]
   [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
   public enum MultibeamRecordProcFlags : uint
   {
      /// <summary>
      /// No rejection, direct good process.
      /// </summary>
      Good = 0,

      /// <summary>
      /// Data is not known to be good or bad.
      /// </summary>
      ProbablyGood = 1,

      /// <summary>
      /// Combination flag indicating probably bad data or bad data.
      /// </summary>
      ProbablyBad = 2,

      /// <summary>
      /// Total rejection of the data point.
      /// </summary>
      Bad = 3,

      /// <summary>
      /// Rejected by quality (color) set in SSEditSetup.
      /// </summary>
      RejectedOnQuality = 4,

      /// <summary>
      /// Rejected by time out of range.
      /// </summary>
      RejectedOnTime = 8,

      /// <summary>
      /// Rejected by bad value.
      /// </summary>
      RejectedOnBadValue = 16,

      /// <summary>
      /// Rejected by out of range.
      /// </summary>
      RejectedOnOutOfRange = 32,

      /// <summary>
      /// Rejected by trace.
      /// </summary>
      RejectedOnTrace = 64,

      /// <summary>
      /// Rejected by smooth.
      /// </summary>
      RejectedOnSmooth = 128,

      /// <summary>
      /// Rejected by no interpolate.
      /// </summary>
      RejectedOnNoInterpolate = 256,

      /// <summary>
      /// Rejected by user.
      /// </summary>
      RejectedOnUser = 512,

      /// <summary>
      /// Rejected by anyone.
      /// </summary>
      Rejected = RejectedOnQuality | RejectedOnTime | RejectedOnBadValue | RejectedOnOutOfRange |
         RejectedOnTrace | RejectedOnSmooth | RejectedOnNoInterpolate | RejectedOnUser,

      /// <summary>
      /// This scan line was reversed (sonar beams from coresponding pixels).
      /// </summary>
      ScanReversed = 2048,

      #region Additional processing actions (9-19)

      /// <summary>
      /// Subsea sound depth values have been applied. undo is allowed.
      /// </summary>
      AppliedSubSeaDepth = 4096,

      /// <summary>
      /// Draft has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedDraft = 8192,

      /// <summary>
      /// Squat has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedSquat = 16384,

      /// <summary>
      /// Tide has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedTide = 32768,

      /// <summary>
      /// This scan line has been converted from polar to dxyz.
      /// </summary>
      AppliedReduceDxyz = 65536,
      #endregion
      #region Additional processing actions (24-29)

      /// <summary>
      /// Position information has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedPosition = 0x800000,

      /// <summary>
      /// Heading has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedHeading = 0x100_0000,

      /// <summary>
      /// Desmiling has been applied on this data. Undo is allowed.
      /// </summary>
      [SuppressMessage("Drametix.Naming", "FCA1704:IdentifiersShouldBeSpelledCorrectly2", MessageId = "Desmile")]
      AppliedDesmile = 0x200_0000,

      /// <summary>
      /// Cross_validation has been applied on this data. Undo is allowed.
      /// </summary>
      AppliedCrossValidation = 0x400_0000,

      /// <summary>
      /// Applied angle correction. Undo is allowed.
      /// </summary>
      AppliedAngleCorrection = 0x800_0000,

      /// <summary>
      /// This scan line has been converted from polar to dxyz.
      /// </summary>
      AppliedFromPolar2Dxyz = 0x1000_0000,

      /// <summary>
      /// This scan line has been converted from dxyz to polar.
      /// </summary>
      AppliedFromDxyz2Polar = 0x2000_0000,

      /// <summary>
      /// Applied level set to trace.
      /// </summary>
      AppliedLsqTrace = 0x4000_0000,
      #endregion
   }

   /// <summary>
   /// Data store aware procedure flags.
   /// </summary>
   [Flags]
   [SuppressMessage("Microsoft.Design", "CA1008:EnumsShouldHaveZeroValue")]
   public enum ProcFlags : uint
   {
      /// <summary>
      /// No rejection, direct good process.
      /// </summary>
      Good = 0x00,

      /// <summary>
      /// Data is not known to be good or bad.
      /// </summary>
      ProbablyGood = 0x01,

      /// <summary>
      /// Combination flag indicating probably bad data or bad data.
      /// </summary>
      ProbablyBad = 0x02,

      /// <summary>
      /// Total rejection of the data point.
      /// </summary>
      Bad = 0x03,

      /// <summary>
      /// Rejected by quality (color) set in SSEditSetup.
      /// </summary>
      RejectedOnQuality = 0x04,

      /// <summary>
      /// Rejected by time out of range.
      /// </summary>
      RejectedOnTime = 0x08,

      /// <summary>
      /// Rejected by bad value.
      /// </summary>
      RejectedOnBadValue = 0x10,

      /// <summary>
      /// Rejected by out of range.
      /// </summary>
      RejectedOnOutOfRange = 0x20,

      /// <summary>
      /// Rejected by trace.
      /// </summary>
      RejectedOnTrace = 0x40,

      /// <summary>
      /// Rejected by smooth.
      /// </summary>
      RejectedOnSmooth = 0x80,

      /// <summary>
      /// Rejected by no interpolate.
      /// </summary>
      RejectedOnNoInterpolate = 0x100,

      /// <summary>
      /// Rejected by user.
      /// </summary>
      RejectedOnUser = 0x200,

      /// <summary>
      /// Rejected by anyone.
      /// </summary>
      Rejected = RejectedOnQuality | RejectedOnTime | RejectedOnBadValue | RejectedOnOutOfRange |
         RejectedOnTrace | RejectedOnSmooth | RejectedOnNoInterpolate | RejectedOnUser,

      /// <summary>
      /// C minus O has been applied on this data.
      /// </summary>
      AppliedCMinO = 0x400,

      /// <summary>
      /// Applied trace on data, which means that dropout has been killed.
      /// </summary>
      AppliedTrace = 0x800,

      /// <summary>
      /// Applied smooth on this data.
      /// </summary>
      AppliedSmooth = 0x1000,

      /// <summary>
      /// Offset has been recalculated.
      /// </summary>
      OffsetRecalculated = 0x2000,

      /// <summary>
      /// Applied geodesy on this data.
      /// </summary>
      GeodesyUsed = 0x4000,

      /// <summary>
      /// KP has been recalculated.
      /// </summary>
      KpRecalculated = 0x8000,

      /// <summary>
      /// Speed has been applied, no undo, just set ON.
      /// </summary>
      SpeedApplied = 0x1_0000,

      /// <summary>
      /// Motion compensation has been applied on this data,
      /// no action is applying and there is no undo for this.
      /// </summary>
      AppliedMotion = 0x2_0000,

      /// <summary>
      /// Heave compensation has been applied on this data.
      /// Update and undo is allowed.
      /// </summary>
      AppliedHeave = 0x4_0000,

      /// <summary>
      /// Draft has been applied on this data, no action is applying and
      /// there is no undo for this.
      /// </summary>
      AppliedDraft = 0x8_0000,

      /// <summary>
      /// Velocity has been applied on this data, no action is applying
      /// and there is no undo for this.
      /// </summary>
      AppliedVelocity = 0x10_0000,

      /// <summary>
      /// Squat has been applied on this data, no action is applying
      /// and there is no undo for this.
      /// </summary>
      AppliedSquat = 0x20_0000,

      /// <summary>
      /// Tide has been applied on this data, no action is applying
      /// and there is no undo for this.
      /// </summary>
      AppliedTide = 0x40_0000,

      /// <summary>
      /// Altitude has been applied on this data.
      /// </summary>
      AppliedAltitude = 0x80_0000,

      /// <summary>
      /// The data point has been accepted by the user.
      /// </summary>
      AcceptedByUser = 0x20_0000_00,

      /// <summary>
      /// The data point has been selected by the user.
      /// </summary>
      Selected = 0x40_0000_00,

      /// <summary>
      /// This data point is a shot-point.
      /// </summary>
      ShotPoint = 1u << 31
   }
}
