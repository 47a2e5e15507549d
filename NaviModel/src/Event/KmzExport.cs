using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using NaviModel.UI;
using SharpKml.Dom;
using SharpKml.Engine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// Exporter class to support export of events in KMZ format.
    /// </summary>
    public class KmzExport
    {
        /// <summary>
        /// Writes the events under a selectable to a KMZ file after a program-feature check and a
        /// save-file dialog. ExportKMZ gathers the event types below the root, plus the root itself
        /// when it is an event type, and refuses any geodesy other than WGS84. GetFeature builds
        /// one folder per type, recursing into child types. Each event becomes a placemark with
        /// point, line or polygon geometry, and its dynamic and static values are stored as
        /// extended data.
        /// </summary>
        public static void onExportAsKMZ(ENMSelectable host)
        {
            // Returns without exporting when the KMZ export feature check fails.
            if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.EventingExportKmz, null))
                return;

            var filename = UI.GUI.saveFileDialog(host, ".kmz", "Export kmz");
            // A null filename ends the export with nothing written.
            if (filename == null)
                return;

            ExportKMZ(filename, host);
        }

        /// <summary>
        /// Exports selected events to a KMZ (KML compressed) file.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="root">Events in this selectable object will be exported.</param>
        private static void ExportKMZ(string filename, ENMSelectable root)
        {
            string label = root.GetLabel();
            List<EventType> lEventTypes = root.getSelectables<EventType>();
            // When root is itself an EventType it is appended, so its own events and child types
            // are exported as well.
            if (root is EventType eventType)
            {
                lEventTypes.Add(eventType);
            }

            Folder folder = new Folder
            {
                Name = label
            };
            bool success = false;

            // helmert stays null in this method, so GetFeature converts with the geodesy's
            // EN2LonLat_deg alone.
            Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform helmert = null;

            // Checked before any feature is built; a non-WGS84 geodesy shows an error and writes
            // no file.
            if (!GlobalSingleton.DataModel.GetGeodesy().IsWGS84)
            {
                EMessageBox.ShowError("Export to KMZ is currently not available for selected Geodesy.\nOnly WGS84 is supported at the moment", "Export error");
                return;
            }


            foreach (EventType eventType1 in lEventTypes)
            {
                var feature = GetFeature(eventType1, helmert);

                if (feature != null)
                {
                    folder.AddFeature(feature);
                    success = true;
                }
            }

            // GetFeature always returns a folder, so this exit happens only when lEventTypes is
            // empty; no file is written and no message is shown.
            if (!success)
            {
                return;
            }

            Document document = new Document
            {
                Id = "Document ID",
                Name = "Document Name"
            };
            document.AddFeature(folder);

            Kml kml = new Kml()
            {
                Feature = document
            };

            // Create truncates an existing file, so a shorter KMZ written over a longer
            // file leaves no trailing bytes from the old file.
            using (var kmz = KmzFile.Create(KmlFile.Create(kml, true)))
            {
                using (var stream = new FileInfo(filename).Create())
                {
                    kmz.Save(stream);
                }
            }

            // Reached only after the file stream has been written and closed.
            EUtil.showFileReadyMessage(filename, "KMZ export done", true, true);
        }

        private static SharpKml.Dom.Folder GetFeature(EventType eventType, Alvetro.MGeodesy.Definitions.CoordinateOperationMethods.HelmertTransform helmert = null)
        {
            var geo = GlobalSingleton.DataModel.GetGeodesy();

            // Default conversion from easting/northing to lon/lat degrees; with a Helmert
            // transform the result is projected forward as well.
            Func<EVector3D, EVector3D> enToLatLon = new Func<EVector3D, EVector3D>(geo.EN2LonLat_deg);
            if (helmert != null)
                enToLatLon = (vec) =>
                {
                    var latlon = geo.EN2LonLat_deg(vec);
                    return helmert.projectForward(latlon);
                };

            Folder eventTypeFolder = new Folder
            {
                Name = eventType.GetLabel()
            };

            // Child event types become nested folders ahead of this type's own placemarks.
            foreach (EventType eventType1 in eventType.m_Children.OfType<EventType>())
            {
                var child = GetFeature(eventType1, helmert);
                if (child != null)
                {
                    eventTypeFolder.AddFeature(child);
                }
            }

            foreach (Event ev in eventType.GetEvents())
            {
                Placemark eventFolder = new Placemark
                {
                    Name = string.Format("{0} ({1})", ev.GetName(), ev.GetLabel()),
                    ExtendedData = new ExtendedData(),
                };

                if (ev is IShapeGeometry shapeGeometry)
                {
                    // Shape points come in centimetres and are scaled to metres, e.g. (12345,
                    // 67890) cm becomes (123.45, 678.9) m.
                    var points_cm = shapeGeometry.getShape_abs_cm();
                    var points_m = points_cm.Select(x => x * 0.01).ToList();

                    var coords = new CoordinateCollection();

                    foreach (var point in points_m)
                    {
                        var enPos = enToLatLon(point);
                        // SharpKml's Vector takes latitude, longitude, altitude, so y goes first;
                        // every vertex gets the negated event z rather than its own height.
                        coords.Add(new SharpKml.Base.Vector(enPos.y, enPos.x, -ev.Location_m.z));
                    }

                    // A shape whose first and last points match is written as a polygon ring; any
                    // other shape becomes a LineString.
                    bool isPolygon = points_m.First().equalTo((points_m.Last()));

                    if (isPolygon)
                    {
                        eventFolder.Geometry = new SharpKml.Dom.Polygon
                        {
                            OuterBoundary = new OuterBoundary
                            {
                                LinearRing = new LinearRing
                                {
                                    Coordinates = coords
                                }
                            }
                        };
                    }
                    else
                    {
                        eventFolder.Geometry = new SharpKml.Dom.LineString
                        {
                            Coordinates = coords
                        };
                    }

                }
                else //Point type
                {
                    // Point events convert their own location, and the altitude is the negated z
                    // of the converted position.
                    var enPos = enToLatLon(ev.Location_m);

                    var coords = new SharpKml.Base.Vector(enPos.y, enPos.x, -enPos.z);

                    eventFolder.Geometry = new SharpKml.Dom.Point
                    {
                        Coordinate = coords
                    };
                }

                // Dynamic values are formatted for viewing with three decimals of time precision;
                // static values follow unformatted.
                var keys = ev.GetDynamicKeys();
                foreach (string key in keys)
                {
                    var val = ev.GetDynamicValueStringForViewing(ev.GetDynamicString(key), timePrecision: 3);
                    eventFolder.ExtendedData.AddData(new Data()
                    {
                        DisplayName = key,
                        Value = val
                    });
                }

                foreach (var item in ev.GetStaticValues())
                {
                    eventFolder.ExtendedData.AddData(new Data()
                    {
                        DisplayName = item.Key,
                        Value = item.Value
                    });
                }

                eventTypeFolder.AddFeature(eventFolder);
            }

            return eventTypeFolder;
        }

    }
}
