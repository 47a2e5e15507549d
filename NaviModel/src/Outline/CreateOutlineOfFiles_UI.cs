/*
 * Asks for outline settings and an output file, then queues a command. The command computes an
 * outline for each source file of the database and saves all of them in one shape file using the
 * given geodesy. If either dialog is cancelled, nothing is queued.
 */
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Tools;
using Alvetro.MGeodesy;
using Alvetro.Utils;

namespace NaviModel.Outline
{
    /// <summary>
    /// "Create outline" for each source file of a model: one shape file with a polygon record per
    /// file, named by the file.
    /// </summary>
    public static class CreateOutlineOfFiles_UI
    {
        public static void onCreateOutlineOfFiles(NaviModelBaseDB db, SimpleGeodesy geo)
        {
            OutlineSettings settings = CreateOutlineOfFile_UI.askSettings("Create outline of each file");
            if (settings == null) return;
            string fn = EFile.saveFileDialog("ESRI Shape (*.shp)|*.shp|All files (*.*)|*.*");
            if (fn == null) return;
            GlobalSingleton.CmdManager.Add("Create outlines", (simpleCommand)((obj, cb) =>
            {
                var shape = new ShapeFile();
                List<int> files = db.getSourceFiles();
                for (int i = 0; i < files.Count; i++)
                {
                    string name = db.getFileName(files[i]);
                    // Progress is the file index plus that file's own fraction, divided by the
                    // number of files. With 4 files, the third file (i = 2) half done reports (2 +
                    // 0.5) / 4 = 0.625.
                    CreateOutlineOfFile_UI.addOutline(shape, CreateOutlineOfFile.createOutlineOfFile(db, files[i], settings, (f, s) => cb((i + f) / files.Count, name)), name);
                }
                shape.save(fn, geo);
                // The ready message is shown on the main form's thread, not on the command's
                // thread.
                GlobalSingleton.MF_BeginInvoke(() => EUtil.showFileReadyMessage(fn, "Create outlines"));
            }));
        }
    }
}
