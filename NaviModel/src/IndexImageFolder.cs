/*
 * Indexes a folder of georeferenced images into an RGB tile layer of a DTM survey. The user picks
 * the folder, survey, layer name and maximum cell-size magnitude in a dialog whose values are
 * remembered between runs. The images found recursively are added one by one to a tile database
 * under the layer's file id, and parent tiles are built afterwards. An RGB colour mode pointing at
 * that same file id is registered on the survey.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.DTM;
using Alvetro.Common.Utils;

namespace NaviModel {

    public class IndexImageFolder {

        public static void s_onIndexImageFolder(ENMSelectable.logWindowParams parameters) {
            // Each call uses a fresh instance, so no state carries over between runs.
            new IndexImageFolder().onIndexFolder();
            
        }

        /// <summary>
        /// AutoForm host whose ExposeGui binds each field to one editor row. The DTM row can also
        /// be stored and restored through a save key.
        /// </summary>
        private class Settings : AutoForm.Host {
            public string folder;
            public DBSurvey sur;
            public string layername;
            public int maxResolutionMagnitude;

            public void ExposeGui(AutoControl.Handler v) {
                v.Folder("Image folder", ref folder);

                v.StringButtonsReadOnly("DTM", new string[] { "..." }, () => ObjectSelector.getLabel(sur), i => ObjectSelector.select(ref sur), () => ObjectSelector.getSaveKey(sur), s => ObjectSelector.set(s, ref sur));
                v.String("Layer name", ref layername);
                v.Int("Max magnitude of cell size", ref maxResolutionMagnitude);
            }
        }

        /// <summary>
        /// Returns null when no survey is chosen for the task or the dialog is cancelled. Values
        /// are written to Recent only after OK, so cancelled edits are not remembered. The
        /// first-use defaults are an empty folder, "image" and 5.
        /// </summary>
        Settings getSettingsFromUser(string task) {
            DBSurvey sur = GlobalSingleton.DataModel.getDbSurvey(task);
            if (sur == null) {
                return null;
            }

            var ss = new Settings();
            ss.sur = sur;
            ss.folder = Recent.getString("IndexImageFolder", "");
            ss.layername = Recent.getString("IndexImageLayer", "image");
            ss.maxResolutionMagnitude = Recent.getInt("IndexImageMaxResMag", 5);
            if (!(new AutoForm(ss, task).ShowDialog(GlobalSingleton.MF))) {
                return null;
            }
            Recent.setString("IndexImageFolder", ss.folder);
            Recent.setString("IndexImageLayer", ss.layername);
            Recent.setInt("IndexImageMaxResMag", ss.maxResolutionMagnitude);
            return ss;
        }

        public void onIndexFolder() {

            string task = "Index image folder";

            var ss = getSettingsFromUser(task);
            if (ss == null) {
                return;
            }
            // ss is already known to be non-null here. A null folder or a survey without a
            // database ends the command silently.
            string folder = ss?.folder;
            NaviModelBaseDB db = ss?.sur?.tree?.db;

            if (folder == null) {
                return;
            }
            if (db == null) {
                return;
            }
            var files = getImageFiles(folder);
            // A folder with no matching images shows an error and stops before anything is
            // written.
            if (files.Count == 0) {
                EMessageBox.ShowError("No files", task);
                return;
            }

            // The layer name plus ".rgb" identifies the file in the database. The same id is
            // passed to the tile database and to the colour mode, which links them.
            int id = db.getFileID(ss.layername + ".rgb");


            // Indexing runs under ProgressForm with its progress callback. SetColorMode is handed
            // over as a separate delegate with the same survey, layer name and id.
            ProgressForm.Start("Index folder", folder, ti => doIndexFolder(db, id, files, ss.maxResolutionMagnitude, ti.onProgress), true, ()=>SetColorMode(ss.sur, ss.layername, id), GlobalSingleton.MF);


        }

        void SetColorMode(DBSurvey sur, string layername, int id) {
            var cm = new NMColorMode_RGB();
            cm.EModel.Name = layername;
            cm.surfaceid = id;
            sur.AddColor(cm);

        }

        /// <summary>
        /// Searches all subdirectories and keeps files whose upper-cased extension, including the
        /// dot, is in PhotoSeriesProjection.ImageExtensions. Directory.GetFiles throws if the
        /// folder does not exist.
        /// </summary>
        public static List<string> getImageFiles(string folder) {
            return Directory
                .GetFiles(folder, "*", System.IO.SearchOption.AllDirectories)
                .Where(hasImageExtension).ToList();
        }

        private static bool hasImageExtension(string fn) {
            string ext = Path.GetExtension(fn).ToUpper();
            return PhotoSeriesProjection.ImageExtensions.Contains(ext);
        }

        void doIndexFolder(NaviModelBaseDB db, int id, List<string> files, int maxres, progressCallback cb) {
            // just add all files.

            TileDB tiledb = new TileDB(db, id, maxres);

            RgbIndexer indexer = new RgbIndexer();

            // startStage is called with 0.9 before adding files and with 1 before building parent
            // tiles, which divides overall progress between the two stages. Parent tiles are built
            // only after every file has been added.
            SplitProgress p = new SplitProgress("Index folder", cb);

            p.startStage(0.9);
            addFiles(files, tiledb, indexer, p.cb);
            p.startStage(1);
            indexer.buildParentTiles(tiledb, p.cb);


        }

        static void addFiles(List<string> files, TileDB tiledb, RgbIndexer indexer, progressCallback cb) {
            for (int i = 0; i < files.Count; i++) {
                // Progress is reported before each file, so the fraction runs from 0 to (n−1)/n,
                // with the file name as message.
                cb.Invoke(i / (double)files.Count, Path.GetFileName(files[i]));
                // A null callback is passed, so per-file work reports no progress of its own.
                addFile(files[i], indexer, tiledb, null);
            }
        }

        static void addFile(string fn, RgbIndexer indexer, TileDB tiledb, progressCallback cb) {
            // A file for which getImageCS returns null has no usable coordinate system and is
            // skipped without a message.
            var cs = RgbIndexer.getImageCS(fn);
            if (cs == null) {
                return;
            }
            PixelHost tmp = new PixelHost(fn, cs);
            indexer.addImageToDbLayer(tiledb, tmp, cb);
            // done is called only after the image has been added to the tile layer.
            tmp.done();
        }

    }
}
