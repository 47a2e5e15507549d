/*
 * Holds the data a toolbar button carries for creating events, and on construction sets up the
 * matching event type in the active event collection. The constructor makes sure an event
 * collection exists and creates or resolves the event type at the tree path. It then applies the
 * create-at mode, the standard mode, the snap setting and a mouse mode chosen from the type
 * number. The nested CreateAtModes lets the user choose where new events are placed, from the
 * fixed modes plus the names of CRPs, vessels and points of interest. The enums supply the display
 * text for the eventing and snap options.
 */
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace NaviModel {
    public class ButtonTagData {
        public string nmTreePath;
        public int type;
        public Shortcut shortcut;
        public string toolbarLocation;
        public ButtonTagData(string nmTreePath, int type, string createAtMode = null, Shortcut shortcut = Shortcut.None, string toolbarPath = "", SnapToEnum snapTo = SnapToEnum.NoSnap, EventingStandardMode standardMode = EventingStandardMode.Normal) {
            this.nmTreePath = nmTreePath;
            this.type = type;
            this.shortcut = shortcut;
            toolbarLocation = toolbarPath;
            // An empty or null mode falls back to the description of StartEventMode, "Mouse
            // Cursor".
            if (string.IsNullOrEmpty(createAtMode)) {
                createAtMode = CreateAtModes.Modes.StartEventMode.itemDescription();
            }
            // A collection is created when none is active. The second null check still skips the
            // setup if creating one did not make it active.
            if (ProjectTree.EventManager.ActiveChild == null) {
                GlobalSingleton.DataModel.GetEventManager(true).AddNewEventCollection("EventTabletCollection");
            }
            if (ProjectTree.EventManager.ActiveChild != null) {
                Event.EventType currentEventClass = ProjectTree.EventManager.ActiveChild.CreateEventTypePath(nmTreePath);
                currentEventClass?.SetModeAfterCreation(createAtMode);
                currentEventClass?.SetStandardModeAfterCreation(standardMode);
                currentEventClass?.SetSnapToAfterCreation(snapTo);
                List<Event.EventType.MouseMode> modes = System.Enum.GetValues(typeof(Event.EventType.MouseMode)).OfType<Event.EventType.MouseMode>().ToList();
                // Picks the mouse mode after the one at index type, wrapping around. With three
                // modes and type = 2, index 3 wraps to 0.
                int nextModeIndex = type + 1;
                if (nextModeIndex >= modes.Count) {
                    nextModeIndex = 0;
                }
                currentEventClass?.SetShapeMouseMode(modes[nextModeIndex]);
            }
        }

        /// <summary>
        /// Supporting classes for Create At selctable modes
        /// </summary>
        public class CreateAtModes {
            public enum Modes {
                [Description("Mouse Cursor")]
                StartEventMode,
                [Description("Target")]
                EventAtCamera,
                [Description("Video Position")]
                EventAtVideo,

            }

            /// <summary>
            /// Allow a user to select where new created Events should be made.
            /// </summary>
            /// <returns>The selection string used later with <see cref="EventType.CreationModeConfiguration"/> </returns>
            public static string GetCreateAtModeFromUser(string defaultMode) {
                //build the different selections from the CreateAtModes
                List<Vessel> vessels = GlobalSingleton.DataModel.getSelectables<Vessel>();
                List<NaviScan.Instruments.CRP> crps = GlobalSingleton.DataModel.getSelectables<NaviScan.Instruments.CRP>();
                List<PointOfInterest> POIs = GlobalSingleton.DataModel.getSelectables<PointOfInterest>();
                // The list starts with the three mode descriptions in enum order, followed by the
                // CRP, vessel and point-of-interest names.
                List<string> canBeString = System.Enum.GetValues(typeof(Modes)).Cast<Modes>().Select(o => o.itemDescription()).ToList();
                canBeString.AddRange(crps.Select(o => o.Name.ToString()));
                canBeString.AddRange(vessels.Select(o => o.Name.ToString()));
                canBeString.AddRange(POIs.Select(o => o.Name.ToString()));

                // Each entry becomes a single-column row under the "Name" header.
                List<List<string>> selection = canBeString.Select(s => new List<string> { s }).ToList();
                var select = new Alvetro.Utils.ListSelectWindow(new List<string> { "Name" }, selection, false, "Create Event At ...");

                // Cancelling or closing the window returns defaultMode unchanged.
                if (select.ShowDialog(GlobalSingleton.MF) != DialogResult.OK) {
                    return defaultMode;
                }

                string ret = defaultMode;
                if (select.selectedIndex >= canBeString.Count) {//all of these are selectable object indices
                    if (select.selectedIndex < canBeString.Count + crps.Count) {//Crps
                        int ind = select.selectedIndex - canBeString.Count;
                        if (ind >= 0 && ind < crps.Count) {
                            ret = crps[ind].Name;
                        }
                    } else if (select.selectedIndex < canBeString.Count + crps.Count + vessels.Count) {//Vessels
                        int ind = (select.selectedIndex - canBeString.Count - crps.Count);
                        if (ind >= 0 && ind < vessels.Count) {
                            ret = vessels[ind].Name;
                        }
                    } else {//POIs
                        int ind = (select.selectedIndex - canBeString.Count - crps.Count - vessels.Count);
                        if (ind >= 0 && ind < crps.Count) {
                            ret = crps[ind].Name;
                        }
                    }
                } else {
                    // Returns the chosen row's text, which is either a mode description or an
                    // object's name. An out-of-range index keeps defaultMode.
                    if (select.selectedIndex >= 0 && canBeString.Count > select.selectedIndex) {
                        ret = canBeString[select.selectedIndex];
                    }
                }

                return ret;
            }
        }


        /// <summary>
        /// Supporting classes for Eventing standard modes
        /// </summary>
        public enum EventingStandardMode {
            [Description("Normal")]
            Normal,
            [Description("Highlander")]
            Highlander,
        }

        /// <summary>
        /// Supporting classes for Snap To selctable modes
        /// </summary>
        public enum SnapToEnum {
            /// <summary>
            /// FriendlyName supplies the text shown for each snap option.
            /// </summary>
            [Alvetro.Utils.Extensions.FriendlyName("Nothing")]
            NoSnap,
            [Alvetro.Utils.Extensions.FriendlyName("Touched Target")]
            TouchTarget,
            [Alvetro.Utils.Extensions.FriendlyName("Top Of Pipe")]
            TopOfPipe,
            [Alvetro.Utils.Extensions.FriendlyName("Track")]
            Track,
            [Alvetro.Utils.Extensions.FriendlyName("Runline")]
            Runline,
            [Alvetro.Utils.Extensions.FriendlyName("Digitized Line")]
            DigitizedLine,
            [Alvetro.Utils.Extensions.FriendlyName("Ask On Creation")]
            Popup
        };

    }
}
