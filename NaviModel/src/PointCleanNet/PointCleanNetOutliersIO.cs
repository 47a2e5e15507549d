/*
 * Reads the cleaning model's output file into PointCleanNetData records, one per line of
 * space-separated x, y, z and outlier confidence.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using NaviModel.Pointcloud;

namespace NaviModel.PointCleanNet
{
    public static class PointCleanNetOutliersIO
    {
        public static List<PointCleanNetData> LoadOutliersFile(string path)
        {
            List<PointCleanNetData> returnTable = new List<PointCleanNetData>();
            using (StreamReader reader = new StreamReader(path))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    var values = line?.Split(' ');
                    // Lines with fewer than four fields are skipped, and any fields after the
                    // fourth are ignored. Numbers are parsed in the invariant culture, so '.' is
                    // the decimal separator. A field that does not parse throws and ends the load.
                    if (values != null && values.Length > 3)
                    {
                        PointCleanNetData point = new PointCleanNetData()
                        {
                            X = Convert.ToDouble(values[0], CultureInfo.InvariantCulture),
                            Y = Convert.ToDouble(values[1], CultureInfo.InvariantCulture),
                            Z = Convert.ToDouble(values[2], CultureInfo.InvariantCulture),
                            OutlierConfidence = float.Parse(values[3], CultureInfo.InvariantCulture)
                        };
                        returnTable.Add(point);
                    }
                }
            }

            return returnTable;
        }
    }
}
