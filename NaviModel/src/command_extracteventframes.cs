/*
 * Extracts video frames for imported events and writes them to an export folder, with optional
 * zipping and checksums for upload. Parameters come straight from attributes of the command file,
 * and template names are resolved into a fixed ImportTemplates folder. execute imports the track
 * and the event collection first, then returns quietly if the video folder is missing. Otherwise
 * it registers the videos and their durations, gathers the events of every event type, prepares
 * them as tasks and lets EventCollection fetch the images, using the track.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.ProjectTree;
using NaviModel.VideoImaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ImportTemplate = NaviModel.ProjectTree.EventManager.ImportTemplate;

namespace NaviModel
{
    public class command_extracteventframes
    {
        private class ExtractEventFramesParameters
        {
            public string EventPath;
            public string EventTemplate;
            public string ExportPath;
            public string TrackPath;
            public string TrackTemplatePath;
            public bool UploadImages;
            public string VideoPath;
        }

        public static void execute(string xmlFile)
        {
            var p = GetParameters_extracteventframes(xmlFile);
            // Track and events are imported before the video folder is checked, so errors in these
            // inputs surface even when no frames would be extracted.
            var track = ETrack.ImportTrackFromTemplate(p.TrackTemplatePath, p.TrackPath);
            var eventcollection = ImportEventCollection(p);

            // A missing video folder ends the command with no output and no error.
            if (!Directory.Exists(p.VideoPath))
            {
                return;
            }

            VideoManager videoManager = new VideoManager();
            videoManager.AddVideos(p.VideoPath);
            // Durations are looked up for each video type before images are requested.
            foreach (NaviModel.ProjectTree.VideoManager.VideoType videoType in videoManager.m_Children)
            {
                NaviModel.ProjectTree.VideoManager.FindVideoDuration(videoType);
            }

            List<NaviModel.Event.Event> eventsToExport = new List<NaviModel.Event.Event>();

            // Only children that are EventType contribute events; any other children are ignored.
            foreach (var child in eventcollection.m_Children.OfType<EventType>())
            {
                eventsToExport.AddRange(child.GetEvents());
            }

            var eventsWithTasks = EventCollection.SetupEventsForTasks(eventsToExport);
            // Passed in empty; GetEventImages receives it as its list of searched imaging series.
            List<ImagingSeries> searchedSeries = new List<ImagingSeries>();

            if (!Directory.Exists(p.ExportPath))
            {
                Directory.CreateDirectory(p.ExportPath);
            }

            var progressForm = EventCollection.ProgressFormSetup("Machine Learning", "Doing work");
            EventCollection.GetEventImages(eventsWithTasks, p.ExportPath, searchedSeries, progressForm, track);


            if (p.UploadImages)
            {
                // The zip and checksum task is waited on synchronously, so the command returns
                // only after it finishes.
                EventCollection.ZipAndMd5Operation(p.ExportPath, progressForm).Wait();
            }

        }

        /// <summary>
        /// The template is loaded from its file with a fresh ImportResult attached, then
        /// EventManager reads the event file through it.
        /// </summary>
        private static EventCollection ImportEventCollection(ExtractEventFramesParameters p)
        {
            var it = new ImportTemplate();
            var result = new ImportResult();
            it.result = result;
            var s = new ESerializer(p.EventTemplate);
            s.Load(it, "ImportTemplate", null);

            var eventManager = new EventManager();
            var ec = eventManager.LoadEventCollectionFromTemplate(it, p.EventPath);
            return ec;
        }

        /// <summary>
        /// Attribute keys are element/attribute pairs. A base path without a trailing slash gets a
        /// backslash, so Path.Combine joins the event, track and video paths under it. The export
        /// path gets the same trailing slash but is not combined with the base.
        /// </summary>
        private static ExtractEventFramesParameters GetParameters_extracteventframes(string xmlFile)
        {
            var doc = XDocument.Load(xmlFile);
            string basePath = doc.Root.getAttributeString("Base/path");
            string eventPath = doc.Root.getAttributeString("Event/path");
            string eventTemplate = doc.Root.getAttributeString("Event/template");
            string exportPath = doc.Root.getAttributeString("Export/path");
            string trackPath = doc.Root.getAttributeString("Track/path");
            string trackTemplate = doc.Root.getAttributeString("Track/template");
            bool upload = doc.Root.getAttributeBool("Upload/upload");
            string videoPath = doc.Root.getAttributeString("Video/path");

            if (!basePath.EndsWith("\\") && !basePath.EndsWith("/"))
            {
                basePath += "\\";
            }

            // Template names are resolved in a fixed folder with a prefix, e.g. name "Default"
            // becomes "Event Collection.Default.txt" there; a name already ending in .txt gets no
            // second suffix.
            eventTemplate = @"C:\ProgramData\ALVETRO\NaviModel Producer\ImportTemplates\" + "Event Collection" + "." + eventTemplate;

            if (!eventTemplate.EndsWith(".txt"))
            {
                eventTemplate += ".txt";
            }

            if (!exportPath.EndsWith("\\") && !exportPath.EndsWith("/"))
            {
                exportPath += "\\";
            }

            // The track template uses the same folder with a "Track." prefix.
            string trackTemplatePath = @"C:\ProgramData\ALVETRO\NaviModel Producer\ImportTemplates\" + @"Track." + trackTemplate;

            if (!trackTemplatePath.EndsWith(".txt"))
            {
                trackTemplatePath += ".txt";
            }

            return new ExtractEventFramesParameters()
            {
                EventPath = Path.Combine(basePath, eventPath),
                EventTemplate = eventTemplate,
                ExportPath = exportPath,
                TrackPath = Path.Combine(basePath, trackPath),
                TrackTemplatePath = trackTemplatePath,
                UploadImages = upload,
                VideoPath = Path.Combine(basePath, videoPath)
            };
        }
    }
}
