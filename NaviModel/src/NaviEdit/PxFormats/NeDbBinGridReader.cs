/*
 * Reads one block's bin grid data from the survey database and packages it as an IBinGridInfo.
 * Execute runs the steps in a fixed order. It counts the block's Bin rows, reads the import
 * report, and reads and groups the perimeters, which also sets the combined perimeter bounding
 * box. It then builds the grid definition and example points from the block and finally wraps
 * everything in a NeDbBinGridInfo. Query failures are absorbed into the results as a node count of
 * -1, an error line in the report, or an empty perimeter list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel.NaviEdit.PxFormats
{
    internal class NeDbBinGridReader : INeDbReader
    {
        /// <summary>
        /// Until Execute replaces it, this default info reports zero nodes and no bin grid
        /// definition.
        /// </summary>
        protected IBinGridInfo neBinGridInfo = new NeDbBinGridInfo();

        protected StringBuilder neBinGridReport = new StringBuilder();
        protected List<NeBinGridPerimeter> neBinGridPerimeterList = new List<NeBinGridPerimeter>();
        protected NeBinGridDefinition neBinGridDefinition = new NeBinGridDefinition();
        protected NeBinGridExamplePoints neBinGridExamplePoints = new NeBinGridExamplePoints();

        private EBoundingBox perimeterTotalBoundingBox = new EBoundingBox();

        private NaviEditBlock block;
        private int gridNodesCount;

        private double defaultDepth;

        /// <summary>
        /// defaultDepth_m is used for perimeter points whose depth column is NULL.
        /// </summary>
        public NeDbBinGridReader(NaviEditBlock block, double defaultDepth_m = 0)
        {
            this.defaultDepth = defaultDepth_m;
            this.block = block;
        }

        private int GetGridNodesCount()
        {
            int nodesCount = 0;

            int blockID = block.ID;

            // A connection that is not open yields -1 without a query; the other queries in
            // Execute do not make this check.
            if (block.db.GetConnection().State != System.Data.ConnectionState.Open)
            {
                return -1;
            }

            using (SqlCommand cmd = NEDBAccess.GetDBData(block.db.SqlConnectionHandler, out SqlDataReader rdr, $"SELECT COUNT(*) FROM Bin WHERE BlockID={blockID.ToString()}"))
            {
                try
                {
                    if (rdr != null)
                    {
                        if (rdr.Read())
                        {
                            // The count stays 0 if no row comes back.
                            nodesCount = rdr.GetInt32(0);
                        }
                    }
                }
                catch (Exception)
                {
                    // Any read error yields -1.
                    nodesCount = -1;
                }
                finally
                {
                    rdr?.Dispose();
                    cmd?.Dispose();
                }
            }

            return nodesCount;
        }

        protected int BinGridNodeCount => gridNodesCount;

        /// <summary>
        /// The order matters: GenerateBinGridInfo reads TotalPerimeterBoundingBox, which only
        /// GeneratePerimeterList sets, and every earlier result is passed into the info object.
        /// </summary>
        public void Execute(ReaderHub.PointEater dbPointEater)
        {
            gridNodesCount = GetGridNodesCount();

            neBinGridReport = GenerateBinGridImportReport();

            neBinGridPerimeterList = GeneratePerimeterList();

            neBinGridDefinition = GenerateBinGridDefinitionList();

            neBinGridExamplePoints = GenerateBinGridExamplePointsList();

            // Built last from the fields above; calling Execute again replaces all of them.
            neBinGridInfo = GenerateBinGridInfo();
        }

        private NeBinGridExamplePoints GenerateBinGridExamplePointsList()
        {
            return new NeBinGridExamplePoints(block);
        }

        private IBinGridInfo GenerateBinGridInfo()
        {
            // TotalPerimeterBoundingBox passes in the box computed during GeneratePerimeterList.
            return new NeDbBinGridInfo(gridNodesCount, neBinGridReport, neBinGridPerimeterList, TotalPerimeterBoundingBox, neBinGridDefinition, neBinGridExamplePoints);
        }

        private NeBinGridDefinition GenerateBinGridDefinitionList()
        {
            return new NeBinGridDefinition(block);
        }

        public event EventHandler<double> NeDbReaderProgress;

        /// <summary>
        /// Returns the default empty info until Execute has run.
        /// </summary>
        public IBinGridInfo GetBinGridInfo()
        {
            return neBinGridInfo;
        }

        public StringBuilder GetBinGridImportReport()
        {
            return neBinGridReport;
        }

        /// <summary>
        /// Only the first Report row for the block is used.
        /// </summary>
        private StringBuilder GenerateBinGridImportReport()
        {
            int blockId = block.ID;

            StringBuilder outReport = new StringBuilder();

            using (SqlCommand cmd = NEDBAccess.GetDBData(block.db.SqlConnectionHandler, out SqlDataReader rdr, $"SELECT Text FROM Report WHERE BlockID={blockId.ToString()}"))
            {
                try
                {
                    if (rdr.Read())
                    {
                        outReport.AppendLine(rdr.GetString(0));
                    }
                }
                catch (Exception ex)
                {
                    // Errors, including a null reader, become a line of report text instead of an
                    // exception, so the returned report is never null.
                    outReport.AppendLine($"Error reading import report. {ex.Message}");
                }
                finally
                {
                    rdr?.Dispose();
                    cmd?.Dispose();
                }
            }

            return outReport;

        }

        public List<NeBinGridPerimeter> GetPerimeterList()
        {
            return neBinGridPerimeterList;
        }

        private List<NeBinGridPerimeter> GeneratePerimeterList()
        {
            int blockId = block.ID;

            List<NeBinGridPerimeter> outList = new List<NeBinGridPerimeter>();

            // Ordering by perimeter number, then point number and segment type, lets the loop
            // build each perimeter from one contiguous run of rows.
            string sql_statement = "SELECT * " +
                    "FROM SurveyPerimeter sp " +
                    "JOIN SurveyPerimeterDef spd ON sp.PerimeterNo = spd.PerimeterNo " +
                    "WHERE sp.BlockID = " + blockId.ToString() + " AND spd.BlockID = " + blockId.ToString() + " " +
                    "ORDER BY sp.PerimeterNo ASC, sp.PointNo ASC, sp.SegmentType ASC";

            using (SqlCommand cmd = NEDBAccess.GetDBData(block.db.SqlConnectionHandler, out SqlDataReader rdr, sql_statement))
            {
                try
                {
                    int perimID = -1;
                    NeBinGridPerimeter neBinGridPerimeter = null;
                    // The column positions below follow the column order that SELECT * gives over
                    // SurveyPerimeter and SurveyPerimeterDef, so a schema change shifts them.
                    // GetValues fills at most the 20 slots of this array.
                    object[] values = new object[20];
                    while (rdr.Read())
                    {
                        rdr.GetValues(values);

                        // The Int16 casts unbox, so they need smallint columns; any other type
                        // throws and empties the whole list.
                        int newPerimNo = ((Int16)values[1]);
                        if (newPerimNo != perimID)
                        {
                            // A new perimeter number closes the previous perimeter, which is
                            // updated before it is added, so every stored perimeter has had Update
                            // called.
                            if (neBinGridPerimeter != null)
                            {
                                neBinGridPerimeter.Update();
                                outList.Add(neBinGridPerimeter);
                            }

                            // The name, type and metadata come from the first row of each
                            // perimeter.
                            string name = (string)values[17];
                            int perimeterType = (Int16)values[16];
                            string metadata = (string)values[13];

                            neBinGridPerimeter = new NeBinGridPerimeter(newPerimNo, perimeterType, name, metadata);
                            perimID = newPerimNo;
                        }

                        // Add points to perimeter
                        int perimeterPointNumber = (Int16)values[2];
                        int perimeterSegmentType = (Int16)values[4];
                        int perimeterPointType = (Int16)values[3];

                        double offset_east_m = (double)values[5];
                        double offset_north_m = (double)values[6];
                        // A NULL depth falls back to the constructor's defaultDepth_m.
                        double depth_m = defaultDepth;
                        if (values[7] != DBNull.Value)
                        {
                            depth_m = (double)values[7];
                        }

                        neBinGridPerimeter.AddPoint(perimeterPointNumber, perimeterPointType, perimeterSegmentType, offset_east_m, offset_north_m, depth_m);
                    }
                    // The final perimeter is closed after the loop. With no rows at all this call
                    // fails, and the catch leaves the list empty.
                    neBinGridPerimeter.Update();
                    outList.Add(neBinGridPerimeter);
                }
                catch (Exception)
                {
                    // An error occured while reading the perimeter list. Clear and return empty list
                    outList = new List<NeBinGridPerimeter>();
                }
                finally
                {
                    rdr?.Dispose();
                    cmd?.Dispose();
                }
            }

            // The total box is rebuilt from whatever list results, including an empty one.
            UpdateGlobalBoundingBox(outList);

            return outList;
        }

        /// <summary>
        /// Replaces the stored total rather than extending it; null entries are skipped.
        /// </summary>
        private void UpdateGlobalBoundingBox(List<NeBinGridPerimeter> perimeterList)
        {
            EBoundingBox globalPerimeterBoundingBox = new EBoundingBox();
            foreach (NeBinGridPerimeter neBinGridPerimeter in perimeterList)
            {
                if (neBinGridPerimeter == null)
                {
                    continue;
                }
                globalPerimeterBoundingBox.Add(neBinGridPerimeter.boundingBox);
            }
            perimeterTotalBoundingBox = globalPerimeterBoundingBox;
        }

        public EBoundingBox TotalPerimeterBoundingBox => perimeterTotalBoundingBox;

        private void OnNeDbReaderProgress(double progress)
        {
            NeDbReaderProgress?.Invoke(this, progress);
        }
    }
}
