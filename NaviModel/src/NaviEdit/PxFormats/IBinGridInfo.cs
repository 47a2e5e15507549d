using System.Collections.Generic;
using System.Text;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;

namespace NaviModel.NaviEdit.PxFormats
{
    /// <summary>
    /// Not every INeDbReader supports the BinGrid interface, but this interface is
    /// used to show import preview like node counts etc before the actually import is ran.
    /// </summary>
    public interface IBinGridInfo
    {
        /// <summary>
        /// Node count shown in the preview before the import runs.
        /// </summary>
        int NodeCount { get; }        

        bool HasBinGridDefinition { get; }

        /// <summary>
        /// Gets the left over example points that were not used for the BinGridDefinition record.
        /// </summary>                
        int ExamplePointCount { get; }

        /// <summary>
        /// Bounding box of the data being imported.
        /// </summary>
        EBoundingBox GetBoundingBox();
        StringBuilder GetBinGridImportReport();        

        /// <summary>
        /// Perimeters, definition and example points read from the bin grid.
        /// </summary>
        List<NeBinGridPerimeter> GetPerimeterList();
        NeBinGridDefinition GetBinGridDefinition();
        NeBinGridExamplePoints GetBinGridExamplePoints();        
    }
}
