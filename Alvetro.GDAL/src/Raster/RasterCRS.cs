using OSGeo.OSR;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;

namespace Alvetro.GDAL.Raster
{
    /// <summary>
    /// CRS class that reads CRS WKT information from GDAL.
    /// </summary>
    public class RasterCRS
    {
        private SpatialReference srs;
        private CrsAttributeElement crs;

        #region Constructors

        /// <summary>
        /// Reads the definition from WKT text and builds the attribute tree only when the result is
        /// projected.
        /// </summary>
        public RasterCRS(string crsAsWkt)
        {
#pragma warning disable CA1806
            srs = new SpatialReference(crsAsWkt);
#pragma warning restore CA1806

            // Only projected systems get an attribute tree; for geographic or geocentric input crs
            // stays null, and it is built from the PROJCS node down.
            if (IsProjected())
            {
                crs = new CrsAttributeElement(srs, "projcs");
            }

            return;
        }

        public RasterCRS(int crsAsEpsg)
        {
            // Starts from an empty definition so ImportFromEPSG can fill it; no attribute tree is
            // built here, so crs stays null even for a projected EPSG code.
            srs = new SpatialReference(string.Empty);
            srs.ImportFromEPSG(crsAsEpsg);

            return;
        }

        #endregion


        #region Properties

        /// <summary>
        /// returns true, if a known CRS is loaded
        /// </summary>
        public bool hasCRS
        {
            get
            {
                // Guards against an instance whose SpatialReference was never created, before any
                // native call is made.
                if (srs == null) return false;

                if (IsProjected()) return true;
                if (IsGeographic()) return true;
                if (IsGeocentric()) return true;

                // A definition that is neither projected, geographic nor geocentric counts as no
                // CRS.
                return false;
            }
        }

        /// <summary>
        /// checks, if the geographic CRS of a given CRS is equal to
        /// the one of the current instance.
        /// </summary>
        /// <param name="crsAsWkt">CRS defininition as WKT</param>
        /// <returns>equal geographic CRS: true else false</returns>
        public bool IsSame(string crsAsWkt)
        {
            // Only the geographic part is compared, so two projections on the same datum report
            // true.
            SpatialReference srsComp = new SpatialReference(crsAsWkt);

            return Convert.ToBoolean(srs.IsSameGeogCS(srsComp));
        }

        /// <summary>
        /// Returns the scaling factor of the X/Y coordinates. The scaling
        /// depends of the CRS is projected: CRS length unit
        /// CRS geographic: decimal degrees (DD)
        /// </summary>
        public double ScalingXY
        {
            get
            {
                // Projected systems report the linear unit factor (metres per unit); all others,
                // geocentric included, report the angular unit factor.
                if (IsProjected())
                {
                    return this.srs.GetLinearUnits();
                }
                else
                {
                    return this.srs.GetAngularUnits();
                }
            }
        }

