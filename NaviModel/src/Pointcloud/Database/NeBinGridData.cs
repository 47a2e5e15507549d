/*
 * Turns the bins of one block from an SQL Bin table into a point source. NeBinGridDataSource fixes
 * six attributes (I, J, K and R, G, B colour bytes) and creates an NeBinGridConnection with the
 * chosen colours and grid-line settings. The connection reads I, J, K, Easting, Northing and Depth
 * for the block and writes them into a reused nine-value row. The first three values are the
 * position and the rest follow the attribute order. Bins whose indices land on a grid-line
 * multiple get the grid-line colour instead of the bin colour. GetPoints turns each row into a
 * DatabaseRecord.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Alvetro.Common.BasicStructure;

using Alvetro.Common.MGeometry;

using NaviModel;
using SelroNor;
using System.Data.SqlClient;


namespace NaviModel.Pointcloud.Database
{
    public class NeBinGridDataSource : IDataSource
    {
        private NaviEditBlock _naviEditBlock;
        private Color _binGridColor;
        private bool _showGridLines;
        private int _gridLineModulus;
        private Color _gridLineColor;
        private AttributesInfo _binGridAttributesInfo;

        public NeBinGridDataSource(NaviEditBlock naviEditBlock, Color binGridColor, bool showGridLines, int gridLineModulus, Color gridLineColor)
        {
            _naviEditBlock = naviEditBlock;
            _binGridColor = binGridColor;
            _showGridLines = showGridLines;
            _gridLineModulus = gridLineModulus;
            _gridLineColor = gridLineColor;

            // The order here must match the order of the row values 3 to 8 that the connection
            // produces, because GetPoints assigns them by position.
            var attributeInfoList = new List<Alvetro.Common.BasicStructure.EAttribute>()
            {
                new Alvetro.Common.BasicStructure.EAttributeDouble("I"),
                new Alvetro.Common.BasicStructure.EAttributeDouble("J"),
                new Alvetro.Common.BasicStructure.EAttributeDouble("K"),
                new Alvetro.Common.BasicStructure.EAttributeByte("R"),
                new Alvetro.Common.BasicStructure.EAttributeByte("G"),
                new Alvetro.Common.BasicStructure.EAttributeByte("B")
            };
            _binGridAttributesInfo = new AttributesInfo(attributeInfoList);
        }
        public IConnection Connect()
        {
            // Each call returns a new connection, so row counts are not shared between
            // connections.
            return new NeBinGridConnection(_naviEditBlock, _binGridColor, _gridLineColor, _gridLineModulus, _showGridLines);
        }

        //////// provide a name for the datasource - used when displaying the datasource to the user
        public string Name => "Bin Grid for " + _naviEditBlock.name;

        //////// get information about the attributes from the source
        public AttributesInfo GetAttributesInfo()
        {
            return _binGridAttributesInfo;
        }
    }

    public class NeBinGridConnection : IConnection
    {

        private bool _showGridLines;
        private NaviEditBlock _neBlock;
        private int _rowCount;
        private Color _binGridColor = Color.Red;
        private Color _gridLineColor = Color.GreenYellow;
        /// <summary>
        /// These defaults apply only when the single-argument constructor is used. The longer
        /// constructor overwrites all of them.
        /// </summary>
        private int _gridLineModulus = 100;

        public NeBinGridConnection(NaviEditBlock naviEditBlock)
        {
            _neBlock = naviEditBlock;
        }

        public NeBinGridConnection(NaviEditBlock naviEditBlock, Color binGridColor, Color gridLineColor,
            int gridLineModulus, bool showGridLines) : this(naviEditBlock)
        {
            _binGridColor = binGridColor;
            _gridLineColor = gridLineColor;
            _gridLineModulus = gridLineModulus;
            _showGridLines = showGridLines;
        }
        /// <summary>
        /// _rowCount is reset and increased only while GetBinGridPointsAsList is enumerated, so
        /// this is 0 until GetPoints has been iterated.
        /// </summary>
        public long PointCount => _rowCount;


        //////// iterate over all points from the source - usually all points, but filtering based on iArea is allowed
        public IEnumerable<DatabaseRecord> GetPoints(progressCallback callback, AttributesInfo attributesInfo)
        {
            var points = GetBinGridPointsAsList();
            foreach (var item in points)
            {
                // Every record gets its own one-entry buffer, even though the source row array is
                // shared between yields.
                AttributesBuffer attributesBuffer = new AttributesBuffer(1, attributesInfo);
                DatabaseRecord record = new DatabaseRecord(item[0], item[1], item[2], attributesBuffer, 0);

                // Index 3 is where the attribute values start, after easting, northing and depth.
                // Each attribute other than XYZ takes the next row value in the order of
                // attributesInfo.
                int j = 3;
                foreach (var attribute in attributesInfo.Attributes_Excl_XYZ)
                {
                    attribute.SetValueAsDouble(record, item[j]);
                    j++;
                }
                yield return record;
            }
        }

        private IEnumerable<double[]> GetBinGridPointsAsList()
        {
            double minK = 0.0;
            double minI = 0.0;

            int neID = _neBlock.ID;
            byte red = _binGridColor.R;
            byte green = _binGridColor.G;
            byte blue = _binGridColor.B;

            byte gridRed = _gridLineColor.R;
            byte gridGreen = _gridLineColor.G;
            byte gridBlue = _gridLineColor.B;

            string sql = "SELECT I, J, K, Easting, Northing, Depth FROM Bin WHERE BlockID = " + neID;

            // swallow exceptions for DB operation, as the source database might contain a non visible block

            SqlCommand comm = NEDBAccess.GetDBData(_neBlock.db.SqlConnectionHandler, out SqlDataReader reader, sql);
            // The same obj and row arrays are reused for every row. A consumer must read each
            // yielded row before asking for the next one, as GetPoints does.
            object[] obj = new object[6 + 3];
            double[] row = new double[6 + 3];
            using (comm)
            using (reader)
            {
                _rowCount = 0;
                while (reader.Read())
                {
                    try
                    {
                        reader.GetValues(obj);

                        double i = (double)obj[0];
                        double j = (double)obj[1];
                        double k = minK;
                        if (obj[2] != DBNull.Value) k = (double)obj[2];

                        double easting = (double)obj[3];
                        double northing = (double)obj[4];
                        double depth = minI;
                        if (obj[5] != DBNull.Value) depth = (double)obj[5];

                        row[0] = easting;
                        row[1] = northing;
                        row[2] = depth;
                        row[3] = i;
                        row[4] = j;
                        row[5] = k;
                        row[6] = red;
                        row[7] = green;
                        row[8] = blue;

                        if (_showGridLines)
                        {
                            // With a modulus of 100, a bin where I = 200 is recoloured, but a bin
                            // where I = 0 is not. With a modulus of 0, the double remainder is
                            // NaN, so no bin is recoloured.
                            if ((i % _gridLineModulus == 0 && i > 0) ||
                                (j % _gridLineModulus == 0 && j > 0) ||
                                (k % _gridLineModulus == 0 && k > 0))
                            {
                                row[6] = gridRed;
                                row[7] = gridGreen;
                                row[8] = gridBlue;
                            }
                        }
                        _rowCount++;
                    }
                    catch
                    {
                        // A row whose values cannot be cast is skipped and not counted, so
                        // PointCount can be lower than the number of rows in the table.
                        continue;
                    }
                    yield return row;
                }
            }
        }
        public IEnumerable<DatabaseRecord> GetOverviewPoints(progressCallback callback)
        {
            // This source provides no overview points, so the sequence is always empty.
            yield break;
        }
    }
}
