/*
 * Keeps, per event collection, a library that maps a static property name (such as Comments,
 * Source, Classification or Status) to event type names and the distinct text values used for
 * them. The library is built by scanning the collection's events for those static properties and
 * splitting their values on a one-character separator. New values are merged into the existing
 * entries rather than replacing them. Lookups go through EventLibraryInfomation, which reads the
 * parent collection's library and harvests from events when a property is missing. The library can
 * be exported to a text file with a help block, edited externally and loaded back through
 * ESerializer, whose save and load paths share one "name|values" entry format; two plain DTO
 * classes describe events and images for System.Text.Json.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.dynamicGridContent;
using Alvetro.Utils;
using Google.Protobuf;
using NaviModel.ProjectTree;
using static NaviModel.ProjectSettings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.Event
{
    /// <summary>
    /// Six default value names that AddDefaultSourcesToInformationLibrary adds under the Source
    /// property for each event type of a collection.
    /// </summary>
    public class SourceLibrary
    {

        public static readonly string SourcePropertyDTMName = "DTM"; 
        public static readonly string SourcePropertyVideoName = "Video";
        public static readonly string SourcePropertyRocksName = "Rocks";
        public static readonly string SourcePropertyPipeName = "Pipe";
        public static readonly string SourcePropertyAutomaticName = "Automatic";
        public static readonly string SourcePropertyManualName = "Manual";
    }
    /// <summary>
    /// Static entry points that read and seed per-collection information libraries; each getter
    /// resolves a selection to one or more collections and reads one static property's value lists
    /// from them.
    /// </summary>
    public class EventLibraryInfomation
    {
        /// <summary>
        /// These four names are the default contents of
        /// InformationLibrary._InformationLibrariesStaticNames and become the library's keys, which
        /// also name the elements in exported files.
        /// </summary>
        public static readonly string StaticPropertyCommentsName = "Comments";

        public static readonly string StaticPropertyClassificationName = "Classification";

        public static readonly string StaticPropertySourceName = "Source";

        public static readonly string StaticPropertyStatusName = "Status";

        /// <summary>
        /// This method finds the comments that a specific event or all events in a collection have in the information library
        /// </summary>
        public static List<string> GetComments(ENMSelectable sel)
        {
            List<string> ret = new List<string>();

            // A selection that is an EventCollection is excluded here so it reaches the collection
            // branch, which merges the lists of all its event types.
            if (sel is EventType && !(sel is EventCollection))
            {
                return GetComments(StaticPropertyCommentsName,(sel as EventType));
            }

            if (sel is EventCollection)
            {
                return GetComments(StaticPropertyCommentsName, (sel as EventCollection));
            }

            // For the event manager the per-collection lists are concatenated without a final
            // Distinct, so a value used in two collections appears twice.
            if (sel is EventManager eventManager)
            {
                foreach (EventCollection ec in eventManager.getSelectables<EventCollection>())
                {
                    ret.AddRange(GetComments(StaticPropertyCommentsName, ec));
                }
                return ret;
            }

            // Any other selection, including null, yields an empty list.
            return new List<string>();
        }

        /// <summary>
        /// Collects the values of every event type under the collection and drops duplicates in
        /// first-seen order, e.g. ["a","b"] and ["b","c"] give ["a","b","c"].
        /// </summary>
        private static List<string> GetComments(string propertyName, EventCollection ec)
        {
            List<string> ret = new List<string>();


            foreach (EventType et in ec.getSelectables<EventType>())
            {
                ret.AddRange(GetComments(propertyName, et));
            }

            return ret.Distinct().ToList();
        }

        /// <summary>
        /// Same dispatch as GetComments, but it passes the Source property to the same lookup
        /// overloads.
        /// </summary>
        public static List<string> GetSources(ENMSelectable sel)
        {
            List<string> ret = new List<string>();

            if (sel is EventType && !(sel is EventCollection))
            {
                return GetComments(StaticPropertySourceName, (sel as EventType));
            }

            if (sel is EventCollection)
            {
                return GetComments(StaticPropertySourceName, (sel as EventCollection));
            }

            if (sel is EventManager eventManager)
            {
                foreach (EventCollection ec in eventManager.getSelectables<EventCollection>())
                {
                    ret.AddRange(GetComments(StaticPropertySourceName, ec));
                }
                return ret;
            }

            return new List<string>();
        }

        /// <summary>
        /// Same dispatch as GetComments, reading the Classification property.
        /// </summary>
        public static List<string> GetClassifications(ENMSelectable sel)
        {
            List<string> ret = new List<string>();

            if (sel is EventType && !(sel is EventCollection))
            {
                return GetComments(StaticPropertyClassificationName, (sel as EventType));
            }

            if (sel is EventCollection)
            {
                return GetComments(StaticPropertyClassificationName, (sel as EventCollection));
            }

            if (sel is EventManager eventManager)
            {
                foreach (EventCollection ec in eventManager.getSelectables<EventCollection>())
                {
                    ret.AddRange(GetComments(StaticPropertyClassificationName, ec));
                }
                return ret;
            }

            return new List<string>();
        }
        /// <summary>
        /// Same dispatch as GetComments, reading the Status property.
        /// </summary>
        public static List<string> GetStatusList(ENMSelectable sel)
        {
            List<string> ret = new List<string>();

            if (sel is EventType && !(sel is EventCollection))
            {
                return GetComments(StaticPropertyStatusName, (sel as EventType));
            }

            if (sel is EventCollection)
            {
                return GetComments(StaticPropertyStatusName, (sel as EventCollection));
            }

            if (sel is EventManager eventManager)
            {
                foreach (EventCollection ec in eventManager.getSelectables<EventCollection>())
                {
                    ret.AddRange(GetComments(StaticPropertyStatusName, ec));
                }
                return ret;
            }

            return new List<string>();
        }

        /// <summary>
        /// Returns the value list stored for the event type's EModel.Name under the given property
        /// in the parent collection's library. A null library, a missing property or event type, or
        /// any exception during the name lookup gives an empty list.
        /// </summary>
        public static List<string> GetComments(string staticProperty, EventType eventType)
        {
            List<string> ret = new List<string>();
            EventCollection collection = eventType.getParent<EventCollection>();
            EventTypeInformation tempInfo = new EventTypeInformation();

            if (collection.InformationLibrary == null) return new List<string>();
            // When the property is absent, values harvested from the collection's events are
            // merged in and the lookup is retried once; the merge only adds entries.
            if (!collection.InformationLibrary.TryGetValue(staticProperty, out tempInfo))
            {
                collection.InformationLibrary.FetchInformationEventCollection(collection);
                if (!collection.InformationLibrary.TryGetValue(staticProperty, out tempInfo))
                {
                    return new List<string>();
                }
            }
            try
            {

                string name = eventType.EModel.Name;
                if (tempInfo != null && tempInfo.ContainsKey(name))
                {
                    // This is the list held by the library itself, so a caller that adds to it
                    // changes the library.
                    ret = tempInfo[name];
                }
            }
            catch (Exception e)
            {

            }

            return ret;
        }

        /// <summary>
        /// For each event type in the collection, the six SourceLibrary names are added as Source
        /// values through the collection's AddCommentToInformationLibrary.
        /// </summary>
        public static void AddDefaultSourcesToInformationLibrary(EventCollection ec)
        {
            foreach (EventType et in ec.getSelectables<EventType>())
            {
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyDTMName);
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyVideoName);
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyRocksName);
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyPipeName);
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyAutomaticName);
                ec.AddCommentToInformationLibrary(StaticPropertySourceName, et, SourceLibrary.SourcePropertyManualName);
            }
        }

        
        public static void SetDefaultSources()
        {
        }

        /// <summary>
        /// Ensures all four properties have an entry for the event type, starting empty, and
        /// creates the library if needed. It then seeds the default Source values for every event
        /// type in the collection, not only et. A null collection leaves everything unchanged.
        /// </summary>
        public static void AddDefaultCommentLibraries(EventCollection collection, EventType et)
        {
            if (collection == null)
            {
                return;
            }
            
            InformationLibrary.AddLibraryToInformationLibrary(collection, et, StaticPropertyCommentsName);
            InformationLibrary.AddLibraryToInformationLibrary(collection, et, StaticPropertySourceName);
            InformationLibrary.AddLibraryToInformationLibrary(collection, et, StaticPropertyClassificationName);
            InformationLibrary.AddLibraryToInformationLibrary(collection, et, StaticPropertyStatusName);
            AddDefaultSourcesToInformationLibrary(collection);
        }
    }

    /// <summary>
    /// Maps an event type name to its list of values for one static property.
    /// </summary>
    public class EventTypeInformation : Dictionary<string, List<string>>
    {
    }

    /// <summary>
    /// Maps a static property name to per-event-type value lists for one event collection, and
    /// serializes itself through ESerializer as "EventTypeName|value;value" string lists.
    /// </summary>
    public class InformationLibrary : Dictionary<string, EventTypeInformation>, ESerializable, IPropertyHost
    {
        /// <summary>
        /// Only the first non-whitespace character is used for splitting and joining values; the
        /// grid editor trims it to one character and replaces "|" with ";".
        /// </summary>
        public string CommentSeparator = ";";

        /// <summary>
        /// Static properties that are harvested from events, read back from files and kept as keys
        /// by the public AddInfoToLibraryForStaticProperty; the constructor seeds the four
        /// EventLibraryInfomation names and the user can edit the list.
        /// </summary>
        public List<string> _InformationLibrariesStaticNames = new List<string>();

        public InformationLibrary()
        {
            _InformationLibrariesStaticNames = new List<string> { EventLibraryInfomation.StaticPropertyCommentsName, EventLibraryInfomation.StaticPropertyStatusName, EventLibraryInfomation.StaticPropertyClassificationName, EventLibraryInfomation.StaticPropertySourceName };
        }

        /// <summary>
        /// Replaces all entries with those of infoLib; the EventTypeInformation objects are shared
        /// with infoLib, not copied.
        /// </summary>
        private void SetInformationLibrary(InformationLibrary infoLib)
        {
            this.Clear();
            foreach (var node in infoLib)
            {
                this.Add(node.Key, node.Value);
            }
        }

        /// <summary>
        /// An empty library is first filled from the collection's events, and if the collection has
        /// no children nothing is written and "" is returned. The library is then saved under the
        /// "InformationLibrary" tag, either to a fixed temp file in the event folder or to a path
        /// chosen in a save dialog. A failure while inserting the help block is logged and the path
        /// is still returned.
        /// </summary>
        public string ExportCommentsForEventTypesToFile(EventCollection ec, bool useTempFilePath = false, bool showReadyFileMessage = true)
        {
            if (this.Count == 0)
            {
                var eil = SearchEventCollectionForInformation(ec);
                if (eil == null) return "";
                SetInformationLibrary(eil);
            }

            var filePath = Path.Combine(EventManager.GetFolderPath(true), "tempCommentsFile.txt");

            if (!useTempFilePath)
                filePath = EFile.saveFileDialog("Messages For Event Types|*.txt", EventManager.GetFolderPath(true), "ExportCommentsPath");

            var eser = new ESerializer(filePath);
            eser.Save(this, "InformationLibrary");
            try
            {
                WriteHelpTextComment(filePath);
            }
            catch (Exception e)
            {
                ECrashLog.writeLogLine(e.ToString() ?? "");
            }

            if(showReadyFileMessage)
                EUtil.showFileReadyMessage(filePath, "File Exported", true, true);
            return filePath;
        }

        /// <summary>
        /// Keeps the file's first line at the top and places the help block right after it, ahead
        /// of the remaining lines. The block shows the expected layout: one element per property
        /// with spaces in its name written as underscores, each entry being an event type name, a
        /// "|", and values joined by the separator. An empty file makes Lines[0] throw, which the
        /// export catches and logs.
        /// </summary>
        private static void WriteHelpTextComment(string filePath)
        {
            string comment =
                "\n\n<!--\n" +
                "<CommentSeparator>;</CommentSeparator><InformationLibrariesStaticNames>Static_Property|Use Underscore For Spaces</InformationLibrariesStaticNames>\n" +
                "<Static_Property>\n" +
                "\t<S> Last Level Event Type Name | Text String; Delimiter; set in Event Settings; comment </S>\n" +
                "<\\Static_Property>\n" +
                "<Use_Underscore_For_Spaces>\n" +
                "\t<S> Last Level Event Type Name | Text String; Delimiter; set in Event Settings; comment </S>\n" +
                "\t<S> A Different Last Level Event Type Name | 1;2;3;4 </S>\n" +
                "<\\Use_Underscore_For_Spaces>\n" +
                "-->\n\n";

            List<string> Lines = File.ReadAllLines(filePath).ToList();

            var line1 = Lines[0];

            Lines.RemoveAt(0);

            var newList = new List<string> { line1, comment };

            newList.AddRange(Lines);

            File.WriteAllLines(filePath, newList);



        }

        /// <summary>
        /// Edit mode skips the New/Existing/Cancel prompt and takes the New path: the library is
        /// exported to the fixed temp file without a ready message, opened with
        /// EUtil.startProcessModal, and then read back from the same file.
        /// </summary>
        public static void EditInformationLibrary(EventCollection ec)
        {
            ec.InformationLibrary.ImportInformationLibraryFromFileUserInterface(ec,true);
        }

        /// <summary>
        /// Shows the prompt: New exports the current library and opens it for editing before
        /// loading it back, Existing loads a file the user picks.
        /// </summary>
        public void ImportInformationLibraryFromFile(EventCollection ec)
        {
            ImportInformationLibraryFromFileUserInterface(ec);

        }



        /// <summary>
        /// Harvests values from the collection's events and merges them in; an empty library is
        /// simply replaced. Otherwise missing properties and event types are added whole, and for
        /// pairs already present only values not yet stored are appended, so nothing is removed.
        /// E.g. stored Comments/Rock ["big"] merged with ["big","wet"] gives ["big","wet"]. A null
        /// harvest, from a collection with no children, leaves the library unchanged.
        /// </summary>
        public void FetchInformationEventCollection(EventCollection ec)
        {
            var val = SearchEventCollectionForInformation(ec);
            if (val == null) return;
            if (this.Any())
            {
                foreach (var dict in val)
                {
                    if (!this.TryGetValue(dict.Key, out var dict2))
                    {
                        this.Add(dict.Key, dict.Value);
                    }
                    else
                    {
                        foreach (KeyValuePair<string, List<string>> comments in dict.Value)
                        {
                            if (!dict2.TryGetValue(comments.Key, out var eventsWithCommentsForType))
                            {
                                this[dict.Key].Add(comments.Key, comments.Value);
                            }
                            else
                            {
                                foreach (string str in comments.Value)
                                {
                                    if (!this[dict.Key][comments.Key].Contains(str))
                                    {
                                        this[dict.Key][comments.Key].Add(str);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                SetInformationLibrary(val);
            }
        }

        private void ImportInformationLibraryFromFileUserInterface(EventCollection ec, bool edit = false)
        {
            // Indexes follow the button order, 0 New, 1 Existing, 2 Cancel; in edit mode the value
            // stays 0.
            var useReplace = 0;
            if(!edit)
                useReplace = EMessageBox.Show("Import Comments For Event Types","Comments","New|Existing|Cancel");
            if (useReplace == 2) return;

            string filePath; 

            if (useReplace == 0)
            {
                // edit doubles as useTempFilePath, so editing always writes to the fixed temp file
                // while New from the prompt asks for a save path.
                filePath = ExportCommentsForEventTypesToFile(ec, edit,false);
                if (string.IsNullOrEmpty(filePath)) return;
                EUtil.startProcessModal(filePath);
            }
            else
            {
                filePath = EUtil.showOpenFileDialog(GlobalSingleton.DataModel._ProjectFilePath, "eventType_popupcheetsheet", "JSON (*.json)|*.json|.json|Messages For Event Types|*.txt");
                if (string.IsNullOrEmpty(filePath)) return;
            }



            

            try
            {
                // Loading runs as a command and WaitForFinished(true) blocks here until it ends; a
                // read error inside shows an error box, and exceptions around the command are
                // ignored.
                GlobalSingleton.CmdManager.Add("Loading Comments File...", new simpleCommand((object o, progressCallback p) =>
                {
                    try
                    {
                        // The file is read only when its extension is .txt, compared ignoring
                        // case.
                        if (Path.GetExtension(filePath).Equals(@".txt", StringComparison.CurrentCultureIgnoreCase))
                        {
                            LoadSerializedInformationLibraryFromTxtFile(filePath);
                        }
                        
                    }
                    catch (Exception e)
                    {
                        EMessageBox.ShowError("Comment File corrupted","Reading Comment File failed");
                    }
                })).WaitForFinished(true);
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Fills this instance from the file under the "InformationLibrary" tag and returns it.
        /// </summary>
        private InformationLibrary LoadSerializedInformationLibraryFromTxtFile(string filePath)
        {
            ESerializer eser = new ESerializer(filePath);
            eser.Load(this, "InformationLibrary", GlobalSingleton.DataModel);
            return this;

        }

        /// <summary>
        /// Builds a fresh library: events with a non-empty value for any listed property are
        /// selected, then each distinct parent event type of the collection's events gets an entry
        /// for every listed property, possibly an empty list. If that yields nothing, as with a
        /// collection that has no events, defaults are filled instead. Returns null when the
        /// collection has no children.
        /// </summary>
        private InformationLibrary SearchEventCollectionForInformation(EventCollection ec)
        {
            var staticProperties = _InformationLibrariesStaticNames;

            var eventsWithComments = ec.GetEvents().Where(o => staticProperties.Any(
                        staticProperty => o.ContainsStatic(staticProperty) && !string.IsNullOrEmpty(o.GetStaticValue(staticProperty, true)))).ToList();

            if (ec.m_Children == null) return null;
            InformationLibrary commentsForEventType = new InformationLibrary();
            var eventTypes = ec.GetEvents().Select(e => e.m_Parent as EventType).Distinct();
            foreach (var et in eventTypes)
            {
                ExtractInfoForEventType(staticProperties, eventsWithComments, commentsForEventType, et);
            }

            if (!commentsForEventType.Any())
                FillEventCommentLibraryWithDefaults(ec, staticProperties, commentsForEventType);
            return commentsForEventType;
        }

        /// <summary>
        /// Leaf event types are those with no child EventType; only those for which
        /// StaticValueExist holds get an empty entry, while each listed property gets an
        /// EventTypeInformation even if it stays empty.
        /// </summary>
        private static void FillEventCommentLibraryWithDefaults(EventCollection ec, List<string> staticProperties, InformationLibrary commentsForEventType)
        {
            foreach (var staticProperty in staticProperties)
            {
                var availableEventTypes = ec.getSelectables<EventType>().Where(o =>
                             o.getSelectables<EventType>().Count == 0).Distinct();

                EventTypeInformation eti = new EventTypeInformation();

                foreach (var et in availableEventTypes)
                {
                    if (et.StaticValueExist(staticProperty))
                        eti[et.EModel.Name] = new List<string>();
                }

                commentsForEventType[staticProperty] = eti;
            }
        }

        /// <summary>
        /// An exception for one property stops the remaining properties for this event type and is
        /// swallowed, so the other event types are still processed.
        /// </summary>
        private void ExtractInfoForEventType(List<string> staticProperties, List<Event> eventsWithComments, InformationLibrary commentsForEventType, EventType eventType)
        {
            try
            {
                foreach (var staticProperty in staticProperties)
                {
                    AddInfoForStaticProperty(eventsWithComments, commentsForEventType, eventType, staticProperty);
                }
            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Takes this type's events that passed the any-property filter, reads this property's
        /// value, drops blank values and duplicates, then splits and stores them. Because the
        /// filter matched any property, an event can still have a blank value for this one.
        /// </summary>
        private void AddInfoForStaticProperty(List<Event> eventsWithComments, InformationLibrary commentsForEventType, EventType eventType, string staticProperty)
        {
            var eventsWithCommentsForType = eventType.GetEvents().Where(eventsWithComments.Contains)
            .Select(o => o.GetStaticValue(staticProperty, false)).Where(s => !string.IsNullOrWhiteSpace(s))
            .Distinct().ToList();

            AddInfoToLibraryForStaticProperty(commentsForEventType, eventType.EModel.Name, staticProperty, eventsWithCommentsForType);
        }

        /// <summary>
        /// When the key count differs from the configured name list, keys not in the list are
        /// removed and the library is re-merged from the collection's events before the values are
        /// added. E.g. names [Comments, Status] with keys Comments, Status and Old: Old is removed,
        /// then fetching adds anything missing.
        /// </summary>
        public void AddInfoToLibraryForStaticProperty(EventCollection ec, string eventType, string staticProperty, List<string> eventsWithCommentsForType)
        {
            if (this.Count != _InformationLibrariesStaticNames.Count)
            {
                foreach (var key in Keys.ToList())
                {
                    if (!_InformationLibrariesStaticNames.Contains(key))
                        Remove(key);
                }
                FetchInformationEventCollection(ec);
            }

            AddInfoToLibraryForStaticProperty(this,eventType, staticProperty , eventsWithCommentsForType);
        }


        private void AddInfoToLibraryForStaticProperty(InformationLibrary commentsForEventType, string eventType, string staticProperty, List<string> eventsWithCommentsForType)
        {
            var separator = CommentSeparator.Trim().FirstOrDefault();
            // Iterates a copy because the passed list itself is rewritten: an entry that splits
            // into several trimmed pieces is replaced by the pieces not already present. E.g. ["a;
            // b","b"] becomes ["b","a"]. An entry with one piece stays as written, untrimmed.
            foreach( var oo in new List<string>(eventsWithCommentsForType))
            {
                var o = oo.Split(separator).Select(s => s.Trim()).Distinct().ToList();

                if (o.Count > 1)
                {
                    eventsWithCommentsForType.Remove(oo);
                    foreach (var str in o)
                    {
                        if(!eventsWithCommentsForType.Contains(str))
                            eventsWithCommentsForType.Add(str);
                    }
                }
            }

            // An empty list still creates the property and event type key with no entries. This
            // keeps the event type listed in exports.
            if (!commentsForEventType.TryGetValue(staticProperty, out var eti))
            {
                // A new property or event type stores a copy of the list, so later changes to the
                // caller's list do not reach the library.
                eti = new EventTypeInformation
                {
                    {
                        eventType,
                        eventsWithCommentsForType.ToList()
                    }
                };
                commentsForEventType.Add(staticProperty, eti);
            }
            else if (!eti.TryGetValue(eventType, out var val))
                {
                    eti.Add(eventType, eventsWithCommentsForType.ToList());
                }
                else
                {
                    // For a pair already present, each entry is split and trimmed again and only
                    // pieces not yet stored are appended; stored values are never removed or
                    // reordered.
                    foreach (var s in eventsWithCommentsForType)
                    {
                        foreach (var item in s.Split(separator).Select(o => o.Trim()).Distinct().ToList())
                        {
                            if (!val.Contains(item))
                            {
                                val.Add(item);
                            }
                        }
                    }
                }
        }

        /// <summary>
        /// The separator and the name list are handled first because loading depends on both: the
        /// names choose which elements to read and the separator splits their values. ";" and the
        /// four default names joined by "|" are the defaults passed to the serializer.
        /// </summary>
        public void SerializeInformationLibrary(ESerializer ser, InformationLibrary informationLibrary)
        {
            ser.SerializeString(ref CommentSeparator, "CommentSeparator", ";");
            EventSettings.SerializeListToStringToList(ser, ref _InformationLibrariesStaticNames, "InformationLibrariesStaticNames", EventLibraryInfomation.StaticPropertyCommentsName + "|" + EventLibraryInfomation.StaticPropertyStatusName +"|" + EventLibraryInfomation.StaticPropertyClassificationName + "|" + EventLibraryInfomation.StaticPropertySourceName);

            var separator = CommentSeparator.Trim().FirstOrDefault();

            if (ser.IsSaving())
            {
                if (informationLibrary != null)
                {
                    foreach (var node in informationLibrary.OrderBy(o => o.Key))
                    {
                        // An event type with no values is written as "Name|Text String", the
                        // placeholder the help block also shows; otherwise values are joined with
                        // the separator, e.g. "Rock|big;wet".
                        var serList = node.Value.Select((x => $"{x.Key}|{(x.Value.Any() ? String.Join(separator.ToString(), x.Value) : "Text String")}")).ToList();
                        if (node.Key != null)
                        {
                            // Property names become element names by HTML encoding and replacing
                            // spaces with underscores, e.g. "Rock Type" becomes "Rock_Type".
                            // Saving writes every key, but loading reads only names in the list.
                            string serName = System.Web.HttpUtility.HtmlEncode(node.Key).Replace(" ", "_");
                            ser.SerializeStringList(ref serList, serName);
                        }
                    }
                }
            }
            // Loading clears the library and reads one element per listed name. Each entry is
            // split on "|": the first part is the event type name, and the last part is split on
            // the separator into trimmed, distinct values. E.g. "Rock|big; wet" gives Rock with
            // [big, wet]; an entry without "|" uses its whole text for both parts.
            if (ser.IsLoading())
            {
                var staticPropertyNames = _InformationLibrariesStaticNames;
                informationLibrary?.Clear();
                foreach (var staticPropertyName in staticPropertyNames)
                {
                    List<string> key = new List<string>();
                    string serName = System.Web.HttpUtility.HtmlEncode(staticPropertyName)?.Replace(" ", "_");
                    ser.SerializeStringList(ref key, serName);
                    foreach (var v1 in key)
                    {
                        var v2 = v1.Split('|');

                        informationLibrary.AddInfoToLibraryForStaticProperty(this, v2.First(), staticPropertyName, 
                            v2.Last().Split(separator).Select(o => o.Trim()).Distinct().ToList());
                    }
                }
            }
        }

        /// <summary>
        /// ESerializable entry point; saving and loading both go through
        /// SerializeInformationLibrary on this instance.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            SerializeInformationLibrary(ser, this);
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public static string s_GetTypeName()
        {
            return "InformationLibrary";
        }

        public string GetTypeName()
        {
            return "InformationLibrary";
        }

        /// <summary>
        /// Returns this instance whatever type name is asked for.
        /// </summary>
        public ESerializable CreateSerializable(string sTypeName)
        {
            return this;
        }

        /// <summary>
        /// This method finds the comments that a specific event or all events in a collection have in the information library
        /// </summary>
        public static List<string> GetComments(ENMSelectable sel)
        {
            return EventLibraryInfomation.GetComments(sel);
        }

        public static List<string> GetSources(ENMSelectable sel)
        {
            return EventLibraryInfomation.GetSources(sel);
        }

        /// <summary>
        /// Creates the collection's library if it has none, then adds an empty entry for the event
        /// type under the property.
        /// </summary>
        public static void AddLibraryToInformationLibrary(EventCollection collection, EventType et, string staticProperty)
        {
            if (collection == null)
                return;

            if (collection.InformationLibrary == null)
            {
                collection.InformationLibrary = new InformationLibrary();
            }

            collection?.InformationLibrary.AddLibraryToInformationLibrary(et, staticProperty);
        }

        /// <summary>
        /// Adds an empty value list for the event type's EModel.Name under the property, creating
        /// the property entry if needed; an existing entry is left unchanged.
        /// </summary>
        public void AddLibraryToInformationLibrary(EventType et, string staticProperty)
        {
            if (this.ContainsKey(staticProperty))
            {
                if (this[staticProperty].ContainsKey(et.EModel.Name))
                {
                    return;
                }
                else
                {
                    this[staticProperty].Add(et.EModel.Name, new List<string>());
                }
            }
            else
            {
                this.Add(staticProperty,new EventTypeInformation { {et.EModel.Name, new List<string>()} });
            }
        }



        /// <summary>
        /// Exposes the separator as an editable string bound by the field name "CommentSeparator",
        /// and the property name list as a text button showing the names joined by "|".
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {

            dynamicEntry de = (dynamicEntry)dgc.addString("Information Library Separator", "CommentSeparator", "Character used to separate the items in the information library");
            de.onChanged += delegate ()
            {
                // Keeps only the first non-whitespace character, e.g. " ,x" becomes ",". Empty
                // input gives '\0', whose string is trimmed to empty and reset to ";". "|" is also
                // reset, because it divides event type names from values in saved entries.
                CommentSeparator = CommentSeparator.Trim().FirstOrDefault().ToString().Trim('\0');
                if (String.IsNullOrEmpty(CommentSeparator)) CommentSeparator = ";";
                if (CommentSeparator == "|") CommentSeparator = ";";

            };

            dgc.addTextButton("Information Library Comment List",
                () => _InformationLibrariesStaticNames.Any() ? String.Join("|", _InformationLibrariesStaticNames) : "", this.OnClickInformationLibrariesStaticNamesList,
                "Add or remove static property names to list that will act as a library for comments");

        }

        /// <summary>
        /// Lets the user edit the name list as one string and parses the answer back into
        /// _InformationLibrariesStaticNames; the joining and parsing format comes from
        /// EventSettings.
        /// </summary>
        void OnClickInformationLibrariesStaticNamesList()
        {
            var combined = EventSettings.CreateJoinedList(_InformationLibrariesStaticNames);

            EventSettings.StringToList( EUtil.GetUserString("Add/Remove Static Property to Information Library type", "Information Library List", combined),
                ref _InformationLibrariesStaticNames);
        }
    }


    /// <summary>
    /// Transfer object for an event and its child events; Guid and EVector3D values go through
    /// custom System.Text.Json converters.
    /// </summary>
    public class EventDTO
    {
        [System.Text.Json.Serialization.JsonConverter(typeof(GuidConverter))]
        public Guid ComponentId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        [System.Text.Json.Serialization.JsonConverter(typeof(GuidConverter))]
        public Guid ParentId { get; set; }
        /// <summary>
        /// Children have the same shape, so a whole event tree can be carried in one object.
        /// </summary>
        public List<EventDTO> Children { get; set; }

        /// <summary>
        /// The parameterless constructor lets a serializer create the object and then set its
        /// properties.
        /// </summary>
        public EventDTO()
        {
        }

        [System.Text.Json.Serialization.JsonConverter(typeof(EVector3DConverter))]
        public EVector3D Coords { get; set; }

        [System.Text.Json.Serialization.JsonConverter(typeof(EVector3DConverter))]
        public EVector3D Normal { get; set; }
        public List<ImageDto> Images { get; set; }
    }

    /// <summary>
    /// Image reference with a name; PointId is nullable, so an image may carry no point id.
    /// </summary>
    public class ImageDto
    {
        public string Name { get; set; }
        public Guid? PointId { get; set; }

        public ImageDto()
        {
        }
    }
}
