/*
 * Reads a WKT2 coordinate reference system string into a projected CRS, its base geographic CRS,
 * datum, prime meridian, ellipsoid and conversion, and can map the ellipsoid and conversion onto
 * an AlvetroReferenceSystem. Parse runs extractWkTObjectData once per keyword over the whole text.
 * That call cuts out the keyword's first bracketed block and splits it into plain values, which
 * are the text before the first nested bracket, and top-level nested sections. Helpers then read
 * ID and unit sections from those lists, recursing for nested blocks. Values are multiplied by
 * their unit factors as they are read, so angles are held in radians.
 */
using Alvetro.MGeodesy.Definitions;
using Alvetro.MGeodesy.EPSG;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using static Alvetro.MGeodesy.Definitions.AlvetroReferenceSystem;

namespace Alvetro.MGeodesy
{
    /// <summary>
    /// Parses a WKT2 coordinate reference system text into projected and geographic systems, datum,
    /// prime meridian, ellipsoid and conversion, and maps the result onto a
    /// AlvetroReferenceSystem.
    /// </summary>
    public class WkT2Geodesy
    {
        public CoordinateReferenceSystem ProjectedCRS { get; private set; }
        public CoordinateReferenceSystem GeographicCRS { get; private set; }
        public GeodesyObject Datum { get; private set; }
        public PrimeMeridian PrimeMeridian { get; set; }
        public EllipsoidObject Ellipsoid { get; set; }
        public Conversion Conversion { get; set; }

        /// <summary>
        /// Defaults are set first so every property is non-null even when the text lacks a section
        /// or Parse stops part-way. Parse's return value is discarded, and anything it read before
        /// an exception stays in place.
        /// </summary>
        public WkT2Geodesy(string inData)
        {
            this.ProjectedCRS = new CoordinateReferenceSystem(CRSType.cartesian);
            this.GeographicCRS = new CoordinateReferenceSystem(CRSType.geographic);
            // The unit factor is π/180, the same angle unit that setDefaultUnit supplies, so a
            // text without PRIMEM still leaves the meridian with a usable unit.
            this.PrimeMeridian = new PrimeMeridian()
            {
                Unit = new CRSUnit()
                {
                    Name = "Degree",
                    Code = 9102,
                    Factor = 0.017453292519943295
                }
            };
            this.Conversion = new Conversion() { Parameters = new List<Parameter>() };
            this.Datum = new GeodesyObject();
            this.Ellipsoid = new EllipsoidObject();

            Parse(inData);
        }

