using System;
using System.Linq;
using Alvetro.Utils;
using NaviModel.Pictures;

namespace NaviModel
{
    public partial class DataModel
    {
        /// <summary>What an operation needs before it can run (see CheckInputAvailable).</summary>
        [Flags]
        public enum InputAvailable
        {
            HasFullLicence = 1,
        }

        /// <summary>Whether everything the operation needs is there; with msgBoxIfError the user is told what is missing.</summary>
        public static bool CheckInputAvailable(bool msgBoxIfError, InputAvailable input)
        {
            if (input.HasFlag(InputAvailable.HasFullLicence) && !HaveValidDongle(null, true))
            {
                if (msgBoxIfError)
                    GlobalSingleton.MF_Invoke(delegate ()
                    {
                        EMessageBox.Show("This operation requires a full licence.", "Missing Licence", EMessageBox.Buttons.OK, MessageIcon.Error);
                    });
                return false;
            }
            return true;
        }

        private global::NaviModel.Pictures.ProjectTree _pictureProjectTree;

        /// <summary>The photo part of the open project (made anew when another project was opened).</summary>
        public global::NaviModel.Pictures.ProjectTree GetProjectTree()
        {
            var folder = global::NaviModel.Pictures.ProjectTree.PicturesFolder(getProjectFolder());
            if (_pictureProjectTree?.folder != folder)
                _pictureProjectTree = new global::NaviModel.Pictures.ProjectTree(folder);
            _pictureProjectTree.TakeIntensityTable(this);
            return _pictureProjectTree;
        }

        /// <summary>The photo settings of the project.</summary>
        public PictureProject project => GetProjectTree().project;

        /// <summary>The pictures of the project.</summary>
        public PictureManager GetPicturelocs() => new PictureManager(global::NaviModel.Pictures.ProjectTree.PicturesFolder(getProjectFolder()));

        /// <summary>Sets every snapshot to its pose in the alignments again.</summary>
        public void UpdateSnapshotPositons()
        {
            foreach (var s in getSelectables<SnapShot>())
                s.LoadFast(getProjectFolder());
        }

        /// <summary>Opens the file in its default program.</summary>
        public static void OpenString(string path, string name)
        {
            GlobalSingleton.LogMessage(name + ": " + path);
            EUtil.OpenFileInDefaultEditor(path);
        }

        /// <summary>The first importable object of type T in the model, or null.</summary>
        public T GetImportable<T>() where T : Importable => getSelectables<T>().FirstOrDefault();

        public void RemoveImportable(Importable importable)
        {
            if (importable is ENMSelectable s)
                s.m_Parent?.RemoveChild(s);
        }
    }
}
