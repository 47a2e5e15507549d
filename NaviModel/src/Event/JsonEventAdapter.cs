/*
 * Reads and writes event trees as JSON. LoadEvents sniffs the file at the constructor's path and
 * sends a root object with "rows" to the dashboard importer, and anything else to the tree
 * importer. The tree importer walks EventDTO children recursively into EventCollection, EventType
 * and Event nodes. SaveEvents and GetEventDtos walk the tree back into nested EventDTOs, and
 * ExportEventsToElementzJson flattens a collection's events into a "rows" array rebuilt from their
 * static values. All reads and writes share _jsonOptions, whose two converters let GUIDs arrive as
 * integers and write NaN vector components as 0.
 */
using Alvetro.Common.Licence.EUtil;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy.Definitions;
using NaviModel.Event;
using NaviModel.Event.NMEventTablet;
using NaviModel.ProjectTree;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Windows.Forms;
using static System.Int32;

namespace NaviModel.Event
{
    /// <summary>
    /// Stateless apart from the target path and the serializer options, so one instance can load,
    /// save and export repeatedly against the same file.
    /// </summary>
    public class JsonEventAdapter : IEventDataSource
    {
        /// <summary>
        /// Used by LoadEvents and SaveEvents; ExportEventsToElementzJson writes to its own path
        /// argument instead.
        /// </summary>
        string _filePath = "";
        /// <summary>
        /// Shared by every serialize and deserialize call here, so the converters and naming policy
        /// set below apply to both formats.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions;
        public JsonEventAdapter(string filePath) 
        {
            _filePath = filePath;
            // The names are case-insensitive on read, so "ItemName" and "itemName" both bind.
            // Nulls are dropped on write, so for example an export row with no description has no
            // itemDesc key at all.
            _jsonOptions = new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase,   DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Converters = { new EVector3DConverter(), new GuidConverter() },
                NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
                
            };  
            // This changes the culture of the calling thread, not just this adapter. Parameterless
            // double.ToString calls in AddEvent then produce '.' decimals on that thread, which
            // the invariant parsing in ExportEventsToElementzJson reads back.
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

        }


