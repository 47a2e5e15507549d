/*
 * Colours cells from a named DTM surface layer through ColMode_Layer, which shares the
 * ColorModeLayer model that holds the surface name, palette range and fade flag. The Layer button
 * gathers the surfaces with tiles from every survey, lets the user pick one from a list and stores
 * its name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CaltaTec;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Utils;

namespace NaviModel
{
    class NMColorMode_Layer : NMColorMode
    {
        public ColorModeLayer EModel
        {
            get { return (ColorModeLayer)base.EModel; }
            set { base.EModel = value; }
        }

        public new static string s_GetTypeName() { return "COLORMODE_LAYER"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        protected ColMode_Layer displayer;

        public NMColorMode_Layer()
        {
            // The from, to and fade defaults here match those in Serialize.
            EModel = new ColorModeLayer
                {
                    Id = base.EModel.Id,
                    RevisionNumber = base.EModel.RevisionNumber,
                    Name="Layer",
                    mapName = "",
                    palette_from = 0,
                    palette_to = 10,
                    fade = false,
                    mapScale = 1,
                };
            // The displayer keeps the same model instance, so edits to the range or name reach it
            // directly.
            displayer = new ColMode_Layer(EModel);
        }

        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }

        /// <summary>
        /// Stores the palette range unchanged as the from and to values.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }

        public override Alvetro.Common.DTM.Maps.ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            // The title is the surface name, so the legend names the layer being shown.
            title = EModel.mapName;
            return true;
        }

        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(delegate { return EModel.palette_from; }, delegate(double n) { EModel.palette_from = n; }, "from", 0);
            ser.SerializeDouble(delegate { return EModel.palette_to; }, delegate(double n) { EModel.palette_to = n; }, "to", 10);
            ser.SerializeBool(delegate { return EModel.fade; }, delegate(bool n) { EModel.fade = n; }, "fade", false);
            ser.SerializeString(delegate { return EModel.mapName; }, delegate(string n) { EModel.mapName = n; }, "mapname", "depth.map");
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDouble("From", EModel, "palette_from");
            dgc.addDouble("To", EModel, "palette_to");
            dgc.addBool("Fade", EModel, "fade");
            dgc.addTextButton("Layer", () => EModel.mapName, onclick);
            GetDynamicGrid_Colors(dgc);
        }

        public void setLayer(string s)
        {
            EModel.mapName = s;
        }

        /// <summary>
        /// With no surveys an error is shown and nothing changes. Otherwise surface names from all
        /// surveys are merged with duplicates removed, so a surface present in several models is
        /// listed once, and the chosen one is stored and redrawn.
        /// </summary>
        private void onclick()
        {
            var surveys = GetDataModel().getSelectables<DBSurvey>();
            if (surveys.Count == 0)
            {
                EMessageBox.ShowError("There are no models in project to list surfaces from", "No DTM models");
                return;
            }
            var l = new List<string>();
            foreach (var survey in surveys)
                l.AddRange(survey.tree.db.getAllSurfacesThatActuallyHaveTiles());
            l = l.Distinct().ToList();
            int index = getSurfaceFromUser(l);
            // -1 means no surface was picked, so the current one stays in place.
            if (index == -1) return;
            EModel.mapName = l[index];
            Refresh();
        }

        /// <summary>
        /// Each row shows the file name without its extension and then the extension, in list
        /// order, so the returned index addresses filenames directly.
        /// </summary>
        private static int getSurfaceFromUser(List<string> filenames)
        {
            var header = new List<string> { "Name", "Type" };
            var rows = new List<List<string>>();
            foreach (var filename in filenames)
            {
                rows.Add(new List<string>
                {
                    Path.GetFileNameWithoutExtension(filename),
                    Path.GetExtension(filename)
                });
            }
            return EUtil.listSelect(header, rows, "Layer", 0, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, null, "", null);
        }
    }
}
