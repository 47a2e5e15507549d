/*
 * Wraps a GDAL/OGR SpatialReference and keeps a separate set of descriptive ellipsoid, datum and
 * projection values next to it. The constructors configure OGR, create an empty reference, then
 * import WKT or an EPSG code and copy only the three ellipsoid axis values from the imported
 * reference into the fields. All other fields change only through the public setters, and no
 * setter writes back into the SpatialReference. ToString prints those fields, while WKT export,
 * IsSame and the axis scaling queries ask the SpatialReference itself.
 */
using System;
using System.Text;
using Alvetro.Common.MGeometry;
using OSGeo.OGR;
using OSGeo.OSR;

namespace Alvetro.GDAL.CRS
{
    public class CRSReference
    {
        /// <summary>
        /// Created empty by the parameterless constructor and filled by the import constructors;
        /// every WKT, comparison and axis query reads from it.
        /// </summary>
        private SpatialReference crs;

        #region Ellipsoid Settings
        private double semiMajorAxis;
        private double semiMinorAxis;
        private double inverseFlattening;

        private string datumDescription = string.Empty;
        private string datum = string.Empty;
        private string transformMethod = string.Empty;
        private string ellipsoidDescription = string.Empty;

        /// <summary>
        /// The seven transform parameters start as NaN, so ToString prints "NaN" for them until
        /// SetTransformParametres is called; the ellipsoid axes start at 0.
        /// </summary>
        private double scaleFactor = double.NaN;
        private double xShift = double.NaN;
        private double yShift = double.NaN;
        private double zShift = double.NaN;
        private double xRotation = double.NaN;
        private double yRotation = double.NaN;
        private double zRotation = double.NaN;
        #endregion

        #region Projection Settings
        /// <summary>
        /// Projection numbers default to 0 and projection strings to empty; nothing reads them from
        /// the SpatialReference.
        /// </summary>
        private double falseEasting;
        private double falseNorthing;
        private double latOfOrigin;
        private double longOfOrigin;
        private double projScaleFactor;

        private string projType = string.Empty;
        private string ellipsoidType = string.Empty;
        private string projSpheroid = string.Empty;
        private string projDescription = string.Empty;
        #endregion

        /// <summary>
        /// Runs the OGR configuration before any SpatialReference is built, and the other
        /// constructors chain here so that order holds for them too.
        /// </summary>
        public CRSReference()
        {
            GdalConfiguration.ConfigureOgr();

            //will represent unknown reference system.
            crs = new SpatialReference(string.Empty);
        }

        /// <summary>
        /// The this() chain has already created the empty crs, so the import fills that instance;
        /// afterwards the ellipsoid fields are copied from what was imported.
        /// </summary>
        public CRSReference(string wkt) : this()
        {
            crs.ImportFromWkt(ref wkt);
            UpdateUserdefinedSettingeFromSpatialReference();
        }

        /// <summary>
        /// Same flow as the WKT constructor, but the definition comes from the EPSG code.
        /// </summary>
        public CRSReference(int epsg) : this()
        {
            crs.ImportFromEPSG(epsg);
            UpdateUserdefinedSettingeFromSpatialReference();
        }

        /// <summary>
        /// Copies semi-major axis, semi-minor axis and inverse flattening from the SpatialReference
        /// into the ellipsoid fields; it leaves datum, transform and projection fields untouched.
        /// </summary>
        private void UpdateUserdefinedSettingeFromSpatialReference()
        {
            SetUserDefinedEllipsoide(crs.GetSemiMajor(), crs.GetSemiMinor(), crs.GetInvFlattening());
        }

        public string ToWkt()
        {
            // OGR returns 0 on success, so a zero result (false after conversion) returns the
            // exported text and any error code gives an empty string.
            if(!Convert.ToBoolean(crs.ExportToWkt(out string wkt)))
            {
                return wkt;
            }
            return string.Empty;
        }

