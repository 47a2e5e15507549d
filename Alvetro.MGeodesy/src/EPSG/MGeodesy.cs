using Alvetro.Common.MGeometry;
using static Alvetro.Common.MGeometry.Geometry;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Alvetro.MGeodesy.EPSG
{
    /// <summary>
    /// Holds the whole catalogue as dictionaries keyed by code, so adding an object with an
    /// existing code replaces the earlier one.
    /// </summary>
    public class MGeodesy
    {
        /// <summary>
        /// Starts at zero and only ever decreases through SetInternalCode, so generated codes never
        /// collide with the positive EPSG codes.
        /// </summary>
        public int localCode;                                                                      // Local code for objects not containing EPSG codes. These codes are typically internal - used to link child class to parent class and to allow sorting

        public float EPSGversion;                                                                  // Version of the EPSG data tables these objects are based on

        public List<Source> DataSource = new List<Source>();                                       // List of data sources

        public Dictionary<int, Unit> Units = new Dictionary<int, Unit>();

        public Dictionary<int, CoordinateReferenceSystem> CoordinateReferenceSystems = new Dictionary<int, CoordinateReferenceSystem>();

        public Dictionary<int, Datum> Datums = new Dictionary<int, Datum>();                                              // Stores Crs datums

        public Dictionary<int, PrimeMeridian> PrimeMeridians = new Dictionary<int, PrimeMeridian>();

        public Dictionary<int, Ellipsoid> Ellipsoids = new Dictionary<int, Ellipsoid>();

        public Dictionary<int, Conversion> Conversions = new Dictionary<int, Conversion>();

        public Dictionary<int, CoordinateSystem> CoordinateSystems = new Dictionary<int, CoordinateSystem>();

        public Dictionary<int, CoordinateSystemAxis> CoordinateSystemAxes = new Dictionary<int, CoordinateSystemAxis>();

        public Dictionary<int, Transformation> Transformations = new Dictionary<int, Transformation>();                     // Stores transformations


        public MGeodesy()
        {
            Initialise();
        }

        /// <summary>
        /// The "unknown" source is added before "EPSG", so the EPSG source always lands at index 1
        /// of DataSource.
        /// </summary>
        private void Initialise()
        {
            localCode = 0;
            AddSource(DataSource, GeodesyFactory.CreateSource("unknown"));
            Source mySource = DataSource[AddSource(DataSource, GeodesyFactory.CreateSource("EPSG"))];

            // Add default units
            AddObject(GeodesyFactory.CreateUnit(9001, mySource, "metre", Definitions.MeasurementType.length, 0, 1, 1, 0, 0, EPSG_Format.FloatingPoint, false));
            AddObject(GeodesyFactory.CreateUnit(9101, mySource, "radian", Definitions.MeasurementType.angle, 0, 1, 1, 0, 0, EPSG_Format.FloatingPoint, false));
            // Degree is defined against unit 9101 (radian) with factors pi and 180, so one degree
            // is pi/180 = 0.01745 radians.
            AddObject(GeodesyFactory.CreateUnit(9102, mySource, "degree", Definitions.MeasurementType.angle, 0, Math.PI, 180, 0, 9101, EPSG_Format.FloatingPoint, false));

            AddObject(GeodesyFactory.CreateUnit(9201, mySource, "unity", Definitions.MeasurementType.scale, 0, 1, 1, 0, 0, EPSG_Format.FloatingPoint, false));
        }

        /// <summary>
        /// Checks object type and adds to the appropreate dictionary
        /// </summary>
        /// <param name="newObject"></param>
        /// <returns></returns>
        public bool AddObject(Object newObject)
        {

            // Each branch overwrites an entry that has the same code and adds it otherwise; an
            // object of any other type is ignored and false is returned.
            if (newObject is Unit)
            {
                var myObject = newObject as Unit;
                if (Units.ContainsKey(myObject.Code))
                    Units[myObject.Code] = myObject;
                else
                    Units.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is Datum)
            {
                var myObject = newObject as Datum;
                if (Datums.ContainsKey(myObject.Code))
                    Datums[myObject.Code] = myObject;
                else
                    Datums.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is PrimeMeridian)
            {
                var myObject = newObject as PrimeMeridian;
                if (PrimeMeridians.ContainsKey(myObject.Code))
                    PrimeMeridians[myObject.Code] = myObject;
                else
                    PrimeMeridians.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is Ellipsoid)
            {
                var myObject = newObject as Ellipsoid;
                if (Ellipsoids.ContainsKey(myObject.Code))
                    Ellipsoids[myObject.Code] = myObject;
                else
                    Ellipsoids.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is Conversion)
            {
                var myObject = newObject as Conversion;
                if (Conversions.ContainsKey(myObject.Code))
                    Conversions[myObject.Code] = myObject;
                else
                    Conversions.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is CoordinateReferenceSystem)
            {
                // This check never fails, because the "is" test above is already false for null.
                if (newObject != null)
                {
                    var myObject = newObject as CoordinateReferenceSystem;
                    if (CoordinateReferenceSystems.ContainsKey(myObject.Code))
                        CoordinateReferenceSystems[myObject.Code] = myObject;
                    else
                        CoordinateReferenceSystems.Add(myObject.Code, myObject);
                    return true;
                }
            }
            if (newObject is CoordinateSystem)
            {
                var myObject = newObject as CoordinateSystem;
                if (CoordinateSystems.ContainsKey(myObject.Code))
                    CoordinateSystems[myObject.Code] = myObject;
                else
                    CoordinateSystems.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is CoordinateSystemAxis)
            {
                var myObject = newObject as CoordinateSystemAxis;
                if (CoordinateSystemAxes.ContainsKey(myObject.Code))
                    CoordinateSystemAxes[myObject.Code] = myObject;
                else
                    CoordinateSystemAxes.Add(myObject.Code, myObject);
                return true;
            }
            if (newObject is Transformation)
            {
                var myObject = newObject as Transformation;
                if (Transformations.ContainsKey(myObject.Code))
                    Transformations[myObject.Code] = myObject;
                else
                    Transformations.Add(myObject.Code, myObject);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add a new data source to the list. Duplicate data sources are discarded. Function returns the entry position
        /// </summary>
        /// <param name="myList"></param>
        /// <param name="newSource"></param>
        /// <returns></returns>
        public int AddSource(List<Source> myList, Source newSource)
        {
            // Create generic source if list is empty - used as local source for new entries
            if (myList.Count == 0)
                myList.Add(GeodesyFactory.CreateSource("unknown"));

            // Do not accept new source if it does not contain a description of the data source
            if (newSource.Description.Length == 0)
                return 0;

            // Do not accept new source if it is a copy of a data source already in the list
            int pos = myList.FindIndex(x => x.Description.Equals(newSource.Description));
            // An existing entry with the same description is reused, and its index is returned
            // instead of adding a duplicate.
            if (pos != -1)
                return pos;

            // Finally, insert the data source in the list and then return its position
            myList.Add(newSource);
            // The returned index is only valid for this list and only while nothing is removed
            // from it.
            return myList.Count - 1;
        }


        /// <summary>
        /// Local object code generator - every call will generate a unique object code number. 
        /// Local object codes are used for construction of derived objects - this happens within the MGeodesy library
        /// All such codes are negative numbers, to seperate them from EPSG codes.
        /// </summary>
        /// <returns>integer value - all are negative</returns>
        public int SetInternalCode()
        {
            // The first call returns -1, the next -2, and so on.
            localCode--;

            return localCode;
        }

        /// <summary>
        /// The order matters: the missing coordinate systems are created first, so the axis pass
        /// below also covers them. Axes must exist before the ellipsoid pass runs.
        /// </summary>
        public void CheckCoordinateSystems()
        {
            int checkUnit = 0;
            int checkCount = 0;

            // Check each CRS has a coordinate system reference (should just be a
            // check for projection operations belonging to compound CRSs)
            foreach (var obj in CoordinateReferenceSystems)
            {
                // Adding to CoordinateSystems inside this loop is fine, because the loop walks the
                // CRS dictionary, not that one.
                if (obj.Value.CoordinateSystem == null)
                {
                    AddDefaultCoordinateSystem(obj.Value.Code);
                }
            }

            // Some file sources list the coordinate system axis unit at the coordinate
            // system level, while other lists this as part of each axis. First, check whether 
            // it belongs to the system or the axis, then act accordingly
            foreach (var obj in CoordinateSystems)
            {
                if (obj.Value.Unit == null)   // No mandatory unit recorded - check axis units
                {
                    for (int i = 0; i < obj.Value.Dimensions; i++)
                    {
                        // A missing axis is filled in before its unit is read on the next lines,
                        // which would otherwise throw on null.
                        if (obj.Value.Axis[i] == null)
                        {
                            AddDefaultCoordinateSystemAxis(obj.Value.Code, i + 1);
                        }

                        if (i == 0)
                        { checkUnit = obj.Value.Axis[0].Unit.Code; checkCount = 1; }
                        else
                        if (obj.Value.Axis[i].Unit.Code == checkUnit)
                            checkCount++;
                    }

                    // The system unit is set only when every axis shares the first axis's unit.
                    // For example, three axes all in 9001 give checkCount 3 and unit 9001.
                    if (checkCount == obj.Value.Dimensions)
                        CoordinateSystems[obj.Value.Code].Unit = Units[obj.Value.Axis[0].Unit.Code];
                }
                else      // Unit is mandatory - set all axis units to that value
                {
                    for (int i = 0; i < obj.Value.Dimensions; i++)
                    {
                        if (obj.Value.Axis[i] == null)
                        {
                            AddDefaultCoordinateSystemAxis(obj.Value.Code, i + 1);
                        }

                        // The unit code must already exist in Units, or the lookup throws
                        // KeyNotFoundException.
                        obj.Value.Axis[i].Unit = Units[obj.Value.Unit.Code];
                    }
                }
            }

            // Check each CRS has the correct ellipsoid
            foreach (var obj in CoordinateReferenceSystems)
            {
                if (obj.Value.Type == Definitions.GeodeticObject.ProjectedCoordinateReferenceSystem)
                {
                    // The base CRS must already carry an ellipsoid whose code is in Ellipsoids, or
                    // this throws.
                    if (obj.Value.Ellipsoid == null)
                        CoordinateReferenceSystems[obj.Value.Code].Ellipsoid = Ellipsoids[obj.Value.BaseCRS.Ellipsoid.Code];
                }
            }
        }

        /// <summary>
        /// The axis argument is 1-based, as in 1 = first axis. It is stored 0-based in both the
        /// axis object and the Axis array.
        /// </summary>
        private void AddDefaultCoordinateSystemAxis(int CoordinateSystem, int axis)
        {
            int newCode = SetInternalCode();
            int unitCode = 0;
            string newName = "";
            string newAbbreviation = "";
            string newDirection = "";

            // Determine type of axis to create
            if (CoordinateSystems[CoordinateSystem].Type == Definitions.GeodeticObject.cartesian)
            {
                // Any axis number above 2 maps to Z, or to the third name in the other branches.
                newName = (axis == 1) ? "X" : (axis == 2) ? "Y" : "Z";
                newAbbreviation = newName;
                newDirection = (axis == 1) ? "geocentricX" : (axis == 2) ? "geocntricY" : "geocentricZ";
                unitCode = GetDefaultUnit(Definitions.MeasurementType.length);
            }

            if (CoordinateSystems[CoordinateSystem].Type == Definitions.GeodeticObject.ellipsoidal)
            {
                newName = (axis == 1) ? "Geodetic Latitude" : (axis == 2) ? "Geodetic Longitude" : "Ellipsoidal Height";
                newAbbreviation = (axis == 1) ? "Lat" : (axis == 2) ? "Lon" : "h";
                newDirection = (axis == 1) ? "north" : (axis == 2) ? "east" : "up";
                unitCode = GetDefaultUnit(Definitions.MeasurementType.angle);
            }

            if (CoordinateSystems[CoordinateSystem].Type == Definitions.GeodeticObject.Cartesian_2D)
            {
                newName = (axis == 1) ? "Easting" : "Northing";
                newAbbreviation = (axis == 1) ? "E" : "N";
                newDirection = (axis == 1) ? "east" : "north";
                unitCode = GetDefaultUnit(Definitions.MeasurementType.length);
            }

            // If the system type matches none of the branches above, unitCode stays 0 and the
            // Units lookup throws.
            CoordinateSystemAxes.Add(newCode, GeodesyFactory.CreateCoordinateSystemAxis(newCode, newName, newDirection, newAbbreviation, Units[unitCode], axis - 1));
            CoordinateSystems[CoordinateSystem].Axis[axis - 1] = CoordinateSystemAxes[newCode];
        }

        private void AddDefaultCoordinateSystem(int Code)
        {
            // The code is consumed even when no branch below adds a system. In that case the
            // lookup at the end throws.
            int newCode = SetInternalCode();
            Source mySource = GeodesyFactory.CreateSource("ALVETRO");

            if (CoordinateReferenceSystems[Code].Type == Definitions.GeodeticObject.GeographicCoordinateReferenceSystem || CoordinateReferenceSystems[Code].Type == Definitions.GeodeticObject.GeographicCoordinateReferenceSystem3)
                CoordinateSystems.Add(newCode, GeodesyFactory.CreateCoordinateSystem(newCode, mySource, "", Definitions.GeodeticObject.ellipsoidal,
                    CoordinateReferenceSystems[Code].Type == Definitions.GeodeticObject.GeographicCoordinateReferenceSystem ? 2 : 3,
                    Units[GetDefaultUnit(Definitions.MeasurementType.angle)]));

            // This compares a CRS type with coordinate-system type values, so a CRS gets a default
            // system only when its Type holds one of these values.
            if (CoordinateReferenceSystems[Code].Type == Definitions.GeodeticObject.Cartesian_2D)
                CoordinateSystems.Add(newCode, GeodesyFactory.CreateCoordinateSystem(newCode, mySource, "", Definitions.GeodeticObject.Cartesian_2D, 2,
                    Units[GetDefaultUnit(Definitions.MeasurementType.length)]));

            if (CoordinateReferenceSystems[Code].Type == Definitions.GeodeticObject.cartesian)
                CoordinateSystems.Add(newCode, GeodesyFactory.CreateCoordinateSystem(newCode, mySource, "", Definitions.GeodeticObject.cartesian, 3,
                    Units[GetDefaultUnit(Definitions.MeasurementType.length)]));

            CoordinateReferenceSystems[Code].CoordinateSystem = CoordinateSystems[newCode];
        }

        /// <summary>
        /// Returns 0 for any other object type, and 0 is not a key in Units.
        /// </summary>
        public int GetDefaultUnit(Definitions.GeodeticObject mySearch)
        {
            if (mySearch == Definitions.GeodeticObject.Cartesian_2D)
                return GetDefaultUnit(Definitions.MeasurementType.length);

            if (mySearch == Definitions.GeodeticObject.GeocentricCRS)
                return GetDefaultUnit(Definitions.MeasurementType.length);

            if (mySearch == Definitions.GeodeticObject.ellipsoidal)
                return GetDefaultUnit(Definitions.MeasurementType.angle);

            return 0;
        }
        /// <summary>
        /// These codes match the units created in Initialise: 9001 metre, 9102 degree, 9201 unity.
        /// </summary>
        public int GetDefaultUnit(Definitions.MeasurementType mySearch)
        {
            if (mySearch == Definitions.MeasurementType.length)
                return 9001;

            if (mySearch == Definitions.MeasurementType.angle)
                return 9102;

            if (mySearch == Definitions.MeasurementType.scale)
                return 9201;

            return 0;
        }

        /// <summary>
        /// Returns the key of the first match in dictionary enumeration order, or 0 when none
        /// matches.
        /// </summary>
        private int FindCRSType(Definitions.GeodeticObject type)
        {
            foreach (var obj in CoordinateReferenceSystems)
                if (obj.Value.Type == type)
                    return obj.Key;

            return 0;
        }

        /// <summary>
        /// A key of 0 means "pick the first projected CRS", so 0 can never select a stored object.
        /// </summary>
        public ConversionCalculation CreateConversionCalculator(int requiredCRSKey = 0)
        {
            if (requiredCRSKey == 0)                                      // Use first projected coordinate reference system recorded, if this is not stated in the call
            {
                requiredCRSKey = FindCRSType(Definitions.GeodeticObject.ProjectedCoordinateReferenceSystem);

                if (requiredCRSKey == 0)
                    return null;
            }

            if (!CoordinateReferenceSystems.ContainsKey(requiredCRSKey))      // No CRS in the object list matches the requested one
                return null;

            // The ellipsoid is taken from the base CRS's own catalogue entry, so that base CRS
            // must also be in CoordinateReferenceSystems.
            return GeodesyFactory.CreateConversionCalculator(CoordinateReferenceSystems[CoordinateReferenceSystems[requiredCRSKey].BaseCRS.Code].Ellipsoid, 
                CoordinateReferenceSystems[requiredCRSKey].Conversion, Definitions.ComputationEngine.Automatic, Definitions.ComputationEngine.MGeodesy);
        }


        /// <summary>
        /// Returns null when the catalogue is empty or the key is unknown, so callers must check
        /// for null.
        /// </summary>
        public TransformationCalculation CreateTransformationCalculator(int requiredTransformationKey = 0)
        {
            if (requiredTransformationKey == 0)                                        // Create the first transformation, if this is not stated in the call
            {
                if (Transformations.Count == 0)
                    return null;
                else
                    foreach(var my in Transformations)
                    {
                        // The loop takes only the first entry in enumeration order, then breaks.
                        requiredTransformationKey = my.Value.Code;
                        break;
                    }      
            }

            if (!Transformations.ContainsKey(requiredTransformationKey))                // No transformation in the object list matches the requested one
                return null;

            return GeodesyFactory.CreateTransformationCalculator(Transformations[requiredTransformationKey], Definitions.ComputationEngine.Automatic, Definitions.ComputationEngine.MGeodesy);
        }
    }
}
