/*
 * Builds the mission planner panel each time the host asks for its GUI: a mission picker and
 * description, a paged list of tasks with their editable properties, mission file buttons and
 * execution controls, all acting on the shared MissionManager and its current mission container.
 * Editing controls are enabled only while the mission executer is inactive. While a mission runs,
 * the task list switches from fixed pages to a window around the active task, and rows are colored
 * by progress. The page field is the only view state the callbacks share; callbacks that add,
 * remove, import, delete or select missions or tasks adjust it so the affected tasks stay on
 * screen. Dialogs opened from buttons write the user's choice back into the manager, container or
 * property they came from.
 */
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;
using MissionDesigner;
using MissionDesigner.MissionProperties;
using NaviModel.ROV_Controllers.Forms;
using NaviModel.ROV_Protocols;
using NaviModel.ROV_Protocols.Controllers;
using NaviModel.ROV_Protocols.Controllers.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace NaviModel.ROV_Controllers.Settings
{
    class MissionPlannerSettings : Host
    {
        /// <summary>
        /// Shared source of the current mission container and executer state; every button callback
        /// reads or changes missions through it.
        /// </summary>
        private MissionManager missionManager;

        public MissionPlannerSettings(MissionManager missionManager)
        {
            this.missionManager = missionManager;
        }

        /// <summary>
        /// Counts tasks shown per page when no mission runs. The paging arithmetic in ExposeTask,
        /// OnAddTask, OnRemoveTask, OnNextPage and GoToTask multiplies or divides by it.
        /// </summary>
        private const int missionsPerPage = 3;
        /// <summary>
        /// Zero-based page of the task list; page 1 shows task indices 3 to 5.
        /// </summary>
        private int page = 0;

        /// <summary>
        /// Last active task index seen by ExposeGui, kept to notice when execution moves to another
        /// task.
        /// </summary>
        private int prevTaskIndex = 0;

        /// <summary>
        /// How many tasks before and after the active one are listed while a mission runs.
        /// </summary>
        private int showPrevious = 1;
        private int showNext = 1;

        public void ExposeGui(Handler handler)
        {
            // When the executer has moved to another task since the last draw, the new index is
            // recorded and a full GUI rebuild is requested instead of drawing this pass. This
            // keeps the task window and row colors in step with the new task.
            if (this.prevTaskIndex != this.missionManager.MissionExecuter.GetActiveTaskIndex())
            {
                this.prevTaskIndex = this.missionManager.MissionExecuter.GetActiveTaskIndex();
                // Renew the gui every time the mission executer goes to the next task
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
                return;
            }

            handler.LabelHeader("Mission Planner");
            ExposeMission(handler);
            ExposeMissionExecution(handler);
        }

        private void CreateMission(int index, object anything)
        {
            this.missionManager.CreateMission();
            return;
        }
        private void SaveMission(int index, object anything)
        {
            this.missionManager.SaveMission();
        }
        private void DeleteMission(int index, object anything)
        {
            this.missionManager.DeleteMission();
            // The page is reset because pages counted for the deleted mission no longer apply.
            this.page = 0;
        }

        private void ExportMission(int index, object anything)
        {
            this.missionManager.ExportMission();
        }

        private void ImportMission(int index, object anything)
        {
            // The container reference is compared before and after. The page resets only when the
            // import replaced the current container; if the same object is still current, the page
            // is kept.
            MissionContainer prevContainer = this.missionManager.CurrentMissionContainer;
            this.missionManager.ImportMission();
            if (prevContainer != this.missionManager.CurrentMissionContainer)
            {
                this.page = 0;
            }
        }


        private void ExposeMission(Handler handler)
        {
            // Name and description are bound by reference to the current container's fields, so
            // edits land in it directly. Both are read-only while a mission runs.
            handler.StringButton("Mission name", ref this.missionManager.CurrentMissionContainer.name, new string[] { "..." }, OnSelectMission, ExecutionNotActive());
            handler.String("Mission Description", ref this.missionManager.CurrentMissionContainer.description, null, ExecutionNotActive(), null, true);
            ExposeTask(handler);
            // Mission Handle: Create, Save, Delete, Export, Import
            handler.TKSButtons("Mission Handle", new string[] { "Create New Mission", "Save Mission", "Delete Mission", "Export Mission", "Import Mission" }, new Action<int, object>[] { CreateMission, SaveMission, DeleteMission, ExportMission, ImportMission }, 0, null, ExecutionNotActive());
        }


        /// <summary>
        /// Rows are built in the same order as MissionContainers, so the dialog's selectedIndex
        /// indexes that list directly. Any result other than OK leaves the current mission
        /// unchanged.
        /// </summary>
        private void OnSelectMission(int index)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (MissionContainer missionContainer in this.missionManager.MissionContainers)
            {
                List<string> row = new List<string> { missionContainer.Name.ToString() };
                rows.Add(row);
            }

            ListSelectWindow lsw = new ListSelectWindow(
                                    headers: new List<string>() { "Name" }, rows: rows,
                                    fixSize: false, title: "Select Mission");
            var result = lsw.ShowDialog(GlobalSingleton.MF);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;

            this.missionManager.CurrentMissionContainer = this.missionManager.MissionContainers[lsw.selectedIndex];
            this.page = 0;
        }


        private void ExposeTask(Handler handler)
        {
            if (this.missionManager.CurrentMissionContainer != null)
            {
                AddSpacing(1, handler);
                int start;
                int end;
                // When idle, a fixed page is shown: page 2 gives start 6 and end 8, inclusive.
                // When running, the window is the active task plus showPrevious before and
                // showNext after: active task 4 gives 3 to 5.
                if (ExecutionNotActive())
                {
                    start = this.page * missionsPerPage;
                    end = ((this.page + 1) * missionsPerPage) - 1; // odd for indexing
                }
                else
                {
                    start = this.missionManager.MissionExecuter.GetActiveTaskIndex() - showPrevious;
                    end = this.missionManager.MissionExecuter.GetActiveTaskIndex() + showNext;
                }
                for (int i = start; i <= end; ++i)
                {
                    // Either window can reach past the ends of the list, for example on the last
                    // page or when the active task is 0. Out-of-range indices are skipped rather
                    // than clamped.
                    if (i < 0 || i >= this.missionManager.CurrentMissionContainer.Missions.Count)
                        continue;
                    var taskColor = SelectColor(i);
                    // Control names embed the task index, so rows for different tasks stay
                    // distinct. Shown task numbers are one-based.
                    handler.LabelColor("Color label: " + i, "Task " + (i + 1), 2, Color.Transparent, taskColor);
                    // The four actions receive i as their index, so Change Type, move up, move
                    // down and Remove act on this row's task.
                    handler.TKSTaskRow("Task Row: " + i, "Task Type: " + (i + 1), OnLabelTask(i), new string[] { "Change Type", "^", "ˇ", "Remove" }, new Action<int, object>[] { OnSelectTask, OnMoveTaskUp, OnMoveTaskDown, OnRemoveTask }, i, null, ExecutionNotActive());
                    ExposeProperties(handler, i);
                    AddSpacing(1, handler);
                }

                handler.TKSButton("Add Task", "Add Task", OnAddTask, 0, ExecutionNotActive(), ExecutionNotActive());
            }
        }

        /// <summary>
        /// After adding, the view jumps to the page holding the last task: with 7 tasks, (7 - 1) /
        /// 3 gives page 2, which shows indices 6 to 8.
        /// </summary>
        private void OnAddTask(int index)
        {
            this.missionManager.MissionContainerBuilder.AddTask();
            this.page = (this.missionManager.CurrentMissionContainer.Missions.Count - 1) / missionsPerPage;

            return;
        }

        private void OnRemoveTask(int index, object anything)
        {
            this.missionManager.MissionContainerBuilder.RemoveTask(index);
            // Steps back one page when the current page now starts past the last task. On page 2
            // with 6 tasks left, 2 * 3 = 6 > 5, so the page becomes 1.
            if (this.page * missionsPerPage > this.missionManager.CurrentMissionContainer.Missions.Count - 1)
            {
                this.page--;
            }
            return;
        }

        /// <summary>
        /// Returns an empty label when the container has no tasks; otherwise i must be a valid task
        /// index.
        /// </summary>
        private string OnLabelTask(int i)
        {
            if (this.missionManager.CurrentMissionContainer.Missions.Count == 0)
                return "";
            return this.missionManager.CurrentMissionContainer.Missions[i].Name;
        }

        /// <summary>
        /// Offers every key of AllMissionTypes. The chosen key's factory is invoked to build a new
        /// task, which replaces the one at index.
        /// </summary>
        private void OnSelectTask(int index, object anything)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (string missionType in MissionManager.AllMissionTypes.Keys)
            {
                List<string> row = new List<string> { missionType };
                rows.Add(row);
            }

            ListSelectWindow lsw = new ListSelectWindow(
                                    headers: new List<string>() { "Name" }, rows: rows,
                                    fixSize: false, title: "Select Mission Type");
            var result = lsw.ShowDialog(GlobalSingleton.MF);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;
            this.missionManager.MissionContainerBuilder.ReplaceTask(MissionManager.AllMissionTypes[rows[lsw.selectedIndex][0]].Invoke(), index);
            return;
        }

        private void OnMoveTaskUp(int index, object anything)
        {
            this.missionManager.MoveMissionUp(index);
        }

        private void OnMoveTaskDown(int index, object anything)
        {
            this.missionManager.MoveMissionDown(index);
        }


        private void ExposeProperties(Handler handler, int taskIndex)
        {
            // Required properties are always listed; optional ones only while Active.
            foreach (IMissionProperty missionProperty in this.missionManager.CurrentMissionContainer.Missions[taskIndex].RequiredProperties)
            {
                PropertyCheck(handler, taskIndex, "Required", missionProperty);
            }
            foreach (IMissionProperty missionProperty in this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties)
            {
                // For safety reasons
                if (missionProperty.Active)
                    PropertyCheck(handler, taskIndex, "Optional", missionProperty);
            }
            // The add button appears only when some optional property is inactive, and the remove
            // button only when some is active. The dialog each opens therefore lists at least one
            // property when drawn.
            if (this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties
                .Any(optionalProperty => optionalProperty.Active == false))
                handler.TKSButton("Name Add Optional : " + taskIndex,
                    "Add Optional Property", OnAddOptionalProperty, taskIndex, ExecutionNotActive(),
                    ExecutionNotActive());
            if (this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties
                .Any(optionalProperty => optionalProperty.Active == true))
                handler.TKSButton("Name Add Required: " + taskIndex,
                    "Remove Optional Property", OnRemoveOptionalProperty, taskIndex, ExecutionNotActive(),
                    ExecutionNotActive());
        }

        /// <summary>
        /// Picks the editor by the property's concrete type. Double, int, bool and string values
        /// are bound to their value field. A waypoint shows its name with a button that receives
        /// the property object itself. Any other type gets no control.
        /// </summary>
        private void PropertyCheck(Handler handler, int taskIndex, string additionalString, IMissionProperty property)
        {
            if (property is DoubleProperty doubleProperty)
            {
                handler.Double("Task " + taskIndex + ": " + additionalString + ": " + doubleProperty.Name,
                    ref doubleProperty.value, "", 1, "", ExecutionNotActive());
            }
            else if (property is IntProperty intProperty)
            {
                handler.Int("Task " + taskIndex + ": " + additionalString + ": " + intProperty.Name,
                    ref intProperty.value, "", 1, "", ExecutionNotActive());
            }
            else if (property is WaypointProperty waypointProperty)
            {
                handler.TKSTaskRow("Task " + taskIndex + ": " + additionalString + " " + waypointProperty.Name,
                    "" + additionalString + ": " + waypointProperty.Name, waypointProperty.value, new string[] { "Select waypoint" },
                    new Action<int, object>[] { OnSelectWaypointProperty }, taskIndex, property, ExecutionNotActive());
            }
            else if (property is BoolProperty boolProperty)
            {
                handler.Check("Task " + taskIndex + ": " + additionalString + ": " + boolProperty.Name,
                    ref boolProperty.value, true, ExecutionNotActive());
            }
            else if (property is StringProperty stringProperty)
            {
                handler.String("Task " + taskIndex + ": " + additionalString + ": " + stringProperty.Name,
                    ref stringProperty.value, "", ExecutionNotActive());
            }
        }

        private void OnAddOptionalProperty(int taskIndex)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (IMissionProperty missionProperty in this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties)
            {
                if (missionProperty.Active == false)
                {
                    List<string> row = new List<string> { missionProperty.Name };
                    rows.Add(row);
                }
            }
            ListSelectWindow lsw =
                new ListSelectWindow(
                    headers: new List<string>() { "Name" }, rows: rows,
                    fixSize: false, title: "Select Optional Property");
            var result = lsw.ShowDialog(GlobalSingleton.MF);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;
            // The chosen row is matched back by name with FirstOrDefault, so if two optional
            // properties share a name, the first one is toggled. Flipping Active here turns an
            // inactive property on.
            var selectedProperty = this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties
                .FirstOrDefault(property => property.Name == rows[lsw.selectedIndex][0]);
            selectedProperty.Active = !selectedProperty.Active;
        }

        private void OnRemoveOptionalProperty(int taskIndex)
        {
            List<List<string>> rows = new List<List<string>>();
            foreach (IMissionProperty missionProperty in this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties)
            {
                if (missionProperty.Active == true)
                {
                    List<string> row = new List<string> { missionProperty.Name };
                    rows.Add(row);
                }
            }
            ListSelectWindow lsw =
                new ListSelectWindow(
                    headers: new List<string>() { "Name" }, rows: rows,
                    fixSize: false, title: "Select Optional Property");
            var result = lsw.ShowDialog(GlobalSingleton.MF);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;
            // Same name match and toggle as in OnAddOptionalProperty, here turning an active
            // property off.
            var selectedProperty = this.missionManager.CurrentMissionContainer.Missions[taskIndex].OptionalProperties
                .FirstOrDefault(property => property.Name == rows[lsw.selectedIndex][0]);
            selectedProperty.Active = !selectedProperty.Active;
        }

        /// <summary>
        /// Stores the chosen waypoint's name, not the waypoint object, into the property passed
        /// through the row. Cancelling leaves the value unchanged.
        /// </summary>
        private void OnSelectWaypointProperty(int taskIndex, object property)
        {
            List<List<string>> rows = new List<List<string>>();

            foreach (var waypoint in GlobalSingleton.DataModel.getSelectables<Waypoint>())
            {
                List<string> row = new List<string> { waypoint.Name };
                rows.Add(row);
            }

            ListSelectWindow lsw =
                new ListSelectWindow(
                    headers: new List<string>() { "Name" }, rows: rows,
                    fixSize: false, title: "Select Mission");
            var result = lsw.ShowDialog(GlobalSingleton.MF);
            if (result != System.Windows.Forms.DialogResult.OK)
                return;
            ((WaypointProperty)property).value = rows[lsw.selectedIndex][0];
        }

        private void ExposeMissionExecution(Handler handler)
        {
            // Exposes the mission execution handling
            // States: Mission Not started
            //         Mission Active
            //         Mission Pause.
            AddSpacing(1, handler);
            // The execution buttons pass true where editing controls pass ExecutionNotActive(), so
            // they stay usable while running. Paging is enabled only when idle, because the
            // running view ignores page.
            handler.TKSButtons("Mission execution", new string[] { GetStartPauseContinueState(), "Stop Mission", "Skip Step", "Select Step" },
                               new Action<int, object>[] { OnMissionExecutionStart, OnMissionExecutionStop, OnMissionExecutionNext, OnMissionExecutionSelectStep },
                               0, null, true);
            AddSpacing(1, handler);
            handler.TKSButtons("Page Handle", new string[] { "Previous page", "Next Page", "Select Task" },
                               new Action<int, object>[] { OnPreviousPage, OnNextPage, OnGoToTask },
                               0, null, ExecutionNotActive());
            handler.Button("Renew UI", Renew);
        }

        /// <summary>
        /// Label for the first execution button: Start when idle, Pause while running, Continue
        /// while paused.
        /// </summary>
        private string GetStartPauseContinueState()
        {
            if (this.missionManager.MissionExecuter.IsActive())
            {
                if (this.missionManager.MissionExecuter.IsPaused())
                    return "Continue Mission";
                return "Pause Mission";
            }
            return "Start Mission";
        }

        private void OnMissionExecutionStart(int index, object anything)
        {
            this.missionManager.ToggleStartPauseContinueMission();
        }

        private void OnMissionExecutionStop(int index, object anything)
        {
            this.missionManager.StopMission();
        }

        private void OnMissionExecutionNext(int index, object anything)
        {
            this.missionManager.NextTask();
        }

        private void OnMissionExecutionSelectStep(int index, object anything)
        {
            // SelectTask subtracts one from the number it receives before calling StartTask, so
            // the form's numbers are one-based.
            var window = new GoToTaskForm(SelectTask, this.missionManager.CurrentMissionContainer.Missions.Count);
            window.ShowDialog();
        }

        private void AddSpacing(int amount, Handler handler)
        {
            for (int i = 0; i < amount; i++)
                handler.Label("   ");
        }

        /// <summary>
        /// Central gate for every editing control's enabled flag.
        /// </summary>
        private bool ExecutionNotActive()
        {
            return !this.missionManager.MissionExecuter.IsActive();
        }

        /// <summary>
        /// White when idle. While running, yellow marks the active task, green the earlier ones and
        /// red those still ahead.
        /// </summary>
        private Color SelectColor(int index)
        {
            if (ExecutionNotActive())
                return Color.White;
            if (index == this.missionManager.MissionExecuter.GetActiveTaskIndex())
                return Color.Yellow;
            else if (index < this.missionManager.MissionExecuter.GetActiveTaskIndex())
                return Color.Green;
            return Color.Red;
        }

        private void Renew()
        {
        }

        private void OnPreviousPage(int index, object obj)
        {
            if (this.page <= 0)
                return;
            this.page--;
        }

        private void OnNextPage(int index, object obj)
        {
            // Advances only if the next page would start at an existing task. With 6 tasks on page
            // 1, 2 * 3 = 6 is not less than 6, so the page stays.
            if ((this.page + 1) * missionsPerPage < this.missionManager.CurrentMissionContainer.Missions.Count)
                this.page++;
            return;
        }

        private void OnGoToTask(int index, object obj)
        {
            var window = new GoToTaskForm(GoToTask, this.missionManager.CurrentMissionContainer.Missions.Count);
            window.ShowDialog();
        }

        /// <summary>
        /// taskNumber is one-based. Values above the count are clamped to the last task, then the
        /// page holding it is chosen: task 5 gives (5 - 1) / 3 = page 1.
        /// </summary>
        private void GoToTask(int taskNumber)
        {
            if (taskNumber > this.missionManager.CurrentMissionContainer.Missions.Count)
            {
                taskNumber = this.missionManager.CurrentMissionContainer.Missions.Count;
            }
            this.page = ((taskNumber - 1) / missionsPerPage); // taskNumber = amount of elements, so moving by one back
        }

        private void SelectTask(int index)
        {
            this.missionManager.StartTask(index - 1);
        }

        /// <summary>
        /// Adds a single category to the dynamic grid.
        /// </summary>
        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Offset control point");
        }


    }
}
