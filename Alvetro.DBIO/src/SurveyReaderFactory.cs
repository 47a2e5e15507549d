using System;
using System.IO;
using System.Windows.Forms;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps.Helpers;
using Alvetro.Common.BasicStructure;
using Alvetro.DBIO.Filtering;
using Alvetro.GDAL.Raster;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using static SelroNor.AutoForm;
using SelroNor;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.Utils;
using System.Collections.Generic;
using System.Linq;

namespace Alvetro.DBIO
{
    /// <summary>
    /// Provides a central place to generate survey-readers connected to the associated xml-parameter lists etc. Should only be used  when reading from disc is needed.
    /// </summary>
    public class SurveyReaderFactory
    {
        /// <summary>
        /// Returns null for an empty or missing file and for a raster reader that cannot open its
        /// file. Any other extension, and any directory or server name, goes to fileImporter.
        /// </summary>
        public static ISurveyReader CreateSurveyReader(NaviModelBaseDB db, string fileName, int fileID, SimpleGeodesy geodesy, ImportOptions options, List<ScanFilterBase> filters, SourceTransform transform)
        {
            if(!IsDirectoryOrServer(fileName))
            {
                if ( string.IsNullOrEmpty(fileName) ) // ignore <-- kind artificial and should be reworked at a later date - but now also better be safe than sorry.
                {
                    return null;
                }

                if (!File.Exists(fileName))
                {
                    return null;
                }
                // Lower-cased so that ".TIF" and ".tif" select the same reader.
                string fileNameExtension = Path.GetExtension(fileName)?.ToLower();

                switch (fileNameExtension)
                {
                    case ".asc":
                    case ".tif":
                    case ".tiff":
                        var importer = new SurveyReaderRaster(db, fileName, fileID, geodesy, options, filters, transform);
                        if (importer.IsValid)
                        {
                            return importer;
                        }
                        break;
                    case ".bag":
                        var bagImport = new SurveyReaderRasterBag(db, fileName, fileID, geodesy, options, filters, transform);
                        if (bagImport.IsValid)
                        {
                            return bagImport;
                        }
                        break;
                    default:
                        return new fileImporter(db, fileName, fileID, geodesy, filters, options.needIntensity, transform);
                }

                return null; // A survey-reader-reader fail to be found
            }

            // Directories and server URLs skip the file checks above.
            return new fileImporter(db, fileName, fileID, geodesy, filters, options.needIntensity, transform);
        }

        /// <summary>
        /// Determine if supplied file-name refers to a directory or to a server
        /// </summary>
        /// <returns>true if supplied file-name is a valid directory or server</returns>
        private static bool IsDirectoryOrServer(string fileName)
        {
            bool hasDirectory = false;

            if (string.IsNullOrEmpty(fileName))
            {
                return false;
            }

            // does the string indicate a server?
            if (fileName.StartsWith("naviedit://"))
            {
                return true;
            }

            if (fileName.StartsWith("starfix://"))
            {
                return true;
            }

            // does the string indicate a valid directory?
            if (!Path.HasExtension(fileName) && Directory.Exists(fileName))
            {
                hasDirectory = true;
            }

            return hasDirectory;
        }
    }
}
