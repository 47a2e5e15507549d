/*
 * Collects candidate load actions for dropped files and runs them. Each action carries the files
 * it covers, a description, an optional icon and a callback. Callers register actions through the
 * Add overloads, which ignore null or empty input. Execute groups the actions by file and asks the
 * user to pick one whenever a file is claimed by two or more actions still in the list, removing
 * the others, and then invokes every action that remains. AllFilesHandled reports whether each
 * file's name appears in some remaining action's file list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils;

namespace NaviModel
{
    public class DropActions
    {
        /// <summary>
        /// Common shape of the two action kinds: GetFilesInfo gives the files used for duplicate
        /// detection and the handled check, and InvokeLoadAction runs the stored callback with the
        /// stored data.
        /// </summary>
        private abstract class DropAction
        {
            internal readonly string Icon;
            internal readonly string Description;
            internal abstract List<EFileInfo> GetFilesInfo();
            internal abstract void InvokeLoadAction();

            public DropAction(string description, string icon)
            {
                Icon = icon;
                Description = description;
            }
        }

        private class DropActionFiles : DropAction
        {
            internal readonly List<EFileInfo> FileInfos;
            internal readonly Action<List<EFileInfo>> LoadAction;

            public DropActionFiles(List<EFileInfo> fileInfos, string description, Action<List<EFileInfo>> loadAction, string icon)
                : base(description, icon)
            {
                FileInfos = fileInfos;
                LoadAction = loadAction;
            }


            internal override List<EFileInfo> GetFilesInfo()
            {
                return FileInfos;
            }

            internal override void InvokeLoadAction()
            {
                LoadAction(FileInfos);
            }
        }

        /// <summary>
        /// Keeps the whole DropInfo, so the callback also receives the userDrop flag, while
        /// duplicate detection uses DropInfo.Files.
        /// </summary>
        private class DropActionDropInfo : DropAction
        {
            internal readonly DropInfo DropInfo;
            internal readonly Action<DropInfo> LoadAction;

            public DropActionDropInfo(DropInfo dropInfo, string description, Action<DropInfo> loadAction, string icon) : base(description, icon)
            {
                DropInfo = dropInfo;
                LoadAction = loadAction;
            }

            internal override List<EFileInfo> GetFilesInfo()
            {
                return DropInfo.Files;
            }

            internal override void InvokeLoadAction()
            {
                LoadAction(DropInfo);
            }
        }

        #region RequestProperties

        /// <summary>
        /// Registration order is kept; Execute removes the actions the user rejects, so afterwards
        /// this holds only the actions that ran.
        /// </summary>
        private List<DropAction> _dropActions = new List<DropAction>();

        #endregion

        #region PublicFunctions

        public void Add(EFileInfo fileInfo, string description, Action<IEnumerable<EFileInfo>> loadAction, string icon = null)
        {
            if (fileInfo == null)
            {
                return;
            }
            // The Action<IEnumerable<EFileInfo>> callback is accepted where
            // Action<List<EFileInfo>> is needed because delegate parameters are contravariant; the
            // single file becomes a one-element list.
            Add(new List<EFileInfo> {fileInfo}, description, loadAction, icon);
        }

        public void Add(List<EFileInfo> fileInfos, string description, Action<IEnumerable<EFileInfo>> loadAction, string icon = null)
        {
            if (fileInfos == null || !fileInfos.Any())
            {
                return;
            }

            _dropActions.Add(new DropActionFiles(fileInfos, description, loadAction, icon));
        }

        public void Add(DropInfo dropInfo, string description, Action<DropInfo> loadAction, string icon = null)
        {
            // A DropInfo with no files is not registered.
            if (dropInfo == null || !dropInfo.Files.Any())
            {
                return;
            }

            _dropActions.Add(new DropActionDropInfo(dropInfo, description, loadAction, icon));
        }

        #endregion

        #region Internal

        internal bool HasActions()
        {
            return _dropActions.Any();
        }

        /// <summary>
        /// Stops at the first file with no covering action; an empty list gives true.
        /// </summary>
        internal bool AllFilesHandled(List<EFileInfo> files)
        {
            foreach (var fi in files)
            {
                if (!FileHandled(fi))
                {
                    return false;
                }
            }

            return true;
        }

        private bool FileHandled(EFileInfo fi)
        {
            foreach (var drop in _dropActions)
            {
                // Matches by file name string, so a different EFileInfo object with the same fn
                // still counts as handled.
                var selected = drop.GetFilesInfo()?.FirstOrDefault(x => x.fn == fi.fn);
                if (selected != null)
                {
                    return true;
                }
            }

            return false;
        }

        internal void Execute()
        {
            // Keys are EFileInfo objects and EFileInfo does not override equality, so two objects
            // with the same fn are separate keys and are not seen as a conflict.
            var dups = new Dictionary<EFileInfo, List<DropAction>>();
            foreach (var dropAction in _dropActions)
            {
                var files = dropAction.GetFilesInfo();

                foreach (var file in files)
                {
                    if (dups.ContainsKey(file))
                    {
                        dups[file].Add(dropAction);
                    }
                    else
                    {
                        dups.Add(file, new List<DropAction> {dropAction});
                    }
                }
            }

            var removeDups = new List<DropAction>();
            RobotDiagnostics.log("S1433", "Execute drop");
            foreach (var kvp in dups.Where(x => x.Value.Count > 1))
            {
                var file = kvp.Key;
                // Filtering against the live list drops actions removed by an earlier choice.
                // Example: actions A and B both claim f1 and f2; picking A for f1 removes B, so f2
                // has only [A] and is not asked about again.
                var usages = kvp.Value.Where(x => _dropActions.Contains(x)).ToList();
                if (usages.Count >= 2)
                {
                    // Builds the button list as "Desc{icon}|Desc|Cancel", with Cancel last so its
                    // index equals usages.Count.
                    var ee = "";
                    foreach (var v in usages)
                    {
                        ee += v.Description;
                        if (v.Icon != null)
                        {
                            ee+= "{" + v.Icon + "}";
                        }

                        ee += "|";
                    }
                    ee += "Cancel";
                    var tiele =System.IO.Path.GetFileName( file.fn);
                    RobotDiagnostics.log("S3212", "File has usages");
                    var choice = EMessageBox.Show(tiele+ "\n\nFile has several potential usages, please choose one!\n\nThe chosen action will also be applied to other files of same type", "What to create?", 
                        ee, MessageIcon.Question, "DropFileImportDialog");

                    RobotDiagnostics.log("S3213","ee="+ choice);

                    // Cancel stops Execute without invoking any action, including ones that had no
                    // conflict; removals from earlier prompts stay in effect.
                    if (choice == usages.Count())
                    {
                        return;
                    }

                    // Keeps the action at the chosen button index and removes the rest; with three
                    // usages, choice 1 keeps the second and removes the first and third.
                    var cnt = 0;
                    foreach (var dropAction in usages)
                    {
                        if (cnt != choice)
                        {
                            _dropActions.Remove(dropAction);
                            removeDups.Add(dropAction);
                        }

                        cnt++;
                    }
                }
            }

            // Runs the surviving actions in registration order.
            foreach (var dropAction in _dropActions)
            {
                dropAction.InvokeLoadAction();
            }
        }

        #endregion

    }
}