        /// <summary>
        /// Each keyword is looked up in the full text independently, so its first occurrence wins.
        /// Returns false if any step throws; properties assigned before that keep their new values,
        /// and later ones keep their previous values.
        /// </summary>
        public bool Parse(string inData)
        {
            List<string> variables;
            List<string> subSections;
            try
            {

                extractWkTObjectData(inData, "PROJCRS", out variables, out subSections);
                if (variables.Count > 0)
                {
                    this.ProjectedCRS = setCRS(CRSType.cartesian, variables, subSections);
                }

                extractWkTObjectData(inData, "BASEGEOGCRS", out variables, out subSections);
                if (variables.Count > 0)
                {
                    this.GeographicCRS = setCRS(CRSType.geographic, variables, subSections);
                }

                extractWkTObjectData(inData, "DATUM", out variables, out subSections);
                if (variables.Count > 0)
                {
                    this.Datum.Name = variables[0];
                }
                // This is assigned even when no DATUM was found, because the empty section list
                // then gives code 0.
                this.Datum.Code = getObjectID(subSections);

                extractWkTObjectData(inData, "PRIMEM", out variables, out subSections);
                // PRIMEM needs a name and a value. ELLIPSOID below needs a name, semi-major axis
                // and inverse flattening, which setEllipsoid reads by index with no checks of its
                // own.
                if (variables.Count >= 2)
                {
                    this.PrimeMeridian = setPrimeMeridian(variables, subSections);
                }

                extractWkTObjectData(inData, "ELLIPSOID", out variables, out subSections);
                if (variables.Count >= 3)
                {
                    this.Ellipsoid = setEllipsoid(variables, subSections);
                }

                extractWkTObjectData(inData, "CONVERSION", out variables, out subSections);
                if (variables.Count > 0)
                {
                    this.Conversion = setConversion(variables, subSections);
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns null only when Ellipsoid has been set to null from outside, since the
        /// constructor always creates one. SemiMajor already carries the length-unit factor applied
        /// by setEllipsoid.
        /// </summary>
        public AlvetroReferenceSystem ToAlvetroReferenceSystem()
        {
            if (this.Ellipsoid == null)
            {
                return null;
            }

            AlvetroEllipsoid ellipsoid = new AlvetroEllipsoid();
            ellipsoid.Epsg = this.Ellipsoid.Code;
            ellipsoid.Name = this.Ellipsoid.Name;
            ellipsoid.InverseFlattening = this.Ellipsoid.InvFlattening;
            ellipsoid.SemiMajor = this.Ellipsoid.SemiMajorAxis;

            AlvetroProjection projection = ConvertToAlvetroConversion();

            return new AlvetroReferenceSystem(ellipsoid, projection);
        }

        /// <summary>
        /// Copies the method code and name. Only method code 9807 fills in a projection type and
        /// parameters; for any other code the rest stays as AlvetroProjection's constructor left
        /// it. Parameter returns angles in radians, so multiplying by 57.29577951308232 (180/π)
        /// gives degrees again.
        /// </summary>
        private AlvetroProjection ConvertToAlvetroConversion()
        {
            AlvetroProjection AlvetroPRojection = new AlvetroProjection();
            AlvetroPRojection.EPSGProjectionType = this.Conversion.Type;
            AlvetroPRojection.Name = this.Conversion.Name;
            if (AlvetroPRojection.EPSGProjectionType == 9807)
            {
                AlvetroPRojection.ProjectionType = AlvetroProjection.ProjectionTypes.GAUSS_KRUEGER;
                AlvetroPRojection.Latitude = Parameter(8801) * 57.29577951308232;
                AlvetroPRojection.LatitudeLabel = "Latitude of natural origin";
                AlvetroPRojection.LatitudeEditable = true;
                AlvetroPRojection.Longitude = Parameter(8802) * 57.29577951308232;
                AlvetroPRojection.LongitudeLabel = "Longitude of natural origin";
                AlvetroPRojection.LongitudeEditable = true;
                AlvetroPRojection.Scale = Parameter(8805);
                AlvetroPRojection.ScaleLabel = "Scale factor at natural origin";
                AlvetroPRojection.ScaleEditable = true;
                AlvetroPRojection.Easting = Parameter(8806);
                AlvetroPRojection.EastingLabel = "False easting";
                AlvetroPRojection.EastingEditable = true;
                AlvetroPRojection.Northing = Parameter(8807);
                AlvetroPRojection.NorthingLabel = "False northing";
                AlvetroPRojection.NorthingEditable = true;

                // A UTM preset is chosen only when the central meridian lies at a zone centre and
                // the scale is exactly 0.9996. In that case latitude, scale and false origin are
                // locked while longitude stays editable, and a false northing of 0 selects the
                // northern form while any other value selects the southern.
                if (isUTMZoneLongitude(AlvetroPRojection.Longitude))
                {
                    if(AlvetroPRojection.Scale ==  .9996)
                    {
                        AlvetroPRojection.LatitudeEditable = false;
                        AlvetroPRojection.ScaleEditable = false;
                        AlvetroPRojection.EastingEditable = false;
                        AlvetroPRojection.NorthingEditable = false;
                        AlvetroPRojection.ProjectionType = AlvetroPRojection.Northing == 0 ?
                            AlvetroProjection.ProjectionTypes.UTM_NORTH : AlvetroProjection.ProjectionTypes.UTM_SOUTH;

                    }
                }
            }

            return AlvetroPRojection;
        }

        /// <summary>
        /// Returns true when the angle in degrees is a whole number and 31 + angle/6 ends in .5,
        /// which means the angle is an odd multiple of 3. Example: -3 gives 30.5 and 9 gives 32.5,
        /// both true, while 6 gives 32.0, false. Convert.ToInt32 rounds to the nearest integer, so
        /// fraction is the distance to it, and 1e-8 absorbs rounding from the radian-to-degree
        /// round trip.
        /// </summary>
        private bool isUTMZoneLongitude(double inAngle)
        {            
            double fraction = Math.Abs(Math.Abs(inAngle) - Convert.ToInt32(Math.Abs(inAngle)));

            if (fraction < 1e-8 || (1 - fraction) < 1e-8)
            {
                double UTMZoneNumber = 31 + inAngle / 6.0;
                if (Math.Abs(UTMZoneNumber - Math.Floor(UTMZoneNumber) - .5) < 1e-8)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the value of the first parameter with a matching ID code, already scaled by its
        /// unit factor, or 0 when none matches, which cannot be told apart from a real zero.
        /// </summary>
        public double Parameter(int paramCode)
        {
            if (this.Conversion.Parameters.Count == 0)
            { return 0; }

            foreach (Parameter P in this.Conversion.Parameters)
            {
                if (P.Code == paramCode)
                { return (double)P.Value; }
            }
            return 0;
        }

        /// <summary>
        /// Splits text that starts at an object's first nested section, such as
        /// ANGLEUNIT["degree",0.01745],ID["EPSG",1]], into top-level sections by counting bracket
        /// depth. Each section runs from its keyword to its matching ']'. Commas and spaces between
        /// sections are skipped, and the scan ends when no further '[' follows, so the parent's
        /// trailing ']' is never returned.
        /// </summary>
        private List<string> getObjectSections(string source)
        {
            List<string> Sections = new List<string>();
            int subStart = 0;
            int ptrIndx = source.IndexOf("[") + 1;
            // IndexOf gives -1 when there is no '[', which makes this 0. A value of 1 means the
            // text starts with '[' with no keyword in front, and then nothing is returned.
            if (ptrIndx == 1)
            {
                return Sections;
            }
            int subDepth = 1;
            while (ptrIndx < source.Length)
            {
                if (source.Substring(ptrIndx, 1) == "[")
                {
                    subDepth++;
                }
                if (source.Substring(ptrIndx, 1) == "]")
                {
                    subDepth--;
                }
                if (subDepth == 0)
                {
                    Sections.Add(source.Substring(subStart, ptrIndx - subStart + 1).Trim());

                    ptrIndx++;
                    if (ptrIndx == source.Length)
                    {
                        break;
                    }
                    // The loop stops one short of the end so the index stays inside the text; a
                    // leftover closing ']' becomes subStart and then fails the '[' search below.
                    while (ptrIndx != source.Length - 1)
                    {
                        if (source.Substring(ptrIndx, 1) == ",")
                        {
                            ptrIndx++;
                        }
                        else if (source.Substring(ptrIndx, 1) == " ")
                        {
                            ptrIndx++;
                        }
                        else
                        {
                            break;
                        }
                    }
                    subStart = ptrIndx;
                    ptrIndx = source.IndexOf("[", ptrIndx);

                    if (ptrIndx == -1)
                    {
                        break;
                    }
                    subDepth = 1;
                }
                ptrIndx++;
            }
            return Sections;
        }

        /// <summary>
        /// Returns the comma-separated values before the first nested section, with quotes removed
        /// and trimmed, and sets pntr to where the sections start. With a '[' present, it walks
        /// back to the comma before that section's keyword; without one, the values end at the
        /// first ']'. Example: "Greenwich",0,ANGLEUNIT[...] gives Greenwich and 0 with pntr at the
        /// 'A', and "EPSG",1] gives EPSG and 1.
        /// </summary>
        private List<string> getObjectVariables(string source, ref int pntr)
        {
            List<string> variables = new List<string>();
            int ptrIndx = source.IndexOf("[");
            if (ptrIndx >= 0)
            {
                while (1 == 1)
                {
                    ptrIndx--;
                    if (ptrIndx < 0)
                    {
                        break;
                    }
                    if (source.Substring(ptrIndx, 1) == ",")
                    {
                        break;
                    }
                }
                if (ptrIndx >= 0)
                {
                    pntr = ptrIndx + 1;
                    source = source.Substring(0, ptrIndx).Trim();
                }
            }
            else
            {
                ptrIndx = source.IndexOf("]");
                if (ptrIndx > 0)
                {
                    source = source.Substring(0, ptrIndx);
                    pntr = ptrIndx + 1;
                }
            }

            var varData = source.Split(',');
            foreach (string var in varData)
            {
                variables.Add(var.Replace("\"", "").Trim());
            }

            return variables;
        }

        /// <summary>
        /// Uses a plain substring search for the first occurrence of section, cuts out that
        /// keyword's bracketed block, skips the keyword and the character after it, which is
        /// expected to be '[', and splits the rest into values and top-level sections. Both lists
        /// are empty when the keyword is absent.
        /// </summary>
        private void extractWkTObjectData(string source, string section, out List<string> variables, out List<string> sections)
        {
            variables = new List<string>();
            sections = new List<string>();
            if (source.Contains(section) == false)
            {
                return;
            }

            int srcIndx = source.IndexOf(section);
            source = extractSection(source.Substring(srcIndx));
            srcIndx = section.Length + 1;
            source = source.Substring(srcIndx);
            srcIndx = 0;

            // srcIndx is passed by ref and comes back pointing at the first section, so the next
            // line reads only the part after the values.
            variables = getObjectVariables(source.Substring(srcIndx), ref srcIndx);
            sections = getObjectSections(source.Substring(srcIndx).Trim());
        }

        /// <summary>
        /// Returns source from its start up to the ']' that closes its first '[', counting nested
        /// brackets. Text without '[' comes back whole, and an unclosed bracket gives an empty
        /// string.
        /// </summary>
        private string extractSection(string source)
        {
            int startIndx = source.IndexOf("[");
            if (startIndx == -1)
            {
                return source;
            }
            int bracketDepth = 1;
            do
            {
                startIndx++;
                if (startIndx == source.Length)
                {
                    return "";
                }
                if (source.Substring(startIndx, 1) == "[")
                {
                    bracketDepth++;
                }
                if (source.Substring(startIndx, 1) == "]")
                {
                    bracketDepth--;
                }
            } while (bracketDepth != 0);
            return source.Substring(0, startIndx + 1);
        }

        /// <summary>
        /// Uses the first section starting with ID and parses the second comma-separated item
        /// between its first '[' and first ']' as an integer; for example, ID["EPSG",1234] gives
        /// 1234. Returns 0 when there is no such section, fewer than two items, a non-integer item,
        /// or brackets that make the substring fail.
        /// </summary>
        private int getObjectID(List<string> sections)
        {
            string[] data;
            foreach (string section in sections)
            {
                if (section.StartsWith("ID"))
                {
                    int start = section.IndexOf("[") + 1;
                    int end = section.IndexOf("]") - 1;
                    try
                    {
                        data = section.Substring(start, end - start + 1).Replace("\"", "").Split(new char[] { ',' });
                        if (data.Length < 2)
                        {
                            return 0;
                        }
                        int val;
                        if (int.TryParse(data[1], out val) == false)
                        {
                            return 0;
                        }
                        return val;
                    }
                    catch (Exception e)
                    {                        
                        return 0;
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads the first section starting with unitType, taking the name from its first value,
        /// the factor from its second and the code from its nested ID. If the code is 0 at the end,
        /// because the ID is missing or unreadable or because an exception was caught (for instance
        /// with only a name present), the whole unit is replaced by setDefaultUnit's unit for that
        /// type and any parsed name and factor are dropped.
        /// </summary>
        private CRSUnit getObjectUnit(List<string> sections, string unitType)
        {
            List<string> escs, esss;
            CRSUnit unit = new CRSUnit();
            foreach (string section in sections)
            {
                if (section.StartsWith(unitType))
                {
                    try
                    {
                        extractWkTObjectData(section, unitType, out escs, out esss);
                        if (escs.Count >= 1)
                        {
                            unit.Name = escs[0].Replace("\"", "").Trim();
                            double factor;
                            if (double.TryParse(escs[1], NumberStyles.Any, CultureInfo.InvariantCulture, out factor) == false)
                            {
                                break;
                            }

                            unit.Factor = factor;

                            unit.Code = getObjectID(esss);
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        unit.Code = 0;
                    }
                }
            }
            if (unit.Code == 0)
            {
                unit = setDefaultUnit(unitType);
            }

            return unit;
        }

        /// <summary>
        /// Works like getObjectID, but parses the second item as an invariant-culture double.
        /// Returns false, with factor left at 0, when no section matches or the item cannot be
        /// read.
        /// </summary>
        private bool getObjectConversionFactor(List<string> sections, string factorType, out double factor)
        {
            factor = 0;
            string[] escs;
            foreach (string section in sections)
            {
                if (section.StartsWith(factorType))
                {
                    int start = section.IndexOf("[") + 1;
                    int end = section.IndexOf("]") - 1;
                    try
                    {
                        escs = section.Substring(start, end - start + 1).Replace("\"", "").Split(new char[] { ',' });
                        if (escs.Length < 2)
                        {
                            return false;
                        }
                        double val;
                        if (double.TryParse(escs[1], NumberStyles.Any, CultureInfo.InvariantCulture, out val) == false)
                        {
                            return false;
                        }

                        factor = val;
                        return true;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Parses with the invariant culture, so '.' is the decimal point, and scales the result by
        /// Factor; unreadable text yields 0. Example: "-3" with the degree factor gives about
        /// -0.05236 radians.
        /// </summary>
        private double setValue(string myStringValue, double Factor = 1.0)
        {
            double myDoubleValue;
            if (double.TryParse(myStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out myDoubleValue) == false)
            {
                return 0;
            }
            else
            {
                return myDoubleValue * Factor;
            }
        }

        /// <summary>
        /// Zero or unreadable text returns 0 without looking for a factor. Otherwise the factor
        /// from the first section starting with factorType is used, or defaultFactor if none can be
        /// read.
        /// </summary>
        private double setValue(string myStringValue, string factorType, double defaultFactor, List<string> sections)
        {
            double myDoubleValue;
            if (double.TryParse(myStringValue, NumberStyles.Any, CultureInfo.InvariantCulture, out myDoubleValue) == false)
            {
                return 0;
            }
            if (myDoubleValue == 0)
            {
                return myDoubleValue;
            }

            double factor;
            if (getObjectConversionFactor(sections, factorType, out factor))
            {
                return myDoubleValue * (factor);
            }
            else
            {
                return myDoubleValue * defaultFactor;
            }
        }

        private PrimeMeridian setPrimeMeridian(List<string> variables, List<string> sections)
        {
            var pm = new PrimeMeridian();
            pm.Unit = getObjectUnit(sections, "ANGLEUNIT");

            if (variables.Count > 0)
            {
                pm.Name = variables[0];
            }
            if (variables.Count > 1)
            {
                // The longitude is multiplied by the angle unit factor, so a degree unit gives
                // radians.
                pm.Value = setValue(variables[1], pm.Unit.Factor);
            }
            pm.Code = getObjectID(sections);

            return pm;
        }

        private EllipsoidObject setEllipsoid(List<string> variables, List<string> sections)
        {
            var em = new EllipsoidObject();
            em.Unit = getObjectUnit(sections, "LENGTHUNIT");
            em.Name = variables[0];

            // Only the semi-major axis is scaled by the length unit; inverse flattening is a plain
            // ratio.
            em.SemiMajorAxis = setValue(variables[1], em.Unit.Factor);
            em.InvFlattening = setValue(variables[2]);
            em.Code = getObjectID(sections);

            return em;
        }

        /// <summary>
        /// Name and ID come from the object's own values and its top-level ID. The CS section's
        /// unit is looked up by the type's unit kind, length for cartesian and angle for
        /// geographic, and serves as the fallback for each AXIS. For each AXIS with a name and a
        /// direction, the direction picks the axis slot and a positive ORDER sets its order; the
        /// axis's own unit is preferred over the CS unit whenever its code is positive.
        /// </summary>
        private CoordinateReferenceSystem setCRS(CRSType inType, List<string> variables, List<string> sections)
        {
            CoordinateReferenceSystem newObject = new CoordinateReferenceSystem(inType);
            if (variables.Count > 0)
            {
                newObject.Name = variables[0];
            }
            newObject.Code = getObjectID(sections);

            List<string> escs, esss, axss, axvs;
            int pntrIndx;
            CRSUnit inUnit = new CRSUnit();
            foreach (string section in sections)
            {
                if (section.StartsWith("CS"))
                {
                    extractWkTObjectData(section, "CS", out escs, out esss);
                    inUnit = getObjectUnit(esss, parameterUnitType(inType));
                }
                if (section.StartsWith("AXIS"))
                {
                    extractWkTObjectData(section, "AXIS", out axss, out axvs);
                    if (axss.Count >= 2)
                    {

                        byte inOrder = 0;
                        CRSUnit axUnit = new CRSUnit();
                        foreach (string axis in axvs)
                        {
                            if (axis.StartsWith("ORDER"))
                            {
                                extractWkTObjectData(axis, "ORDER", out escs, out esss);

                                if (escs.Count > 0)
                                {
                                    // Convert.ToByte throws on non-numeric text or values outside
                                    // 0-255; the exception leaves setCRS, reaches Parse's catch
                                    // and makes Parse return false.
                                    inOrder = Convert.ToByte(escs[0]);
                                }
                            }

                            if (axis.StartsWith(parameterUnitType(inType)))
                            {
                                axUnit = getObjectUnit(axvs, parameterUnitType(inType));
                            }
                        }
                        // The direction is the second AXIS value, so AXIS["easting (E)",east]
                        // gives "east". Directions other than north and east map to -1 and leave
                        // every axis slot unchanged.
                        pntrIndx = setInternalAxisPointer(inType, axss[1].ToLower());
                        if (pntrIndx >= 0)
                        {
                            if (inOrder > 0)
                            {
                                newObject.Axis[pntrIndx].Order = inOrder;
                            }


                            if (axUnit.Code > 0)
                            {
                                newObject.Axis[pntrIndx].Unit = axUnit;
                            }
                            else if (inUnit.Code > 0)
                            {
                                newObject.Axis[pntrIndx].Unit = inUnit;
                            }

                        }
                    }
                }
            }

            return newObject;
        }

        /// <summary>
        /// Cartesian systems put east in slot 0 and north in slot 1, while geographic systems
        /// reverse this so latitude comes first.
        /// </summary>
        private int setInternalAxisPointer(CRSType inType, string Orientation)
        {
            if (inType == CRSType.cartesian)
            {
                if (Orientation == "east") return 0;
                if (Orientation == "north") return 1;
            }

            if (inType == CRSType.geographic)
            {
                if (Orientation == "north") return 0;
                if (Orientation == "east") return 1;
            }
            return -1;
        }

        /// <summary>
        /// Type is the METHOD's ID code. Each PARAMETER with a name and a value becomes a
        /// Parameter. Its ID is read before its unit because the code decides which unit kind to
        /// look up, and the value is multiplied by that unit's factor, so angular parameters are
        /// stored in radians.
        /// </summary>
        private Conversion setConversion(List<string> variables, List<string> sections)
        {
            Conversion newObject = new Conversion() { Parameters = new List<Parameter>() };
            if (variables.Count > 0)
            {
                newObject.Name = variables[0];
            }
            newObject.Code = getObjectID(sections);

            List<string> escs, esss;
            foreach (string section in sections)
            {
                if (section.StartsWith("METHOD"))
                {
                    extractWkTObjectData(section, "METHOD", out escs, out esss);
                    newObject.Type = getObjectID(esss);
                }

                if (section.StartsWith("PARAMETER"))
                {
                    List<string> psss, pvar;
                    extractWkTObjectData(section, "PARAMETER", out psss, out pvar);
                    Parameter iParam = new Parameter();
                    if (psss.Count >= 2)
                    {
                        iParam.Name = psss[0];
                        iParam.Code = getObjectID(pvar);
                        iParam.Unit = getObjectUnit(pvar, parameterUnitType(iParam.Code));
                        iParam.Value = setValue(psss[1], iParam.Unit.Factor);
                        newObject.Parameters.Add(iParam);
                    }
                }

            }

            return newObject;
        }

        private string parameterUnitType(CRSType inType)
        {
            switch(inType)
            {
                case CRSType.cartesian: return "LENGTHUNIT";
                case CRSType.geographic: return "ANGLEUNIT";
            }
            return "";
        }

        /// <summary>
        /// Unlisted codes also fall through to length units, so only the listed angle codes and
        /// 8805 get another unit kind.
        /// </summary>
        private string parameterUnitType(int code)
        {
            switch (code)
            {
                case 8801: // Latitude of natural origin
                case 8802: // Longitude of natural origin
                case 8811:
                case 8812:
                case 8813:
                case 8814:
                case 8821:
                case 8822:
                case 8823:
                case 8824:
                    return "ANGLEUNIT";
                case 8805: // Scale factor at natural origin
                    return "SCALEUNIT";
                case 8806: // False easting
                case 8807: // False northing
                case 8826:
                case 8827:
                    return "LENGTHUNIT";
                default:
                    return "LENGTHUNIT";
            }
        }

        /// <summary>
        /// These defaults apply whenever a unit has no readable ID: metre, degree with factor π/180
        /// so that values become radians, and unity. An unknown type gets metre.
        /// </summary>
        private CRSUnit setDefaultUnit(string inType)
        {
            switch (inType)
            {
                case "LENGTHUNIT":
                    return new CRSUnit() { Name = "metre", Code = 9001, Factor = 1.0 };
                case "ANGLEUNIT":
                    return new CRSUnit() { Name = "degree", Code = 9102, Factor = 0.017453292519943295 };

                case "SCALEUNIT":
                    return new CRSUnit() { Name = "unity", Code = 9201, Factor = 1.0 };
                default:
                    return new CRSUnit() { Name = "metre", Code = 9001, Factor = 1.0 };
            }
        }
    }
}
