using Alvetro.Common.ESerializer;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace NaviModel.Event
{
    public partial class EventCollection
    {
        /// <summary>Initials of the user who owns the collection (the project owner who made it).</summary>
        public string EventCollectionOwner = "";

        /// <summary>The collection's own file, written whenever the collection is saved; null when it has none.</summary>
        public string EventCollectionFilePath;

        /// <summary>Write the collection's own file even when another user owns the collection.</summary>
        public bool overwriteEventCollectionOwnerSave;

        private bool m_bSavingOwnFile;

        /// <summary>The owner's initials set in the project settings (empty when none is set).</summary>
        public static string ProjectOwner => GlobalSingleton.DataModel?.projectSettings?.eventSettings?.s_MultiUserProjectOwner ?? "";

        public bool EventCollectionOwnerIsProjectOwner()
        {
            return (EventCollectionOwner ?? "") == ProjectOwner;
        }

        /// <summary>
        /// Writes the collection to its own file when it has one and the project owner owns it (or
        /// overwriting is asked for); the owner written is then the project owner.
        /// </summary>
        private void SerializeOwnerAndFile(ESerializer ser)
        {
            if (ser.IsSaving() && !m_bSavingOwnFile && !string.IsNullOrEmpty(EventCollectionFilePath)
                && (overwriteEventCollectionOwnerSave || EventCollectionOwnerIsProjectOwner()))
            {
                EventCollectionOwner = ProjectOwner;
                m_bSavingOwnFile = true;
                try { ESerializer.Save(EventCollectionFilePath, this); }
                finally { m_bSavingOwnFile = false; }
            }
            ser.SerializeString(ref EventCollectionOwner, "Owner", "");
            ser.SerializeString(ref EventCollectionFilePath, "FilePath", null);
        }

        /// <summary>Writes the video clips of the events (all when none are given), 10 s each, in a background command.</summary>
        public void OnVideoExport(List<Event> events)
        {
            var list = events ?? GetEvents();
            GlobalSingleton.CmdManager.Add("Export event videos", delegate (object o, Alvetro.Common.MGeometry.progressCallback cb)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    cb?.Invoke((double)i / list.Count, list[i].EModel.Name);
                    list[i].ExportVideos(10);
                }
            });
        }

        /// <summary>Writes the video stills of the events (all when none are given) in a background command.</summary>
        public void OnImageExport(List<Event> events)
        {
            var list = events ?? GetEvents();
            var exported = new HashSet<string>();
            GlobalSingleton.CmdManager.Add("Export event images", delegate (object o, Alvetro.Common.MGeometry.progressCallback cb)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    cb?.Invoke((double)i / list.Count, list[i].EModel.Name);
                    list[i].ExportVideoStills(exported);
                }
            });
        }

        /// <summary>Tells the event windows to show the collection's events again.</summary>
        public void RefreshAllEvents()
        {
            ProjectTree.EventManager.UpdateActiveChild();
        }

        /// <summary>The static values the program adds to every new event (creation time when the project settings ask for it).</summary>
        public static void AddNaviModelStaticProperties(Event ev)
        {
            if (!GlobalSingleton.DataModel.projectSettings.eventSettings.m_bAddStaticDateTimeNow)
                return;
            var now = DateTime.Now;
            ev.AddStaticValue("Creation Time (Local)", now.ToString("yyyy'/'MM'/'dd HH':'mm':'ss.fff", CultureInfo.InvariantCulture));
            ev.AddStaticValue("Creation Time (UTC)", now.ToUniversalTime().ToString("yyyy'/'MM'/'dd HH':'mm':'ss.fff", CultureInfo.InvariantCulture));
        }
    }
}
