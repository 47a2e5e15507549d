/*
 * Recognizes dropped XML files that look like event documents and offers a "Load Events" action
 * for them. When that action runs, each file is loaded. If the element owning any GUID tag already
 * resolves to an item in the data model, the user is asked whether to continue. On Continue, the
 * collection, tablet-node and event-type GUIDs are regenerated and event-type references are
 * rewritten to match, and the result is saved to a temp file that is loaded in its place. ObjFac
 * serves preset children for EventType records and passes all other type names to the data model.
 */
using Alvetro.Common.ESerializer;
using Alvetro.GeneralObject;
using Alvetro.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static Alvetro.Utils.EUtil;

namespace NaviModel.Event
{
    internal class EventingDropActionHandler
    {
        /// <summary>
        /// A file qualifies only if it exists, has the extension ".xml", and its first or second
        /// line starts with "&lt;Events VERSION=", so one leading line such as an XML declaration
        /// is tolerated.
        /// </summary>
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            var eventFiles = new List<EFileInfo>();
            foreach (var f in di.Files)
            {
                if (f.Exists && (f.FileExtension == ".xml"))
                {
                    if (f.GetLine(0).StartsWith("<Events VERSION=") || f.GetLine(1).StartsWith("<Events VERSION="))
                    {
                        eventFiles.Add(f);
                    }
                }
            }
            // The matching files are registered together under one caption, with
            // onDropEventingXmlFiles as the callback that receives them.
            da.Add(eventFiles, "Load Events", onDropEventingXmlFiles);
        }

