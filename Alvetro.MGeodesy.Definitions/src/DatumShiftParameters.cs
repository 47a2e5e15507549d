using System;
using System.Globalization;
using System.Linq;

namespace Alvetro.MGeodesy.Definitions
{
	/// <summary>
	/// Some proprietary tools still rely on the use of datum shift parameters when >>>defining<<< a datum and the projections based on it.
	/// It is extremely imporant to reliaze that this approach has nothing to do with how conversions are actually being calculated in the
	/// context of a well defined datum. When converting coordinates from one datum to another, it matters if the shift parameters are:
	/// Coordinate Frame convention or Position Vector convention. The changes for rotation and scale are also mathetmatically differte BETWEEN
	/// the conventions.
	/// 
	/// When working with oblique Mercator projections, the mathetmatical effects of misusing the conventions is even more evident. Even when
	/// a full transformation with all 7 parameters exist in EPSG or other databases, proprietary tools used to perform the conversion might use
	/// a strip-down version of the function that lacks support for the scale parameter. This must be taken into account.
	/// 
	/// Please look into the source code for use of these constructors when using Caris Datum data or other proprietary systems.
	/// </summary>
	public class DatumShiftParameters
	{
		//I recommend using 7 - Parameter Coordinate Frame convention. There seems to be a widespread idea that the same same parameters used with with the 
		//*position vector* convention will result in differing magnitutes of the shift.
		//Be carefull here
		public string Name { get; private set; }
		/// <summary>
		/// Translations in metres, as read from the datum file.
		/// </summary>
		public double TranslationX { get; private set; }
		public double TranslationY { get; private set; }
		public double TranslationZ { get; private set; }

		/// <summary>
		/// Rotation in arc seconds
		/// </summary>
		public double RotationX { get; private set; }

		/// <summary>
		/// Rotation in arc seconds
		/// </summary>
		public double RotationY { get; private set; }

		/// <summary>
		/// Rotation in arc seconds
		/// </summary>
		public double RotationZ { get; private set; }

		/// <summary>
		/// Scale add in million parte (ppm)
		/// </summary>
		public double ScaleFactor { get; private set; }

		public DatumShiftParameters(string name, double translationX, double translationY, double translationZ,
			double rotationX, double rotationY, double rotationZ,
			double scaleFactor)
		{
			this.Name = name;
			this.TranslationX = translationX;
			this.TranslationY = translationY;
			this.TranslationZ = translationZ;
			this.RotationX = rotationX;
			this.RotationY = rotationY;
			this.RotationZ = rotationZ;
			this.ScaleFactor = scaleFactor;
		}

		/// <summary>
		/// Structured like this: Name, SemiMajor, semiMinor, TranslationX, TranslationY, TranslationZ, 
		///   RotationX, RotationY, RorationZ, Scale
		///   The ellipsoid parameters will be calculated as specified by Caris using 1/flatening = 1/(a-b), which is mathemtically wrong.
		/// </summary>
		public static DatumShiftParameters FromCarisDatumDatFile(String line, out Ellipsoid sourceEllipsoid)
		{
			// Set to null first so every failing path leaves the out value null.
			sourceEllipsoid = null;

			if (line == null)
				return null;

			// Fields are separated by one or more spaces; tabs are not separators.
			String[] split = line.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

			//only valid if a standard line length
			if (split.Length != 10)
				return null;

			double semiMajor, semiMinor, tx, ty, tz, rotatX, rotatY, rotatZ, scale;
			//semi major axis
			if (!double.TryParse(split[1], NumberStyles.Any, CultureInfo.InvariantCulture, out semiMajor))
				return null;

			//semi minor axis
			if (!double.TryParse(split[2], NumberStyles.Any, CultureInfo.InvariantCulture, out semiMinor))
				return null;

			//Transalation in X (metre).
			if (!double.TryParse(split[3], NumberStyles.Any, CultureInfo.InvariantCulture, out tx))
				return null;

			//Transalation in Y (metre).
			if (!double.TryParse(split[4], NumberStyles.Any, CultureInfo.InvariantCulture, out ty))
				return null;

			//Transalation in Z (metre).
			if (!double.TryParse(split[5], NumberStyles.Any, CultureInfo.InvariantCulture, out tz))
				return null;

			//Rotation around X axis (arcsec)
			if (!double.TryParse(split[6], NumberStyles.Any, CultureInfo.InvariantCulture, out rotatX))
				return null;

			//Rotation around Y axis (arcsec)
			if (!double.TryParse(split[7], NumberStyles.Any, CultureInfo.InvariantCulture, out rotatY))
				return null;

			//Rotation around Z axis (arcsec) 
			if (!double.TryParse(split[8], NumberStyles.Any, CultureInfo.InvariantCulture, out rotatZ))
				return null;

			//Scale (ppm) This must be lastfuntional detail in the cf 1976 definition of the projections
			if (!double.TryParse(split[9], NumberStyles.Any, CultureInfo.InvariantCulture, out scale))
				return null;
			
			sourceEllipsoid = new Ellipsoid();
			sourceEllipsoid.semiMajor = semiMajor;

			sourceEllipsoid.semiMinor = semiMinor;

			// Inverse flattening a/(a-b); e.g. a = 6378137 and b = 6356752.314 give about 298.257.
			// Equal axes divide by zero and give infinity.
			sourceEllipsoid.invFlat = semiMajor / (semiMajor - semiMinor);

			//Values must be negated taking the different default convension (Coordinate Frame/Position Vector) into account
			//For keeping consistency with normal 7 parameter approach - these should be used bu the CustomDatum-class constructor that uses 
			//Allways continue to dicuss and question the use of these parameters that were orginially derived from a topocentric coordinate frame.
			//- When using geocentric (earth centered) cartesian coordinates.
			DatumShiftParameters result = new DatumShiftParameters(split[0], 
				tx, ty, tz, 
				rotatX * -1, rotatY * -1, rotatZ * -1, 
				(scale - 1) * 1000 * 1000);

			return result;
		}
	}
}