        public string ToWktPretty(bool simplify = false)
        {
            // The bool is passed to OGR as 0 or 1; as in ToWkt, only a zero return code yields the
            // text.
            if(!Convert.ToBoolean(crs.ExportToPrettyWkt(out string wkt, Convert.ToInt32(simplify))))
            {
                return wkt;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a two-section text report from the stored fields only, not from the
        /// SpatialReference, so values set by setters appear even if they contradict the imported
        /// definition.
        /// </summary>
        public override string ToString()
        {
            StringBuilder b = new StringBuilder();
            b.AppendLine("Ellipsoid:");
            b.AppendLine("------------------------------------------------------");
            b.AppendLine($"Datum Description: {datumDescription}");
            b.AppendLine($"Ellipsoid Description: {ellipsoidDescription}");
            b.AppendLine($"Datum: {datum}");
            b.AppendLine($"Method: {transformMethod}");

            // Invariant formatting keeps "." as the decimal separator in any culture; F12 gives
            // twelve decimals for scale factors, rotations and origin angles and F3 gives three
            // for shifts and false offsets, e.g. an xShift of 87.5 prints as "87.500".
            b.AppendLine($"Scale Factor: {scaleFactor.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"X-Shift: {xShift.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Y-Shift: {yShift.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Z-Shift: {zShift.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"X-Rotation: {xRotation.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Y-Rotation: {yRotation.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Z-Rotation: {zRotation.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");

            b.AppendLine($"Type: {ellipsoidType}");

            b.AppendLine(string.Empty);
            b.AppendLine("Projection:");
            b.AppendLine("------------------------------------------------------");
            b.AppendLine($"Type: {projType}");
            b.AppendLine($"Description: {projDescription}");
            b.AppendLine($"False Eastings: {falseEasting.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"False Northings: {falseNorthing.ToString("F3", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Latitude of Origin: {latOfOrigin.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Longitude of Origin: {longOfOrigin.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");
            b.AppendLine($"Scale Factor: {projScaleFactor.ToString("F12", System.Globalization.NumberFormatInfo.InvariantInfo)}");

            b.AppendLine($"Spheroid: {projSpheroid}");

            return b.ToString();
        }

        #region Ellipsoide Features

        /// <summary>
        /// Overwrites all three values with no check; the import constructors use this too, so a
        /// later call replaces the imported values.
        /// </summary>
        public void SetUserDefinedEllipsoide(double semiMajorAxis, double semiMinorAxis, double inverseFlattening)
        {
            this.semiMajorAxis = semiMajorAxis;
            this.semiMinorAxis = semiMinorAxis;
            this.inverseFlattening = inverseFlattening;
        }

        public double SemiMajorAxis
        {
            get
            {
                return semiMajorAxis;
            }
        }

        public double SemiMinorAxis
        {
            get
            {
                return semiMinorAxis;
            }
        }

        public double InverseFlattening
        {
            get
            {
                return inverseFlattening;
            }
        }

        /// <summary>
        /// Null or empty input is ignored and the previous description kept.
        /// </summary>
        public void SetDatumDescription(string datumDescription)
        {
            if (string.IsNullOrEmpty(datumDescription)) return;
            this.datumDescription = datumDescription;
        }

        /// <summary>
        /// Both arguments must be non-empty; if either is null or empty, neither the datum nor the
        /// method changes.
        /// </summary>
        public void SetDatum(string datum, string transformMethod)
        {
            if (string.IsNullOrEmpty(datum)) return;
            if (string.IsNullOrEmpty(transformMethod)) return;
            this.datum = datum;
            this.transformMethod = transformMethod;
        }

        public string DatumDescription
        {
            get
            {
                return datumDescription;
            }
        }

        public string Datum
        {
            get
            {
                return datum;
            }
        }

        public string TransformMethod
        {
            get
            {
                return transformMethod;
            }
        }

        public void SetEllipsoideDescription(string ellipsoidDescription)
        {
            if (string.IsNullOrEmpty(ellipsoidDescription)) return;
            this.ellipsoidDescription = ellipsoidDescription;
        }

        public void UpdateCrsSettings()
        {

        }
        
        public string EllipsoideDescription
        {
            get
            {
                return ellipsoidDescription;
            }
        }

        /// <summary>
        /// Stores all seven parameters as given, including NaN, replacing the NaN defaults.
        /// </summary>
        public void SetTransformParametres(double scaleFactor, double xShift, double yShift, double zShift, double xRotation, double yRotation, double zRotation)
        {
            this.scaleFactor = scaleFactor;
            this.xShift = xShift;
            this.yShift = yShift;
            this.zShift = zShift;
            this.xRotation = xRotation;
            this.yRotation = yRotation;
            this.zRotation = zRotation;
        }

        public double TransformScaleFactor
        {
            get
            {
                return scaleFactor;
            }
        }

        /// <summary>
        /// Builds a new vector from the three shift fields on each read; TransformXyzRotation does
        /// the same for the rotations.
        /// </summary>
        public EVector3D TransformXyzShift
        {
            get
            {
                return new EVector3D(xShift, yShift, zShift);
            }
        }

        public EVector3D TransformXyzRotation
        {
            get
            {
                return new EVector3D(xRotation, yRotation, zRotation);
            }
        }
        #endregion

        #region Projection Features

        /// <summary>
        /// Null or empty input leaves the previous type in place, as with the other string setters
        /// that check IsNullOrEmpty.
        /// </summary>
        public void SetProjectionType(string projType)
        {
            if (string.IsNullOrEmpty(projType)) return;
            this.projType = projType;
        }

        /// <summary>
        /// Projected or Geographics CS etc
        /// </summary>
        public string ProjectionType
        {
            get
            {
                return projType;
            }
        }

        /// <summary>
        /// No range check; the pair is returned by FalseEastingNorthing in the same order.
        /// </summary>
        public void SetFalseEastingNorting(double falseEasting, double falseNorthing)
        {
            this.falseEasting = falseEasting;
            this.falseNorthing = falseNorthing;
        }

        public EVector2D FalseEastingNorthing
        {
            get
            {
                return new EVector2D(falseEasting, falseNorthing);
            }
        }

        public void SetLatLongOfOrigin(double latOfOrigin, double longOfOrigin)
        {
            this.latOfOrigin = latOfOrigin;
            this.longOfOrigin = longOfOrigin;
        }

        /// <summary>
        /// Latitude is passed to the vector first and longitude second.
        /// </summary>
        public EVector2D LatLonOfOrigin
        {
            get
            {
                return new EVector2D(latOfOrigin, longOfOrigin);
            }
        }

        public void SetProjectionScaleFactor(double projScaleFactor)
        {
            this.projScaleFactor = projScaleFactor;
        }

        public double ProjectionScaleFactor
        {
            get
            {
                return projScaleFactor;
            }
        }

        /// <summary>
        /// Ignores null or empty input like the other checked string setters.
        /// </summary>
        public void SetEllipsoidType(string ellipsoidType)
        {
            if (string.IsNullOrEmpty(ellipsoidType)) return;
            this.ellipsoidType = ellipsoidType;
        }

        /// <summary>
        /// WGS84 or GRS80 etc
        /// </summary>
        public string EllipsoidType
        {
            get
            {
                return ellipsoidType;
            }
        }

        /// <summary>
        /// Unlike most string setters, this one and SetProjectionDescription accept null or empty
        /// and overwrite the stored value; a null then prints as an empty string in ToString.
        /// </summary>
        public void SetProjectionSpheroid(string projSpheroid)
        {
            this.projSpheroid = projSpheroid;
        }

        public string ProjectionSpheroid
        {
            get
            {
                return projSpheroid;
            }
        }

        public void SetProjectionDescription(string projDescription)
        {
            this.projDescription = projDescription;
        }

        public string ProjectionDescription
        {
            get
            {
                return projDescription;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Compares the two wrapped SpatialReferences with a single empty option string; a non-zero
        /// OGR result means they are the same, and a null argument throws on reading its crs.
        /// </summary>
        public bool IsSame(CRSReference crsToCompare)
        {
            string[] opts = { "" };
            return Convert.ToBoolean(crs.IsSame(crsToCompare.crs, opts));
        }

        /// <summary>
        /// Counts axes on the wrapped SpatialReference, not on the stored fields.
        /// </summary>
        public int GetAxisCount()
        {
            return crs.GetAxesCount();
        }

        /// <summary>
        /// These private checks turn OGR's integer flags into bools for the axis scaling methods
        /// below.
        /// </summary>
        private bool IsProjected()
        {
            return Convert.ToBoolean(crs.IsProjected());
        }

        private bool IsGeographic()
        {
            return Convert.ToBoolean(crs.IsGeographic());
        }

        private bool IsVertical()
        {
            return Convert.ToBoolean(crs.IsVertical());
        }

        private bool IsCompound()
        {
            return Convert.ToBoolean(crs.IsCompound());
        }

        private bool IsLocal()
        {
            return Convert.ToBoolean(crs.IsLocal());
        }

        /// <summary>
        /// Target scaling unit used for map coordinates, might differ from Normal unit of Semi-... Axes
        /// </summary>
        /// <param name="unitName"></param>
        /// <returns></returns>
        public double GetAxisXYScaling(out string unitName)
        {
            unitName = string.Empty;
            // Starts from the reference's linear unit factor and name; for a projected or local
            // system the factor is replaced by the target units of the PROJCS or LOCAL_CS node,
            // while unitName keeps the name read here.
            double scaling = crs.GetLinearUnits();
            unitName = crs.GetLinearUnitsName();
            if(IsProjected())
            {           
                scaling = crs.GetTargetLinearUnits("PROJCS");
            }

            if (IsLocal())
            {
                scaling = crs.GetTargetLinearUnits("LOCAL_CS");
            }
            return scaling;
        }

        /// <summary>
        /// Succeeds only for compound systems, reading the unit factor and first axis orientation
        /// of the VERT_CS node; otherwise it returns false with zScaling 1 and isUp false.
        /// </summary>
        public bool TryGetAxisZScaling(out double zScaling, out bool isUp)
        {
            zScaling = 1;
            int count = crs.GetAxesCount();
            isUp = false;
            
            bool found = false;
            if (IsCompound())
            {
                zScaling = crs.GetTargetLinearUnits("VERT_CS");
                AxisOrientation vertAxis = crs.GetAxisOrientation("VERT_CS", 0);
                isUp = vertAxis == AxisOrientation.OAO_Up;
                found = true;
            }

            return found;
        }
        #endregion
    }
}
