/*
 * Describes a full geodetic setup (ellipsoid, map projection, optional datum shift, ITRF
 * parameters and height calculation) and converts it to and from EPSG records, calculation objects
 * and XML. Constructors fill the nested ellipsoid and projection from an EPSG record, from a
 * transverse Mercator, Lambert, Hotine oblique Mercator or Mercator object, or from raw values
 * whose angles are in radians. GetProjectionMethod and GetDatumShiftMethod turn the stored values
 * back into calculation objects. Save writes a Geodesy element that Load reads back; each
 * projection value travels with a label and an editable flag, and only labelled values are
 * written. Equality is by value, partly with absolute floating-point tolerances.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions.CoordinateOperationMethods;
using static System.Math;

namespace Alvetro.MGeodesy.Definitions
{
    /// <summary>
    /// ToString, Equals, GetProjectionMethod and Save read Ellipsoid and Projection without null
    /// checks, so an instance is expected to have both set. DatumShift, Itrf and HeightCalc are
    /// optional and stay null when unused.
    /// </summary>
    public class AlvetroReferenceSystem
    {
        /// <summary>
        /// Returns true when the absolute difference of a and b is strictly below 10 to the power
        /// of minus significantFigure. The tolerance is absolute, not relative to the size of the
        /// values. With the default 9, the values 1.0 and 1.0000000005 differ by 5e-10 and match,
        /// while any difference at or above 1e-9 does not. With 3 the bound is 0.001, which the
        /// callers use for easting and semi-major axis. A NaN on either side makes the result
        /// false.
        /// </summary>
        public static bool CompareFloatingPointValue(double a, double b, int significantFigure = 9)
        {
            if (Math.Abs(a - b) < Math.Pow(10, significantFigure * -1))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// The EPSG record the system was built from, and only the EPSG-record constructor sets it.
        /// Save writes its ID as the EPSG attribute, and Load rebuilds from that record when its
        /// lookup table knows the code. Equals rejects two systems whose records carry different
        /// IDs.
        /// </summary>
        public ReferenceSystem EpsgSystem;
        /// <summary>
        /// Set to the same ID as EpsgSystem. It stays null for systems built from calculation
        /// objects, from raw values or by Load without a known code.
        /// </summary>
        public int? RefSystemEpsg { get; set; }
        public AlvetroEllipsoid Ellipsoid { get; set; }
        public AlvetroProjection Projection { get; set; }
        public AlvetroDatumShift DatumShift { get; set; }
        public AlvetroItrf Itrf { get; set; }
        public AlvetroHeightCalc HeightCalc { get; set; }

        /// <summary>
        /// Looks the code up through ReferenceSystem.FromEPSG and wraps the record with the
        /// EPSG-record constructor. When the lookup returns null, this method returns null instead
        /// of building an empty system.
        /// </summary>
        public static AlvetroReferenceSystem FromEPSG(int epsg)
        {
            var dataSystem = ReferenceSystem.FromEPSG(epsg);
            if (dataSystem != null)
            {
                return new AlvetroReferenceSystem(dataSystem);
            }
            return null;
        }

        public enum System34Hacks
        {
            None = 0,
            JutlandFunen = 1,
            Zealand = 2,
        }
        /// <summary>
        /// Starts as None and is compared in Equals, so two systems that differ only in this value
        /// are unequal.
        /// </summary>
        public System34Hacks System34Hack { get; set; }

        #region Constructors

        /// <summary>
        /// Load uses this when no EPSG record applies. Both objects are kept by reference, and
        /// EpsgSystem, RefSystemEpsg and the optional parts stay null.
        /// </summary>
        public AlvetroReferenceSystem(AlvetroEllipsoid ellipsoid, AlvetroProjection projection)
        {
            Ellipsoid = ellipsoid;
            Projection = projection;
        }
        /// <summary>
        /// Copies the EPSG record's ellipsoid name, code, inverse flattening and semi-major axis.
        /// It then picks the projection type from the record's operation method code and fills the
        /// projection values from its parameter list. Angular parameters arrive in radians as
        /// valueSI and are stored in degrees, while linear values and the scale factor are stored
        /// as given. Each matched parameter also writes its EPSG name into the matching label,
        /// which is what later lets Save write that value.
        /// </summary>
        public AlvetroReferenceSystem(ReferenceSystem epsgSystem)
        {
            RefSystemEpsg = epsgSystem.ID;
            EpsgSystem = epsgSystem;
            Ellipsoid = new AlvetroEllipsoid()
            {
                Name = epsgSystem.datum.ellipsoid.name,
                Epsg = epsgSystem.datum.ellipsoid.ID,
                InverseFlattening = epsgSystem.datum.ellipsoid.invFlat,
                SemiMajor = epsgSystem.datum.ellipsoid.semiMajor,
            };
            Projection = new AlvetroProjection()
            {
                Epsg = epsgSystem.projection_code,
                Name = epsgSystem.projection.name,
            };
            // The method codes are tested one after another. A code that matches none of them
            // leaves ProjectionType at its default of 0, TRANSVERSE_MERCATOR, and the parameters
            // below are still read.
            if (epsgSystem.projection.opMethod == 9807)
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR;
                // Only a transverse Mercator whose name contains "UTM zone" becomes a UTM type. A
                // name ending in N, such as "UTM zone 32N", gives UTM_NORTH, and any other ending,
                // such as "UTM zone 32S", gives UTM_SOUTH. No zone is stored here, because the
                // Zone property is computed from Longitude.
                if (epsgSystem.projection.name.Contains("UTM zone"))
                {
                    if (epsgSystem.projection.name.EndsWith("N"))
                    {
                        Projection.ProjectionType = AlvetroProjection.ProjectionTypes.UTM_NORTH;
                    }
                    else
                    {
                        Projection.ProjectionType = AlvetroProjection.ProjectionTypes.UTM_SOUTH;
                    }
                }
            }
            else if (epsgSystem.projection.opMethod == 9801)
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE;
            }
            else if (epsgSystem.projection.opMethod == 9802)
            {
                Projection.Scale = 1;
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL;
            }
            else if (epsgSystem.projection.opMethod == 9804)
            {
                Projection.Scale = 1;
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.MERCATOR_A;
            }
            else if (epsgSystem.projection.opMethod == 9805)
            {
                Projection.Scale = 1;
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.MERCATOR;
            }
            else if (epsgSystem.projection.opMethod == 9809)
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.OBLIQUE_STEREOGRAPHIC;
            }
            else if (epsgSystem.projection.opMethod == 9812)
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A;
            }
            else if (epsgSystem.projection.opMethod == 9815)
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B;
            }
            else if (epsgSystem.projection.opMethod == 9818) //American Polyconic
            {
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.AMERICAN_POLYCONIC;
            }

            // Parameters are matched by EPSG parameter code, and several codes fill the same slot,
            // so slots such as FirstParallel and SecondParallel also carry other quantities for
            // oblique projections. Angles are converted with valueSI * 180 / PI, so 0.15707963 rad
            // becomes 9.0°. If the list holds two codes for one slot, the later one overwrites the
            // earlier.
            foreach (CoordinateOperationMethod.opParam op in epsgSystem.projection.OpParamsTrans)
            {
                // 8806 False easting, 8826: Easting at false origin, 8816: Easting at projection centre	
                if(op.code == 8806 || op.code == 8826 || op.code == 8816)
                {
                    Projection.Easting = op.valueSI;
                    Projection.EastingLabel = op.name;
                }
                // 8807:False northing, 8827: Northing at false origin, 8817: Northing at projection centre
                else if(op.code == 8807 || op.code == 8827 || op.code == 8817)
                {
                    Projection.Northing = op.valueSI;
                    Projection.NorthingLabel = op.name;
                }
                // 8801: Latitude of natural origin, 8811: Latitude of false origin, 8821: Latitude of projection centre
                else if(op.code == 8801 || op.code == 8811 || op.code == 8821)
                {
                    Projection.Latitude = op.valueSI * 180.0 / PI;
                    // This test relies on ProjectionType having been set by the method-code checks
                    // above the loop. With the loop placed earlier, FirstParallel would stay 0 for
                    // the one-parallel Lambert.
                    if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE)
                    {
                        // Lamberts_confomal_conical_1P takes lat of natural origin in both it's first and second operator
                        Projection.FirstParallel = Projection.Latitude;
                    }
                    Projection.LatitudeLabel = op.name;
                }
                // 8802: Longitude of natural origin, 8812: Longitude of false origin,  8822: Longitude of projection centre
                else if(op.code == 8802 || op.code == 8812 || op.code == 8822)
                {
                    Projection.Longitude = op.valueSI * 180.0 / PI;
                    Projection.LongitudeLabel = op.name;
                }
                // 8805: Scale factor at natural origin, 8815: Scale factor on initial line 
                else if(op.code == 8805 || op.code == 8815)
                {
                    Projection.Scale = op.valueSI;
                    Projection.ScaleLabel = op.name;
                }
                // 8813: Latitude of 1st standard parallel, 8823: Latitude of projection centre
                else if(op.code == 8813 || op.code == 8823)
                {
                    Projection.FirstParallel = op.valueSI * 180.0 / PI;
                    Projection.FirstParallelLabel = op.name;
                }
                // 8814: Latitude of 2nd standard parallel, 8824: Angle from Rectified to Skew Grid
                else if(op.code == 8814 || op.code == 8824)
                {
                    Projection.SecondParallel = op.valueSI * 180.0 / PI;
                    Projection.SecondParallelLabel = op.name;
                }
            }
        }

        /// <summary>
        /// Builds a user-defined system from a transverse Mercator calculation object. Its origin
        /// values are taken in degrees (orgLat_deg, orgLon_deg) without conversion, and every value
        /// gets a label and is editable. ZoneLabel stays null, so a freshly built system of this
        /// kind writes no Zone element on Save.
        /// </summary>
        public AlvetroReferenceSystem(TransverseMercator tm)
        {
            Ellipsoid = new AlvetroEllipsoid() { InverseFlattening = tm.invFlat, SemiMajor = tm.semiMajor, Name = "User defined" };
            Projection = new AlvetroProjection()
            {
                Name = "Transverse Mercator",
                ProjectionType = AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR,
                Easting = tm.falseE,
                EastingLabel = "False easting",
                EastingEditable = true,
                Northing = tm.falseN,

                NorthingLabel = "False northing",
                NorthingEditable = true,
                Longitude = tm.orgLon_deg,
                LongitudeLabel = "Central meridian",
                LongitudeEditable = true,
                Latitude = tm.orgLat_deg,
                LatitudeLabel = "Origin latitude",
                LatitudeEditable = true,
                Scale = tm.scale,
                ScaleLabel = "Scale factor at CM",
                ScaleEditable = true,
            };
        }

        /// <summary>
        /// Takes the origin and false coordinates shared by both Lambert variants as they are, then
        /// fills the variant-specific part. A one-parallel Lambert gets its origin scale, and a
        /// two-parallel one gets its two standard parallels converted from radians to degrees. In
        /// the two-parallel case Scale keeps the 1.0 set by the projection constructor and has no
        /// label, so Save does not write it.
        /// </summary>
        public AlvetroReferenceSystem(Lambert lmb)
        {
            Ellipsoid = new AlvetroEllipsoid() { InverseFlattening = lmb.InvFlat, SemiMajor = lmb.SemiMajor, Name = "User defined" };
            Projection = new AlvetroProjection()
            {
                Easting = lmb.FalseEasting,
                EastingLabel = "False easting",
                EastingEditable = true,
                Northing = lmb.FalseNorthing,
                NorthingLabel = "False northing",
                NorthingEditable = true,
                Longitude = lmb.CentralMeridian,
                LongitudeLabel = "Central meridian",
                LongitudeEditable = true,
                Latitude = lmb.OriginLatitude,
                LatitudeLabel = "Origin latitude",
                LatitudeEditable = true,
            };

            if (lmb.LambertType == Lambert.LambertTypes.OneParallel)
            {
                Projection.Name = "Lambert Conformal Conic (One parallel)";
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE;
                Projection.Scale = lmb.OrgScale;
                Projection.ScaleLabel = "Scale factor at parallel";
                Projection.ScaleEditable = true;
            }
            else
            {
                Projection.Name = "Lambert Conformal Conic";
                Projection.ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL;
                Projection.FirstParallel = lmb.FirstParallel_rad * 180 / PI;
                Projection.FirstParallelLabel = "First parallel";
                Projection.FirstParallelEditable = true;
                Projection.SecondParallel = lmb.SecondParallel_rad * 180 / PI;
                Projection.SecondParallelLabel = "Second parallel";
                Projection.SecondParallelEditable = true;
            }
        }

        /// <summary>
        /// Copies the projection type from the Hotine object, so the same constructor serves both
        /// variants. The azimuth of the initial line is stored in FirstParallel and the
        /// rectified-to-skew angle in SecondParallel, with no unit conversion. SecondParallel gets
        /// a label but stays non-editable.
        /// </summary>
        public AlvetroReferenceSystem(HotineObliqueMercator hom)
        {
            Ellipsoid = new AlvetroEllipsoid() { InverseFlattening = hom.InvFlat, SemiMajor = hom.SemiMajor, Name = "User defined" };
            Projection = new AlvetroProjection()
            {
                Name = "Hotine Oblique Mercator",
                ProjectionType = hom.projType,
                Longitude = hom.LongitudeCentre,
                LongitudeLabel = "Longitude of projection centre",
                LongitudeEditable = true,
                Latitude = hom.LatitudeCentre,
                LatitudeLabel = "Latitude of projection centre",
                LatitudeEditable = true,
                Scale = hom.OrgScale,
                ScaleLabel = "Scale on initial line",
                ScaleEditable = true,
                FirstParallel = hom.Azimuth,
                FirstParallelLabel = "Azimuth of initial line",
                FirstParallelEditable = true,
                SecondParallel = hom.SkewAngle,
                SecondParallelLabel = "Angle Rectified to Skew Grid",
                Easting = hom.RefEasting,
                EastingEditable = true,
                Northing = hom.RefNorthing,
                NorthingEditable = true,
            };
            // Only the labels change here, not the values. Variant B names the offsets as values
            // at the projection centre, and every other type, variant A included, gets false
            // easting and northing labels.
            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
            {
                Projection.EastingLabel = "Easting at projection centre";
                Projection.NorthingLabel = "Northing at projection centre";
            }
            else
            {
                Projection.EastingLabel = "False easting";
                Projection.NorthingLabel = "False northing";
            }
        }

        /// <summary>
        /// The type is MERCATOR for every variant, so the variant shows only in which values and
        /// labels the switch below sets. Variant A adds an editable origin scale, variant B
        /// replaces Latitude with the standard parallel, and variant C only renames the latitude
        /// and offset labels to false-origin wording. For B and C, Scale has no label, so it is not
        /// saved and reloads as 1.0.
        /// </summary>
        public AlvetroReferenceSystem(Mercator mercator)
        {
            Ellipsoid = new AlvetroEllipsoid()
            {
                InverseFlattening = mercator.InvFlat,
                SemiMajor = mercator.SemiMajor,
                Name = "User defined",
            };

            Projection = new AlvetroProjection()
            {
                Name = "Mercator",
                Easting = mercator.FalseEasting,
                EastingLabel = "False easting",
                EastingEditable = true,

                Northing = mercator.FalseNorthing,
                NorthingLabel = "False northing",
                NorthingEditable = true,
               
                Longitude = mercator.LongitudeOrigin,
                LongitudeLabel = "Longitude of natural origin",
                LongitudeEditable = true,

                Latitude = mercator.LatitudeOrigin,
                LatitudeLabel = "Latitude of natural origin",
                LatitudeEditable = true,
                ProjectionType = AlvetroProjection.ProjectionTypes.MERCATOR
            };

            switch (mercator.MercatorType)
            {
                case CoordinateOperationMethods.Mercator.MercatorTypes.A:
                    Projection.Scale = mercator.OrgScale;
                    Projection.ScaleLabel = "Scale at natural origin";
                    Projection.ScaleEditable = true;
                    break;
                case CoordinateOperationMethods.Mercator.MercatorTypes.B:
                    Projection.LatitudeLabel = "Latitude of standard parallel";
                    Projection.Latitude = mercator.Parallel;
                    break;
                case CoordinateOperationMethods.Mercator.MercatorTypes.C:
                    Projection.LatitudeLabel = "Latitude of false origin";
                    Projection.EastingLabel = "Easting at false origin";
                    Projection.NorthingLabel = "Northing at false origin";
                    break;
            }
        }

        /// <summary>
        /// Builds a system from raw values, where pType is a ProjectionTypes number and pOrgLambda,
        /// pOrgPhi, pFirstParallel and pSecondParallel are radians. Each angle a case uses is
        /// stored in degrees, so a pOrgLambda of 0.15707963 becomes 9.0°. Labels come from
        /// getReferenceSupport.itemDescription for the matching parameter code.
        /// </summary>
        public AlvetroReferenceSystem(string eName, double invFlat, double semiMajor,
                                          byte pType, string pName, double pOrgLambda, double pOrgPhi,
                                          double pOrgEasting, double pOrgNorthing,
                                          double pOrgScale, double pFirstParallel, double pSecondParallel, double pUTMzone)
        {
            switch ((AlvetroProjection.ProjectionTypes)pType)
            {
                case AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR:
                case AlvetroProjection.ProjectionTypes.POLAR_STEREOGRAPHIC:
                case AlvetroProjection.ProjectionTypes.OBLIQUE_STEREOGRAPHIC:
                case AlvetroProjection.ProjectionTypes.UTM_NORTH:
                case AlvetroProjection.ProjectionTypes.UTM_SOUTH:
                case AlvetroProjection.ProjectionTypes.GAUSS_KRUEGER:
                case AlvetroProjection.ProjectionTypes.UPS_NORTH:
                case AlvetroProjection.ProjectionTypes.UPS_SOUTH:
                case AlvetroProjection.ProjectionTypes.RD_STEREOGRAPHIC:
                    // RD_STEREOGRAPHIC (10) is folded into OBLIQUE_STEREOGRAPHIC (4) before the
                    // type test below, so the else branch stores OBLIQUE_STEREOGRAPHIC for it. The
                    // case labels above were matched on the original value, so the change affects
                    // only the stored type.
                    if (pType == 10) pType = 4;
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing),
                        NorthingEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        LongitudeEditable = true,

                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_natural_origin),
                        LatitudeEditable = true,

                        Scale = pOrgScale,
                        ScaleLabel = getReferenceSupport.itemDescription(ParameterCode.scale_factor_at_natural_origin),
                        ScaleEditable = true
                    };
                    // Plain transverse Mercator, both UTM types and Gauss-Krüger all become
                    // TRANSVERSE_MERCATOR here, so a system built this way shows no UTM zone in
                    // ToString. Polar, UPS and oblique stereographic types keep their own number.
                    if (pType == (byte)AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR ||
                        pType == (byte)AlvetroProjection.ProjectionTypes.UTM_NORTH ||
                        pType == (byte)AlvetroProjection.ProjectionTypes.UTM_SOUTH ||
                        pType == (byte)AlvetroProjection.ProjectionTypes.GAUSS_KRUEGER)
                    {
                        Projection.ProjectionType = AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR;
                    }
                    else
                    {
                        Projection.ProjectionType = (AlvetroProjection.ProjectionTypes)pType;
                    }
                    break;
                case AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE:
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE,
                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing),
                        NorthingEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        LongitudeEditable = true,

                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_natural_origin),
                        LatitudeEditable = true,

                        Scale = pOrgScale,
                        ScaleLabel = getReferenceSupport.itemDescription(ParameterCode.scale_factor_at_natural_origin),
                        ScaleEditable = true
                    };
                    // When pOrgPhi is exactly 0.0, the latitude is taken from pFirstParallel
                    // instead. Either way FirstParallel then mirrors Latitude, so pOrgPhi 0 with
                    // pFirstParallel 0.9599310886 gives 55° in both.
                    if (pOrgPhi == 0.0)
                    {
                        Projection.Latitude = pFirstParallel * 180.0 / PI;
                    }
                    Projection.FirstParallel = Projection.Latitude;
                    break;
                // The two-parallel Lambert takes both standard parallels and labels the origin and
                // offsets as false-origin values. Scale is fixed at 1.0 with no label and is not
                // editable, so Save does not write it.
                case AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL:
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL,
                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_false_origin),
                        LatitudeEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.longitude_of_false_origin),
                        LongitudeEditable = true,

                        FirstParallel = pFirstParallel * 180.0 / PI,
                        FirstParallelLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_1st_standard_parallel),
                        FirstParallelEditable = true,

                        SecondParallel = pSecondParallel * 180.0 / PI,
                        SecondParallelLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_2nd_standard_parallel),
                        SecondParallelEditable = true,

                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.easting_at_false_origin),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.northing_at_false_origin),
                        NorthingEditable = true,
                        Scale = 1.0,
                        ScaleEditable = false,
                        ScaleLabel = null,
                    };
                    break;
                // For MERCATOR the latitude goes into FirstParallel with a label, not into
                // Latitude. GetProjectionMethod picks FirstParallel whenever that label is set.
                // Scale keeps its default of 1.0 and has no label.
                case AlvetroProjection.ProjectionTypes.MERCATOR:
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = (AlvetroProjection.ProjectionTypes)pType,
                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing),
                        NorthingEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.longitude_of_natural_origin),
                        LongitudeEditable = true,

                        FirstParallel = pFirstParallel * 180.0 / PI,
                        FirstParallelLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_natural_origin),
                        FirstParallelEditable = true,
                    };
                    break;
                // MERCATOR_A keeps the latitude in Latitude and stores the origin scale, but marks
                // the scale as not editable.
                case AlvetroProjection.ProjectionTypes.MERCATOR_A:
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = (AlvetroProjection.ProjectionTypes)pType,
                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing),
                        NorthingEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.longitude_of_natural_origin),
                        LongitudeEditable = true,

                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_natural_origin),
                        LatitudeEditable = true,

                        Scale = pOrgScale,
                        ScaleLabel = getReferenceSupport.itemDescription(ParameterCode.scale_factor_at_natural_origin),
                        ScaleEditable = false
                    };
                    break;
                // The rectified skew orthomorphic type and both Hotine variants share one layout.
                // FirstParallel holds the azimuth of the initial line and SecondParallel the
                // rectified-to-skew angle, both converted to degrees, and the offsets are labelled
                // as projection-centre values.
                case AlvetroProjection.ProjectionTypes.RECTIFIED_SKEW_ORTHO:
                case AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A:
                case AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B:
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = (AlvetroProjection.ProjectionTypes)pType,
                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_projection_centre),
                        LatitudeEditable = true,

                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.longitude_of_projection_centre),
                        LongitudeEditable = true,

                        Scale = pOrgScale,
                        ScaleLabel = getReferenceSupport.itemDescription(ParameterCode.scale_factor_on_initial_line),
                        ScaleEditable = true,

                        FirstParallel = pFirstParallel * 180.0 / PI,
                        FirstParallelLabel = getReferenceSupport.itemDescription(ParameterCode.azimuth_of_initial_line),
                        FirstParallelEditable = true,

                        SecondParallel = pSecondParallel * 180.0 / PI,
                        SecondParallelLabel = getReferenceSupport.itemDescription(ParameterCode.angle_from_rectified_to_skew_grid),
                        SecondParallelEditable = true,

                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.easting_at_projection_centre),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.northing_at_projection_centre),
                        NorthingEditable = true
                    };

                    // Variant A relabels the offsets as false easting and northing.
                    // RECTIFIED_SKEW_ORTHO and variant B keep the projection-centre labels.
                    if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A)
                    {
                        Projection.EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting);
                        Projection.NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing);
                    }
                    break;
                case AlvetroProjection.ProjectionTypes.AMERICAN_POLYCONIC:
                    // ProjectionType is set to TRANSVERSE_MERCATOR, not AMERICAN_POLYCONIC. As a
                    // result IsTransverseMercator is true and GetProjectionMethod builds a
                    // TransverseMercator for this system.
                    Projection = new AlvetroProjection()
                    {
                        Name = pName,
                        ProjectionType = AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR,
                        Easting = pOrgEasting,
                        EastingLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        EastingEditable = true,

                        Northing = pOrgNorthing,
                        NorthingLabel = getReferenceSupport.itemDescription(ParameterCode.false_northing),
                        NorthingEditable = true,
                        // Scalefactor is not part of American polyconic projection in epsg, but it is part of the Krovak and TM projections. By defining it to have a value of 1.0
                        // it is possible to use a single method for creating the projection
                        Longitude = pOrgLambda * 180.0 / PI,
                        LongitudeLabel = getReferenceSupport.itemDescription(ParameterCode.false_easting),
                        LongitudeEditable = true,

                        Latitude = pOrgPhi * 180.0 / PI,
                        LatitudeLabel = getReferenceSupport.itemDescription(ParameterCode.latitude_of_natural_origin),
                        LatitudeEditable = true,

                        Scale = 1,
                        ScaleLabel = null,
                        ScaleEditable = false,
                    };
                    break;
                // These types, and any value outside the cases, return here before the ellipsoid
                // is built. The object is left with Ellipsoid and Projection both null.
                case AlvetroProjection.ProjectionTypes.EQUATORIAL_STEREOGRAPHIC:
                case AlvetroProjection.ProjectionTypes.NEW_ZEALAND_MAP_GRID:
                    return;
                default:
                    return;
            }
            // The ellipsoid is built only after a case has produced a projection, with eName
            // stored as given. Its EPSG code stays null, so IsWgs84 decides by comparing the two
            // defining numbers.
            Ellipsoid = new AlvetroEllipsoid()
            {
                InverseFlattening = invFlat,
                SemiMajor = semiMajor,
                Name = eName,
            };
        }


        #endregion

        #region Overrides
        /// <summary>
        /// Joins the ellipsoid and projection names, appends a zone for UTM and UPS types, then
        /// adds a marker for each optional part that is set. For example, an ellipsoid "WGS 84"
        /// with a UTM_NORTH projection "UTM zone 32N" at 9° and a datum shift named "Shift A" gives
        /// "WGS 84 - UTM zone 32N (Zone: 32)(DatumShift: Shift A)". The ITRF marker appears even
        /// when Itrf is inactive.
        /// </summary>
        public override string ToString()
        {
            var res = Ellipsoid.Name + " - " + Projection.Name;
            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.UTM_NORTH ||
                Projection.ProjectionType == AlvetroProjection.ProjectionTypes.UTM_SOUTH ||
                Projection.ProjectionType == AlvetroProjection.ProjectionTypes.UPS_NORTH ||
                Projection.ProjectionType == AlvetroProjection.ProjectionTypes.UPS_SOUTH)
            {
                res += $" (Zone: {Projection.Zone})";
            }
            if (Itrf != null)
            {
                res += "(ITRF)";
            }
            if (DatumShift != null)
            {
                res += "(DatumShift: " + DatumShift.ToString() + ")";
            }
            if (HeightCalc != null)
            {
                res += $"(HeightCalc:{HeightCalc.BinPath} + {HeightCalc.AdditionalStaticReduction})";
            }
            return res;
        }

        /// <summary>
        /// The same reference is equal at once. Otherwise the other object must have exactly the
        /// same runtime type, so a subclass instance does not equal a base instance.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((AlvetroReferenceSystem)obj);
        }

        /// <summary>
        /// EPSG records are compared only when both sides have one, so an EPSG-based system can
        /// equal a hand-built one with the same values. Ellipsoids are compared by their WGS84 flag
        /// and by semi-major axis and inverse flattening within 1e-8, without their names. The
        /// projection and the optional parts then go through their own Equals.
        /// </summary>
        protected bool Equals(AlvetroReferenceSystem other)
        {
            if (EpsgSystem != null && other.EpsgSystem != null && EpsgSystem.ID != other.EpsgSystem.ID)
            {
                return false;
            }
            // The XOR rejects a pair in which exactly one ellipsoid counts as WGS84. Two WGS84
            // ellipsoids, or two non-WGS84 ones, go on to the numeric checks.
            if (Ellipsoid.IsWgs84 ^ other.Ellipsoid.IsWgs84)
            {
                return false;
            }
            if (Math.Abs(Ellipsoid.SemiMajor - other.Ellipsoid.SemiMajor) > 1e-8)
            {
                return false;
            }
            if (Math.Abs(Ellipsoid.InverseFlattening - other.Ellipsoid.InverseFlattening) > 1e-8)
            {
                return false;
            }
            if (System34Hack != other.System34Hack)
            {
                return false;
            }
            // With two arguments this resolves to the static object.Equals, which treats two nulls
            // as equal and one null as unequal before calling the part's own Equals. A DatumShift,
            // Itrf or HeightCalc missing on both sides therefore matches.
            return Equals(Projection, other.Projection)
                && Equals(DatumShift, other.DatumShift)
                && Equals(Itrf, other.Itrf)
                && Equals(HeightCalc, other.HeightCalc);
        }

        /// <summary>
        /// Combines the parts with the multiply-by-397-and-XOR pattern, and missing parts
        /// contribute 0. unchecked lets the multiplication wrap on overflow even in a checked
        /// build.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ( EpsgSystem != null ? EpsgSystem.GetHashCode() : 0 );
                hashCode = ( hashCode * 397 ) ^ RefSystemEpsg.GetHashCode();
                hashCode = ( hashCode * 397 ) ^ ( Ellipsoid != null ? Ellipsoid.GetHashCode() : 0 );
                hashCode = ( hashCode * 397 ) ^ ( Projection != null ? Projection.GetHashCode() : 0 );
                hashCode = ( hashCode * 397 ) ^ ( DatumShift != null ? DatumShift.GetHashCode() : 0 );
                hashCode = ( hashCode * 397 ) ^ ( Itrf != null ? Itrf.GetHashCode() : 0 );
                hashCode = ( hashCode * 397 ) ^ ( HeightCalc != null ? HeightCalc.GetHashCode() : 0 );
                return hashCode;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Chooses a calculation object from ProjectionType and passes the stored degree values
        /// together with the ellipsoid's inverse flattening and semi-major axis. Transverse
        /// Mercator covers the whole family and is told the angles are in degrees. Lambert takes
        /// seven arguments for one parallel and nine, adding both parallels, for two. Any other
        /// type, including MERCATOR_A and the stereographic types, ends in null, so the result can
        /// be null.
        /// </summary>
        public CoordinateOperationMethod GetProjectionMethod()
        {
            if (Projection.IsTransverseMercator)
            {
                return new TransverseMercator(orgLat_deg: Projection.Latitude, orgLon_deg: Projection.Longitude, scale: Projection.Scale, falseE: Projection.Easting, falseN: Projection.Northing, invFlat: Ellipsoid.InverseFlattening, semiMajor: Ellipsoid.SemiMajor, degrees: true);
            }
            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL)
            {
                return
                    new Lambert(Ellipsoid.InverseFlattening, Ellipsoid.SemiMajor, Projection.Longitude,
                                Projection.Latitude, Projection.Scale, Projection.Easting, Projection.Northing,
                                Projection.FirstParallel, Projection.SecondParallel);
            }
            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.LAMBERTS_CONICAL_ONE)
            {
                return
                    new Lambert(Ellipsoid.InverseFlattening, Ellipsoid.SemiMajor, Projection.Longitude, Projection.Latitude,
                                Projection.Scale, Projection.Easting, Projection.Northing);
            }

            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.MERCATOR)
            {
                // Uses FirstParallel whenever it carries a label, as in the raw-value
                // constructor's MERCATOR case, and Latitude otherwise, as in the Mercator-object
                // constructor. No scale is passed for this type.
                return new Mercator(Ellipsoid.InverseFlattening, Ellipsoid.SemiMajor, Projection.Longitude, Projection.FirstParallelLabel != null ? Projection.FirstParallel : Projection.Latitude, Projection.Easting, Projection.Northing);
            }

            if (Projection.ProjectionType == AlvetroProjection.ProjectionTypes.RECTIFIED_SKEW_ORTHO || Projection.ProjectionType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_A || Projection.ProjectionType == AlvetroProjection.ProjectionTypes.HotineObliqueMercator_B)
            {
                return new HotineObliqueMercator(Projection.ProjectionType, Projection.Latitude, Projection.Longitude, Projection.Scale, Projection.Easting, Projection.Northing,
                                                 Projection.FirstParallel, Projection.SecondParallel, Ellipsoid.InverseFlattening, Ellipsoid.SemiMajor);
            }            
            return null;
        }
        /// <summary>
        /// Only the seven-parameter method produces a transform. No datum shift at all, or any
        /// other method such as BURSA_WOLF or DS_NADCON, gives null. The transform is built from
        /// the WGS84 ellipsoid and this system's ellipsoid.
        /// </summary>
        public CoordinateOperationMethod GetDatumShiftMethod()
        {
            if(DatumShift == null) return null;
            if (DatumShift.Method == AlvetroDatumShift.Methods.PARAMETERS_7)
            {
                return DatumShift.HelmertTransform(Ellipsoid.InverseFlattening, Ellipsoid.SemiMajor);
            }
            return null;
        }

        /// <summary>
        /// Writes the system as a Geodesy element holding a ReferenceSystem child (optional EPSG
        /// attribute, Ellipsoid, Projection), plus DatumShift, Itrf and HeightCalc children when
        /// present and in use, and Load reads the same layout. Numbers, booleans and dates go
        /// through XAttribute's XML formatting, so the output does not depend on the current
        /// culture. Saving may also fill Itrf.ValidDate, so it can change the object.
        /// </summary>
        public XElement Save()
        {
            var geodesy = new XElement("Geodesy");
            var refSys = new XElement("ReferenceSystem");
            // The EPSG code is written alongside the full ellipsoid and projection. When Load
            // finds that code, it rebuilds from the EPSG record and does not read the elements
            // that follow.
            if (EpsgSystem != null)
            {
                refSys.Add(new XAttribute("EPSG", EpsgSystem.ID));
            }

            var elipse = new XElement("Ellipsoid",
                    new XAttribute("name", Ellipsoid.Name),
                    new XAttribute("invFlat", Ellipsoid.InverseFlattening),
                    new XAttribute("semiMajor", Ellipsoid.SemiMajor));
            if (Ellipsoid.Epsg.HasValue)
            {
                elipse.Add(new XAttribute("epsg", Ellipsoid.Epsg));
            }
            refSys.Add(elipse);

            // The type is written twice, as its enum name in type and as its number in typeId.
            // Load reads only typeId, so the enum numbers have to stay fixed.
            var proj = new XElement("Projection",
                                    new XAttribute("name", Projection.Name),
                                    new XAttribute("type", Projection.ProjectionType),
                                    new XAttribute("typeId", (int)Projection.ProjectionType));
            // Each parameter element is written only when its label is non-null, so the label is
            // what marks a parameter as used. A value without a label is not saved, and on Load it
            // falls back to the AlvetroProjection default. The fixed Scale of 1.0 on a
            // two-parallel Lambert is one such value.
            if (Projection.FirstParallelLabel != null)
            {
                proj.Add(new XElement("FirstParallel",
                                       new XAttribute("value", Projection.FirstParallel),
                                       new XAttribute("label", Projection.FirstParallelLabel),
                                       new XAttribute("editable", Projection.FirstParallelEditable)));
            }
            if (Projection.SecondParallelLabel != null)
            {
                proj.Add(new XElement("SecondParallel",
                                       new XAttribute("value", Projection.SecondParallel),
                                       new XAttribute("label", Projection.SecondParallelLabel),
                                       new XAttribute("editable", Projection.SecondParallelEditable)));
            }
            if (Projection.LongitudeLabel != null)
            {
                proj.Add(new XElement("Longitude",
                                       new XAttribute("value", Projection.Longitude),
                                       new XAttribute("label", Projection.LongitudeLabel),
                                       new XAttribute("editable", Projection.LongitudeEditable)));
            }
            if (Projection.LatitudeLabel != null)
            {
                proj.Add(new XElement("Latitude",
                                       new XAttribute("value", Projection.Latitude),
                                       new XAttribute("label", Projection.LatitudeLabel),
                                       new XAttribute("editable", Projection.LatitudeEditable)));
            }
            if (Projection.EastingLabel != null)
            {
                proj.Add(new XElement("Easting",
                                       new XAttribute("value", Projection.Easting),
                                       new XAttribute("label", Projection.EastingLabel),
                                       new XAttribute("editable", Projection.EastingEditable)));
            }
            if (Projection.NorthingLabel != null)
            {
                proj.Add(new XElement("Northing",
                                       new XAttribute("value", Projection.Northing),
                                       new XAttribute("label", Projection.NorthingLabel),
                                       new XAttribute("editable", Projection.NorthingEditable)));
            }
            if (Projection.ScaleLabel != null)
            {
                proj.Add(new XElement("Scale",
                                       new XAttribute("value", Projection.Scale),
                                       new XAttribute("label", Projection.ScaleLabel),
                                       new XAttribute("editable", Projection.ScaleEditable)));
            }
            if (Projection.ZoneLabel != null)
            {
                proj.Add(new XElement("Zone",
                                       new XAttribute("value", Projection.Zone),
                                       new XAttribute("label", Projection.ZoneLabel),
                                       new XAttribute("editable", Projection.ZoneEditable)));
            }


            refSys.Add(proj);

            geodesy.Add(refSys);

            // A DatumShift element is written only for a shift whose method is not NO_DATUM_SHIFT.
            // Load applies Reversed only to a shift rebuilt from its EPSG code, because the
            // written Helmert values already carry any inversion.
            if (DatumShift != null && DatumShift.Method != AlvetroDatumShift.Methods.NO_DATUM_SHIFT)
            {
                var dsHelmert = new XElement("DatumShift");
                if(DatumShift.Epsg.HasValue)
                {
                    dsHelmert.Add(new XAttribute("EPSG", DatumShift.Epsg.Value));
                }
                if (DatumShift.Inverted)
                {
                    dsHelmert.Add(new XAttribute("Reversed", true));
                }
                if (DatumShift.NadConPath != null)
                {
                    dsHelmert.Add(new XElement("NADCON",
                                                  new XAttribute("path", DatumShift.NadConPath)));
                }
                else
                {
                    // The Helmert block is written even when an EPSG code is present, so Load can
                    // still rebuild the shift when its table lacks the code. The block holds the
                    // name, the method number, the three translations, the three rotations and the
                    // scale, taken from their properties.
                    var helmert = new XElement("Helmert",
                                                  new XAttribute("name", DatumShift.Name),
                                                  new XAttribute("method", (int)DatumShift.Method));
                    helmert.Add(new XElement("Translation",
                                              new XAttribute("X", DatumShift.TranslationX_m),
                                              new XAttribute("Y", DatumShift.TranslationY_m),
                                              new XAttribute("Z", DatumShift.TranslationZ_m)));
                    helmert.Add(new XElement("Rotation",
                                              new XAttribute("X", DatumShift.RotationX_sec),
                                              new XAttribute("Y", DatumShift.RotationY_sec),
                                              new XAttribute("Z", DatumShift.RotationZ_sec)));
                    helmert.Add(new XElement("Scale", new XAttribute("value", DatumShift.Scale_PPM)));

                    dsHelmert.Add(helmert);
                }
                geodesy.Add(dsHelmert);
            }
            if (Itrf != null && Itrf.IsActive)
            {
                var itrf = new XElement("Itrf");

                // An active ITRF block without a date gets the current local time stored on the
                // object itself before writing, so the saved date and the in-memory date agree
                // afterwards.
                if (!Itrf.ValidDate.HasValue)
                {
                    Itrf.ValidDate = DateTime.Now;
                }
                
                // The vector attributes are written through their string form, and Load parses
                // them back with the EVector3D string constructor, so the two formats have to
                // match.
                itrf.Add(new XElement("Reference",
                                      new XAttribute("Translation", Itrf.RefTranslation),
                                      new XAttribute("Rotation", Itrf.RefRotation),
                                      new XAttribute("Scale", Itrf.RefScale),
                                      new XAttribute("ValidDate", Itrf.ValidDate)
                                      ));
                itrf.Add(new XElement("SpeedOfChange",
                                      new XAttribute("Translation", Itrf.SocTranslation),
                                      new XAttribute("Rotation", Itrf.SocRotation),
                                      new XAttribute("Scale", Itrf.SocScale)));
                geodesy.Add(itrf);
            }

            if (HeightCalc != null)
            {
                // Height settings are written only when a geoid file is set or the static
                // reduction is non-zero. Otherwise no element is written, and Load leaves
                // HeightCalc null.
                if (HeightCalc.BinPath != null || HeightCalc.AdditionalStaticReduction != 0.0)
                {
                    var heightCalc = new XElement("HeightCalc");
                    heightCalc.Add(new XAttribute("AdditionalStaticReduction", HeightCalc.AdditionalStaticReduction));
                    // isActiveStaticReduction is written only next to a non-zero reduction, and
                    // Load reads an absent attribute as false.
                    if (HeightCalc.AdditionalStaticReduction != 0.0)
                    {
                        heightCalc.Add(new XAttribute("isActiveStaticReduction", HeightCalc.IsActiveStaticReduction));
                    }

                    if (HeightCalc.BinPath != null)
                    {
                        heightCalc.Add(new XAttribute("binPath", HeightCalc.BinPath));
                        heightCalc.Add(new XAttribute("isActiveGeoidFile", HeightCalc.IsActiveGeoidFile));
                        // The geoid file details come from Header, which the BinPath setter fills.
                        // A null SourceFile is written as an empty attribute.
                        heightCalc.Add(new XAttribute("source", HeightCalc.Header.SourceFile ?? ""));
                        heightCalc.Add(new XAttribute("Type", HeightCalc.Header.Type));
                    }

                    geodesy.Add(heightCalc);
                }
            }
            return geodesy;
        }

        /// <summary>
        /// Rebuilds a system from a Geodesy element in the layout Save writes. The reference system
        /// comes first: from its EPSG code when the lookup table knows it, otherwise from the
        /// Ellipsoid and Projection elements, and a missing one of those throws ArgumentException.
        /// The optional DatumShift, Itrf and HeightCalc children are then attached to that result.
        /// An element with none of these children returns null.
        /// </summary>
        public static AlvetroReferenceSystem Load(XElement xml)
        {
            AlvetroReferenceSystem result = null;
            var refSys = xml.Element("ReferenceSystem");
            if (refSys != null)
            {
                var refEpsg = (int?) refSys.Attribute("EPSG");
                ReferenceSystem epsgSystem;
                // The (int?) cast gives null when the attribute is absent. A code the dictionary
                // lacks falls through to reading the stored parameters rather than failing.
                if (refEpsg != null && ReferenceSystem.referenceSystems.TryGetValue(refEpsg.Value, out epsgSystem))
                {
                    result = new AlvetroReferenceSystem(epsgSystem);
                }
                else
                {
                    AlvetroEllipsoid elipse = null;
                    AlvetroProjection proj = null;

                    var elipseSrc = refSys.Element("Ellipsoid");
                    if (elipseSrc != null)
                    {
                        elipse = new AlvetroEllipsoid();

                        elipse.Name = (string) elipseSrc.Attribute("name");
                        elipse.Epsg = (int?) elipseSrc.Attribute("epsg");
                        elipse.InverseFlattening = (double) elipseSrc.Attribute("invFlat");
                        elipse.SemiMajor = (double) elipseSrc.Attribute("semiMajor");
                    }
                    else
                    {
                        // The second argument fills the exception's ParamName, so "Ellipsoid not
                        // found" is found there, not in Message.
                        throw new ArgumentException("Could not load geodesy", "Ellipsoid not found");
                    }

                    var projSrc = refSys.Element("Projection");
                    if (projSrc != null)
                    {
                        proj = new AlvetroProjection();
                        proj.Name = (string) projSrc.Attribute("name");
                        // typeId normally holds the enum number. If it begins with a letter, that
                        // is, it holds a name, the type falls back to TRANSVERSE_MERCATOR instead
                        // of being parsed.
                        if (char.IsLetter(projSrc.Attribute("typeId").Value, 0))
                            proj.ProjectionType = AlvetroProjection.ProjectionTypes.TRANSVERSE_MERCATOR;
                        else
                            proj.ProjectionType =
                                (AlvetroProjection.ProjectionTypes) ((int?) projSrc.Attribute("typeId") ?? 0);

                        double value;
                        string label;
                        bool editable;
                        // Each parameter element is optional. A missing one leaves the projection
                        // default (Scale 1.0, other values 0, no label, not editable), and with no
                        // label it also stays out of the next Save.
                        if (LoadProjAttr(projSrc.Element("FirstParallel"), out value, out label, out editable)
                        )
                        {
                            proj.FirstParallel = value;
                            proj.FirstParallelEditable = editable;
                            proj.FirstParallelLabel = label;
                        }
                        if (LoadProjAttr(projSrc.Element("SecondParallel"), out value, out label, out editable)
                        )
                        {
                            proj.SecondParallel = value;
                            proj.SecondParallelEditable = editable;
                            proj.SecondParallelLabel = label;
                        }

                        if (LoadProjAttr(projSrc.Element("Longitude"), out value, out label, out editable))
                        {
                            proj.Longitude = value;
                            proj.LongitudeEditable = editable;
                            proj.LongitudeLabel = label;
                        }
                        if (LoadProjAttr(projSrc.Element("Latitude"), out value, out label, out editable))
                        {
                            proj.Latitude = value;
                            proj.LatitudeEditable = editable;
                            proj.LatitudeLabel = label;
                        }
                        if (LoadProjAttr(projSrc.Element("Easting"), out value, out label, out editable))
                        {
                            proj.Easting = value;
                            proj.EastingEditable = editable;
                            proj.EastingLabel = label;
                        }
                        if (LoadProjAttr(projSrc.Element("Northing"), out value, out label, out editable))
                        {
                            proj.Northing = value;
                            proj.NorthingEditable = editable;
                            proj.NorthingLabel = label;
                        }
                        if (LoadProjAttr(projSrc.Element("Scale"), out value, out label, out editable))
                        {
                            proj.Scale = value;
                            proj.ScaleEditable = editable;
                            proj.ScaleLabel = label;
                        }
                        // Zone goes through its setter, which ignores values outside 1 to 60 and
                        // otherwise recomputes Longitude from the zone. Coming after Longitude, a
                        // saved zone of 32 overwrites the longitude read above with 9°.
                        if (LoadProjAttr(projSrc.Element("Zone"), out value, out label, out editable))
                        {
                            proj.Zone = value;
                            proj.ZoneEditable = editable;
                            proj.ZoneLabel = label;
                        }
                    }
                    else
                    {
                        throw new ArgumentException("Could not load geodesy", "Projection not found");
                    }

                    // The system built here has no EPSG record, so the next Save writes no EPSG
                    // attribute on ReferenceSystem.
                    result = new AlvetroReferenceSystem(elipse, proj);
                    
                }
            }

            var datumShift = xml.Element("DatumShift");
            if (datumShift != null)
            {
                var shiftEpsg = (int?)datumShift.Attribute("EPSG");
                CoordinateOperation dsEpsgSystem;
                bool dsEpsgFound = false;
                // A shift rebuilt from its EPSG code takes its seven parameters from the record
                // and keeps the default PARAMETERS_7 method. It is inverted again when Reversed is
                // true, and the stored Helmert values are not read.
                if (shiftEpsg != null && CoordinateOperation.coordinateOperations.TryGetValue(shiftEpsg.Value, out dsEpsgSystem))
                {
                    var eds = new AlvetroDatumShift(dsEpsgSystem);
                    if (((bool?)datumShift.Attribute("Reversed")).GetValueOrDefault(false))
                    {
                        eds.Invert();
                    }
                    result.DatumShift = eds;
                    dsEpsgFound = true;
                }

                // Without a known EPSG code, the shift is read from the NADCON path or from the
                // Helmert block, with Epsg left null and Reversed not applied. Any failure, such
                // as a missing Helmert or Rotation element, is wrapped in an ArgumentException
                // with the original as inner exception.
                if (dsEpsgFound == false)
                {
                    try
                {
                    AlvetroDatumShift shift = new AlvetroDatumShift();
                    shift.Epsg = null;
                    var fromNadcon = datumShift.Element("NADCON");
                    if (fromNadcon != null)
                    {
                        shift.Method = AlvetroDatumShift.Methods.DS_NADCON;
                        shift.NadConPath = (string) fromNadcon.Attribute("path");
                        shift.Name = "NADCON";
                    }
                    else
                    {
                        var helmertSrc = datumShift.Element("Helmert");

                        shift.Name = (string) helmertSrc.Attribute("name");
                        // A missing method attribute gives 0, NO_DATUM_SHIFT. Assigning Name above
                        // also recomputes Editable, so a shift saved under the user-defined name
                        // comes back editable.
                        shift.Method = (AlvetroDatumShift.Methods) ((int?) helmertSrc.Attribute("method") ?? 0);

                        var trSrc = helmertSrc.Element("Translation");
                        shift.TranslationX_m = (double) trSrc.Attribute("X");
                        shift.TranslationY_m = (double) trSrc.Attribute("Y");
                        shift.TranslationZ_m = (double) trSrc.Attribute("Z");

                        var rotSrc = helmertSrc.Element("Rotation");
                        shift.RotationX_sec = (double) rotSrc.Attribute("X");
                        shift.RotationY_sec = (double) rotSrc.Attribute("Y");
                        shift.RotationZ_sec = (double) rotSrc.Attribute("Z");

                        var scaleSrc = helmertSrc.Element("Scale");
                        shift.Scale_PPM = (double) scaleSrc.Attribute("value");
                    }

                    result.DatumShift = shift;
                }
                catch(Exception e)
                {
                    throw new ArgumentException("Could not load geodesy", "DatumShift error", e);
                }

                }
            }


            var itrfSrc = xml.Element("Itrf");
            if (itrfSrc != null)
            {
                // Every element and attribute of the ITRF block is required here, and a missing
                // one makes a cast or a member access throw without being wrapped. IsActive is set
                // to true because Save writes the block only for active settings.
                AlvetroItrf itrf = new AlvetroItrf();
                var refSrc = itrfSrc.Element("Reference");
                itrf.RefTranslation = new EVector3D((string)refSrc.Attribute("Translation"));
                itrf.RefRotation = new EVector3D((string)refSrc.Attribute("Rotation"));
                itrf.RefScale = (double)refSrc.Attribute("Scale");
                itrf.ValidDate = (DateTime)refSrc.Attribute("ValidDate");

                var socSrc = itrfSrc.Element("SpeedOfChange");
                itrf.SocTranslation = new EVector3D((string)socSrc.Attribute("Translation"));
                itrf.SocRotation = new EVector3D((string)socSrc.Attribute("Rotation"));
                itrf.SocScale = (double) socSrc.Attribute("Scale");
                itrf.IsActive = true;

                result.Itrf = itrf;
            }

            var heightCalcSrc = xml.Element("HeightCalc");
            if (heightCalcSrc != null)
            {
                AlvetroHeightCalc heightCalc = new AlvetroHeightCalc();

                // The newer attribute is read first. When it is missing or 0, the older
                // AdditionalReduction name is tried, and 0 remains when neither is present.
                heightCalc.AdditionalStaticReduction = (double?)heightCalcSrc.Attribute("AdditionalStaticReduction") ?? 0.0;

                // This is for backwards compatibility
                if (heightCalc.AdditionalStaticReduction == 0.0)
                {
                    heightCalc.AdditionalStaticReduction = (double?)heightCalcSrc.Attribute("AdditionalReduction") ?? 0.0;
                }

                // Assigning BinPath runs its setter, which calls ReadGeoidHeader with the path and
                // stores the result in Header. A null path equals the initial value, so the setter
                // returns early and Header stays unset.
                heightCalc.BinPath = (string)heightCalcSrc.Attribute("binPath");
                heightCalc.IsActiveStaticReduction=(bool?)heightCalcSrc.Attribute("isActiveStaticReduction")?? false;
                // isActiveGeoidFile takes precedence, and the older isActive attribute below is
                // consulted only when it is missing or false.
                heightCalc.IsActiveGeoidFile = (bool?)heightCalcSrc.Attribute("isActiveGeoidFile") ?? false;
                if (heightCalc.IsActiveGeoidFile == false)
                {
                    // Backwards compatibility with old save files
                    heightCalc.IsActiveGeoidFile = (bool?)heightCalcSrc.Attribute("isActive") ?? false;
                }

                result.HeightCalc = heightCalc;
            }
            return result;
        }

        /// <summary>
        /// Reads one saved parameter element. A null element returns false with NaN, a null label
        /// and not editable, and the caller then leaves that projection value untouched. For a
        /// present element the value attribute is required: the explicit double cast throws when it
        /// is missing. A missing label gives null, and a missing editable flag gives false.
        /// </summary>
        private static bool LoadProjAttr(XElement xml, out double value, out string label, out bool editable)
        {
            if (xml == null)
            {
                value = double.NaN;
                label = null;
                editable = false;
                return false;
            }
            value = (double)xml.Attribute("value");
            label = (string) xml.Attribute("label");
            editable = (bool?) xml.Attribute("editable") ?? false;
            return true;
        }

        #endregion
        #region ClassAlvetro_Ellipsoid

        /// <summary>
        /// Holds the ellipsoid's defining pair, semi-major axis and inverse flattening, and derives
        /// SemiMinor from them.
        /// </summary>
        public class AlvetroEllipsoid
        {
            public string Name { get; set; }

            public int? Epsg { get; set; }

            public double InverseFlattening { get; set; }

            public double SemiMajor { get; set; }

            /// <summary>
            /// Computes b = a − a / (1/f). For a = 6378137 and 1/f = 298.257223563, a /
            /// 298.257223563 ≈ 21384.6858, so b ≈ 6356752.3142. An inverse flattening of 0 divides
            /// by zero and gives negative infinity rather than an exception.
            /// </summary>
            public double SemiMinor
            {
                get
                {
                    return SemiMajor - (SemiMajor / InverseFlattening);
                }
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// An ellipsoid with an EPSG code counts as WGS84 only when the code is 7030. Without a
            /// code, both defining values must equal 6378137.0 and 298.257223563 exactly, with no
            /// tolerance.
            /// </summary>
            public bool IsWgs84
            {
                get
                {
                    if (Epsg.HasValue)
                    {
                        return Epsg.Value == 7030;
                    }
                    else
                    {
                        return (SemiMajor == 6378137.0) && (InverseFlattening == 298.257223563);
                    }
                }
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((AlvetroEllipsoid)obj);
            }

            /// <summary>
            /// Names are compared case-insensitively through ToLower, so "WGS 84" and "wgs 84"
            /// match. The numbers must also agree within NumericallyEquals' tolerances.
            /// </summary>
            protected bool Equals(AlvetroEllipsoid other)
            {
                return String.Equals(Name.ToLower(), other.Name.ToLower()) && NumericallyEquals(other);
            }

            /// <summary>
            /// Ignores the name. Inverse flattening must agree within 1e-9 and the semi-major axis
            /// within 1e-3, a millimetre when the axis is in metres.
            /// </summary>
            public bool NumericallyEquals(AlvetroEllipsoid other)
            {
                return CompareFloatingPointValue(InverseFlattening, other.InverseFlattening, 9) &&
                       CompareFloatingPointValue(SemiMajor, other.SemiMajor, 3);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = ( Name != null ? Name.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ InverseFlattening.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ SemiMajor.GetHashCode();
                    return hashCode;
                }
            }

            /// <summary>
            /// Both operators go through the static object.Equals, which handles nulls and
            /// identical references before calling the override. Comparing an ellipsoid with null
            /// therefore neither recurses nor throws.
            /// </summary>
            public static bool operator ==(AlvetroEllipsoid left, AlvetroEllipsoid right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(AlvetroEllipsoid left, AlvetroEllipsoid right)
            {
                return !Equals(left, right);
            }
        }
        #endregion

        #region ClassAlvetro_Projection
        /// <summary>
        /// Keeps each projection parameter as a value, a display label and an editable flag. The
        /// slot names are shared across projection types, so FirstParallel and SecondParallel also
        /// hold azimuth and skew angles for oblique projections. A null label marks a slot as
        /// unused for the current type.
        /// </summary>
        public class AlvetroProjection : INotifyPropertyChanged
        {
            /// <summary>
            /// The numbers are written to saved files as typeId and cast from a byte in the
            /// raw-value constructor, so existing values have to keep their numbers.
            /// </summary>
            public enum ProjectionTypes
            {
                TRANSVERSE_MERCATOR = 0,
                MERCATOR = 1,
                POLAR_STEREOGRAPHIC = 2,
                EQUATORIAL_STEREOGRAPHIC = 3,
                OBLIQUE_STEREOGRAPHIC = 4,      // RD stereographic 434202 and all other
                UTM_NORTH = 5,
                UTM_SOUTH = 6,
                GAUSS_KRUEGER = 7,
                UPS_NORTH = 8,
                UPS_SOUTH = 9,
                RD_STEREOGRAPHIC = 10,  // OBLIQUE_STEREOGRAPHIC = 4 er brugt til EPSG Method = 9809 
                LAMBERTS_CONICAL = 11,
                LAMBERTS_CONICAL_ONE = 12,
                RECTIFIED_SKEW_ORTHO = 13,      // KROVAK,
                NEW_ZEALAND_MAP_GRID = 14,
                AMERICAN_POLYCONIC = 15,
                HotineObliqueMercator_A = 16,
                HotineObliqueMercator_B = 17,
                MERCATOR_A = 18,
                // Projections that the MOVE3 network configuration names (Move3Helper); no
                // conversion here computes them.
                AZIMUTHAL_EQUIDISTANT = 19,
                LOCAL = 20,
                ALBERS = 21,
                EQUAL_AREA = 22,
                EQUIDISTANT_CONIC = 23,
                EQUIRECTANGULAR = 24,
                // Geographic WGS84 (as given by a map server or locally) and spherical Web
                // Mercator, which the shore line grid generator tells apart (ShoreLines).
                WGS84_SERVER = 25,
                WGS84 = 26,
                WEBMERCATOR_SPHERICAL = 27,
                // A projection described only by its parameters (UKOOA P5 headers, EUkooaP5Pipe)
                // until its type is recognised.
                Custom = 28,
            }

            /// <summary>
            /// Scale starts at 1.0 because a scale without a label is never saved. A reloaded
            /// two-parallel Lambert, which passes Scale to its calculation object, therefore gets
            /// 1.0 instead of 0.
            /// </summary>
            public AlvetroProjection()
            {
                Scale = 1.0;
            }

            public string Name { get; set; }

            public int? Epsg { get; set; }

            public double Scale { get; set; }

            public double FirstParallel { get; set; }

            public double SecondParallel { get; set; }

            private double _longitude;

            /// <summary>
            /// Longitude raises a change event for itself only. The Zone value derived from it gets
            /// no event from this setter.
            /// </summary>
            public double Longitude 
            { 
                get { return _longitude; } 
                set { _longitude = value; OnPropertyChanged("Longitude"); }
            }

            public double Latitude { get; set; }

            public double Easting { get; set; }

            public double Northing { get; set; }

            /// <summary>
            /// Zone is derived from Longitude as Round((longitude + 183) / 6), after the longitude
            /// passes through Geometry.Adjust2Pi. For 9° this gives (9 + 183) / 6 = 32. Math.Round
            /// sends an exact half to the even neighbour. The setter works the other way: zone 32
            /// gives 6 × 32 − 183 = 9°.
            /// </summary>
            public double Zone {
                get
                {
                    return Round((Geometry.Adjust2Pi(Longitude * System.Math.PI / 180) * 180 / PI + 183) / 6);
                }
                set
                {
                    // Zones outside 1 to 60 are ignored without an error or an event, and
                    // Longitude stays as it was.
                    if (value < 1.0 || value > 60.0)
                    {
                        return;
                    }

                    // Setting the zone overwrites Longitude, which raises the Longitude event
                    // before the Zone event below.
                    Longitude = Geometry.Adjust2Pi(Round((6.0*value) - 183.0) * Math.PI / 180)*180/PI;
                    OnPropertyChanged("Zone");
                }
            }

            public string ScaleLabel { get; set; }

            public string FirstParallelLabel { get; set; }

            public string SecondParallelLabel { get; set; }

            public string LongitudeLabel { get; set; }

            public string LatitudeLabel { get; set; }

            public string EastingLabel { get; set; }

            public string NorthingLabel { get; set; }

            public string ZoneLabel { get; set; }

            public bool ScaleEditable { get; set; }

            public bool FirstParallelEditable { get; set; }

            public bool SecondParallelEditable { get; set; }

            public bool LongitudeEditable { get; set; }

            public bool LatitudeEditable { get; set; }

            public bool EastingEditable { get; set; }

            public bool NorthingEditable { get; set; }

            public bool ZoneEditable { get; set; }

            public int EPSGProjectionType { get; set; }

            public ProjectionTypes ProjectionType { get; set; }

            /// <summary>
            /// Groups the types one transverse Mercator calculation serves: plain transverse
            /// Mercator, both UTM types and Gauss-Krüger. GetProjectionMethod and Equals both rely
            /// on this grouping.
            /// </summary>
            public bool IsTransverseMercator
            {
                get
                {
                    return ProjectionType == ProjectionTypes.TRANSVERSE_MERCATOR ||
                           ProjectionType == ProjectionTypes.UTM_NORTH ||
                           ProjectionType == ProjectionTypes.UTM_SOUTH ||
                           ProjectionType == ProjectionTypes.GAUSS_KRUEGER;
                }
            }

            /// <summary>
            /// True for the transverse Mercator family and for the listed Lambert, Mercator,
            /// oblique Mercator, stereographic and polyconic types. Types not listed, such as
            /// LOCAL, ALBERS or WGS84, give false.
            /// </summary>
            public bool IsSupportedInNaviModel
            {
                get
                {
                    return
                        IsTransverseMercator ||

                        ProjectionType == ProjectionTypes.LAMBERTS_CONICAL ||
                        ProjectionType == ProjectionTypes.LAMBERTS_CONICAL_ONE ||
                        ProjectionType == ProjectionTypes.MERCATOR ||
                        ProjectionType == ProjectionTypes.MERCATOR_A ||
                        ProjectionType == ProjectionTypes.RECTIFIED_SKEW_ORTHO ||
                        ProjectionType == ProjectionTypes.HotineObliqueMercator_A ||
                        ProjectionType == ProjectionTypes.HotineObliqueMercator_B ||
                        ProjectionType == ProjectionTypes.POLAR_STEREOGRAPHIC ||
                        ProjectionType == ProjectionTypes.UPS_NORTH ||
                        ProjectionType == ProjectionTypes.UPS_SOUTH ||
                        ProjectionType == ProjectionTypes.EQUATORIAL_STEREOGRAPHIC ||
                        ProjectionType == ProjectionTypes.OBLIQUE_STEREOGRAPHIC ||
                        ProjectionType == ProjectionTypes.RD_STEREOGRAPHIC ||
                        ProjectionType == ProjectionTypes.OBLIQUE_STEREOGRAPHIC ||
                        ProjectionType == ProjectionTypes.AMERICAN_POLYCONIC;
                }
            }
            public override string ToString()
            {
                return Name;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }


            /// <summary>
            /// Uses as rather than an exact type check, so null or any object that is not a
            /// projection is unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var other = obj as AlvetroProjection;
                if (other == null)
                {
                    return false;
                }

                return Equals(other);
            }

            protected bool Equals(AlvetroProjection other)
            {

                // A type mismatch rejects unless both sides belong to the transverse Mercator
                // family (TRANSVERSE_MERCATOR, UTM_NORTH, UTM_SOUTH, GAUSS_KRUEGER); such pairs
                // continue to the value comparison.
                if (ProjectionType != other.ProjectionType)
                {
                    if (!(IsTransverseMercator && other.IsTransverseMercator))
                    {
                        return false;
                    }
                }

                // When both projections carry the same EPSG code, they are equal without any name
                // or value being compared. Differing or missing codes fall through to the value
                // comparison.
                if (Epsg.HasValue && other.Epsg.HasValue && (Epsg == other.Epsg))
                {
                    return true;
                }

                // Names must match case-insensitively. Longitude, scale, both parallels, latitude
                // and northing must agree within 1e-9, and easting within 1e-3.
                return CompareFloatingPointValue(_longitude, other._longitude, 9)
                   && String.Equals(Name.ToLower(), other.Name.ToLower())
                   && CompareFloatingPointValue(Scale, other.Scale, 9)
                   && CompareFloatingPointValue(FirstParallel, other.FirstParallel, 9)
                   && CompareFloatingPointValue(SecondParallel, other.SecondParallel, 9)
                   && CompareFloatingPointValue(Latitude, other.Latitude, 9)
                   && CompareFloatingPointValue(Easting, other.Easting, 3)
                   && CompareFloatingPointValue(Northing, other.Northing, 9)
                   ;
            }

            /// <summary>
            /// Compares only numbers, never the name or EPSG code. The type test works on the
            /// lower-cased enum names, so TRANSVERSE_MERCATOR, UTM_NORTH, UTM_SOUTH and
            /// GAUSS_KRUEGER count as alike, and any other type mismatch is unequal.
            /// </summary>
            public bool NumericallyEquals(AlvetroProjection other)
            {
                if (ProjectionType != other.ProjectionType)
                {
                    var typesLike = false;
                    if (ProjectionType.ToString().ToLower().Contains("transverse_mercator"))
                    {
                        if (other.ProjectionType.ToString().ToLower().Contains("utm") || other.ProjectionType.ToString().ToLower().Contains("gauss_krueger"))
                        {
                            typesLike = true;
                        }
                    }
                    else if (ProjectionType.ToString().ToLower().Contains("utm"))
                    {
                        if (other.ProjectionType.ToString().ToLower().Contains("transverse_mercator") || other.ProjectionType.ToString().ToLower().Contains("gauss_krueger"))
                        {
                            typesLike = true;
                        }
                    }
                    else if (ProjectionType.ToString().ToLower().Contains("gauss_krueger"))
                    {
                        if (other.ProjectionType.ToString().ToLower().Contains("transverse_mercator") || other.ProjectionType.ToString().ToLower().Contains("utm"))
                        {
                            typesLike = true;
                        }
                    }

                    if(typesLike == false)
                    {
                        return false;
                    }
                }

                // The switch follows this side's type. Point-origin types compare longitude,
                // scale, latitude and offsets, and the two-parallel Lambert compares both
                // parallels instead of scale. Every other type, such as MERCATOR_A or the Hotine
                // variants, returns false even against an identical projection.
                switch (ProjectionType)
                {
                    case ProjectionTypes.TRANSVERSE_MERCATOR:
                    case ProjectionTypes.MERCATOR:
                    case ProjectionTypes.OBLIQUE_STEREOGRAPHIC:
                    case ProjectionTypes.UTM_NORTH:
                    case ProjectionTypes.UTM_SOUTH:
                    case ProjectionTypes.GAUSS_KRUEGER:
                    case ProjectionTypes.LAMBERTS_CONICAL_ONE:
                        return
                            CompareFloatingPointValue(_longitude, other._longitude, 9)
                            && CompareFloatingPointValue(Scale, other.Scale, 9)
                            && CompareFloatingPointValue(Latitude, other.Latitude, 9)
                            && CompareFloatingPointValue(Easting, other.Easting, 3)
                            && CompareFloatingPointValue(Northing, other.Northing, 9);
                    case ProjectionTypes.LAMBERTS_CONICAL:
                        return
                            CompareFloatingPointValue(_longitude, other._longitude, 9)
                            && CompareFloatingPointValue(FirstParallel, other.FirstParallel, 9)
                            && CompareFloatingPointValue(SecondParallel, other.SecondParallel, 9)
                            && CompareFloatingPointValue(Latitude, other.Latitude, 9)
                            && CompareFloatingPointValue(Easting, other.Easting, 3)
                            && CompareFloatingPointValue(Northing, other.Northing, 9);
                    default:
                        return false;
                }


            }

            /// <summary>
            /// Hashes the fields Equals compares, plus the type number. unchecked lets the
            /// multiplication wrap on overflow.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = _longitude.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ ( Name?.GetHashCode() ?? 0 );
                    hashCode = ( hashCode * 397 ) ^ Scale.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ FirstParallel.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ SecondParallel.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ Latitude.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ Easting.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ Northing.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ (int) ProjectionType;                    
                    return hashCode;
                }
            }

            public static bool operator ==(AlvetroProjection left, AlvetroProjection right)
            {
                return Equals(left, right);
            }

            public static bool operator !=(AlvetroProjection left, AlvetroProjection right)
            {
                return !Equals(left, right);
            }
        }

        #endregion

        #region ClassAlvetro_DatumShift
        /// <summary>
        /// Holds a seven-parameter shift (three translations, three rotations and a scale) or a
        /// NADCON grid path, together with its method, name, EPSG code and inversion state.
        /// </summary>
        public class AlvetroDatumShift : INotifyPropertyChanged
        {
            public enum Methods
            {
                [Description("No Datum Shift")]
                NO_DATUM_SHIFT = 0,

                [Description("Helmert 7 Parameter (Bursa-Wolf)")]
                PARAMETERS_7 = 1,

                [Description("North Sea")]
                NORTH_SEA = 2,

                [Description("Modified Bursa-Wolf")]
                BURSA_WOLF = 3,
                [Description("Nadcon")]
                DS_NADCON = 4,
            }

            /// <summary>
            /// Only the seven-parameter and modified Bursa-Wolf methods are in this table.
            /// MethodFromDic returns the default pair for any other method.
            /// </summary>
            private static readonly Dictionary<Methods, string> _methodsDic = new Dictionary<Methods, string>()
                                                                             {
                                                                                 { Methods.PARAMETERS_7, getReferenceSupport.itemDescription(Methods.PARAMETERS_7)},
                                                                                 { Methods.BURSA_WOLF, getReferenceSupport.itemDescription(Methods.BURSA_WOLF)}
                                                                             };

            public AlvetroDatumShift()
            {
            }
            /// <summary>
            /// Reads the shift from an EPSG coordinate operation by parameter code. The three
            /// translation codes are stored as given, the rotation codes pass through
            /// Geometry.rad2sec, and the scale code is multiplied by 1,000,000, so a valueSI of
            /// 1.5e-6 becomes 1.5. Unknown codes are ignored and leave their slot at 0. Method
            /// keeps its default, PARAMETERS_7.
            /// </summary>
            public AlvetroDatumShift(CoordinateOperation tm)
            {
                Epsg = tm.ID;
                foreach (CoordinateOperationMethod.opParam op in tm.opParams)
                {
                    switch (op.code)
                    {
                        case 8605:
                            TranslationX_m = op.valueSI;
                            break;
                        case 8606:
                            TranslationY_m = op.valueSI;
                            break;
                        case 8607:
                            TranslationZ_m = op.valueSI;
                            break;
                        case 8608:
                            RotationX_sec = Geometry.rad2sec(op.valueSI);
                            break;
                        case 8609:
                            RotationY_sec = Geometry.rad2sec(op.valueSI);
                            break;
                        case 8610:
                            RotationZ_sec = Geometry.rad2sec(op.valueSI);
                            break;
                        case 8611:
                            Scale_PPM = op.valueSI * 1000000;
                            break;
                        default:
                            break;
                    }
                }
                // The name has the form "EPSG: <id> (<operation name>)". That form never matches
                // the user-defined name, so the Name setter leaves Editable false.
                Name = "EPSG: " + tm.ID + " (" + tm.name + ")";
            }

            /// <summary>
            /// Uses only the first operation of the chain and inverts it when that step is marked
            /// reverse. An empty chain makes First throw InvalidOperationException.
            /// </summary>
            public AlvetroDatumShift(CoordinateOperationChain value) : this(value.TransMethods.First().operation)
            {
                if (value.TransMethods.First().reverse)
                {
                    Invert();
                }
            }
            /// <summary>
            /// Defaults to PARAMETERS_7, so a shift from an EPSG operation or from the
            /// parameterless constructor counts as seven-parameter until Method is set otherwise.
            /// </summary>
            public Methods Method { get; set; } = Methods.PARAMETERS_7;

            public static Dictionary<Methods, string> MethodsDic => _methodsDic;

            /// <summary>
            /// Maps Method to an entry of MethodsDic. For a method missing from the table, such as
            /// DS_NADCON, the getter returns default(KeyValuePair), whose key is NO_DATUM_SHIFT and
            /// whose value is null. The setter stores only the key.
            /// </summary>
            public KeyValuePair<Methods, string> MethodFromDic
            {
                get
                {
                    return MethodsDic.FirstOrDefault(x => x.Key == Method);
                }
                set
                {
                    Method = value.Key;
                }
            }

            private string _name;

            public string Name
            {
                get => _name;
                // Trims the name, turns null into an empty string and recomputes Editable, so
                // Editable follows the latest name. " User Defined Datum Shift " becomes editable,
                // while "NADCON" does not. A value written to Editable directly lasts only until
                // the next Name assignment.
                set
                {
                    _name = value?.Trim() ?? string.Empty;
                    Editable = UserDefined;
                }
            }

            /// <summary>
            /// Compares the trimmed name with "user defined datum shift" without regard to case.
            /// </summary>
            public bool UserDefined
            {
                get
                {
                    return _name?.ToLower() == "user defined datum shift";
                }
            }

            public int? Epsg { get; set; }

            public bool Editable { get; set; }

            public double TranslationX_m { get; set; }

            public double TranslationY_m { get; set; }

            public double TranslationZ_m { get; set; }

            public double RotationX_sec { get; set; }

            public double RotationY_sec { get; set; }

            public double RotationZ_sec { get; set; }

            public double Scale_PPM { get; set; }

            private bool _inverted;

            public bool Inverted => _inverted;

            /// <summary>
            /// Builds the Helmert transform from the ellipsoid of ReferenceSystem.WGS84, the given
            /// ellipsoid values and the seven stored parameters in their stored units. It does not
            /// look at Method or NadConPath.
            /// </summary>
            public HelmertTransform HelmertTransform(double invFlat, double semiMajor)
            {
                var wgs84 = ReferenceSystem.WGS84.datum.ellipsoid;
                return new HelmertTransform(wgs84.invFlat, wgs84.semiMajor, invFlat, semiMajor, TranslationX_m, TranslationY_m, TranslationZ_m, RotationX_sec, RotationY_sec, RotationZ_sec, Scale_PPM);
            }

            private string _nadConPath;
            public string NadConPath
            {
                get => _nadConPath;
                set
                {
                    _nadConPath = value;
                    OnPropertyChanged("NadConPath");
                }
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Negates all seven parameters and flips the inverted flag, so two calls restore the
            /// original values and state. NadConPath, Name and Method are not touched.
            /// </summary>
            public void Invert()
            {
                TranslationX_m *= -1.0;
                TranslationY_m *= -1.0;
                TranslationZ_m *= -1.0;

                RotationX_sec *= -1.0;
                RotationY_sec *= -1.0;
                RotationZ_sec *= -1.0;

                Scale_PPM *= -1.0;
                _inverted = !_inverted;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged(string propertyName)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((AlvetroDatumShift)obj);
            }

            /// <summary>
            /// Unlike the projection and ellipsoid, the parameters are compared exactly with
            /// double.Equals. Name, the editable flag, method, inversion flag and NADCON path must
            /// also match, while Epsg is not compared.
            /// </summary>
            protected bool Equals(AlvetroDatumShift other)
            {
                return string.Equals(Name, other.Name) 
                    && Editable == other.Editable 
                    && Method == other.Method 
                    && _inverted == other._inverted 
                    && string.Equals(_nadConPath, other._nadConPath)
                    && TranslationX_m.Equals(other.TranslationX_m) 
                    && TranslationY_m.Equals(other.TranslationY_m) 
                    && TranslationZ_m.Equals(other.TranslationZ_m) 
                    && RotationX_sec.Equals(other.RotationX_sec)
                    && RotationY_sec.Equals(other.RotationY_sec) 
                    && RotationZ_sec.Equals(other.RotationZ_sec) 
                    && Scale_PPM.Equals(other.Scale_PPM);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    int hashCode = (int) Method;
                    hashCode = ( hashCode * 397 ) ^ _inverted.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ ( _nadConPath != null ? _nadConPath.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ ( Name != null ? Name.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ TranslationX_m.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ TranslationY_m.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ TranslationZ_m.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ RotationX_sec.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ RotationY_sec.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ RotationZ_sec.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ Scale_PPM.GetHashCode();
                    return hashCode;
                }
            }
        }
        #endregion

        #region ClassAlvetro_Itrf

        /// <summary>
        /// Holds a reference translation, rotation and scale with a validity date, plus their
        /// speeds of change. IsActive decides whether Save writes the block. The constructor
        /// creates all four vectors, so none starts null.
        /// </summary>
        public class AlvetroItrf
        {
            public bool IsActive { get; set; }

            public AlvetroItrf()
            {
                RefTranslation = new EVector3D();
                RefRotation = new EVector3D();
                SocTranslation = new EVector3D();
                SocRotation = new EVector3D();
            }

            public EVector3D RefTranslation { get; set; }

            public EVector3D RefRotation { get; set; }

            public double RefScale { get; set; }

            public DateTime? ValidDate { get; set; }

            public EVector3D SocTranslation { get; set; }

            public EVector3D SocRotation { get; set; }

            public double SocScale { get; set; }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((AlvetroItrf)obj);
            }

            /// <summary>
            /// Vectors are compared through object.Equals, and IsActive, the scales and the date
            /// are compared exactly.
            /// </summary>
            protected bool Equals(AlvetroItrf other)
            {
                return IsActive == other.IsActive 
                    && Equals(RefTranslation, other.RefTranslation) 
                    && Equals(RefRotation, other.RefRotation) 
                    && RefScale.Equals(other.RefScale) 
                    && ValidDate.Equals(other.ValidDate) 
                    && Equals(SocTranslation, other.SocTranslation) 
                    && Equals(SocRotation, other.SocRotation) 
                    && SocScale.Equals(other.SocScale);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = IsActive.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ ( RefTranslation != null ? RefTranslation.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ ( RefRotation != null ? RefRotation.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ RefScale.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ ValidDate.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ ( SocTranslation != null ? SocTranslation.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ ( SocRotation != null ? SocRotation.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ SocScale.GetHashCode();
                    return hashCode;
                }
            }
        }

        #endregion

        #region ClassAlvetro_HeightCalc
        /// <summary>
        /// Holds a geoid file path with the header read from it, and a static reduction, each with
        /// its own active flag.
        /// </summary>
        public class AlvetroHeightCalc : INotifyPropertyChanged
        {
            public AlvetroHeightCalc()
            {
            }
            /// <summary>
            /// Copies the settings from another instance. BinPath goes through its setter, so the
            /// header is read again from the path rather than taken from the model, and a null path
            /// leaves Header unset.
            /// </summary>
            public AlvetroHeightCalc(AlvetroHeightCalc model)
            {
                BinPath = model.BinPath;
                IsActiveGeoidFile = model.IsActiveGeoidFile;
                IsActiveStaticReduction = model.IsActiveStaticReduction;
                AdditionalStaticReduction = model.AdditionalStaticReduction;
            }

            public bool IsActiveStaticReduction { get; set; }

            public double AdditionalStaticReduction { get; set; }

            public bool IsActiveGeoidFile { get; set; }

            private string _binPath;

            public string BinPath
            {
                get { return _binPath; }
                // Returns early when the path is unchanged, so the header is not read again and no
                // event is raised. Otherwise Header is refreshed from ReadGeoidHeader before the
                // event, which carries a null property name because none is passed.
                set
                {
                    if (value == _binPath)
                    {
                        return;
                    }
                    _binPath = value;
                    Header = Alvetro.MGeodesy.Definitions.HeightCalc.ReadGeoidHeader(_binPath);
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Only the BinPath setter assigns it. Save reads SourceFile and Type from it when a
            /// path is set.
            /// </summary>
            public HeightCalc.GeoidHeader Header;

            public event PropertyChangedEventHandler PropertyChanged;
            protected virtual void OnPropertyChanged(string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((AlvetroHeightCalc)obj);
            }

            /// <summary>
            /// Two height settings are equal only when the path, header, reduction and both flags
            /// match, with the reduction compared exactly.
            /// </summary>
            protected bool Equals(AlvetroHeightCalc other)
            {
                return string.Equals(_binPath, other._binPath) && Header.Equals(other.Header) 
                    && AdditionalStaticReduction.Equals(other.AdditionalStaticReduction) 
                    && IsActiveGeoidFile == other.IsActiveGeoidFile 
                    && IsActiveStaticReduction == other.IsActiveStaticReduction;
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    var hashCode = ( _binPath != null ? _binPath.GetHashCode() : 0 );
                    hashCode = ( hashCode * 397 ) ^ Header.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ AdditionalStaticReduction.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ IsActiveGeoidFile.GetHashCode();
                    hashCode = ( hashCode * 397 ) ^ IsActiveStaticReduction.GetHashCode();
                    return hashCode;
                }
            }
        }
        #endregion
    }
}
