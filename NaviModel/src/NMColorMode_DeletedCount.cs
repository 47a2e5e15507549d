/*
 * Colours the deleted-count map using an integer step: each palette colour covers step consecutive
 * counts from zero, and the last colour takes every count above. The step is stored indirectly as
 * palette_to and converted by the QQQ property, which the grid editor, setPaletteRange and
 * getColorLabels all go through.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.Model.ColorModes;
using SelroNor;

namespace NaviModel
{
    class NMColorMode_DeletedCount : NMColorMode
    {
        ColMode_DeletedCount displayer;

        /// <summary>
        /// Typed view of the base model; the setter replaces the base model object.
        /// </summary>
        public ColorModeDeletedCount EModel { get => (ColorModeDeletedCount)base.EModel; set => base.EModel = value; }

        public static string s_GetTypeName() { return "COLORMODE_DELETED_COUNT"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NMColorMode_DeletedCount()
        {
            EModel = new ColorModeDeletedCount {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Deleted count",
                mapName = Alvetro.Common.DTM.Maps.Indexers.DeletedCountIndexer.s_MapFileName(),
                palette_from = 0,
                palette_to = 6,
                fade = false,
                mapScale = 1
            };
            // The displayer is built from the model after the model is replaced, so it sees the
            // deleted-count settings.
            displayer = new ColMode_DeletedCount(EModel);
        }

        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        /// <summary>
        /// The step per colour. The getter rounds the palette span and then divides by the colour
        /// count as integers: from 0 to 24 with 8 colours gives 3. The setter changes only
        /// palette_to, so the step assumes palette_from is 0.
        /// </summary>
        int QQQ
        {
            get
            {
                return (int)Math.Round(EModel.palette_to - EModel.palette_from) / getPalette().getNumColors();
            }
            set
            {
                EModel.palette_to = getPalette().getNumColors() * value;
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // Bound by name to the QQQ property, so the grid edits the step, not palette_to
            // directly.
            dgc.addInt("Step", "QQQ", "pts", 1, "");
            GetDynamicGrid_Colors(dgc);
        }

        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            // Returning false leaves the legend to use getColorLabels instead of a numeric range.
            return false;
        }

        /// <summary>
        /// Builds one label per colour from the step: with step 3 and four colours the labels are
        /// "0-2", "3-5", "6-8" and "9 (or more)".
        /// </summary>
        public override List<string> getColorLabels(int[] a, ref string name)
        {
            List<string> r = new List<string>(a.Length);

            int y = 0;
            int step = QQQ;
            for (int i = 0; i < a.Length; i++)
            {
                string label = null;
                if (i == a.Length - 1)
                {
                    label = y.ToString() + " (or more)";
                }
                else if (step == 1)
                {
                    label = y.ToString();
                }
                else
                {
                    label = y.ToString() + "-" + (y + step - 1).ToString();
                }

                r.Add(label);
                y += step;
            }

            name = EModel.Name;

            return r;
        }

        /// <summary>
        /// Turns a requested range into a whole step of at least 1, counted from zero: v2 = 20 with
        /// 8 colours gives step 2, so palette_to becomes 16, and v1 is ignored.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = 0;
            int xQQQ = (int)(v2 / getPalette().getNumColors());
            if (xQQQ < 1) xQQQ = 1;
            QQQ = xQQQ;
        }
    }
}
