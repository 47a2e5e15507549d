using System;
using System.Diagnostics.CodeAnalysis;

namespace Drametix.MsgFormat
{
   /// <summary>
   /// Purpose of a field. These are constants that reflect a field's
   /// purpose inside a specific message. There may not be the same purpose-tag
   /// used in two different messages.
   /// </summary>
   public enum FieldPurpose : byte
   {
      /// <summary>
      /// The data is not special, for example counters, normal user data and status flags.
      /// </summary>
      Normal = 0,

      #region Time purposes

      /// <summary>
      /// The time is an ANSI timestamp.
      /// </summary>
      TimeAnsi = 2,

      /// <summary>
      /// The time is in GPS seconds.
      /// </summary>
      TimeGps = 3,

      /// <summary>
      /// Represents a timestamp that is non-ANSI and is given as seconds since midnight.
      /// </summary>
      TimeSecondsSinceMidnight = 4,

      /// <summary>
      /// Represents a timestamp that is an OLE date, i.e. the number of days since midnight, December 30, 1899.
      /// Decimals are fraction of days into the day.
      /// </summary>
      TimeOleDate = 5,

      /// <summary>
      /// The time is .NET DateTime's underlying type, the number of 100-nanosecond ticks since 00:00:00 UTC/GMT January 1st
      /// in the year of 0001.
      /// </summary>
      TimeNet = 6,

      #endregion
      #region Angle and position purposes

      /// <summary>
      /// An angle that is represented in degrees.
      /// </summary>
      AngleDegrees = 10,

      /// <summary>
      /// A heading in degrees.
      /// </summary>
      HeadingDegrees = 11,

      /// <summary>
      /// A position's lattitude expressed in degrees.
      /// </summary>
      LatitudeDegrees = 12,

      /// <summary>
      /// A position's longitude expressed in degrees.
      /// </summary>
      LongitudeDegrees = 13,

      /// <summary>
      /// Designates an unknown position.
      /// </summary>
      Unknown = 15,

      /// <summary>
      /// An angle that is represented in radians.
      /// </summary>
      AngleRadians = 16,

      /// <summary>
      /// A heading in radians.
      /// </summary>
      HeadingRadians = 17,

      /// <summary>
      /// A position's lattitude expressed in radians.
      /// </summary>
      LatitudeRadians = 18,

      /// <summary>
      /// A position's longitude expressed in radians.
      /// </summary>
      LongitudeRadians = 19,

      /// <summary>
      /// Designates an easting in a coordinate system, measured in meters.
      /// </summary>
      Easting = 20,

      /// <summary>
      /// Designates an northing on a grid, measured in meters.
      /// </summary>
      Northing = 21,

      /// <summary>
      /// Designates a height in meters above a datum.
      /// </summary>
      Height = 22,

      /// <summary>
      /// Designates an offset from a reference coordinate. Measured in meters.
      /// </summary>
      Offset = 23,

      /// <summary>
      /// A kilometer position in the conventional oil company/military definition.
      /// </summary>
      KP = 24,

      /// <summary>
      /// A file name.
      /// </summary>
      File = 25,

      /// <summary>
      /// A directory name.
      /// </summary>
      Directory = 26,

      #endregion
      #region Device related purposes

      /// <summary>
      /// ArrayReference.
      /// </summary>
      ArrayReference = 30,

      /// <summary>
      /// Align data, used internally by the Message library to store a trailing byte to an
      /// even word boundary.
      /// </summary>
      Align = 32,

      #endregion
      #region Physical quantities

      /// <summary>
      /// Measured in meters.
      /// </summary>
      Depth = 40,

      /// <summary>
      /// A speed measured in m/s.
      /// </summary>
      Speed = 50,

      /// <summary>
      /// A velocity measured in m/s.
      /// </summary>
      Velocity = 51,

      /// <summary>
      /// An angular rate in deg/s.
      /// </summary>
      AngularRateDegrees = 52,

      /// <summary>
      /// An angular rate in rad/s.
      /// </summary>
      AngularRateRadians = 53,

      /// <summary>
      /// An angular acceleration in rad/s².
      /// </summary>
      AngularAccelerationRadians = 54,

      /// <summary>
      /// An acceleration in m/s²
      /// </summary>
      Acceleration = 56,

      /// <summary>
      /// A temperature measured in °C
      /// </summary>
      Temperature = 60,

      /// <summary>
      /// A pressure measured in kPa.
      /// </summary>
      Pressure = 61,

      /// <summary>
      /// A density measured in kg/m³.
      /// </summary>
      Density = 62,

      /// <summary>
      /// A salinity measured in ppm.
      /// </summary>
      Salinity = 63,

      /// <summary>
      /// An area in m².
      /// </summary>
      Area = 65,

      /// <summary>
      /// A volume in m³.
      /// </summary>
      Volume = 66,

      /// <summary>
      /// A duration, measured in (fractional) seconds.
      /// </summary>
      Duration = 70,

      /// <summary>
      /// An intensity measured in dB.
      /// </summary>
      Intensity = 71,

      #endregion
      #region Flags purposes

      /// <summary>
      /// Procedure flags are set to indicate the state of a variable.
      /// </summary>
      [SuppressMessage(
         "Microsoft.Naming", 
         "CA1726:UsePreferredTerms", 
         MessageId = "Flags", Justification = "What is wrong with flags")]
      ProcFlags = 80,

      /// <summary>
      /// Multibeam procedure flags are set to indicate the state of a variable in a per-beam way.
      /// For instance a beam can be rejected by proc while the rest are accepted.
      /// </summary>
      [SuppressMessage(
          "Microsoft.Naming",
          "CA1726:UsePreferredTerms",
          MessageId = "Flags", Justification = "What is wrong with flags")]
      MultibeamPerBeamFlags = 81,

      /// <summary>
      /// Multibeam procedure flags are set to indicate the state of a variable in a per-record way.
      /// </summary>
      [SuppressMessage(
          "Microsoft.Naming", 
          "CA1726:UsePreferredTerms", 
          MessageId = "Flags", Justification = "What is wrong with flags")]
      MultibeamPerRecordFlags = 82,

      /// <summary>
      /// CTD flags that are set to indicate the state of the data.
      /// </summary>
      [SuppressMessage(
          "Microsoft.Naming",
          "CA1726:UsePreferredTerms",
          MessageId = "Flags", Justification = "What is wrong with flags")]
      CastFlags = 83,

      /// <summary>
      /// A percentage in the range 0 to 100. Experimental.
      /// </summary>
      Percentage = 90,

      /// <summary>
      /// A Boolean in a numeric representation. Experimental.
      /// </summary>
      Boolean = 91,

      #endregion

      #region Network purposes

      /// <summary>
      /// IP address in value, experimental.
      /// </summary>
      IPAddress = 92,

      #endregion

      #region Generic/multiple/complex purposes

      /// <summary>
      /// Dynamic array of data, the actual size of the array is stored in another field.
      /// </summary>
      DynamicArray = 93,

      #endregion
   }
}
