using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Tools;
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.Outline
{
    /// <summary>
    /// "Create outline" of one source file: the outline of the file's accepted points, after the
    /// user's settings, saved as a polygon shape file (with the project's geodesy).
    /// </summary>
    public static class CreateOutlineOfFile_UI
    {
        /// <summary>The outline settings the create-outline forms show.</summary>
        internal class Settings : AutoForm.Host
        {
            public OutlineSettings s = new OutlineSettings() { level = 31 };

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Int("Level (32: model cell size, each step lower doubles it)", ref s.level, "", 1, s.level > 32 ? "At most 32" : null);
                v.Int("Smooth", ref s.smooth);
                v.Double("Simplify", ref s.simplify_m, "m");
                v.Double("Remove lines shorter than", ref s.remove_m, "m");
                v.Double("Remove areas smaller than", ref s.remove_m2, "m2");
                v.Check("Remove holes", ref s.removeholes);
            }
        }

        /// <summary>The settings the user accepted, else null.</summary>
        internal static OutlineSettings askSettings(string caption)
        {
            var settings = new Settings();
            if (!new AutoForm(settings, caption).ShowDialog(GlobalSingleton.MF))
                return null;
            return settings.s;
        }

        /// <summary>Adds the loops (m) as one polygon record named name.</summary>
        internal static void addOutline(ShapeFile shape, List<List<EVector3D>> loops, string name)
        {
            var pt = new ShapeFile.PolygonType(ShapeFile.PolygonType.Types.Polygon);
            pt.parts.AddRange(loops);
            shape.m_vItems.Add(pt);
            shape.setAttribute(shape.m_vItems.Count - 1, "NAME", name);
        }

        public static void onCreateOutlineOfFile(DBSurveyFile file, SimpleGeodesy geo)
        {
            NaviModelBaseDB db = file.getParent<DBSurvey>().tree.db;
            OutlineSettings settings = askSettings("Create outline");
            if (settings == null) return;
            string fn = EFile.saveFileDialog("ESRI Shape (*.shp)|*.shp|All files (*.*)|*.*");
            if (fn == null) return;
            GlobalSingleton.CmdManager.Add("Create outline", (simpleCommand)((obj, cb) =>
            {
                var shape = new ShapeFile();
                addOutline(shape, CreateOutlineOfFile.createOutlineOfFile(db, file.fileID, settings, cb), db.getFileName(file.fileID));
                shape.save(fn, geo);
                GlobalSingleton.MF_BeginInvoke(() => EUtil.showFileReadyMessage(fn, "Create outline"));
            }));
        }
    }
}
