/*
 * Loads the example points of one block from the database and answers which points mark each grid
 * axis. The block constructor calls GetExamplePoints, which runs the 20-column query built by
 * GenerateSql. It maps each row by column position into a NeBinGridExamplePoint. Only rows whose
 * CRS type name is projected are kept. The I, J and K lookups then pick a from point and a to
 * point from the flagged points. NeBinGridExamplePoint keeps the raw coordinate as read and a
 * usable copy in which a missing third value becomes 0.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{

    /// <summary>
    /// With the parameterless constructor, _blockID stays -1 and the list stays empty.
    /// </summary>
    public class NeBinGridExamplePoints
    {
        int _blockID;
        List<NeBinGridExamplePoint> _exPointList;

        // Constructors
        // ------------
        public NeBinGridExamplePoints()
        {
            _blockID = -1;
            _exPointList = new List<NeBinGridExamplePoint>();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the fields start at their defaults, then
        /// replaces the list with the loaded points.
        /// </summary>
        public NeBinGridExamplePoints(NaviEditBlock block) : this()
        {
            _exPointList = GetExamplePoints(block);
        }

        // Implimentation
        // --------------
        List<NeBinGridExamplePoint> GetExamplePoints(NaviEditBlock block)
        {
            // Storing the id here means _blockID is set as a side effect of loading, before the
            // query runs.
            _blockID = block.ID;
            // The enum name "projected" is compared as text with crs.TypeName, so rows for any
            // other CRS type are filtered out.
            string crsTypeName = NeBinGridExamplePoint.CoordRefTypes.projected.ToString();

            // GenerateSql reports the column count (20) so the value buffer below matches the
            // SELECT list.
            string sql = GenerateSql(_blockID, crsTypeName, out int tableAttributeCount);

            List<NeBinGridExamplePoint> exPointList = new List<NeBinGridExamplePoint>();
            
            using (SqlCommand cmd = NEDBAccess.GetDBData(block.db.SqlConnectionHandler, out SqlDataReader reader, sql))
            {
                try
                {
                    // One buffer is reused for every row, and GetValues overwrites it on each
                    // Read.
                    object[] values = new object[tableAttributeCount];
                    while (reader.Read())
                    {
                        reader.GetValues(values);
                        NeBinGridExamplePoint exPoint = new NeBinGridExamplePoint();
                        // Indexes follow the column order in GenerateSql, so both must change
                        // together. The casts are unboxing casts, so a stored type that differs
                        // even slightly (an int column read as short) throws and empties the whole
                        // list in the catch below.
                        exPoint.BlockID = (int)values.GetValue(0);
                        exPoint.Number = (short)values.GetValue(1);
                        // A NULL name fails the cast and becomes an empty string, so the row is
                        // still kept.
                        try { exPoint.Name = (string)values.GetValue(2); } catch (Exception e) { exPoint.Name = string.Empty; }
                        double coordinate1 = (double)values.GetValue(3);
                        double coordinate2 = (double)values.GetValue(4);

                        double coordinate3;
                        // A NULL third coordinate becomes NaN here, and SetRawCoordinate later
                        // turns it into z = 0 in Coordinate.
                        try
                        {
                            coordinate3 = (double)values.GetValue(5);
                        }
                        catch (Exception e)
                        {
                            coordinate3 = Double.NaN;
                        }

                        exPoint.SetRawCoordinate(new EVector3D(coordinate1, coordinate2, coordinate3));

                        // I1, J1 and K1 mark candidate from points, and I2, J2 and K2 mark
                        // candidate to points, for the axis lookups below.
                        exPoint.I1 = (bool)values.GetValue(6);
                        exPoint.I2 = (bool)values.GetValue(7);
                        exPoint.J1 = (bool)values.GetValue(8);
                        exPoint.J2 = (bool)values.GetValue(9);
                        exPoint.K1 = (bool)values.GetValue(10);
                        exPoint.K2 = (bool)values.GetValue(11);

                        exPoint.CrsNumber = (short)values.GetValue(12);
                        exPoint.SetCrsTypeName((string)values.GetValue(13));
                        exPoint.UnitName = (string)values.GetValue(14);
                        exPoint.UnitTypeName = (string)values.GetValue(15);
                        exPoint.UnitConvFactorA = (double)values.GetValue(16);
                        exPoint.UnitConvFactorB = (double)values.GetValue(17);
                        exPoint.UnitConvFactorC = (double)values.GetValue(18);
                        exPoint.UnitConvFactorD = (double)values.GetValue(19);

                        exPointList.Add(exPoint);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while reading discards the rows already read, so the caller gets
                    // either every matching point or an empty list.
                    string s = ex.Message;
                    exPointList.Clear();
                }
                finally
                {
                    // The reader is disposed here because the using statement only covers the
                    // command.
                    reader?.Dispose();
                }
            }

            return exPointList;
        }

        /// <summary>
        /// Rows are ordered by PointNo, so an axis lookup's "first" flagged point is the one with
        /// the lowest number.
        /// </summary>
        string GenerateSql(int blockId, string crsTypeName, out int tableAttributeCount)
        {
            StringBuilder sql = new StringBuilder();
            tableAttributeCount = 20;

            sql.Append("SELECT ex.[BlockID]");
            sql.Append(", ex.[PointNo]");
            sql.Append(", ex.[Name]");
            sql.Append(", ex.[Coordinate1]");
            sql.Append(", ex.[Coordinate2]");
            sql.Append(", ex.[Coordinate3]");
            sql.Append(", ex.[I1]");
            sql.Append(", ex.[I2]");
            sql.Append(", ex.[J1]");
            sql.Append(", ex.[J2]");
            sql.Append(", ex.[K1]");
            sql.Append(", ex.[K2]");
            sql.Append(", crs.Number as 'CRS'");
            sql.Append(", crs.TypeName");
            sql.Append(", uom.[Name]");
            sql.Append(", uom.[TypeName]");
            sql.Append(", uom.ConversionFactorA");
            sql.Append(", uom.ConversionFactorB");
            sql.Append(", uom.ConversionFactorC");
            sql.Append(", uom.ConversionFactorD ");

            sql.Append("FROM [ExamplePoint] as ex ");
            sql.Append("LEFT JOIN CRS crs ");
            sql.Append("ON ex.CRS = crs.Number ");
            sql.Append("LEFT JOIN  UnitOfMeasure uom ");
            sql.Append("ON crs.UnitOfMeasure = uom.Number ");

            // The WHERE tests on crs and uom columns drop rows that have no matching CRS or unit,
            // because comparisons with NULL fail. The CRS and the unit must also belong to the
            // same block as the point.
            sql.Append("WHERE ex.BlockID = crs.BlockID AND crs.BlockID = uom.BlockID AND ex.BlockID = " + blockId.ToString() + " AND crs.[TypeName] = '" + crsTypeName + "' ");
            sql.Append("ORDER BY ex.PointNo");

            return sql.ToString();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made by callers show up in the count and in
        /// the axis lookups.
        /// </summary>
        public List<NeBinGridExamplePoint> ExamplePointList { get { return _exPointList; } }

        /// <summary>
        /// Counts the loaded points; it is 0 when loading failed or found nothing.
        /// </summary>
        public int ExamplePoinsCount { get { return _exPointList.Count; } }

        /// <summary>
        /// Takes the first I1 point as from and the first I2 point as to. A point flagged with both
        /// can be returned as both ends.
        /// </summary>
        public bool GetIOrthogonaltyAxisPoints(out NeBinGridExamplePoint fromExPoint, out NeBinGridExamplePoint toExPoint)
        {
            List<NeBinGridExamplePoint> p0List = _exPointList.Where(x => { return x.I1; }).ToList();
            List<NeBinGridExamplePoint> p1List = _exPointList.Where(x => { return x.I2; }).ToList();

            return ExtractOrthogonaltyAxis(out fromExPoint, out toExPoint, p0List, p1List);
        }

        static bool ExtractOrthogonaltyAxis(out NeBinGridExamplePoint fromExPoint, out NeBinGridExamplePoint toExPoint, List<NeBinGridExamplePoint> p0List, List<NeBinGridExamplePoint> p1List)
        {
            // Returns true only when both lists are non-empty. Otherwise both outputs are new
            // default points, with NaN coordinates and undef CRS, so callers never receive null.
            bool exPointsOk = p0List.Count > 0 && p1List.Count > 0;
            if (exPointsOk)
            {
                fromExPoint = p0List.First();
                toExPoint = p1List?.First();
                return exPointsOk;
            }
            else
            {
                fromExPoint = new NeBinGridExamplePoint();
                toExPoint = new NeBinGridExamplePoint();
                return exPointsOk;
            }
        }

        public bool GetJOrthogonaltyAxisPoints(out NeBinGridExamplePoint fromExPoint, out NeBinGridExamplePoint toExPoint)
        {
            List<NeBinGridExamplePoint> p0List = _exPointList.Where(x => { return x.J1; }).ToList();
            List<NeBinGridExamplePoint> p1List = _exPointList.Where(x => { return x.J2; }).ToList();

            return ExtractOrthogonaltyAxis(out fromExPoint, out toExPoint, p0List, p1List);
        }

        public bool GetKOrthogonaltyAxisPoints(out NeBinGridExamplePoint fromExPoint, out NeBinGridExamplePoint toExPoint)
        {
            List<NeBinGridExamplePoint> p0List = _exPointList.Where(x => { return x.K1; }).ToList();
            List<NeBinGridExamplePoint> p1List = _exPointList.Where(x => { return x.K2; }).ToList();

            return  ExtractOrthogonaltyAxis(out fromExPoint, out toExPoint, p0List, p1List);
        }
    }

    public class NeBinGridExamplePoint
    {
        public enum CoordRefTypes
        {
            undef,
            engineering,
            projected,
            geocentric, 
            compound,
            geographic_3D,
            vertical,
            derived,
            geographic_2D,
        }
        /// <summary>
        /// Changed only through SetCrsTypeName and starts as undef.
        /// </summary>
        CoordRefTypes coordRefType;

        /// <summary>
        /// Both vectors stay NaN until SetRawCoordinate is called.
        /// </summary>
        EVector3D _coordinateRaw = new EVector3D(double.NaN, double.NaN, double.NaN);
        EVector3D _coordinate = new EVector3D(double.NaN, double.NaN, double.NaN);
        public NeBinGridExamplePoint()
        {
            coordRefType = CoordRefTypes.undef;
        }

        public string Name { get; set; }
        public int BlockID { get; set; }
        public short Number { get; set; }
        public EVector3D CoordinateRaw { get { return _coordinateRaw; } }
        public EVector3D Coordinate { get { return _coordinate; } }
        public bool I1 { get; set; }
        public bool I2 { get; set; }
        public bool J1 { get; set; }
        public bool J2 { get; set; }
        public bool K1 { get; set; }
        public bool K2 { get; set; }
        public short CrsNumber { get; set; }
        public CoordRefTypes CoordRefType { get { return coordRefType; } }
        public string UnitName { get; set; }
        public string UnitTypeName { get; set; }
        public double UnitConvFactorA { get; set; }
        public double UnitConvFactorB { get; set; }
        public double UnitConvFactorC { get; set; }
        public double UnitConvFactorD { get; set; }

        public void SetCrsTypeName(string crsTypeNameString)
        {
            // The parse ignores case, so "Projected" maps to projected. An unknown or null name
            // maps to undef.
            if (Enum.TryParse(crsTypeNameString, true, out CoordRefTypes crsType))
            {
                coordRefType = crsType;
            }
            else
            {
                coordRefType = CoordRefTypes.undef;
            }
        }

        /// <summary>
        /// Writes into the existing vectors through set. For example, (100, 200, NaN) leaves
        /// CoordinateRaw with NaN but sets Coordinate to (100, 200, 0).
        /// </summary>
        public void SetRawCoordinate(EVector3D coordinate)
        {
            _coordinateRaw.set(coordinate);
            if (Double.IsNaN(_coordinateRaw.z))
            {
                _coordinate.set(coordinate.x, coordinate.y, 0);
            }
            else
            {
                _coordinate.set(coordinate);
            }
        }
    }
}
