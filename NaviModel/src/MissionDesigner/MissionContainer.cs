/*
 * Holds a mission as a named list of tasks tagged with a guid, plus a builder that edits that list
 * by index and round-trips it through JSON files. The editing methods ignore any index outside the
 * list. Export writes each task's type name and each setting's name, active flag and value. Import
 * rebuilds every task by creating its type by name and copying saved values onto the same-named
 * settings of a fresh instance, then replaces the current mission. Values move through ValueOf and
 * SetValue, so both switches must cover every property type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MissionDesigner.MissionProperties;
using MissionDesigner.Missions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MissionDesigner
{
    /// <summary>A named mission: its tasks in order. Saved missions are told apart by GuidProperty.</summary>
    public class MissionContainer
    {
        /// <summary>
        /// The public field is what gets edited; Name only exposes it, and export also builds the
        /// file name from it.
        /// </summary>
        public string name = "New mission";
        public string description = "";
        /// <summary>
        /// Each new container gets a fresh guid, and import replaces it only when the file holds
        /// one that parses.
        /// </summary>
        public Guid GuidProperty { get; set; } = Guid.NewGuid();
        public List<BaseMission> Missions { get; } = new List<BaseMission>();

        public string Name => name;
    }

    /// <summary>Edits the current mission's task list and moves missions to and from files.</summary>
    public interface IMissionContainerBuilder
    {
        MissionContainer MissionContainer { get; set; }
        void AddTask();
        void RemoveTask(int index);
        void ReplaceTask(BaseMission mission, int index);
        void SwapTaskPosition(int index, int otherIndex);
        void ExportMission(string folder);
        void ImportMission(string path);
    }

    public class BaseMissionContainerBuilder : IMissionContainerBuilder
    {
        /// <summary>
        /// The same extension is used for writing files and for searching a folder on import.
        /// </summary>
        public const string FileExtension = ".mission";

        /// <summary>
        /// ImportMission swaps in a new instance, so anyone still holding the old container keeps
        /// the old mission.
        /// </summary>
        public MissionContainer MissionContainer { get; set; } = new MissionContainer();

        /// <summary>A new task waits; the user then picks its type with ReplaceTask.</summary>
        public void AddTask()
        {
            // The new task is appended, so it is at index Count - 1 for a following ReplaceTask.
            MissionContainer.Missions.Add(new WaitMission());
        }

        public void RemoveTask(int index)
        {
            // An index outside the list is ignored without error; with three tasks, index 3 does
            // nothing.
            if (index >= 0 && index < MissionContainer.Missions.Count)
                MissionContainer.Missions.RemoveAt(index);
        }

        public void ReplaceTask(BaseMission mission, int index)
        {
            // ReplaceTask only overwrites an existing slot and never appends, so a new type goes
            // in through AddTask followed by ReplaceTask.
            if (index >= 0 && index < MissionContainer.Missions.Count)
                MissionContainer.Missions[index] = mission;
        }

        /// <summary>Swaps two tasks; an index outside the list changes nothing.</summary>
        public void SwapTaskPosition(int index, int otherIndex)
        {
            var tasks = MissionContainer.Missions;
            // Swapping an index with itself passes this check and leaves the list as it was.
            if (index < 0 || otherIndex < 0 || index >= tasks.Count || otherIndex >= tasks.Count)
                return;
            var t = tasks[index];
            tasks[index] = tasks[otherIndex];
            tasks[otherIndex] = t;
        }

        /// <summary>Writes the mission as "name.mission" (JSON: tasks by type, their properties by name) into the folder.</summary>
        public void ExportMission(string folder)
        {
            // Properties are written required first, then optional. A value that ValueOf cannot
            // read is stored as an empty string. The type's FullName is what lets import find the
            // class again.
            var json = new JObject
            {
                ["name"] = MissionContainer.name,
                ["description"] = MissionContainer.description,
                ["guid"] = MissionContainer.GuidProperty.ToString(),
                ["tasks"] = new JArray(MissionContainer.Missions.Select(m => new JObject
                {
                    ["type"] = m.GetType().FullName,
                    ["properties"] = new JArray(m.RequiredProperties.Concat(m.OptionalProperties).Select(p => new JObject
                    {
                        ["name"] = p.Name,
                        ["active"] = p.Active,
                        ["value"] = JToken.FromObject(ValueOf(p) ?? ""),
                    })),
                })),
            };
            // Characters that are invalid in file names are removed, so "a/b" becomes
            // "ab.mission". WriteAllText overwrites an existing file of that name even when its
            // guid differs.
            var file = Path.Combine(folder, string.Concat(MissionContainer.name.Split(Path.GetInvalidFileNameChars())) + FileExtension);
            File.WriteAllText(file, json.ToString(Formatting.Indented));
        }

        /// <summary>
        /// Reads a mission written by ExportMission (a file, or the newest one in a folder) and makes
        /// it the current mission; nothing happens without one.
        /// </summary>
        public void ImportMission(string path)
        {
            // A null or empty path returns without changing the current mission.
            if (string.IsNullOrEmpty(path)) return;
            if (Directory.Exists(path))
                path = new DirectoryInfo(path).GetFiles("*" + FileExtension).OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()?.FullName;
            if (path == null || !File.Exists(path)) return;

            // JObject.Parse throws on text that is not valid JSON, and nothing here catches it.
            var json = JObject.Parse(File.ReadAllText(path));
            var container = new MissionContainer
            {
                name = (string)json["name"] ?? "",
                description = (string)json["description"] ?? "",
            };
            // A missing or unparsable guid leaves the fresh guid that the new container was given.
            if (Guid.TryParse((string)json["guid"], out var guid)) container.GuidProperty = guid;
            foreach (JObject task in json["tasks"] ?? new JArray())
            {
                // The lookup searches only BaseMission's own assembly, and a type that is unknown
                // there, or is not a task, is skipped.
                var type = typeof(BaseMission).Assembly.GetType((string)task["type"]);
                if (type == null || !typeof(BaseMission).IsAssignableFrom(type)) continue;
                // A fresh instance carries its constructor defaults, so any setting missing from
                // the file keeps its default.
                var mission = (BaseMission)Activator.CreateInstance(type);
                foreach (JObject p in task["properties"] ?? new JArray())
                {
                    // Settings are matched by name across both lists, and a saved name the task
                    // doesn't declare is skipped.
                    var property = mission.RequiredProperties.Concat(mission.OptionalProperties).FirstOrDefault(x => x.Name == (string)p["name"]);
                    if (property == null) continue;
                    // Each saved setting is expected to carry an active flag; the explicit
                    // conversion from a missing token throws.
                    property.Active = (bool)p["active"];
                    SetValue(property, p["value"]);
                }
                container.Missions.Add(mission);
            }
            // The current mission is replaced only after the whole file has been read, so an
            // exception during reading leaves it unchanged.
            MissionContainer = container;
        }

        private static object ValueOf(IMissionProperty p)
        {
            switch (p)
            {
                case DoubleProperty d: return d.value;
                case IntProperty i: return i.value;
                case BoolProperty b: return b.value;
                case StringProperty s: return s.value;
                case WaypointProperty w: return w.value;
                // For any other property type this returns null, which export writes as an empty
                // string.
                default: return null;
            }
        }

        private static void SetValue(IMissionProperty p, JToken v)
        {
            switch (p)
            {
                // Each branch converts the token to the setting's own value type, so a JSON number
                // such as 0.5 sets a DoubleProperty to 0.5; property types not listed here are
                // left untouched.
                case DoubleProperty d: d.value = (double)v; break;
                case IntProperty i: i.value = (int)v; break;
                case BoolProperty b: b.value = (bool)v; break;
                case StringProperty s: s.value = (string)v; break;
                // WaypointProperty and StringProperty are sibling types, so the order of these
                // cases does not change which branch matches.
                case WaypointProperty w: w.value = (string)v; break;
            }
        }
    }
}
