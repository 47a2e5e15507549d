/*
 * Wraps a colour palette as a project node. The constructor swaps the base model for a Palette
 * model, so the name and path live in that model while m_Palette holds the loaded colours. LoadPal
 * reads a palette file into m_Palette and records its name and relative path only when the read
 * succeeds. save writes those colours back out, one per line.
 */
using System.Collections.Concurrent;
using System.Windows.Forms;
using System.Windows;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.Utils;
using CaltaTec;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;
using System.IO;
using NaviModel.ProjectStyles;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    public class NMPalette : ENMSelectable
    {
        #region Data Members
        /// <summary>
        /// Hides the base EModel behind a Palette-typed view; the cast works because the
        /// constructor stores a Palette model.
        /// </summary>
        public new Alvetro.Common.Model.ColorModes.Palette EModel
        { 
            get { return (Alvetro.Common.Model.ColorModes.Palette)base.EModel; }
            set { base.EModel = value; }
        }

        public EPalette m_Palette = new EPalette();

        public static string s_GetTypeName()
        {
            return "Palette";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        #endregion

        public NMPalette()
        {
            // Swaps the base model for a Palette model, keeping its id, revision and name.
            EModel = new Alvetro.Common.Model.ColorModes.Palette
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,
                Name = base.EModel.Name,
                Path = "",
                invert = false,
                numColors = 0,
            };
        }

        public bool LoadPal(string sPath)
        {
            // On failure m_Palette is left null, so save would then throw.
            m_Palette = EPalette.fromFile(sPath);
            if (m_Palette == null)
                return false;
            // Name and path change only after a successful read; for example, "pals/sea.pal" gives
            // the name "sea".
            EModel.Name = System.IO.Path.GetFileNameWithoutExtension(sPath);
            // The path is stored relative to the data model.
            EModel.Path = GetDataModel().getRelativePath(sPath);

            return true;
        }

        /// <summary>
        /// Lists and tree text that call ToString show the palette's model name.
        /// </summary>
        public override string ToString()
        {
            return EModel.Name;
        }

        public bool save(string fn)
        {
            // Writes the original colours one per line in EUtil.FormatColor form.
            var tt = m_Palette.GetOrgColors();
            var sw = EFile.writeFile(fn);
            if (sw == null)
                return false;
            for (int i = 0; i < tt.Length; i++)
            {
                var s = EUtil.FormatColor(tt[i]);
                sw.WriteLine(s);
            }

            sw.Close();
            return true;
        }
    }
}
