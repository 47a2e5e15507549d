/*
 * Runs EC-3D point cleaning on a DTM database from an XML parameter file and records the result in
 * the database. getParameters_ec3d reads either one cleaning method from the Input element or,
 * when a Combined element exists, several methods from its Absolute and Relative children.
 * AddCleaningMethod turns each XML element into a CleaningMethod, using the method name and
 * absolute flag left in the shared ec3d_parameters object. execute then loads every point of the
 * DTM, runs the methods through DBCleanEC3D with an OpenCL engine and writes the returned points
 * back. Last, it stores a cleaned region with a text report and logs a summary line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using System.IO;
using System.Globalization;
using System.Xml.Linq;
using NaviModel.EC3D;
using Alvetro.Common.DTM;
using NaviModel;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Helpers;

namespace NaviModel
{
    class command_ec3d
    {
        /// <summary>
        /// This object holds both the parsed result and scratch state. method, IsAbsolute and
        /// radius are overwritten for each XML method before AddCleaningMethod reads them, and
        /// Failed is set when a surface cleaning method cannot be built.
        /// </summary>
        private class ec3d_parameters
        {
            public string dbfile;
            public string method;
            public double radius;
            public bool Failed;
            public bool IsAbsolute = true;
            public List<CleaningMethod> CleaningMethods = new List<CleaningMethod>();
            /// <summary>
            /// Votes stays 1 unless a Relative group supplies a voting attribute.
            /// </summary>
            public int Votes = 1;
            public string SurfaceType = string.Empty;
        }

        public static void execute(string xml_file)
        {
            ConsoleProgress progress = new ConsoleProgress();
            // The feature is checked before any file is read, so the command fails at once when it
            // is not available.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.Ec3D, null))
            {
                throw new Exception("No dongle");
            }

            var p = getParameters_ec3d(xml_file);
            // Failed is only set by the SurfaceCleaning branch of AddCleaningMethod. Unknown
            // method names add nothing and are caught later by the empty-list check.
            if (p.Failed)
            {
                throw new Exception("Failed to load parameters");
            }

            Log.message("Setup ec3d");
            progress.setStage("Get points", 0, 0.3);
            if (!File.Exists(p.dbfile))
            {
                throw new Exception("Could not find db " + p.dbfile);
            }
            var db = DbFactory.opendb(p.dbfile);
            // Every point of the DTM is loaded into one list before cleaning starts.
            List<DatabaseRecord> points = db.getPointsInEntireDtm(progress.onProgress, false);

            // The bounding box handed to the cleaner comes from the depth.map file. The lookup
            // passes false, so it does not create that map.
            int fileId = db.getFileID("depth.map", false);
            var bbox = db.getBoundingBox(fileId);

            // Now do the cleaning
            NoiseCalcOpenCLEngine openclEngine = new NoiseCalcOpenCLEngine();
            NaviModel.EC3D.DBCleanEC3D ec3d = new NaviModel.EC3D.DBCleanEC3D(bbox, points, openclEngine);
            // The method count is checked only after parsing. An XML with no recognised method
            // names, or with just a SurfaceCleaning entry that has an empty surface attribute,
            // ends here.
            if (p.CleaningMethods.Count < 1)
            {
                throw new Exception("No cleaning methods");
            }
            // The method list is passed by reference, together with the Votes value read from the
            // Relative group.
            ec3d.calculate(false, ref p.CleaningMethods, null, p.Votes, null, true);
            // The records returned here are written back to the database, and their count is
            // reported below as the number deleted.
            List<DatabaseRecord> cleanedPoints = ec3d.GetCleanedPoints(true);
            db.modifyPoints(cleanedPoints, null, false, progress.onProgress, true);

            string moduleNameString = string.Empty;
            // With more than one method, the region and report get a fixed combined name. With
            // exactly one, they use that method's ToString.
            if (p.CleaningMethods.Count > 1)
            {
                moduleNameString = "EC-3D combined filters";
            }
            else
            {
                moduleNameString = p.CleaningMethods.First().ToString();
            }

            ec3d.SetRegionLine();
            DataPolyline cleanedPoly = db.addCleanedRegion(moduleNameString, ec3d.regionLine);

            int numDeleted = 0;
            // The total is the length of the cleaner's result array. For example, 200 total and 50
            // returned records gives Accepted=150 75.00% and Deleted=50 25.00%. With a total of 0,
            // both percentages come out as NaN.
            int numTotal = ec3d.ResultValues.Length;
            numDeleted = cleanedPoints.Count;

            string cleaningReport = "";
            // The report is a chain of key=value fields, each ended by ';'.
            cleaningReport += "Time=" + DateTime.Now.ToStringBB() + ";";

            cleaningReport += "Total number of points=" + numTotal.ToString() + ";";
            cleaningReport += "Accepted=" + (numTotal - numDeleted).ToString()
                                   + "    " + ((numTotal - numDeleted) * (100.0 / numTotal)).ToString("F2", CultureInfo.InvariantCulture) + "%;";
            cleaningReport += "Deleted=" + numDeleted.ToString()
                           + "    " + (numDeleted * (100.0 / numTotal)).ToString("F2", CultureInfo.InvariantCulture) + "%;";
            cleaningReport += "Controller=NaviModel CLI;";

            // The report is only attached when addCleanedRegion returned a region.
            if (cleanedPoly != null)
            {
                db.setCleanedRegionInfo(cleanedPoly.db_id, cleaningReport);
            }

            db.report("Cleaning " + moduleNameString + ", numdeleted=" + numDeleted, null);
        }

        /// <summary>
        /// Without a Combined element, one method is built from attributes on Input itself, keeping
        /// IsAbsolute true and Votes 1. With Combined, Absolute methods are read before Relative
        /// ones, and either group may be absent. dbfile always comes from Input, so Input is
        /// required in both forms.
        /// </summary>
        private static ec3d_parameters getParameters_ec3d(string xml_file)
        {
            XDocument doc = XDocument.Load(xml_file);
            var inputElement = doc.Root.Element("Input");
            var combinedElement = doc.Root.Element("Combined");
            ec3d_parameters p = new ec3d_parameters();
            if (combinedElement == null)
            {
                p.dbfile = inputElement.getAttributeString("dbfile");

                string method = inputElement.getAttributeString("method");
                double threshold_min = inputElement.getAttributeDouble("threshold_min");
                double threshold_max = inputElement.getAttributeDouble("threshold_max");

                p.method = method;
                AddCleaningMethod(ref p, inputElement);
            }
            else
            {
                p.dbfile = inputElement.getAttributeString("dbfile");

                var absElement = combinedElement.Element("Absolute");
                if (absElement != null)
                {
                    IterXElementMethods(ref p, absElement, true);
                }

                var relElement = combinedElement.Element("Relative");
                if (relElement != null)
                {
                    IterXElementMethods(ref p, relElement, false);
                    int votes = relElement.getAttributeInt("voting");
                    // The voting attribute is read only when a Relative element exists, and it
                    // replaces the default of 1.
                    p.Votes = votes;
                }
            }

            return p;
        }

        /// <summary>
        /// For each CleaningMethod child, the name and the group's absolute flag are stored in p
        /// before AddCleaningMethod runs. That method reads both from p rather than from its own
        /// arguments.
        /// </summary>
        private static void IterXElementMethods(ref ec3d_parameters p, XElement xElement, bool isAbsolute)
        {
            if (xElement != null)
            {
                IEnumerable<XElement> cleaningElements = xElement.Elements("CleaningMethod");

                foreach (var cleaningXElement in cleaningElements)
                {
                    string method = cleaningXElement.getAttributeString("name");
                    p.method = method;
                    p.IsAbsolute = isAbsolute;
                    AddCleaningMethod(ref p, cleaningXElement);
                }
            }
        }

        /// <summary>
        /// Builds one CleaningMethod from the element, chosen by p.method. Thresholds and sizes
        /// given in metres are multiplied by 100 to get centimetres. An unknown name leaves
        /// newMethod null and adds nothing, and any method that is built takes IsAbsoluteMethod
        /// from p.IsAbsolute.
        /// </summary>
        private static void AddCleaningMethod(ref ec3d_parameters p, XElement cleaningXElement)
        {
            CleaningMethod newMethod = null;

            if (p.method == "NearestNeighbour")
            {
                double threshold_max = cleaningXElement.getAttributeDouble("threshold_max");

                newMethod = new DistanceToNeighbour()
                {
                    MinThresshold = 0,
                    MaxThresshold = threshold_max * 100.0
                };
            }
            else if (p.method == "NeighbourInSphere")
            {
                double radius_m = cleaningXElement.getAttributeDouble("radius_m");
                double threshold_min = cleaningXElement.getAttributeDouble("threshold_min");
                // For example, radius_m 0.5 gives 100 in p.radius and a Diameter_cm of 100. The
                // minimum threshold is passed on as read, without the factor of 100 used by the
                // other methods.
                p.radius = radius_m * 200.0; //also *100.0 for convert to cm and /0.5 because diameter has faced us...
                newMethod = new NeighboursInSphere()
                {
                    Diameter_cm = (float)p.radius,
                    MinThresshold = threshold_min,
                    MaxThresshold = double.MaxValue
                };
            }
            else if (p.method == "DistanceToAverage")
            {
                double threshold_min = cleaningXElement.getAttributeDouble("threshold_min");
                double threshold_max = cleaningXElement.getAttributeDouble("threshold_max");
                double radius_m = cleaningXElement.getAttributeDouble("radius_m");
                p.radius = radius_m * 200.0; //also *100.0 for convert to cm and /0.5 because diameter has faced us...

                newMethod = new DistanceToAverageSurface()
                {
                    Diameter_cm = (float)p.radius,
                    MinThresshold = threshold_min * 100.0,
                    MaxThresshold = threshold_max * 100.0
                };
            }
            else if (p.method == "KMean")
            {
                // The neighbour count is read from the radius_m attribute and truncated when cast
                // to int, so 8.9 gives 8 neighbours.
                double numNeighbours = cleaningXElement.getAttributeDouble("radius_m");
                double maxDistance_m = cleaningXElement.getAttributeDouble("threshold_max");

                newMethod = new MeanDistanceKNeighbours()
                {
                    Neighbours = (int)numNeighbours,
                    MinThresshold = 0,
                    MaxThresshold = maxDistance_m * 100.0
                };
            }
            else if (p.method == "KMeanZ")
            {

                double numNeighbours = cleaningXElement.getAttributeDouble("radius_m");
                double maxDistance_m = cleaningXElement.getAttributeDouble("threshold_max");

                newMethod = new MeanDistanceKNeighboursZ()
                {
                    Neighbours = (int)numNeighbours,
                    MinThresshold = 0,
                    MaxThresshold = maxDistance_m * 100.0
                };
            }
            else if (p.method == "PointsInCylinder")
            {

                double diameter_m = cleaningXElement.getAttributeDouble("radius_m");
                double threshold_min = cleaningXElement.getAttributeDouble("threshold_min");
                // The minimum threshold is scaled to centimetres, and the upper bound is left at
                // double.MaxValue.
                p.radius = diameter_m * 200.0; //also *100.0 for convert to cm and /0.5 because diameter has faced us...

                newMethod = new PointsInCylinder()
                {
                    Diameter_cm = (float)p.radius,
                    MinThresshold = threshold_min * 100.0,
                    MaxThresshold = double.MaxValue // ISSUE 2097: PointsInCylinder cleaning method expect minThreshos inverted with regard to other methods
                };
            }
            else if (p.method == "DistanceToMedian")
            {
                double diameter_m = cleaningXElement.getAttributeDouble("radius_m");
                double threshold_min = cleaningXElement.getAttributeDouble("threshold_min");
                double threshold_max = cleaningXElement.getAttributeDouble("threshold_max");
                p.radius = diameter_m * 200.0; //also *100.0 for convert to cm and /0.5 because diameter has faced us...

                newMethod = new DistanceToMedian()
                {
                    Diameter_cm = (float)p.radius,
                    MinThresshold = threshold_min * 100.0,
                    MaxThresshold = threshold_max * 100.0
                };
            }
            else if (p.method == "VerticalCluster")
            {
                double diameter_m = cleaningXElement.getAttributeDouble("radius_m");
                double threshold_max = cleaningXElement.getAttributeDouble("threshold_max");
                p.radius = diameter_m * 200.0; //also *100.0 for convert to cm and /0.5 because diameter has faced us...

                newMethod = new SpikeCleaning()
                {
                    Diameter_cm = (float)p.radius,
                    MinThresshold = 0,
                    MaxThresshold = threshold_max * 100.0
                };
            }
            else if (p.method == "SurfaceCleaning")
            {
                // An empty surface attribute returns without adding a method and without setting
                // Failed.
                p.SurfaceType = cleaningXElement.getAttributeString("surface");
                if (p.SurfaceType == string.Empty)
                {
                    return;
                }

                if (!File.Exists(p.dbfile))
                {
                    Log.message("Could not find db " + p.dbfile);
                    p.Failed = true;
                    return;
                }

                // This opens a separate survey object on the same database file, which is then
                // stored in the new method's Survey property.
                var DTMmodule = DBSurvey.InitExisting(p.dbfile);

                var availableMaps = DTMmodule.getSurfaces();
                string mapName = string.Empty;
                // Maps the short XML surface keys to map names. The matching displayer is added as
                // an extra map when the survey does not list that name yet. Any other key sets
                // Failed and adds no method.
                switch (p.SurfaceType)
                {
                    case "avg":
                        mapName = "Average";
                        if (!availableMaps.Contains(mapName))
                        {
                            DTMmodule.addExtraMap(new GeoMode_AverageDisplayer(DTMmodule.tree.db.m_mapInfo));
                        }
                    
                        break;
                    case "median":
                        mapName = "Median";
                        if (!availableMaps.Contains(mapName))
                        {
                            DTMmodule.addExtraMap(new GeoMode_MedianDisplayer(DTMmodule.tree.db.m_mapInfo));
                        }
                        break;
                    case "min":
                        mapName = "Minimum";
                        if (!availableMaps.Contains(mapName))
                        {
                            DTMmodule.addExtraMap(new GeoMode_MinDisplayer(DTMmodule.tree.db.m_mapInfo));
                        }
                        break;
                    case "max":
                        mapName = "Maximum";
                        if (!availableMaps.Contains(mapName))
                        {
                            DTMmodule.addExtraMap(new GeoMode_MaxDisplayer(DTMmodule.tree.db.m_mapInfo));
                        }
                        break;
                    case "std":
                        mapName = "Std";
                        if (!availableMaps.Contains(mapName))
                        {
                            DTMmodule.addExtraMap(new GeoMode_StdDisplayer(DTMmodule.tree.db.m_mapInfo));
                        }
                        break;
                    default:
                        Log.message("Surface type not supported: " + p.SurfaceType);
                        p.Failed = true;
                        return;
                }

                double threshold_min = cleaningXElement.getAttributeDouble("threshold_min");
                double threshold_max = cleaningXElement.getAttributeDouble("threshold_max");
                newMethod = new DistanceToSurface()
                {
                    MinThresshold = threshold_min * 100.0,
                    MaxThresshold = threshold_max * 100.0,
                    Surface = mapName,
                    Survey = DTMmodule
                };
            }

            if (newMethod == null)
            {
                return;
            }

            newMethod.IsAbsoluteMethod = p.IsAbsolute;

            p.CleaningMethods.Add(newMethod);
        }
    }
}
