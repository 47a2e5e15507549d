/*
 * Lists the .ucaSetup files in the project's setups folder as GUI buttons, and loads a chosen one
 * into the owner node through ESerializer. It can also save the current state under a new name,
 * overwrite or delete a setup, or hide a setup while the GUI is locked. Loading a setup writes its
 * file name to ucaSetup.latest, so LoadLastSetup can apply it again later. If a load changes the
 * owner's DataMon config path, DataMon is reloaded through ManageExternalPrograms. Save and load
 * both put a RefManager in Temp under "refmanager" for the serializer call and remove it straight
 * after.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Utils;

namespace NaviModel.Dredging
{
    public class SetupSelectorDialog : Host
    {
        ExcavatorSetupNode _owner;
        ManageExternalPrograms _exteralPrograms;
        /// <summary>
        /// Rebuilt from the current project folder on every access, so it follows a project change.
        /// </summary>
        private string SetupFolder => Path.Combine(GlobalSingleton.DataModel.getProjectFolder(), @"Toppings\setups");

        public SetupSelectorDialog(ExcavatorSetupNode owner, ManageExternalPrograms exteralPrograms)
        {
            _owner = owner;
            _exteralPrograms = exteralPrograms;

            // CreateDirectory does nothing when the folder exists; on a new project it creates it,
            // so EnumerateFiles below has a folder to read.
            Directory.CreateDirectory(SetupFolder);
            var files = Directory.EnumerateFiles(SetupFolder, "*.ucaSetup");
            foreach (var file in files)
            {
                _setups.Add(new SetupSelectorItem(file));
            }
            // The list is kept sorted by full path with string.CompareTo, a culture-sensitive
            // comparison; SaveSetup sorts again after adding.
            _setups.Sort((a, b) => a.Path.CompareTo(b.Path));
        }

        class SetupSelectorItem
        {
            public string Path;
            /// <summary>
            /// Kept only on the in-memory item; the constructor leaves it false for every file
            /// found.
            /// </summary>
            public bool HideWhenLocked;
            public SetupSelectorItem(string path)
            {
                Path = path;
            }

        }

        List<SetupSelectorItem> _setups = new List<SetupSelectorItem>();
        private bool wasLocked;

        public void ExposeGui(Handler v)
        {
            string selected = _owner?.CurrentSetupName;
            if (string.IsNullOrEmpty(selected))
                selected = "None";

            var locked = GlobalSingleton.MF.IsLocked;
            // A lock change marks the handler dirty, so the GUI is rebuilt with the other button
            // layout.
            if (locked != wasLocked)
            {
                wasLocked = locked;
                v.dirty = true;
            }
            if (locked)
            {
                v.buttonh = 50;
            }

            foreach (var setup in _setups)
            {
                var name = Path.GetFileNameWithoutExtension(setup.Path);
                bool different = true;
                // Case-sensitive match against the owner's name, for example CurrentSetupName
                // "Deep" matches Deep.ucaSetup and gives that button a green bulb; with no name,
                // "None" matches no file unless one is called None.
                if (string.Equals(selected, name))
                    different = false;

                if (!locked)
                {
                    // When unlocked every setup is shown, and a leading asterisk marks those
                    // hidden while locked.
                    string btnTxt = setup.HideWhenLocked ? "*" + name : name;
                    v.ButtonWithContextBtnAndBulb("setup_" + name, btnTxt, () => OnSelectSetup(setup.Path), different ? System.Drawing.Color.Transparent : System.Drawing.Color.Green, items => { GetContextItemsMethod(items, setup.Path); },
                                             o => { OnContextClickMethod(o, setup.Path); }, false, different);
                }
                else if (!setup.HideWhenLocked) // Hide but show green bulb if needed when locked state:
                {
                    v.ButtonWithBulb("setup_" + name, name, () => OnSelectSetup(setup.Path), different ? System.Drawing.Color.Transparent : System.Drawing.Color.Green, false, different);
                }
            }

            if (!locked)
            {
                v.y += 20;
                v.Button("Save current setup", SaveSetup, true);
            }
        }

        private void SaveSetup()
        {
            var name = EUtil.GetUserString("Name of new setup", "New setup", "");
            if (string.IsNullOrWhiteSpace(name))
                return;
            foreach (var setup in _setups)
            {
                var fileName = Path.GetFileNameWithoutExtension(setup.Path);
                // Names are compared case-insensitively, so "A" and "a" are treated as the same
                // setup here.
                if (string.Equals(fileName, name, StringComparison.OrdinalIgnoreCase))
                {
                    EMessageBox.ShowError("Setup with same name already exist.\nUse 'overwrite with current setup' instead.", "Error saving setup");
                    return;
                }
            }

            var savePath = GlobalSingleton.DataModel.GetSavePath("setups\\" + name + ".ucaSetup", out _, true);

            SaveSetup(savePath);
        }

        private void SaveSetup(string setup)
        {
            // Checked before saving, because Save creates the file and the list entry must be
            // added only for a new setup.
            bool existing = File.Exists(setup);
            var refmanager = new ENMSelectable.RefManager();
            Temp.set("refmanager", refmanager);
            // The project-files list is given to the serializer empty and removed again with the
            // RefManager right after Save, before its result is checked.
            Temp.set(DataModel.projectFilesKey, new List<string>());
            var s = new ESerializer(setup)
            {
                _ignoreGUID = false
            };
            s.SetTag(new DredgerSerializerParameters() { IsSetupSelectorSerialization = true });
            var saveValue = s.Save(_owner, _owner.GetTypeName());

            Temp.remove("refmanager");
            Temp.remove(DataModel.projectFilesKey);
            // A failed save leaves the list and the current setup name unchanged.
            if (!saveValue)
                return;
            
            if (!existing)
                _setups.Add(new SetupSelectorItem(setup));
            _setups.Sort((a, b) => a.Path.CompareTo(b.Path));

            // Store current setup
            SetCurrentSetupName(setup);
        }

        void SetCurrentSetupName(string setup)
        {
            var name = Path.GetFileNameWithoutExtension(setup);
            if (_owner != null)
                _owner.CurrentSetupName = name;
        }

        /// <summary>
        /// With the default true, OnSelectSetup gets false and DataMon is not reloaded even when
        /// the config path changes.
        /// </summary>
        public void LoadLastSetup(bool doNotRestartDataMon = true)
        {
            var lastLoadedFilePath = SetupFolder + "\\ucaSetup.latest";
            if (File.Exists(lastLoadedFilePath))
            {
                var fileName = File.ReadAllText(lastLoadedFilePath);
                // ucaSetup.latest holds only a file name, so "Deep.ucaSetup" becomes
                // SetupFolder\Deep.ucaSetup; a deleted setup fails the check below and nothing
                // loads.
                var setupPath = SetupFolder + "\\" + fileName;
                if (File.Exists(setupPath))
                    OnSelectSetup(setupPath, !doNotRestartDataMon);
            }
        }

        void StoreCurrentSetup(string setup)
        {
            var dumpPath = SetupFolder + "\\ucaSetup.latest";
            File.WriteAllText(dumpPath, Path.GetFileName(setup));
        }

        private void OnSelectSetup(string setup, bool reloadDataMonIfNeeded = true)
        {
            // Read before loading so it can be compared with the path the new setup brings in.
            string currentDataMonSetup = _owner.GetDataMonConfigPath();

            var refmanager = new ENMSelectable.RefManager();
            Temp.set("refmanager", refmanager);
            ESerializer s = new ESerializer(setup);
            s.SetTag(new DredgerSerializerParameters() { IsSetupSelectorSerialization = true });
            s.Load(_owner, _owner.GetTypeName(), GlobalSingleton.DataModel);
            Temp.remove("refmanager");
            refmanager.apply();
            // Update UI state
            SetCurrentSetupName(setup);
            // Store current setup
            StoreCurrentSetup(setup);

            string newDataMonSetup = _owner.GetDataMonConfigPath();
            // The paths are compared case-insensitively, so C:\A.dm and c:\a.dm count as the same
            // and DataMon keeps running.
            if (reloadDataMonIfNeeded && string.Compare(currentDataMonSetup, newDataMonSetup, true) != 0)
            {
                _exteralPrograms.ReloadDataMon(newDataMonSetup);
            }
        }

        void OnContextClickMethod(object o, string setup)
        {
            // Menu items come from GetContextItemsMethod; any object that is not a ContextButton
            // is ignored.
            var cb = o as ContextButton;
            cb?.Action?.Invoke();
        }

        class ContextButton
        {
            readonly string _text;
            public readonly Action Action;
            public ContextButton(string text, Action action)
            {
                _text = text;
                Action = action;
            }
            /// <summary>
            /// The context menu shows each item's text through ToString.
            /// </summary>
            public override string ToString()
            {
                return _text;
            }
        }

        void GetContextItemsMethod(List<object> v, string setup)
        {
            v.Add(new ContextButton("Remove", () => RemoveSetup(setup)));
            v.Add(new ContextButton("Overwrite with current setup", () => OverwriteSetup(setup)));
            v.Add(new ContextButton("Show/Hide while locked (*)", () => ToggleVisibilityWhileLocked(setup)));
        }

        private void ToggleVisibilityWhileLocked(string setup)
        {
            // Finds the item by its full path, as passed from ExposeGui.
            var item = _setups.FirstOrDefault(x => x.Path.CompareTo(setup) == 0);
            item.HideWhenLocked = !item.HideWhenLocked;
        }

        private void OverwriteSetup(string setup)
        {
            SaveSetup(setup);
            SetCurrentSetupName(setup);
        }

        private void RemoveSetup(string setup)
        {
            // Drops the entry from the list and deletes the file; ucaSetup.latest may still name
            // it, and LoadLastSetup then skips it because the file no longer exists.
            _setups.RemoveAll(a => a.Path.CompareTo(setup) == 0);
            File.Delete(setup);
        }


    }
}