        private static void onDropEventingXmlFiles(IEnumerable<EFileInfo> fs)
        {
            foreach (var f in fs)
            {
                // Load file, check if Guids exist in project already and ask for user input
                try
                {
                    // If anything fails here, the error is logged and loading still proceeds below
                    // with whatever f.fn holds at that point, which is the original path unless
                    // the temp save already completed.
                    try
                    {
                        var conflictFound = false;
                        var evXml = XDocument.Load(f.fn);
                        // The scan stops at the first GUID whose owning element already exists in
                        // the project.
                        foreach (var evElement in evXml?.Descendants("GUID"))
                        {
                            var currentGuid = SyncRoot.GetElementGuid(evElement.Parent);
                            if (GlobalSingleton.DataModel.GetSelectableByGUID(currentGuid) != null)
                            {
                                conflictFound = true;
                                break;
                            }
                        }

                        if (conflictFound)
                        {
                            // Index 0 is "Continue"; choosing Cancel returns from the whole
                            // method, so any remaining dropped files are not loaded either.
                            if (EMessageBox.ShowWarning(
                                "This Document has conflicting Guids with current content in project tree" + "\n" +
                                "Edit Guids in File, and continue?" + "\n" +
                                "NB: This could unlink Event Tablet references" + "\n" +
                                "These might need to be relinked manually", $"Error loading {f.fn}", "Continue|Cancel") == 0)
                            {
                                // Update collection guid
                                var collectionGuidElement = evXml?.Descendants("Events")?.FirstOrDefault()?.Descendants("GUID")?.FirstOrDefault();
                                // The first GUID under the first Events element is treated as the
                                // collection's own identity.
                                collectionGuidElement.Value = Guid.NewGuid().ToString();

                                // The reference elements are gathered before any GUID changes so
                                // they can still be matched against the old event-type values.
                                List<XElement> eventTypeGuidReferenceElements = evXml?
                                    .Descendants("EventTabletNode").FirstOrDefault()?
                                    .Descendants("EventTypeGuid").ToList();
                                eventTypeGuidReferenceElements?.AddRange(evXml?.Descendants("EventTabletNode")?.FirstOrDefault()
                                    ?.Descendants("eventType")?.ToList());

                                // Update reference element guid, so the guid doesn't correlate with the tablet node
                                evXml?.Descendants("EventTabletNode")?.FirstOrDefault()
                                    ?.Descendants("GUID")?.FirstOrDefault()?.SetValue(Guid.NewGuid().ToString());

                                // Assign new guids to the event types and to the references pointing at them
                                var allEventTypeGuidElementsToChange = evXml?.Descendants("EventType")?.Descendants("GUID")
                                    ?.ToList();
                                if (allEventTypeGuidElementsToChange is { })
                                {
                                    // Matching must happen before SetValue: if an event type's
                                    // GUID is "A", the references whose value is "A" are captured
                                    // first, and then the type and those references all receive
                                    // the same new GUID.
                                    foreach (var typeGuid in allEventTypeGuidElementsToChange)
                                    {
                                        var guid = Guid.NewGuid();
                                        var matchingEventTypeReferences =
                                            eventTypeGuidReferenceElements?.Where(o => o.Value == typeGuid.Value)
                                                .ToList();
                                        typeGuid.SetValue(guid.ToString());
                                        matchingEventTypeReferences?.ForEach(o => o.SetValue(guid.ToString()));
                                    }
                                }

                                //Save data to temp file and load
                                var tempFileName = getTempFileName(".tmp");
                                evXml?.Save(tempFileName);
                                // Redirecting f.fn makes LoadEvents read the rewritten temp copy
                                // and leaves the dropped file on disk unchanged.
                                f.fn = tempFileName;
                            }
                            else return;
                        }
                    }
                    catch (Exception e)
                    {
                        GlobalSingleton.LogError($"Couldn't load file {f.fn}. {e.Message}");
                    }

                    var ec = new EventCollection();
                    ec.LoadEvents(f.fn);
                    // A collection becomes the active child only when it is the sole dropped file
                    // and its owner matches the project owner; the event window's tabs are rebuilt
                    // only if that window is visible.
                    if (fs.Count() == 1 && ec.EventCollectionOwnerIsProjectOwner())
                    {
                        ProjectTree.EventManager.ActiveChild = ec;
                        if (GlobalSingleton.MF._EventWindow.Visible)
                        {
                            GlobalSingleton.MF._EventWindow.CreateTabs();
                        }
                    }

                    // Every loaded collection is added to the event manager, whether or not it was
                    // made active.
                    GlobalSingleton.DataModel.GetEventManager(true).AddChild(ec);
                    ProjectTree.EventManager.AddDynamicPropertiesToEventCollection(ec);
                }
                catch (Exception e)
                {
                    GlobalSingleton.LogError($"Couldn't load file {f.fn}. {e.Message}");
                }
            }
        }

        /// <summary>
        /// Factory class for deserializing objects
        /// </summary>
        public class ObjFac : IObjectFactory
        {
            /// <summary>
            /// Index of the next entry in m_Children to hand out, advanced once per EventType
            /// request.
            /// </summary>
            private int i;
            private ArrayList m_Children;

            public ObjFac(ArrayList m_Children)
            {
                this.m_Children = m_Children;
            }

            /// <summary>
            /// For other type names, DataModel.objfac is cleared for the duration of the call so
            /// the data model builds the object without the installed factory, and it is restored
            /// afterwards. EventType requests get successive m_Children entries, and null once the
            /// list runs out or an entry is not ESerializable.
            /// </summary>
            public ESerializable CreateSerializable(string sTypeName, string guid)
            {
                if (sTypeName != EventType.s_GetTypeName())
                {
                    IObjectFactory thofac = GlobalSingleton.DataModel.objfac;
                    GlobalSingleton.DataModel.objfac = null;
                    ESerializable ser = GlobalSingleton.DataModel.CreateSerializable(sTypeName, guid);
                    GlobalSingleton.DataModel.objfac = thofac;
                    return ser;
                }

                if (i >= m_Children.Count)
                {
                    return null;
                }

                return m_Children[i++] as ESerializable;
            }
        }
    }
}
