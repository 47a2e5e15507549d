using System.IO;
using Alvetro.Utils;

namespace NaviModel
{
    public partial class DBSurvey
    {
        /// <summary>
        /// ASCII import into a terrain model: the model is a new database beside the first file to import
        /// (its name, extension .db; the user picks the file when the builder is not given the files), with
        /// the cell size last used for ASCII models (100 cm, the program's default DTM cell size, at first).
        /// </summary>
        public class ImportableBuilder : EImportableBuilder
        {
            public override string GetObjectName() { return "Terrain Model"; }
            public override EImportTemplate CreateImportableTemplate() { return new ImportTemplate(); }
            public override Importable CreateImportableInstance()
            {
                string file = files != null ? EUtil.getUniqueFilename(Path.ChangeExtension(files[0], ".db")) : EFile.saveFileDialog("Terrain Model (*.db)|*.db", null, "AsciiDTMFolder");
                if (file == null) return null;
                return DBSurveyFactory.InitNew(file, Recent.getInt("AsciiDTMCellSize_cm", 100));
            }
        }
    }
}