        /// <summary>
        /// A missing file is not an error and leaves the tree unchanged. A root object with a "rows"
        /// property is read as the dashboard format; any other file as the event tree that
        /// SaveEvents writes.
        /// </summary>
        public void LoadEvents(ENMSelectable sel)
        {
            if (!File.Exists(_filePath))
            {
                return;
            }
            var jsonString = File.ReadAllText(_filePath);

            // This parse only decides the format; the chosen importer parses the same text again.
            var root = JsonDocument.Parse(jsonString).RootElement;
            // Only an object root is checked for "rows"; an array root always goes to the tree
            // importer.
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty("rows", out _))
                ImportElementzItemDashboardJsonFormat(sel, jsonString);
            else
                ImportOrigJsonFormat(sel, jsonString);
        }

       
        /// <summary>
        /// The text counts as an array only when its very first character is '['. Of an array, only
        /// the first element is imported and the rest are ignored.
        /// </summary>
        void  ImportOrigJsonFormat(ENMSelectable sel, string jsonString)
        {
            if (jsonString.StartsWith("["))
            {
                var rect = JsonSerializer.Deserialize<List<EventDTO>>(jsonString, _jsonOptions);

                if (rect is null || !rect.Any()) return;
                ImportEventDto(sel, rect.First());

            }
            else
            {
                var item = JsonSerializer.Deserialize<EventDTO>(jsonString, _jsonOptions);

                if (item is null) return;

                ImportEventDto(sel, item);
            }
        }

        /// <summary>
        /// Picks the collection to fill. A collection passed in is used directly. For an
        /// EventManager, the collection is found by the DTO's ComponentId, or created and added
        /// under that id so a later load of the same file finds it again. Any other selectable gets
        /// a new "JSON" collection that this method fills but does not attach anywhere.
        /// </summary>
        void ImportEventDto(ENMSelectable sel, EventDTO eventDto)
        {
            EventCollection? ec = null;
           

            if (sel is EventCollection)
            {
                ec = (EventCollection)sel;
            }
            else if (sel is NaviModel.ProjectTree.EventManager em)
            {
                ec = em.GetSelectableByGUID<EventCollection>(eventDto.ComponentId);
                if (ec is null)
                {
                    ec = new EventCollection();
                    ec.EModel.Name = eventDto.Name;
                    ec.EModel.Id = eventDto.ComponentId;
                    em.AddEventCollection(ec);

                }
            

            }
            else { ec = new EventCollection("JSON"); }

            // Splits the root's children by shape. For children A (with its own children) and B (a
            // leaf), A becomes an event type directly under the collection, while B is gathered
            // under the "Components" type below.
            List<EventDTO> ecEtDtos = eventDto.Children?.Where(o => o.Children.Any()).ToList() ?? new List<EventDTO>();
            List<EventDTO> etEDtos = eventDto.Children?.Where(o => !o.Children.Any()).ToList() ?? new List<EventDTO>();

            if (ecEtDtos.Any())
            {
                GetEventCollectionFromJson(ecEtDtos, ec);
            }



            if (etEDtos.Any())
            {
                // A fresh "Components" type is created on each import rather than looked up by
                // name.
                EventType mainEventType = new EventType("Components");
                ec.AddEventType(mainEventType, true);
                GetEventTypeFromJson(etEDtos, mainEventType);
            }
        }

        /// <summary>
        /// Event types are reused when one with the same GUID already exists, so reloading the same
        /// file merges types instead of duplicating them; each type's children are then handled by
        /// GetEventTypeFromJson.
        /// </summary>
        static void GetEventCollectionFromJson(List<EventDTO> etDtos, EventCollection ec)
        {
            foreach (EventDTO item in etDtos)
            {
                var temp = ec.GetSelectableByGUID<EventType>(item.ComponentId);
                if (temp is null)
                {
                    temp = new EventType(item.Name);
                    temp.EModel.Id = item.ComponentId;
                    ec.AddEventType(temp);

                }
                GetEventTypeFromJson(item.Children, temp!);
            }
        }

        /// <summary>
        /// A child DTO takes one of three shapes. With children, it is a nested event type and is
        /// recursed into. With no children and no coordinates or (0,0,0), it is an empty event
        /// type. Anything else becomes an Event. Types saved by SaveEvents carry NaN coordinates,
        /// which the vector converter writes as 0, so on reload they land in the zero branch and
        /// come back as types.
        /// </summary>
        static void GetEventTypeFromJson(List<EventDTO> etDtos, EventType et)
        {
            foreach (var item in etDtos)
            {
                if (item.Children?.Any() ?? false)
                {
                    var temp = et.GetSelectableByGUID<EventType>(item.ComponentId);
                    if (temp is null)
                    {
                        temp = new EventType(item.Name);
                        temp.EModel.Id = item.ComponentId;
                        et.AddEventType(temp);

                    }
                    GetEventTypeFromJson(item.Children, temp!);
                }
                else if (item.Coords is null || item.Coords.equalTo(0,0,0))
                {
                    var temp = et.GetSelectableByGUID<EventType>(item.ComponentId);
                    if (temp is null)
                    {
                        temp = new EventType(item.Name);
                        temp.EModel.Id = item.ComponentId;
                        et.AddEventType(temp);

                    }
                }
                else
                {
                    // Events are not matched by GUID, so importing the same file twice adds each
                    // event again.
                    Event newEv = new Event()
                    {
                        EModel = { Name = item.Name, Id = item.ComponentId },
                        Location_m = item.Coords ?? EVector3D.NaN
                    };
                    // The first image is the event's main image path. Image j (j ≥ 1) is stored
                    // under dynamic type j, so type 0 gets no image on import. For example, 4
                    // images and 3 types put images 1 and 2 under types 1 and 2 and drop image 3
                    // at the break.
                    newEv.imageDisplay.m_imagePath = item.Images.FirstOrDefault()?.Name ?? "";

                    if (item.Images.Count > 1)
                    {
                        var imgTypes = DynamicEventData.GetDynamicVideoImageTypesForGui();
                        for (var j = 1; j < item.Images.Count; j++)
                        {
                            if (j < 0 || j >= imgTypes.Count) break;
                            string directoryPath = imgTypes[j].ToString();
                            newEv.AddDynamicValue(directoryPath, item.Images[j].Name);
                        }
                    }

                    et.AddChildNoLog(newEv);
                }
            }
        }

        /// <summary>
        /// Writes one root object for the collection, with an empty ParentId, whose children are
        /// one DTO per direct event type. Because the root is an object and not an array,
        /// ImportOrigJsonFormat reads it through its single-object branch and matches the
        /// collection again by its Id. The file is overwritten, not appended to.
        /// </summary>
        public void SaveEvents(EventCollection eventCollection)
        {
            List<EventDTO> eventDTOs = new List<EventDTO>();
            foreach (var et in eventCollection.getChildren<EventType>())
            {
                var etDto = new EventDTO
                {
                    Name = et.EModel.Name,
                    ComponentId = et.EModel.Id,
                    ParentId = eventCollection.GUID,
                    Description = "",
                    Children = GetEventDtos(et),
                    Coords = EVector3D.NaN,
                    Normal = EVector3D.NaN,
                    Images = new List<ImageDto>()
                };
                eventDTOs.Add(etDto);
            }

            // The NaN Coords and Normal on type DTOs reach the file as 0 through
            // EVector3DConverter.
            string jsonString = JsonSerializer.Serialize<EventDTO>(new EventDTO
            {
                Name = eventCollection.EModel.Name,
                ComponentId = eventCollection.EModel.Id,
                ParentId = Guid.Empty,
                Children = eventDTOs,
                Description = "",
                Coords = EVector3D.NaN,
                Normal = EVector3D.NaN,
                Images = new List<ImageDto>()
            }, _jsonOptions);

            File.WriteAllText(_filePath, jsonString);
        }

        /// <summary>
        /// Emits the type's own events first and its child types after them, recursing through
        /// GetEventDtos. Events get empty Children and types get NaN Coords, and the importer tells
        /// the two apart by those fields.
        /// </summary>
        static List<EventDTO> GetEventDtos(EventType et)
        {
            List<EventDTO> eventDTOs = et.GetChildEvents().ConvertAll(e =>
            {
                 // The main image path, when set, always goes first, matching the importer's rule
                 // that image 0 is the main image.
                 var images = new List<ImageDto>();
                 if (!string.IsNullOrEmpty(e.imageDisplay.m_imagePath))
                 {
                     var img = new ImageDto
                     {
                         Name = e.imageDisplay.m_imagePath,
                         PointId = Guid.Empty,
                     };

                     images.Add(img);
                 }

                var imgTypes = DynamicEventData.GetDynamicVideoImageTypesForGui();
                foreach (var item in imgTypes)
                {
                    // Still screenshots are left out. Other types whose export string is empty add
                    // nothing, so later images move up a position in the list.
                    if (item.Equals(DynamicEventData.DynamicEventTypes.ScreenshotStillImage)) continue;

                    var jsonString = e.GetDynamicString(item.ToString());
                    var exportString = e.GetDynamicValueStringForExport(jsonString);
                    if (!string.IsNullOrEmpty(exportString))
                    {
                        var img = new ImageDto
                        {
                            Name = exportString,
                            PointId = Guid.Empty,
                        };

                        images.Add(img);
                    }
                }
                
                
                return new EventDTO
                {
                    Name =  e.EModel.Name,
                    ComponentId = e.EModel.Id,
                    ParentId = et.GUID,
                    Children = new List<EventDTO>(),
                    Description = "",
                    Coords = e.Location_m,
                    Normal = new EVector3D(0,0,0),
                    Images = images
                };
            });

            // now get the children event types (as DTO's)
            foreach (var item in et.getChildren<EventType>())
            {
                var etDto = new EventDTO
                {
                    Name = item.EModel.Name,
                    ComponentId = item.EModel.Id,
                    ParentId = et.GUID,
                    Description = "",
                    Children = GetEventDtos(item),
                    Coords = EVector3D.NaN,
                    Normal = EVector3D.NaN,
                    Images = new List<ImageDto>()
                };
                eventDTOs.Add(etDto);
            }

            return eventDTOs;
        }


        /// <summary>
        /// Imports only the rows of one grandparent group. With a single distinct GParentName it is
        /// taken directly; with several, the user is asked, and an empty answer cancels. Rows with
        /// a blank GParentName never form a choice. The target must be an EventManager, which is
        /// checked only after any prompt.
        /// </summary>
        public void ImportElementzItemDashboardJsonFormat(ENMSelectable sel, string jsonString)
        {
            var parsedDocument = JsonDocument.Parse(jsonString);

            // Get the rows element
            if (!parsedDocument.RootElement.TryGetProperty("rows", out var rows) || rows.ValueKind != JsonValueKind.Array)
            {
                return;
            }
            var rect = JsonSerializer.Deserialize<List<NewEventDTO>>(rows.GetRawText(), _jsonOptions);

            if (rect is null || !rect.Any()) return;

            var selectableGParents = rect
                .Where(dto => !string.IsNullOrWhiteSpace(dto.GParentName))
                .Select(dto => dto.GParentName) 
                .Distinct() 
                .ToList();

            if (selectableGParents.Count == 0) return;
            string? selectedGParent = null;
            if (selectableGParents.Count == 1)
            {
                selectedGParent = selectableGParents[0];
            }
            else
            {
                 string? selection = GlobalSingleton.DataModel.GetSelectedChoiceFromUser("Elementz Inspection", GlobalSingleton.MF, selectableGParents);
                 if (string.IsNullOrEmpty(selection)) return;
                selectedGParent = selection;
            }

            rect = rect.Where(dto => dto.GParentName == selectedGParent).ToList();
            

            if (rect is null || !rect.Any()) return;

            var em = sel as NaviModel.ProjectTree.EventManager;
            if (em is null) return;
            // The collection is matched by name here, unlike the GUID match in the tree importer.
            var ec = em.getSelectables<EventCollection>().FirstOrDefault(o => o.GetName() == selectedGParent);

            if (ec is null)
            {
                ec = new EventCollection(selectedGParent!);
                em.AddEventCollection(ec);
            }

            AddDynamicProperties(ec);

            foreach (var dto in rect)
            {
                // Each row is filed under a two-level path joined with a backslash; a null
                // ComponentType or ParentName joins as an empty string.
                var parentEventType = ec.CreateEventTypePath(dto.ComponentType + "\\" + dto.ParentName);

                // Item types are matched by name under their parent. Static values are set only
                // when the type is created, so later rows for the same item keep the first row's
                // values.
                var itemName = parentEventType.getSelectables<EventType>().FirstOrDefault(o=> o.GetName() == dto.ItemName);
                if (itemName is null)
                {
                    itemName = new EventType(dto.ItemName);
                    parentEventType.AddEventType(itemName);

                    // The static values go onto the item type, so each item keeps its own and
                    // its events take them when they are added.
                    AddStaticProperties(itemName, dto);
                }
                
                // Missing coordinates count as 0 here, and rows that equalxy judges to be at the
                // origin add no event.
                EVector3D l = new EVector3D(dto.CXyzEasting!.GetValueOrDefault(), dto.CXyzNorthing!.GetValueOrDefault(), dto.CXyzDepth!.GetValueOrDefault());
                if (l.equalxy(new EVector3D(0,0,0)))
                {
                    continue;
                }

                AddEvent(dto, l, itemName);
                
            }
            
            // The tablet is set up after the events are added because SetupTablet returns early on
            // a collection with no children.
            em.Select(ec);
            SetupTablet(ec);

            // This project-wide setting stays off after the import returns; it is not restored.
            GlobalSingleton.DataModel.projectSettings.eventSettings.CreateImageVideosOnEventCreation = false;
        

        }

        /// <summary>
        /// Stores item-level fields as strings. Optional text fields that are null become "", while
        /// ItemDesc, ItemName, ComponentType and ParentName are passed through as they are. ItemId
        /// is written in decimal so the export can int.TryParse it back.
        /// </summary>
        private static void AddStaticProperties(EventType parentEventType, NewEventDTO dto)
        {
            parentEventType.AddStaticValue("itemId", dto.ItemId.ToString());
            parentEventType.AddStaticValue("itemTag", dto.ItemTag ?? "");
            parentEventType.AddStaticValue("itemDesc", dto.ItemDesc);
            parentEventType.AddStaticValue("itemName", dto.ItemName);
            parentEventType.AddStaticValue("itemType", dto.ComponentType);
            parentEventType.AddStaticValue("itemSource", dto.CXyzSource ?? "");
            parentEventType.AddStaticValue("itemCorrection", dto.CXyzCorrection ?? "");
            parentEventType.AddStaticValue("parentName", dto.ParentName);
            parentEventType.AddStaticValue("levelName", dto.LevelName ?? "");
            parentEventType.AddStaticValue("gParentName", dto.GParentName ?? "");
        }

        /// <summary>
        /// Every event gets a new GUID, so re-importing the same rows creates new events rather
        /// than matching old ones.
        /// </summary>
        private static void AddEvent(NewEventDTO dto, EVector3D l, EventType itemName)
        {
            Event newEv = new Event()
            {
                EModel = { Name = dto.ItemName, Id = Guid.NewGuid() },
                Location_m = l
            };
            // Missing numbers are stored as "", which the export's double.TryParse rejects,
            // turning them back into null.
            newEv.AddStaticValue("itemHeading", dto.CXyzHeading?.ToString() ?? "");
            newEv.AddStaticValue("itemKp", dto.CXyzKp?.ToString() ?? "");
            newEv.AddStaticValue("itemAltitude", dto.CXyzAltitude?.ToString() ?? "");
            newEv.AddStaticValue("itemEasting", dto.CXyzEasting?.ToString() ?? "");
            newEv.AddStaticValue("itemNorthing", dto.CXyzNorthing?.ToString() ?? "");
            newEv.AddStaticValue("itemDepth", dto.CXyzDepth?.ToString() ?? "");

            // The event is dropped unless all three coordinates are present, even if l was
            // nonzero. For example, easting 5, northing 7 and no depth gives l = (5,7,0), which
            // passes the origin check, yet nothing is added here. When all three are present the
            // location equals l.
            if (!dto.CXyzEasting.HasValue || !dto.CXyzNorthing.HasValue || !dto.CXyzDepth.HasValue) return;
            newEv.Location_m = new EVector3D(dto.CXyzEasting.Value, dto.CXyzNorthing.Value, dto.CXyzDepth.Value);

            itemName.AddEvent(newEv, true, true);
        }

        /// <summary>
        /// Registers every dynamic video and image type on the collection, the same list the tree
        /// importer uses to place extra images.
        /// </summary>
        private static void AddDynamicProperties(EventCollection ec)
        {
            var imgTypes = DynamicEventData.GetDynamicVideoImageTypesForGui();
            foreach (var item in imgTypes)
            {
                ec.AddDynamicValue(item);
            }
        }

        /// <summary>
        /// Opens the collection's tablet, removes its shortcut group if it has one, and sets each
        /// level view model to create events at the camera and snap them to the track.
        /// </summary>
        private static void SetupTablet(EventCollection ec)
        {
            if (ec.m_Children.Count == 0) return;

            ec.onOpenEventTablet();

            var tabletNode = ec?.getSelectable<EventTabletNode>();
            if (tabletNode == null) return;


            var shortcutGroupVm = tabletNode?.getSelectable<ShortcutGroupViewModel>();
            if (shortcutGroupVm is not null && tabletNode is not null)
            {
                tabletNode.RemoveChild(shortcutGroupVm);
            }

            foreach (var item in tabletNode!.getSelectables<EventLevelViewModel>())
            {
                item.CreateAtModeAfterCreation = ButtonTagData.CreateAtModes.Modes.EventAtCamera.itemDescription();
                item.SnapToAfterCreation = ButtonTagData.SnapToEnum.Track;
            }

        }

        /// <summary>
        /// Builds one row per event, taking each field from that event's static values and falling
        /// back when a key is missing. A missing itemName falls back to the event's name. A missing
        /// itemTag becomes the literal text "null", while most other missing strings become real
        /// nulls that the options omit. An unparsable itemId becomes 0. Position comes from
        /// Location_m, not from the stored itemEasting and related values.
        /// </summary>
        public void ExportEventsToElementzJson(EventCollection eventCollection, string exportPath)
        {
            List<NewEventDTO> exportListEventDtos = new List<NewEventDTO>();

            foreach (var ev in eventCollection.GetEvents())
            {
                var eventStaticValues = ev.GetStaticValues();

                var newEvDto = new NewEventDTO
                {
                    ItemName = eventStaticValues.TryGetValue("itemName", out var itemNameValue) ? itemNameValue : ev.EModel.Name,
                    ItemTag = eventStaticValues.TryGetValue("itemTag", out var itemTagValue) ? itemTagValue : "null",
                    ItemId = eventStaticValues.TryGetValue("itemId", out var itemIdValue) && int.TryParse(itemIdValue, out var itemId) ? itemId : 0, // Default to 0 if not found
                    ItemDesc = eventStaticValues.TryGetValue("itemDesc", out var itemDescValue) ? itemDescValue : null,
                    LevelName = eventStaticValues.TryGetValue("levelName", out var levelNameValue) ? levelNameValue : null,
                    ParentName = eventStaticValues.TryGetValue("parentName", out var parentNameValue) ? parentNameValue : null,
                    GParentName = eventStaticValues.TryGetValue("gParentName", out var gparentNameValue) ? gparentNameValue : null,
                    ComponentType = eventStaticValues.TryGetValue("itemType", out var itemTypeValue) ? itemTypeValue : null,
                    CXyzEasting = ev.Location_m?.X,
                    CXyzNorthing = ev.Location_m?.Y,
                    CXyzDepth = ev.Location_m?.Z,
                    CXyzAltitude = eventStaticValues.TryGetValue("itemAltitude", out var itemAltitudeValue) && double.TryParse(itemAltitudeValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var altitude) ? altitude : null,
                    CXyzHeading = eventStaticValues.TryGetValue("itemHeading", out var itemHeadingValue) && double.TryParse(itemHeadingValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var heading) ? heading : null,
                    CXyzKp = eventStaticValues.TryGetValue("itemKp", out var itemKpValue) && double.TryParse(itemKpValue, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out var kp) ? kp : null,
                    CXyzSource = eventStaticValues.TryGetValue("itemSource", out var itemSourceValue) ? itemSourceValue : null,
                    CXyzCorrection = eventStaticValues.TryGetValue("itemCorrection", out var itemCorrectionValue) ? itemCorrectionValue : null
                };
         
                exportListEventDtos.Add(newEvDto);
            }

            // Wraps the rows in an object with a "rows" property, the same shape LoadEvents routes
            // to the dashboard importer.
            string json = JsonSerializer.Serialize(new { rows = exportListEventDtos }, _jsonOptions);

            File.WriteAllText(exportPath, json);

        }
    }

    /// <summary>
    /// Reads three token kinds. An integer id that fits an Int32 becomes a fixed GUID derived from
    /// it, so the same id maps to the same GUID on every load and GUID matching still works. A null
    /// becomes a new random GUID each time. A string must parse as a GUID. Any other token throws.
    /// Writing always emits the GUID as a string.
    /// </summary>
    public class GuidConverter : JsonConverter<Guid>
    {
        public override Guid Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int id))
            {
                // Convert int to GUID
                return ConvertToGuid(id);
            }

            if (reader.TokenType == JsonTokenType.Null) return Guid.NewGuid();

            if (reader.TokenType == JsonTokenType.String && Guid.TryParse(reader.GetString(), out Guid parsedGuid))
            {
                return parsedGuid; // Return parsed GUID if valid
            }

            throw new JsonException("Invalid token type for GUID conversion.");
        }

        public override void Write(Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }


        /// <summary>
        /// MD5 yields exactly the 16 bytes that the Guid(byte[]) constructor requires. For id 42,
        /// the UTF-8 bytes of the text "42" are hashed.
        /// </summary>
        private static Guid ConvertToGuid(int id)
        {
            using (var md5 = MD5.Create())
            {
                // Convert the integer ID to string and compute its MD5 hash
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(id.ToString()));
                return new Guid(hash);
            }
        }
    }

    /// <summary>
    /// Accepts only an object whose keys are exactly "x", "y" or "z" in lowercase. This switch does
    /// its own matching, so the case-insensitive option does not apply. Missing components default
    /// to 0, and any other key throws.
    /// </summary>
    public class EVector3DConverter : JsonConverter<EVector3D>
        {
            public override EVector3D Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                if (reader.TokenType != JsonTokenType.StartObject)
                    throw new JsonException();

                double x = 0, y = 0, z = 0;

                while (reader.Read())
                {
                    if (reader.TokenType == JsonTokenType.EndObject)
                        return new EVector3D { X = x, Y = y, Z = z };

                    if (reader.TokenType != JsonTokenType.PropertyName)
                        throw new JsonException();

                    string propertyName = reader.GetString();
                    // This advances from the property name to its value; GetDouble then throws if
                    // the value is not a number.
                    reader.Read();

                    switch (propertyName)
                    {
                        case "x":
                            x = reader.GetDouble();
                            break;
                        case "y":
                            y = reader.GetDouble();
                            break;
                        case "z":
                            z = reader.GetDouble();
                            break;
                        default:
                            throw new JsonException();
                    }
                }

                throw new JsonException();
            }

            /// <summary>
            /// NaN components are written as 0, so a vector saved as NaN reloads as zero.
            /// </summary>
            public override void Write(Utf8JsonWriter writer, EVector3D value, JsonSerializerOptions options)
            {
                writer.WriteStartObject();

                if (double.IsNaN(value.X))
                    writer.WriteNumber("x", 0.0); 
                else
                    writer.WriteNumber("x", value.X);

                if (double.IsNaN(value.Y))
                    writer.WriteNumber("y", 0.0);
                else
                    writer.WriteNumber("y", value.Y);
                
                if (double.IsNaN(value.Z))
                    writer.WriteNumber("z", 0.0);
                else
                    writer.WriteNumber("z", value.Z);
         

                writer.WriteEndObject();
             }
           }
}
