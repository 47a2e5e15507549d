/*
 * Guesses an integer cell size from a raster file: setting FileName to an existing path opens the
 * raster, and CellGuess scales element 1 of its transform by 100.
 */
using System;
using System.IO;
using Alvetro.GDAL.Raster;

namespace Alvetro.DBIO
{
#region Class
    public class SurveyReaderRasterAutoGuessCellsize : IAutoCellSizeGuess
    {
        private string fileName;
        private RasterFacade raster;
        public SurveyReaderRasterAutoGuessCellsize()
        {
            fileName = String.Empty;
            raster = null;
        }
        public SurveyReaderRasterAutoGuessCellsize(string fileName)
            : this()
        {
            FileName = fileName;
        }
        public string FileName
        {
            get { return fileName; }
            set 
            {
                // Paths that do not exist are ignored, keeping the previous file and raster.
                if (File.Exists(value))
                {
                    fileName = value;
                    raster = new RasterFacade(fileName, false);
                }
            }
        }
        public void Execute(){}
        public System.Int32 CellGuess
        {
            get
            { 
                double[] trans = raster.RasterGeoPositionTransform;
                double posx = trans[1];
                double posy = trans[5];

                // A transform value of 2.5 gives 250. FileName must be set to an existing file
                // first.
                return System.Convert.ToInt32(posx * 100);
            }
        }
    }
#endregion
}
