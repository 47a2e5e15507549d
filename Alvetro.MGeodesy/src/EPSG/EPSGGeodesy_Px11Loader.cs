/*
 * Reads a comma-separated P-1 style registry export line by line into an MGeodesy model, and sends
 * unit-conversion, example-point and file-content records to a separate GeodesyCheck.Conversions
 * collection. Lines are ignored until a nine-field "OGP" header is seen. After that, each HC
 * record whose second field is 1 is routed by its section number, and sometimes its sub-type, to a
 * Process_ handler. Three dictionaries translate the file's own record indices into the codes
 * stored in the model. Later records find earlier ones through these maps, so units must precede
 * their users and a CRS or transformation header must precede its parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Globalization;

using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.EPSG.P1;
using static Alvetro.MGeodesy.EPSG.GeodesyCheck;
using EPSG_Format = Alvetro.Common.MGeometry.Geometry.EPSG_Format;


namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Class for reading MGeodesy records from the
    /// "P-1 Deprecated Geodetic Registry File" format from the EPSG database
    /// file "Geodetic Parameter Dataset". The format is documented in document files
    /// P1_all_codes_file_format_8-xx.doc
    /// P1_file_format_description_7.1.doc
    /// made available on this web page:
    /// http://www.epsg-registry.org/html/retirement.htm.
    /// </summary>
    public class EPSGGeodesy_Px11Loader
    {
        /// <summary>
        /// Each record in each section is headed by a token as the first field, identifying the section type.
        /// The first field is a separate token not included in the following field count.
        /// </summary>
        private Dictionary<int, int> TrackUnits = new Dictionary<int, int>();

        /// <summary>
        /// Maps a CRS's record index in the file (field 5 of a section 3 record) to the CRS code
        /// stored in myGeodesy. It is filled by Process_H_1_3_0 and read by the section 4, 5, 6 and
        /// 9 handlers and by GetCRSCode.
        /// </summary>
        private Dictionary<int, int> TrackCRS = new Dictionary<int, int>();

        /// <summary>
        /// Maps a transformation's record index in the file to its stored transformation code. It
        /// is written by section 7 records, and section 8 records whose index is missing from it
        /// are rejected.
        /// </summary>
        private Dictionary<int, int> TrackTransformations = new Dictionary<int, int>();


        /// <summary>
        /// Read the EPSG database in the "P-1 Deprecated Geodetic Registry File" format from
        /// the file with the full path name "fullFilePath".
        /// </summary>
        /// <param name="fullFilePath"></param>The full path name of the EPSG db text file.
        /// <param name="myGeodesy"></param>
        /// <param name="testConversions"></param>
        /// <returns></returns>
        public bool LoadFromPx11Header(string fullFilePath, ref MGeodesy myGeodesy, ref GeodesyCheck.Conversions testConversions)
        {
            // Check if the file exists
            if (!File.Exists(fullFilePath)) return false;

            StreamReader sfile = new StreamReader(File.OpenRead(fullFilePath));
            string line;
            // dataBlock stays false until the OGP header is accepted, so every line before it,
            // including HC lines, is skipped.
            bool dataBlock = false;
            string[] str;

            float version = 0;

            while ((line = sfile.ReadLine()) != null)
            {
                line = line.Trim();
                // A plain comma split: quotes are not treated as grouping and individual fields
                // are not trimmed. The handlers rely on fixed field positions, so a value
                // containing a comma would shift every later index.
                str = line.Split(new Char[] { ',' });

                if (dataBlock == true)
                {
                    int res;
                    int section;
                    // The first field is the record token. Only HC and H1 records are acted on;
                    // every other token is skipped.
                    switch (str[0])
                    {
                        case "HC":
                            // HC records need a version field of 1 and a numeric section number;
                            // for example, HC,1,3,0,... goes to Process_H_1_3_0. int.TryParse
                            // accepts surrounding spaces, but the section 1 sub-type below is
                            // compared as raw text, so " 0" matches neither case.
                            if (int.TryParse(str[1], out res) && res == 1 && int.TryParse(str[2], out section))
                            {
                                if (section == 1)
                                {
                                    //Header Control data (coordinate systems)
                                    switch (str[3])
                                    {
                                        case "0":
                                            Process_H_1_1_0(myGeodesy, str);
                                            break;
                                        case "1":
                                            Process_H_1_1_1(myGeodesy, testConversions, str);
                                            break;
                                    }
                                }
                                else if (section == 3) // (coordinate reference systems)
                                {
                                    Process_H_1_3_0(myGeodesy, str);
                                }
                                else if (section == 4) // (coordinate reference systems parts)
                                {
                                    // Sections 4, 5, 6 and 8 leave sub-type dispatch to their
                                    // handler, which reads it from data[3]. The handlers' boolean
                                    // results are not checked here, so a rejected record is simply
                                    // skipped.
                                    Process_H_1_4_x(myGeodesy, str);
                                }
                                else if (section == 5) // (conversions)
                                {
                                    Process_H_1_5_x(myGeodesy, str);
                                }
                                else if (section == 6) // (coordinate systems)
                                {
                                    Process_H_1_6_x(myGeodesy, str);
                                }
                                else if (section == 7) // (transformations)
                                {
                                    Process_H_1_7_0(myGeodesy, str);
                                }
                                else if (section == 8) // (transformations parts)
                                {
                                    Process_H_1_8_x(myGeodesy, str);
                                }
                                else if (section == 9) // (example coordinates)
                                {
                                    // Example coordinates refer to CRSs through TrackCRS, so they
                                    // resolve only when those CRS records appear earlier in the
                                    // file.
                                    Process_H_1_9_x(myGeodesy, testConversions, str);
                                }
                            }
                            break;
                        case "H1":
                            if (int.TryParse(str[1], out res))
                            {
                                if (res == 0)
                                {
                                    int res1;
                                    if (int.TryParse(str[2], out res1))
                                    {
                                        if (res1 == 2) //P1 text file contents
                                        {
                                            // An H1,0,2 record describes a column or attribute of
                                            // the file's contents. It goes to the test collection
                                            // rather than the geodesy model.
                                            Process_H1_0_2_x(myGeodesy, testConversions, str);
                                        }
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                else if (str[0] == "OGP")
                {
                    //The first line - no repetition for this
                    // OGP,version of EPSG format,version of data set, database date (dd-Mmm-yyyy)

                    if (str.Length == 9)
                    {
                        //7 in original version of P-1 format
                        dataBlock = true;

                        // The header version is parsed with the current culture, whereas record
                        // values in the handlers use the invariant culture.
                        if (!float.TryParse(str[3], out version))
                        {
                            version = 0;
                        }
                    }
                }
            }
            sfile.Close();

            // A load that produced no CRS counts as a failure, even if units or other objects were
            // added to myGeodesy along the way.
            if (myGeodesy.CoordinateReferenceSystems.Count == 0) return false;

            // Runs once, after every record is read, because the type, datum, ellipsoid,
            // coordinate system and axes of a CRS each arrive on separate lines.
            myGeodesy.CheckCoordinateSystems();
            return true;
        }

        /// <summary>
        ///Start with consistency:
        ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
        ///coordinate system data
        ///HC, 1, 1, 0, "324", "SGD1970", "2", "EPSG", 7001, "Length", 9001, 1.000000000000E+000
        ///HC, 1, 1, 1, 7
        /// </summary>
        /// <param name="myGeodesy"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool Process_H_1_1_0(MGeodesy myGeodesy, string[] data)
        {
            try
            {
/*
from Header Control (index data):
 HC, 1, 1, 0 - main
"324" - trackIndex
"SGD1970" - code
"2" - legacyDataStatus
"EPSG" - importedFrom
7001 - importedAxisUnitOfMeasure 
"Length" - unitType - importedCoordinateSystemType
9001 - unitOfMeasure
4.619827985037e-007 - conversionFactorToSI, 
*/
                Dictionary<GeodeticDescription, string> extData = new Dictionary<GeodeticDescription, string>();
                MeasurementType unitType;
                int measure;
                // data[5] is the file's own unit index. It is used only as the TrackUnits key, and
                // a non-numeric value drops the whole record.
                if (!int.TryParse(data[5], out measure)) return false; //EPSG Code

                string indexCode = data[6]; // string EPSG code in document
                // The unit-type label is lower-cased and trimmed before SetUnitType matches it; an
                // unrecognised label gives MeasurementType.unknown.
                unitType = SetUnitType(data[7].Trim().ToLower());

                int axisOrder;
                // A missing or non-numeric axis-format field defaults to 2 and is cast straight to
                // EPSG_Format.
                if (!int.TryParse(data[8], out axisOrder)) axisOrder = 2;
                EPSG_Format importedAxisUnitOfMeasure = (EPSG_Format)axisOrder;

                int conversionUnit;
                // data[9] names another unit by its file index and is translated through
                // TrackUnits. That unit must already be loaded, otherwise the dictionary lookup
                // throws and the catch drops the record. A non-numeric field gives 0.
                int mainConversion = int.TryParse(data[9], out conversionUnit) ? TrackUnits[conversionUnit] : 0;

               
                double conversionFactorToSI;
                // The record stores offset, factor, divider and multiplier in fields 10 to 13.
                // Each has its own fallback: factor 1, divider 1, multiplier 0 and offset 0.
                if (!double.TryParse(data[11], NumberStyles.Any, CultureInfo.InvariantCulture, out conversionFactorToSI)) conversionFactorToSI = 1;

                double multiplier;
                if (!double.TryParse(data[13], NumberStyles.Any, CultureInfo.InvariantCulture, out multiplier)) multiplier = 0;

                double divider;
                if (!double.TryParse(data[12], NumberStyles.Any, CultureInfo.InvariantCulture, out divider)) divider = 1;

                double offset;
                if (!double.TryParse(data[10], NumberStyles.Any, CultureInfo.InvariantCulture, out offset)) offset = 0;

                if (data[14].Trim().Length > 0) extData.Add(GeodeticDescription.description, data[14]);

                int unitMeasure;
                // data[15] supplies the unit code stored in the model. Without it,
                // myGeodesy.SetInternalCode provides a generated code, and that code is what
                // TrackUnits records.
                unitMeasure = int.TryParse(data[15], out unitMeasure) ? unitMeasure : myGeodesy.SetInternalCode();

                if (data[17].Trim().Length>0) extData.Add(GeodeticDescription.InformationSource, data[17]);
                float version;
                // When the information-source text in field 17 parses as a number, it also raises
                // myGeodesy.EPSGversion to the highest value seen. The CRS and transformation
                // header handlers do the same.
                if (float.TryParse(data[17], NumberStyles.Any, CultureInfo.InvariantCulture, out version))
                {
                    if (version > myGeodesy.EPSGversion) myGeodesy.EPSGversion = version;
                }

                if (data[18].Trim().Length > 0) extData.Add(GeodeticDescription.remarks, data[18]);

                if (unitType == MeasurementType.angle)
                {
                    // Unit 9122 is read as plain floating-point degrees regardless of the axis-order field.
                    if (unitMeasure == 9122) importedAxisUnitOfMeasure = EPSG_Format.FloatingPoint; // Degree (supplier to define representation)
                    // For sexagesimal formats from D_M_S to D_M_S_H, the factor becomes pi with
                    // divider 180. One degree then converts to 3.14159 / 180, about 0.0174533 rad,
                    // whatever factor the file gave.
                    if (importedAxisUnitOfMeasure >= EPSG_Format.D_M_S && importedAxisUnitOfMeasure <= EPSG_Format.D_M_S_H)
                    {
                        //Degrees, minutes and seconds (dimensions and decimal places in DMS in this category)
                        conversionFactorToSI = Math.PI; //"0174532925199433" rad
                        divider = 180; // "x/180" divide
                    }
                }

                // AddSource registers the source named in data[16] and returns the position used
                // to fetch the stored source object from DataSource. The extra description data
                // travels with the unit through extData.
                Unit myUnit = GeodesyFactory.CreateUnit(
             unitMeasure,
             myGeodesy.DataSource[(myGeodesy.AddSource(
                 myGeodesy.DataSource,
                 GeodesyFactory.CreateSource(data[16].Trim())))],
             indexCode,
             unitType,
             offset,
             conversionFactorToSI, divider, multiplier,
             mainConversion,
             importedAxisUnitOfMeasure,
             false, extData, null);

                myGeodesy.AddObject(myUnit);
                // Recorded after the unit is added to the model. A repeated file index makes
                // Dictionary.Add throw, so the record reports false even though the unit is
                // already in myGeodesy.
                TrackUnits.Add(measure, unitMeasure);

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inString"></param>
        /// <returns></returns>
        private MeasurementType SetUnitType(string inString)
        {
            // The caller has already trimmed and lower-cased the input. Any label outside the four
            // listed gives unknown rather than an exception.
            switch (inString)
            {
                case "length":
                    return MeasurementType.length;
                case "angle":
                    return MeasurementType.angle;
                case "scale":
                    return MeasurementType.angle;
                case "time":
                    return MeasurementType.time;
                default:
                    return MeasurementType.unknown;
            }	
        }

 
        private GeodeticObject SetObjectType(string inString)
        {
            return GeodeticObject.unknown;
        }
 

        /// <summary>
        /// 
        /// </summary>
        /// <param name="myGeodesy"></param>
        /// <param name="testGeodesy"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool Process_H_1_1_1(MGeodesy myGeodesy, GeodesyCheck.Conversions testGeodesy, string[] data)
        {
            // Builds one UnitConversion from a section 1, sub-type 1 record. data[5] becomes its
            // index, and from field 6 onward the fields are read as pairs of a file unit index and
            // a text value.
            try
            {
                /*
        from Header Control (index data):
        HC, 1, 1, 1 - main?
        7 - tracking index for main unit
        17, "ARC" - tracking index for unit and code 
        9103, "3.48587180921e-009" - tracking index for unit and conversion factor (appears that its not used)
                 * 
                 * The original format seems to be wrong
                 * It created list of geodetic unit indexes and conversion factors
                 */
                UnitConversion myUnitConversion = GeodesyFactory.CreateUnitConversion();
                int extIndex;
                if (!int.TryParse(data[5], out extIndex)) return false;
                myUnitConversion.Index = extIndex;

                // Walks the fields two at a time. A non-numeric unit index skips its pair, and an
                // index missing from TrackUnits throws and drops the whole record. A trailing
                // field without a partner also ends in the catch, because data[index + 1] is out
                // of range.
                for (int index = 6; index < data.Length; index += 2)
                {
                    int unitIndex;
                    if (int.TryParse(data[index], out unitIndex))
                    {
                        int uom = TrackUnits[unitIndex];
                        if (data[index + 1].Trim().Length > 0)
                        {
                            // The list is created only when the first non-empty value arrives, so
                            // Values stays null for a record whose value fields are all empty.
                            if (myUnitConversion.Values == null) myUnitConversion.Values = new List<Tuple<int, string>>();
                            myUnitConversion.Values.Add(new Tuple<int, string>(uom, data[index + 1]));
                        }
                    }
                }
                // Stored in the test collection, not in myGeodesy.
                testGeodesy.AddObject(myUnitConversion);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
		///2. Coordinate Reference System data
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_3_0(MGeodesy myGeodesy, string[] data)
        {
            // Creates the CRS header with type unknown. Its type, component CRSs, datum, prime
            // meridian, ellipsoid, conversion and coordinate system are filled in later by section
            // 4, 5 and 6 records, which find it through TrackCRS.
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                int conversionCode;
                // The stored CRS code comes from data[6]; if that field is not numeric, myGeodesy
                // generates an internal code instead.
                conversionCode = int.TryParse(data[6], out conversionCode) ? conversionCode : myGeodesy.SetInternalCode();

                string codeCrs = data[7].Trim();
                
                Dictionary<GeodeticDescription, string> extData = new Dictionary<GeodeticDescription, string>();
                if (data[8].Trim().Length > 0) extData.Add(GeodeticDescription.InformationSource, data[8]);
                float version;
                if (float.TryParse(data[8], NumberStyles.Any, CultureInfo.InvariantCulture, out version))
                {
                    if (version > myGeodesy.EPSGversion) myGeodesy.EPSGversion = version;
                }

                if (data[9].Trim().Length > 0) extData.Add(GeodeticDescription.ScopeDescription, data[9]);
                GeodeticObject type = GeodeticObject.unknown;
                // The comment in field 11 is optional, but data[10] is read below without a length
                // check, so the record needs at least 11 fields.
                if (data.Length >= 12 && data[11].Trim().Length > 0) extData.Add(GeodeticDescription.CommentDescription, data[11]);
                myGeodesy.AddObject(GeodesyFactory.CreateCoordinateReferenceSystem(
                    conversionCode,
                    (myGeodesy.DataSource[(myGeodesy.AddSource(
                        myGeodesy.DataSource,
                        GeodesyFactory.CreateSource(data[10].Trim())))]),
                    codeCrs,
                    type,
                    false,
                    extData));

                // A repeated file index throws here after the CRS has already been added, so the
                // record returns false.
                TrackCRS.Add(measure, conversionCode);

                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
        ///3. Coordinate Reference System parts
        /// Good example to look att for similar logic:  
        /// https://svn.osgeo.org/gdal/branches/1.7/gdal/ogr/org_proj4_EPSG.cpp
        /// REV 15005 - not newer revison yet
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_4_x(MGeodesy myGeodesy, string[] data)
        {
            // data[3] selects the part this record carries: 0 is the type, 1 to 3 are links to
            // other CRSs, 4 the datum, 5 the prime meridian and 6 the ellipsoid. Any other value
            // is accepted and ignored.
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                // A CRS index not yet registered by a section 3 record is rejected here, before
                // any lookup can throw.
                if (!TrackCRS.ContainsKey(measure)) return false;
                int conversionCode = TrackCRS[measure];


                int indexType;
                if (!int.TryParse(data[3], out indexType)) return false;
                switch (indexType)
                {
                    case 0:
                        {
                            int res;
                            // A numeric type in field 7 goes through ConvertCRSTypeValue; for
                            // example, 1 gives projected. Otherwise the text label in field 8 is
                            // mapped by ConvertTypeString.
                            if (int.TryParse(data[7], out res))
                            {
                                myGeodesy.CoordinateReferenceSystems[conversionCode].Type = EPSGGeodesy_Parser.ConvertCRSTypeValue(res);
                            }
                            else
                            {
                                myGeodesy.CoordinateReferenceSystems[conversionCode].Type = EPSGGeodesy_Parser.ConvertTypeString(data[8]);
                            }
                        }
                        break;
                    case 1:
                        {
                            //Component horizontal coordinate reference system code
                            if (GetCRSCode(data[6].Trim()) != 0)
                            {
                                // GetCRSCode returns 0 for a non-numeric index or one not yet
                                // loaded, and then the link is left unset. The referenced CRS must
                                // therefore appear earlier in the file than this record.
                                myGeodesy.CoordinateReferenceSystems[conversionCode].HorizontalCRS = myGeodesy.CoordinateReferenceSystems[GetCRSCode(data[6].Trim())];
                            }
                        }
                        break;
                    case 2:
                        {
                            // Component vertical coordinate reference system code
                            if (GetCRSCode(data[6].Trim()) != 0)
                            {
                                myGeodesy.CoordinateReferenceSystems[conversionCode].VerticalCRS = myGeodesy.CoordinateReferenceSystems[GetCRSCode(data[6].Trim())];
                            }
                        }
                        break;
                    case 3:
                        {
                            // Base coordinate reference system code
                            if (GetCRSCode(data[6].Trim()) != 0)
                            {
                                myGeodesy.CoordinateReferenceSystems[conversionCode].BaseCRS = myGeodesy.CoordinateReferenceSystems[GetCRSCode(data[6].Trim())];
                            }
                        }
                        break;
                    case 4:
                    case 5:
                    case 6:
                        {
                            int code;
                            // Shared by the datum, prime meridian and ellipsoid cases. The object
                            // code comes from field 6 or is generated, and field 7 is its name.
                            code = int.TryParse(data[6], out code) ? code : myGeodesy.SetInternalCode();

                            // Datum code
                            string codeDatum = data[7].Trim();

                            switch (indexType)
                            {
                                case 4:
                                    // Datum code
                                    DateTime datumDate;
                                    // DateTime.TryParse uses the current culture. A date it cannot
                                    // parse is stored as DateTime.MinValue rather than rejecting
                                    // the datum.
                                    if (!DateTime.TryParse(data[8], out datumDate))
                                    {
                                        datumDate = DateTime.MinValue;
                                    }

                                    // If AddObject reports failure, the CRS is not linked to the
                                    // datum and the record returns false. On success, the datum is
                                    // fetched back from myGeodesy.Datums by its code.
                                    if (!myGeodesy.AddObject(GeodesyFactory.CreateDatum(
                                            code,
                                            (myGeodesy.DataSource[(myGeodesy.AddSource(
                                                myGeodesy.DataSource,
                                                GeodesyFactory.CreateSource("EPSG")))]),
                                            GeodeticObject.datum,
                                            codeDatum,
                                            datumDate))) return false;
                                    myGeodesy.CoordinateReferenceSystems[conversionCode].Datum = myGeodesy.Datums[code];
                                    break;
                                case 5: //prime meridian
                                    {
                                        // The unit defaults to code 9102 when field 9 is missing
                                        // or names a unit not in TrackUnits. myGeodesy.Units must
                                        // hold whichever code is chosen, or the lookup throws and
                                        // the catch returns false.
                                        int primeMeridianUom = 9102; // Degree
                                        int uomIndex;
                                        if (int.TryParse(data[9], out uomIndex))
                                        {
                                            if (TrackUnits.ContainsKey(uomIndex))
                                                primeMeridianUom = TrackUnits[uomIndex];
                                        }

                                        // The meridian text in field 8 is converted by
                                        // EPSGGeodesy_Common.GetValueFromEPSGFormatString using
                                        // the chosen unit, and that same unit is passed to the
                                        // prime meridian.
                                        double primeMeridianValue = EPSGGeodesy_Common.GetValueFromEPSGFormatString(myGeodesy.Units[primeMeridianUom], data[8].Trim());
                                        if (!myGeodesy.AddObject(GeodesyFactory.CreatePrimeMeridian(code,
                                            myGeodesy.DataSource[(myGeodesy.AddSource(
                                                myGeodesy.DataSource,
                                                 GeodesyFactory.CreateSource("EPSG")))],
                                            codeDatum, myGeodesy.Units[primeMeridianUom], primeMeridianValue))) return false;
                                        myGeodesy.CoordinateReferenceSystems[conversionCode].PrimeMeridian = myGeodesy.PrimeMeridians[code];
                                    }
                                    break;
                                case 6:
                                    {//Ellipsoid code

                                        // Index of unit of measurement for semi-major axis (UOM_CODE) – if not defined then defaults to metre.
                                        int semiMajorAxisUom = 9001; // Metre

                                        int uomIndex;
                                        if (int.TryParse(data[9], out uomIndex))
                                        {
                                            if (TrackUnits.ContainsKey(uomIndex))
                                                semiMajorAxisUom = TrackUnits[uomIndex];
                                        }
                                        // The semi-major axis text in field 8 is converted through
                                        // the chosen unit, which defaults to code 9001 when field
                                        // 9 does not resolve.
                                        double semiMajorAxisAxis = EPSGGeodesy_Common.GetValueFromEPSGFormatString(myGeodesy.Units[semiMajorAxisUom], data[8].Trim());

                                        double inverseFlatteningValue;
                                        // Inverse flattening in field 11 is required and is parsed
                                        // with the invariant culture. Without it the record
                                        // returns false and no ellipsoid is created.
                                        if (!double.TryParse(data[11], NumberStyles.Any, CultureInfo.InvariantCulture, out inverseFlatteningValue))
                                        {
                                            return false; //  Inverse flattening
                                        }

                                            if (!myGeodesy.AddObject(GeodesyFactory.CreateEllipsoid(
                                                code,
                                                myGeodesy.DataSource[(myGeodesy.AddSource(
                                                    myGeodesy.DataSource,
                                                    new Source("EPSG")))],
                                                GeodeticObject.GeodeticHorizontalEllipsoid,
                                                codeDatum,
                                                semiMajorAxisAxis,
                                                inverseFlatteningValue,
                                                myGeodesy.Units[semiMajorAxisUom],
                                                0))) return false;
                                        // Links the ellipsoid from myGeodesy.Ellipsoids by code,
                                        // so this line runs only after AddObject succeeded.
                                        myGeodesy.CoordinateReferenceSystems[conversionCode].Ellipsoid = myGeodesy.Ellipsoids[code];
                                    }
                                    break;
                                default:
                                    break;

                            }
                        }
                        break;
                    default:
                        break;
                }

				return true;
			}
			catch (Exception)
			{
			}
 
			return false;
		}

		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
		///4. Conversion data
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_5_x(MGeodesy myGeodesy, string[] data)
        {
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                // An index unknown to TrackCRS makes this lookup throw, and the catch turns that
                // into false.
                int conversionCode = TrackCRS[measure];

                int indexType;
                if (!int.TryParse(data[3], out indexType)) return false;
                // Sub-type 0 creates the conversion and links it to the CRS. Sub-types 1 and 2
                // change the conversion already linked, so a sub-type 0 record for the same CRS
                // must come first.
                if (indexType == 0)
                {
                    int code;
                    code = int.TryParse(data[6], out code) ? code : myGeodesy.SetInternalCode();

                    myGeodesy.AddObject(new Conversion(
                        code,
                        (myGeodesy.DataSource[myGeodesy.AddSource(
                               myGeodesy.DataSource,
                               new Source("EPSG"))]),
                        data[7]));

                    myGeodesy.CoordinateReferenceSystems[conversionCode].Conversion = myGeodesy.Conversions[code];
                }
                else
                {
                    // Index of line number.
                    int indexLine;

                    // The linked conversion's code selects the entry in myGeodesy.Conversions that
                    // the following records change. A code of 0 rejects the record.
                    int cfg = myGeodesy.CoordinateReferenceSystems[conversionCode].Conversion.Code;
                    if (cfg == 0) return false;

                    int res;
                    if (!int.TryParse(data[6], out res))
                    {
                        return false;
                    }
                    if (indexType == 1)
                    {
                        // Transformation method code

                        myGeodesy.Conversions[cfg].Method = (MethodCode)res;


                    }
                    else if (indexType == 2)
                    {
                        // Parameter code
                        ParameterCode indexParameterCode = (ParameterCode)res;

                        // Index of unit of measurement for parameter value.
                        if (!int.TryParse(data[8], out indexLine))
                        {
                            return false;
                        }
                        // Test that code for this type of unit exists before using it.
                        if (!TrackUnits.ContainsKey(indexLine)) 
                            return false;
 
                        // Field 7 holds the value text and field 8 the file's unit index, which
                        // must be in TrackUnits. The value is converted through that unit before
                        // it is stored.
                        double parameterUnitValue = EPSGGeodesy_Common.GetValueFromEPSGFormatString(myGeodesy.Units[TrackUnits[indexLine]], data[7]);

                        myGeodesy.Conversions[cfg].Parameters.Add(new ConversionParameter(indexParameterCode,
                            myGeodesy.Units[TrackUnits[indexLine]],
                            parameterUnitValue));
                        // Runs after every parameter record, so the check sees the parameter list
                        // grow one entry at a time.
                        myGeodesy.Conversions[cfg].CheckParameters();
                    }
                }
                return true;
			}
			catch (Exception)
			{
            }
			return false;
		}

		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
		///5. Coordinate System data
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_6_x(MGeodesy myGeodesy, string[] data)
        {
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                int conversionCode = TrackCRS[measure];

                int indexType;
                if (!int.TryParse(data[3], out indexType)) return false;
                // Sub-type 0 creates the coordinate system and links it to the CRS. Sub-type 1
                // adds an axis to that linked system, so the sub-type 0 record must come first.
                if (indexType == 0)
                {
                    {
                        int code;
                        code = int.TryParse(data[6], out code) ? code : myGeodesy.SetInternalCode();

                        GeodeticObject isoType = GeodeticObject.unknown;
                        int res;
                        // A numeric type in field 8 goes through ConvertCoordSysyemTypeValue; for
                        // example, 3 gives EllipsoidalCoordinateSystem. Otherwise the label in
                        // field 9 is mapped by ConvertTypeString.
                        if (int.TryParse(data[8], out res))
                        {
                            // Coordinate System type code
                            isoType = EPSGGeodesy_Parser.ConvertCoordSysyemTypeValue(res);
                        }
                        else
                        {
                            isoType = EPSGGeodesy_Parser.ConvertTypeString(data[9]);
                        }

                        // Index of unit of measurement for coordinate system axes.
                        int uom;
                        // An axis unit index that is not numeric or not in TrackUnits yields 0
                        // instead of rejecting the record.
                        uom = int.TryParse(data[10], out uom) && TrackUnits.ContainsKey(uom) ? TrackUnits[uom] : 0;

                        int index = myGeodesy.AddSource(
                                   myGeodesy.DataSource,
                                   new Source("EPSG"));

                        // The name in field 7 passes through
                        // EPSGGeodesy_Common.ReplaceEscapedCharacters before it is stored.
                        myGeodesy.AddObject(new CoordinateSystem(
                            code,
                            (myGeodesy.DataSource[index])
                           , EPSGGeodesy_Common.ReplaceEscapedCharacters(data[7]),
                           isoType,
                           uom,
                            null));

                        myGeodesy.CoordinateReferenceSystems[conversionCode].CoordinateSystem = myGeodesy.CoordinateSystems[code];
                    }
                }
                else if (indexType == 1)
                {
                    CoordinateSystem coorceSys = myGeodesy.CoordinateReferenceSystems[conversionCode].CoordinateSystem;

                    // Index of line number.
                    int indexLine;
                    if (!int.TryParse(data[6], out indexLine)) return false;

                    // Axis numbers are 1-based. A number greater than the coordinate system's
                    // Dimensions is rejected.
                    if (indexLine > myGeodesy.CoordinateReferenceSystems[conversionCode].CoordinateSystem.Dimensions)
                        return false;

                    int code;
                    code = int.TryParse(data[7], out code) ? code : myGeodesy.SetInternalCode();

                    // Index of unit of measurement for coordinate system axis.
                    int indexAxis;
                    // The axis unit index in field 11 is required. Fields 8 to 10 hold the axis
                    // texts passed to CoordinateSystemAxis.
                    if (!int.TryParse(data[11], out indexAxis)) return false;
                    // Test that code for this type of unit exists before using it.
                    if (!TrackUnits.ContainsKey(indexAxis)) return false;

                    myGeodesy.AddObject(new CoordinateSystemAxis(
                        code,
                        data[8].Trim(),
                        data[9].Trim(),
                        data[10].Trim(),
                        myGeodesy.Units[TrackUnits[indexAxis]],
                        indexLine));

                    // The 1-based axis number becomes a 0-based slot; for example, axis 2 is
                    // stored in Axis[1] of the CRS's coordinate system.
                    myGeodesy.CoordinateReferenceSystems[conversionCode].CoordinateSystem.Axis[indexLine - 1] = myGeodesy.CoordinateSystemAxes[code];
                }
                return true;
			}
			catch (Exception)
			{
            }
			return false;
		}

		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
		///6. Version control: Transformation data
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_7_0(MGeodesy myGeodesy, string[] data)
        {
            // Creates the transformation header with MethodCode.unknown. Its method, CRSs,
            // accuracy and parameters arrive later in section 8 records, which find it through
            // TrackTransformations.
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                int conversionCode;
                conversionCode = int.TryParse(data[6], out conversionCode) ? conversionCode : myGeodesy.SetInternalCode();

                string code = data[7].Trim();

                Dictionary<GeodeticDescription, string> extData = new Dictionary<GeodeticDescription, string>();
                if (data[8].Trim().Length > 0) extData.Add(GeodeticDescription.InformationSource, data[8]);
                float version;
                if (float.TryParse(data[8], NumberStyles.Any, CultureInfo.InvariantCulture, out version))
                {
                    if (version > myGeodesy.EPSGversion) myGeodesy.EPSGversion = version;
                }

                if (data[9].Trim().Length > 0) extData.Add(GeodeticDescription.ScopeDescription, data[9]);
                // The comment in field 11 is optional, but field 10 is read unconditionally as the
                // source name.
                if (data.Length >= 12 && data[11].Trim().Length > 0) extData.Add(GeodeticDescription.CommentDescription, data[11]);
                myGeodesy.AddObject(GeodesyFactory.CreateTransformation(
                    conversionCode,
                    (myGeodesy.DataSource[(myGeodesy.AddSource(
                        myGeodesy.DataSource,
                        GeodesyFactory.CreateSource(data[10].Trim())))]),
                    code,
                    MethodCode.unknown,
                    false,
                    extData));

                // A repeated file index throws after the transformation has been added, so the
                // record returns false.
                TrackTransformations.Add(measure, conversionCode);

                return true;

            }
            catch (Exception)
            {
            }
            return false;
        }

		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
		///7. Version control: Transformation data parts
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_8_x(MGeodesy myGeodesy, string[] data)
        {
            try
            {
                int measure;
                if (!int.TryParse(data[5], out measure)) return false;

                if (!TrackTransformations.ContainsKey(measure)) return false;
         
                int conversionCode = TrackTransformations[measure];

                int indexType;
                if (!int.TryParse(data[3], out indexType)) return false; //0

                // Sub-types: 0 is the accuracy, 1 the source and target CRSs, 2 the method, 3 a
                // text parameter and 4 a numeric parameter with a unit. Other values are accepted
                // and ignored.
                if (indexType == 0)
                {
                    // Version accuracy value
                    double accuracy;
                    // An accuracy value that cannot be parsed is stored as 0.
                    myGeodesy.Transformations[conversionCode].Accuracy = double.TryParse(data[8], NumberStyles.Any, CultureInfo.InvariantCulture, out accuracy) ? accuracy : 0;
                }
                else if (indexType == 1)
                {
                    // Source coordinate reference system code

                    if (GetCRSCode(data[6].Trim()) != 0)
                    {
                        myGeodesy.Transformations[conversionCode].SourceCRS = myGeodesy.CoordinateReferenceSystems[GetCRSCode(data[6].Trim())];
                    }

                    // The target CRS comes from field 9. Each side is resolved on its own, so an
                    // unresolved source leaves only the source unset.
                    if (GetCRSCode(data[9].Trim()) != 0)
                    {
                        myGeodesy.Transformations[conversionCode].TargetCRS = myGeodesy.CoordinateReferenceSystems[GetCRSCode(data[9].Trim())];
                    }
                }
                else if (indexType == 2)
                {
                    // Transformation method code
 
                    int methodCode;
                    // A numeric method code is cast directly to MethodCode. Otherwise the label in
                    // field 7 is mapped; for example, "NTv2" gives NTv2_Transformation.
                    myGeodesy.Transformations[conversionCode].Method = int.TryParse(data[6], out methodCode) 
                        ? (MethodCode)methodCode
                        : EPSGGeodesy_Parser.ConvertMethodString(data[7]);

                }
                else if (indexType == 3 || indexType == 4)
                {
                    // Parameter code

                    // Index of unit of measurement for parameter value.
                    int indexLine;
                    if (!int.TryParse(data[6], out indexLine))
                    {
                        return false;
                    }

                    // The parameter code comes from field 6, which must be numeric for both
                    // parameter sub-types.
                    ParameterCode indexParameterCode = (ParameterCode)indexLine;

                    if (indexType == 3)
                    {
                        // Sub-type 3 keeps the value text from field 7 as it is, with no unit or
                        // conversion.
                        myGeodesy.Transformations[conversionCode].Parameters.Add(new TransformationParameter(indexParameterCode, data[7]));
                    }
                    else if (indexType == 4)
                    {
                        if (!int.TryParse(data[8], out indexLine))
                        {
                            return false;
                        }
                        // Test that code for this type of unit exists before using it.
                        if (!TrackUnits.ContainsKey(indexLine)) return false;
 
                        // Sub-type 4 converts field 7 through the unit named in field 8, which
                        // must be in TrackUnits.
                        double parameterUnitValue = EPSGGeodesy_Common.GetValueFromEPSGFormatString(myGeodesy.Units[TrackUnits[indexLine]], data[7]);

                        bool reverse = false;
                        if (myGeodesy.Transformations[conversionCode].Reversible)
                        {
                            // Sign reversal 
                            int sign;
                            // reverse stays false for transformations that are not reversible.
                            // Otherwise it is true only when field 6 parses as exactly 1.
                            reverse = int.TryParse(data[6], out sign) ? sign == 1 : false;
                        }

                        myGeodesy.Transformations[conversionCode].Parameters.Add(new TransformationParameter(indexParameterCode,
                            myGeodesy.Units[TrackUnits[indexLine]],
                            parameterUnitValue, reverse));
                    }
                }
               
				return true;
			}
			catch (Exception)
			{
            }
			return false;
		}


		/// <summary>
		///Start with consistency:
	    ///Header Control info – each sub-section – e.g. coordinate systems, coordinate reference systems, transformations
        ///Example of test coordinate cheking for conversion
		/// </summary>
		/// <param name="myGeodesy"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private bool Process_H_1_9_x(MGeodesy myGeodesy, Conversions testGeodesy ,string[] data)
        {
            try
            {
                IExamplePointConversion myTest = GeodesyFactory.CreateExamplePointConversion();

                int code;
                // The example's number comes from field 5, or from a generated internal code when
                // that field is not numeric.
                code = int.TryParse(data[5], out code) ? code : myGeodesy.SetInternalCode();
                myTest.Number = code;
                myTest.Name = data[6].Trim();
                // Repeated group of CRS_CODE, DIM_1_COORD, DIM_2_COORD and DIM_3_COORD, until end of line.
                int index = 7;
                // Reads groups of four fields starting at field 7: a CRS index and then three
                // coordinates. A group is read only when all four fields exist; for example, with
                // 15 fields the groups start at fields 7 and 11.
                while (index + 3 < data.Length)
                {
                    int crs;
                    crs = int.TryParse(data[index], out crs) ? crs : 0;
                    // Groups whose CRS index is zero, not numeric, or not in TrackCRS are skipped.
                    if (crs > 0)
                    {
                        if (TrackCRS.ContainsKey(crs))
                        {
                            int testCRS = TrackCRS[crs];
                            double[] values = new double[3];
                            // Reads only as many coordinates as the CRS's coordinate system has
                            // dimensions, and converts each with its axis unit. CoordinateOrder
                            // decides the slot, and slots not written stay 0.
                            for (int i = 0; i < myGeodesy.CoordinateReferenceSystems[testCRS].CoordinateSystem.Dimensions;i++)
                            {
                                values[myGeodesy.CoordinateReferenceSystems[testCRS].CoordinateSystem.Axis[i].CoordinateOrder] =
                                    EPSGGeodesy_Common.GetValueFromEPSGFormatString(myGeodesy.CoordinateReferenceSystems[testCRS].CoordinateSystem.Axis[i].Unit, data[index + i + 1].Trim());
                            }
                            // Stores the CRS code from the model, not the file's index, together
                            // with the three ordered values.
                            myTest.Coordinates.Add(new Tuple<int, double, double, double>(testCRS, values[0], values[1], values[2]));
                        }
                    }
                    index += 4;
                }

                // Example points go to the test collection; they are added even if no coordinate
                // group resolved.
                testGeodesy.AddObject(myTest);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
		}

        /// <summary>
        /// 
        /// </summary>
        /// <param name="myGeodesy"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool Process_H1_0_2_x(MGeodesy myGeodesy, GeodesyCheck.Conversions testGeodesy, string[] data)
        {
            try
            {
                int index;
                // Records with a zero or non-numeric index in field 5 are ignored but still return
                // true.
                index = int.TryParse(data[5], out index) ? index : 0;

                if (index > 0)
                {
                    int unitIndex;
                    unitIndex = int.TryParse(data[7], out unitIndex) ? unitIndex : 0;

                    if (unitIndex > 0)
                    {
                        // A unit index not in TrackUnits is treated as no unit rather than failing
                        // the record.
                        if (!TrackUnits.ContainsKey(unitIndex)) unitIndex = 0;
                    }

                    if (unitIndex == 0)
                    {
                        // Without a unit, the name in field 6 is stored untrimmed, whereas the
                        // unit branch below trims it.
                        testGeodesy.AddObject(new FileContents_Attributes(index, data[6], null));
                    }
                    else
                    {
                        testGeodesy.AddObject(new FileContents_Attributes(index, data[6].Trim(), myGeodesy.Units[TrackUnits[unitIndex]]));
                    }
                }
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="indexString"></param>
        /// <returns></returns>
        private int GetCRSCode(string indexString)
        {
            // Translates a file CRS index into the CRS code stored in the model. It returns 0 for
            // a non-numeric or unregistered index, and callers treat 0 as no link.
            try
            {
                int measure;
                if (!int.TryParse(indexString, out measure)) return 0;
                if (!TrackCRS.ContainsKey(measure)) return 0;
                return TrackCRS[measure];
            }
            catch (Exception)
            {
            }
            return 0;
        }
    }
}
