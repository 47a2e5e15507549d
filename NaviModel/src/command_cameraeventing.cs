/*
 * Runs a deep-learning eventing job from an XML parameter file. It reads the parameters, checks
 * each input in a fixed order (export directory, event collection, track, camera, server, model)
 * and stops at the first bad one with an ArgumentException naming that XML element. It then loads
 * an optional event collection and a single track, picks one video or image-series camera from a
 * directory, connects to the DeepLearning server and writes log.csv plus EventCollection.xml into
 * the export directory. The same EventCollection seeds the event type tree, is passed to the
 * eventing job and is finally serialized.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using NaviModel.DeepLearning;
using NaviModel.Event;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace NaviModel
{
    class command_cameraeventing
    {
        /// <summary>
        /// Raw attribute values taken from the XML; nothing is checked here, so every field stays
        /// unvalidated until execute tests it.
        /// </summary>
        class CameraeventingParameters
        {
            public string eventCollectionPath;
            public string serverIP;
            public int serverPort;
            public string modelName;
            public string trackPath;
            public string trackTemplatePath;
            public string cameraDirectory;
            public string cameraName;
            public string exportPath;
        }

        public static void execute(string xmlFile)
        {

            // Parameters must be read first, because every later check and load uses them.
            CameraeventingParameters eventArgs = getParameters_cameraeventing(xmlFile);

            // exportPath
            if (string.IsNullOrWhiteSpace(eventArgs.exportPath) || !Directory.Exists(eventArgs.exportPath))
                throw new ArgumentException("<export/> attribute path=\"" + eventArgs.exportPath +
                    "\" does not correspond to a directory that exists.", "export");

            // Eventcollection
            EventCollection events = new EventCollection();
            // An empty collection path means starting from an empty EventCollection. A non-empty
            // path must name an existing file.
            if (!string.IsNullOrEmpty(eventArgs.eventCollectionPath))
            {
                if (!File.Exists(eventArgs.eventCollectionPath))
                    throw new ArgumentException("<event/> attribute collection=\"" + eventArgs.eventCollectionPath +
                        "\" does not correspond to a file that exists. Set collection=\"\" if no input collection should" +
                        " be used.", "event");
                else
                    events.LoadEvents(eventArgs.eventCollectionPath);
            }


            // Track

            if (string.IsNullOrWhiteSpace(eventArgs.trackPath) || !File.Exists(eventArgs.trackPath))
                throw new ArgumentException("<track/> attribute path=\"" + eventArgs.trackPath +
                    "\" does not correspond to a file that exists.", "track");

            List<ETrack> trackList = new List<ETrack>();
            // Without a template, the track file is loaded in its default format into one ETrack.
            // The out flag from LoadTrack is not used afterwards.
            if (string.IsNullOrEmpty(eventArgs.trackTemplatePath))
            {
                var track = new ETrack();
                bool uwViUsed;
                List<TrackRecord> data = ETrack.LoadTrack(eventArgs.trackPath, out uwViUsed);
                track.addData(data);
                trackList.Add(track);
            }
            else
            {
                // By this point trackTemplatePath is the full path built by
                // getParameters_cameraeventing under the common application data folder, so this
                // checks the installed template file.
                if (!File.Exists(eventArgs.trackTemplatePath))
                    throw new ArgumentException("<track/> attribute template=\"" + eventArgs.trackTemplatePath +
                        "\" does not correspond to a file that exists. Set template=\"\" to use default templating for" +
                        " track files.", "track");
                else
                    trackList.Add(ETrack.ImportTrackFromTemplate(eventArgs.trackTemplatePath, eventArgs.trackPath));
            }


            // Camera

            ENMSelectable selectedCameraNode = null;
            List<ENMSelectable> availableCameraNodes = new List<ENMSelectable>();
            // A camera directory is required even when only one camera could match.
            if (string.IsNullOrWhiteSpace(eventArgs.cameraDirectory))
                throw new ArgumentException("Missing <Camera/> with directory attribute in argument.", "Camera");
            if (!Directory.Exists(eventArgs.cameraDirectory))
                throw new ArgumentException("<Camera/> attribute directory=\"" + eventArgs.cameraDirectory +
                    "\" does not correspond to a directory that exists.", "Camera");

            // Videos are searched first. The image series search below runs only if no video was
            // selected.
            var videoManager = new VideoManager();
            videoManager.AddVideosNoGUI(eventArgs.cameraDirectory);
            // Each scanned video gets its duration computed and is recorded as a candidate. The
            // loop stops at the first name match, so later videos are never added to
            // availableCameraNodes.
            foreach (VideoManager.VideoType child in videoManager.m_Children)
            {
                VideoManager.FindVideoDuration(child);
                availableCameraNodes.Add(child);
                if (child.EModel.Name == eventArgs.cameraName)
                {
                    selectedCameraNode = child;
                    break;
                }
            }
            // With no camera name, a directory holding exactly one video selects it automatically.
            if (availableCameraNodes.Count == 1 && string.IsNullOrWhiteSpace(eventArgs.cameraName))
                selectedCameraNode = availableCameraNodes[0];

            if (selectedCameraNode == null)
            {
                var imageryManager = new ImagingSeriesManager();
                imageryManager._AddFolder(eventArgs.cameraDirectory);
                foreach (ImagingSeries child in imageryManager.m_Children)
                {
                    availableCameraNodes.Add(child);
                    if (child.EModel.Name == eventArgs.cameraName)
                    {
                        selectedCameraNode = child;
                        break;
                    }
                }
                // availableCameraNodes still holds the videos found earlier, so this auto-pick
                // fires only when there were no videos and exactly one image series. With two
                // videos, one series and no name, nothing is selected and the error below lists
                // all three names.
                if (availableCameraNodes.Count == 1 && string.IsNullOrWhiteSpace(eventArgs.cameraName))
                    selectedCameraNode = availableCameraNodes[0];
            }

            if (selectedCameraNode == null)
            {
                if (availableCameraNodes.Count == 0)
                    throw new ArgumentException("<Camera/> attribute directory=\"" + eventArgs.cameraDirectory +
                        "\" did not contain any video or image series, that could be loaded.", "Camera");
                // Lists the names of every candidate that was checked, to help the user correct
                // the name attribute.
                var availableCameraNames = availableCameraNodes.Select((o) => o.EModel.Name);
                throw new ArgumentException("<Camera/> attribute name=\"" + eventArgs.cameraName +
                    "\" did not match any video or image series cameras found in directory " +
                    string.Join(", ", availableCameraNames) + ".", "Camera");
            }


            // Deep Learning Server
            IPEndPoint address = new IPEndPoint(IPAddress.Parse(eventArgs.serverIP), eventArgs.serverPort);
            var dlConnection = new DeepLearningConnection(address, string.Format("{0}:{1}", eventArgs.serverIP,
                eventArgs.serverPort));
            if (!dlConnection.Connect())
                throw new ArgumentException(string.Format("<server/> attributes ip=\"{0}\" and port=\"{1}\" does not" +
                    " specify an available NaviSuite DeepLearning server for NaviModel to connect to.",
                    eventArgs.serverIP, eventArgs.serverPort), "server");

            // The cast throws InvalidCastException if the child is some other type. A null result
            // passes the cast and is caught below.
            var dlModels = (DeepLearningModel)dlConnection.GetChild(eventArgs.modelName);
            if (dlModels == null)
                throw new ArgumentException("<model/> attribute name=\"" + eventArgs.modelName +
                    "\" does not match any model available from the connected NaviSuite DeepLearning server.", "model");


            // Model and model output typetree

            var eventTypeTree = new DlEventTypeTree(events);
            // Event types are looked up for this model's name, so a collection built for another
            // model yields an empty dictionary.
            eventTypeTree.SetModel(dlModels.EModel.Name, null);
            Dictionary<Guid, List<DlEventType>> eventTypeDict = eventTypeTree.ToGuidDict();
            // If the collection defines no event types for the model, which includes the
            // empty-collection case, defaults are built from the model's class-tree JSON for the
            // camera nodes gathered above, and the dictionary is rebuilt.
            if (eventTypeDict.Count == 0)
            {
                var treeView = DlHelper.JsonStrToTreeView(dlModels.ClassTree, 0, 0);
                eventTypeTree.DefaultSetup(treeView, availableCameraNodes.Select((x) => (ESelectable)x).ToList());
                eventTypeDict = eventTypeTree.ToGuidDict();
            }
            if (eventTypeDict.Count == 0)
                throw new ArgumentException("<event/> attribute collection=\"" + eventArgs.eventCollectionPath +
                    "\" defaults could not be loaded for this model. Try providing an EventCollection or a different" +
                    " model.", "event");

            using (var eventManager = new EventManager())
            {
                // Runs detection over the track and the selected camera, writing its log to
                // log.csv in the export directory.
                DeepLearningVisualEventer.EventJobInner(events, dlModels, trackList, selectedCameraNode,
                    Path.Combine(eventArgs.exportPath, "log.csv"), eventTypeDict, null);

                ESerializer ssr = new ESerializer("", true);
                ssr.NMCLISetup("nmcli");
                // The output path and the overwrite flag must be set before Serialize, which
                // writes to EventCollectionFilePath.
                events.EventCollectionFilePath = Path.Combine(eventArgs.exportPath, "EventCollection.xml");
                events.overwriteEventCollectionOwnerSave = true;
                events.Serialize(ssr);
            }

        }

        /// <summary>
        /// Reads each value with an "Element/attribute" path under the root. Server/Port goes
        /// through getAttributeInt, while all other values are kept as strings.
        /// </summary>
        private static CameraeventingParameters getParameters_cameraeventing(string xmlFile)
        {
            var doc = XDocument.Load(xmlFile);

            var eventArgs = new CameraeventingParameters
            {
                eventCollectionPath = doc.Root.getAttributeString("Event/collection"),
                exportPath = doc.Root.getAttributeString("Export/path"),
                serverIP = doc.Root.getAttributeString("Server/IP"),
                serverPort = doc.Root.getAttributeInt("Server/Port"),
                modelName = doc.Root.getAttributeString("Model/Name"),
                cameraDirectory = doc.Root.getAttributeString("Camera/directory"),
                cameraName = doc.Root.getAttributeString("Camera/name"),
                trackPath = doc.Root.getAttributeString("Track/path"),
            };

            var trackTemplateRelative = doc.Root.getAttributeString("Track/template");
            // Stays null when no template is given, so execute's IsNullOrEmpty check chooses
            // default track loading.
            eventArgs.trackTemplatePath = null;
            if (string.IsNullOrEmpty(trackTemplateRelative))
                return eventArgs;

            // The template name is only a short name. For example, template="Default" resolves to
            // CommonApplicationData/ALVETRO/NaviModel Producer/ImportTemplates/Track.Default.txt.
            eventArgs.trackTemplatePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                "ALVETRO", "NaviModel Producer", "ImportTemplates", "Track." + trackTemplateRelative);
            // Appends .txt only when it is missing, so template="Default.txt" gives
            // Track.Default.txt and not Track.Default.txt.txt.
            if (!eventArgs.trackTemplatePath.EndsWith(".txt"))
                eventArgs.trackTemplatePath += ".txt";

            return eventArgs;
        }
    }
}