        /// <summary>
        /// Returns the name  of the X/Y coordinate unit. The scaling
        /// depends of the CRS is projected: CRS length unit name
        /// CRS geographic: decimal degrees (DD) name
        /// </summary>
        public string ScalingXYName
        {
            get
            {
                if (IsProjected())
                {
                    return this.srs.GetLinearUnitsName();
                }
                else
                {
                    return this.srs.GetAngularUnitsName();
                }
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// returns the Proj4 infomormation string as defined
        /// in the WKT (if available)
        /// </summary>
        public string GetProj4()
        {
            string proj4 = String.Empty;
            // A return value of 0 means success; any other result gives an empty string instead of
            // a partial one.
            if (srs.ExportToProj4(out proj4) == 0)
            {
                return proj4;
            }

            return String.Empty; 
        }

        /// <summary>
        /// returns the WKT string in WKT2 format.
        /// </summary>
        public string GetWKT2()
        {
            string wkt = string.Empty;
            // The FORMAT option asks ExportToWkt for WKT2 output rather than the default dialect.
            string[] version = {"FORMAT=WKT2"};
            if (srs.ExportToWkt(out wkt, version) == 0)
            {
                return wkt;
            }

            return string.Empty;
        }

        /// <summary>
        /// returns the WKT string in the default WKT format.
        /// </summary>
        public string GetWKT()
        {
            string wkt = string.Empty;
            // An empty option array leaves the WKT dialect to the library default.
            string[] version = { };
            if (srs.ExportToWkt(out wkt, version) == 0)
            {
                return wkt;
            }

            return string.Empty;
        }

        /// <summary>
        /// returns the WKT string in pretty printed format.
        /// </summary>
        public string GetPrettyWKT()
        {
            string wkt = string.Empty;
            // 0 keeps the full tree; a nonzero value would simplify the output.
            if (srs.ExportToPrettyWkt(out wkt, 0) == 0)
            {
                return wkt;
            }

            return string.Empty;
        }

        public bool IsProjected()
        {
            return Convert.ToBoolean(srs.IsProjected());
        }

        public bool IsGeographic()
        {
            return Convert.ToBoolean(srs.IsGeographic());
        }

        public bool IsGeocentric()
        {
            return Convert.ToBoolean(srs.IsGeocentric());
        }

        /// <summary>
        /// returns the EPSG information as int (if available).
        /// The information can either match a PROJCS, GEOGCS or
        /// GEOCCS. If no EPSG is available a value of -1 is
        /// returned.
        /// </summary>
        /// <returns>EPSG value or -1 is not available</returns>
        public int GetEPSG()
        {
            string crsEpsg = string.Empty;

            // Index 1 of an AUTHORITY node is the code; index 0 is the authority name. Only the
            // root type that matches is read.
            if (IsProjected()) crsEpsg = srs.GetAttrValue("PROJCS|AUTHORITY", 1);
            else if (IsGeographic()) crsEpsg = srs.GetAttrValue("GEOGCS|AUTHORITY", 1);
            else if (IsGeocentric()) crsEpsg = srs.GetAttrValue("GEOCCS|AUTHORITY", 1);

            int crsInt = -1;
            // Anything that is not plain digits, such as a missing node or a non-numeric code,
            // falls through to -1.
            if (int.TryParse(crsEpsg, NumberStyles.Integer, new NumberFormatInfo(), out crsInt))
            {
                return crsInt;
            }

            return -1;
        }

        /// <summary>
        /// Returns the EPSG information as string (if available).
        /// The information can either match a PROJCS, GEOGCS or
        /// GEOCCS. If no EPSG is available an empty string is
        /// returned!
        /// </summary>
        /// <returns>EPSG information string or empty</returns>
        public string GetEPSGString()
        {
            int crsEpsg = GetEPSG();
            // Only non-negative codes are formatted, for example 4326 becomes "EPSG:4326"; -1
            // gives an empty string.
            if(crsEpsg > -1)
            {
                return "EPSG:" + crsEpsg.ToString(CultureInfo.InvariantCulture);
            }

            return string.Empty;
        }

        /// <summary>
        /// returns the EPSG of the projected CRS if available.
        /// </summary>
        /// <param name="epsg">EPSG value or -1</param>
        /// <returns>true, if a CRS is loaded</returns>
        public bool GetEPSG(out int epsg)
        {
            bool success = false;
            epsg = -1;

            if (hasCRS)
            {
                // Only the PROJCS node is read, even when the CRS is geographic or geocentric.
                string code = srs.GetAttrValue("PROJCS|AUTHORITY", 0);
                string crs_epsg = srs.GetAttrValue("PROJCS|AUTHORITY", 1);

                // A missing node or a non-numeric code leaves epsg at -1.
                if (!int.TryParse(crs_epsg, NumberStyles.Integer, new NumberFormatInfo(), out epsg)) epsg = -1;
                success = true;
            }

            return success;
        }

        /// <summary>
        /// Returns index 1 of the given attribute path, or an empty string when no known CRS is
        /// loaded.
        /// </summary>
        public string GetCrsAttributeValues(string attributes)
        {
            string value = string.Empty;
            if (hasCRS)
            {
                value = srs.GetAttrValue(attributes, 1);  
            }

            return value;
        }

        #endregion

        /// <summary>
        /// helper class for fetching the CRS structure, and traversing through the
        /// branches down to a leaf.
        /// </summary>
        [DebuggerDisplay("Name = {attributeName}; Auth = {authorityCode}; Child count = {elementList.Count}")]
        public class CrsAttributeElement
        {
            #region Construtors

            public CrsAttributeElement(SpatialReference crs, string attributeName)
            {
                this.attributeName = attributeName;

                this.elementList = getAttributeList(crs, attributeName);

                // authorityCode stays 0 when the node has no authority or the code is not numeric.
                string authority = crs.GetAuthorityCode(attributeName);
                if (!String.IsNullOrEmpty(authority) && int.TryParse(authority, NumberStyles.Integer, CultureInfo.InvariantCulture, out int temp))
                {
                    this.authorityCode = temp;
                }
            }
            #endregion

            #region Properties

            public string AttributeName { get { return this.attributeName; } }


            public int AuthorityCode { get { return this.authorityCode; } }


            public List<CrsAttributeElement> AttributeElementList { get { return this.elementList; } }


            /// <summary>
            /// returns true, if childs are available
            /// </summary>
            public bool hasAttributeElements
            {
                get
                {
                    if (elementList == null || elementList.Count == 0) return false;

                    return true;
                }
            }
            #endregion

            #region Private function

            /// <summary>
            /// Reads children by increasing index until the first empty or missing value, so the
            /// list keeps the order of the definition. Each child then looks up its own value as a
            /// path, which gives the depth of the tree.
            /// </summary>
            private List<CrsAttributeElement> getAttributeList(SpatialReference crs, string attributeName)
            {
                List<CrsAttributeElement> attributeList = new List<CrsAttributeElement>();

                bool recursive = true;
                int index = 0;

                while (recursive)
                {
                    string attributeValue = crs.GetAttrValue(attributeName, index);
                    if (String.IsNullOrEmpty(attributeValue))
                    {
                        recursive = false;
                        continue;
                    }

                    // The child's value becomes the next path to look up, so the walk goes one
                    // level deeper for every element.
                    CrsAttributeElement newElement = new CrsAttributeElement(crs, attributeValue);
                    attributeList.Add(newElement);

                    index++;
                }

                return attributeList;
            }
            #endregion

            private List<CrsAttributeElement> elementList;
            private string attributeName = string.Empty;
            private int authorityCode;
            private string value = string.Empty;
        }
    }
}
