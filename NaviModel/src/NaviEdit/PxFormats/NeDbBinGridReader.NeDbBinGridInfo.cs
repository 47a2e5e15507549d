/*
 * Holds the results of one bin grid read: the node count, the import report text, the perimeters
 * and their combined bounding box, the grid definition and the example points. The parameterless
 * constructor gives empty defaults, which report no bin grid definition. The full constructor
 * takes the reader's objects as they are, and the getters return those same instances.
 */
using System.Collections.Generic;
using System.Text;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviEdit.PxFormats
{
    internal class NeDbBinGridInfo : IBinGridInfo
    {
        private int gridNodesCount = 0;
        private int examplePointsCount = 0;

        private StringBuilder neBinGridReport = new StringBuilder();
        private List<NeBinGridPerimeter> neBinGridPerimeterList = new List<NeBinGridPerimeter>();
        private EBoundingBox neBinGridBoundingBox = new EBoundingBox();
        private NeBinGridDefinition neBinGridDefinition = new NeBinGridDefinition();
        private NeBinGridExamplePoints neBinGridExamplePoints = new NeBinGridExamplePoints();

        public NeDbBinGridInfo()
        {
            this.gridNodesCount = 0;
            this.examplePointsCount = 0;
            this.neBinGridReport = new StringBuilder();
            this.neBinGridPerimeterList = new List<NeBinGridPerimeter>();
            this.neBinGridBoundingBox = new EBoundingBox();
            this.neBinGridDefinition = new NeBinGridDefinition();
            this.neBinGridExamplePoints = new NeBinGridExamplePoints();
        }

        /// <summary>
        /// Runs the empty defaults first, then replaces every field with the arguments as given.
        /// </summary>
        public NeDbBinGridInfo(int gridNodesCount, StringBuilder neBinGridReport, List<NeBinGridPerimeter> neBinGridPerimeterList, EBoundingBox totalPerimeterBoundingBox, NeBinGridDefinition neBinGridDefinition, NeBinGridExamplePoints neBinGridExamplePoints) : this()
        {
            this.gridNodesCount = gridNodesCount;
            this.neBinGridReport = neBinGridReport;
            this.neBinGridPerimeterList = neBinGridPerimeterList;
            this.neBinGridBoundingBox = totalPerimeterBoundingBox;
            this.neBinGridDefinition = neBinGridDefinition;
            this.neBinGridExamplePoints = neBinGridExamplePoints;

            // The count is copied once here, so later changes to the example points do not change
            // ExamplePointCount.
            this.examplePointsCount = neBinGridExamplePoints.ExamplePoinsCount;
        }

        public int NodeCount => gridNodesCount;
        /// <summary>
        /// True only with a non-negative node count, at least one perimeter and at least one bin
        /// grid. A node count of -1, which the reader reports on a closed connection or a failed
        /// query, makes it false, and so do the default instance's zero perimeters.
        /// </summary>
        public bool HasBinGridDefinition => (gridNodesCount >= 0) && (neBinGridPerimeterList.Count > 0) && (neBinGridDefinition.BinGridList.Count > 0);

        public int ExamplePointCount => examplePointsCount;

        public EBoundingBox GetBoundingBox()
        {
            return neBinGridBoundingBox;
        }

        public StringBuilder GetBinGridImportReport()
        {
            return neBinGridReport;
        }

        public List<NeBinGridPerimeter> GetPerimeterList()
        {
            return neBinGridPerimeterList;
        }

        public NeBinGridDefinition GetBinGridDefinition()
        {
            return neBinGridDefinition;
        }

        public NeBinGridExamplePoints GetBinGridExamplePoints()
        {
            return neBinGridExamplePoints;
        }
    }
}
