/*
 * Holds the settings for a point-density colour mode, with a mode, max, step and fade flag, and
 * passes the same model object to a ColMode_CountDisplayer, which it returns as its displayer. The
 * legend comes from one of two paths, depending on mode and fade: getRange reports a continuous
 * range, and getColorLabels builds discrete per-colour labels. Palette range changes go straight
 * to the displayer. The property grid binds to private wrapper properties and is rebuilt after
 * each property change, so the fields it shows follow the current mode.
 */
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using SelroNor;

namespace NaviModel
{
    /// <summary>
    /// Density colour mode whose model fields drive both the legend and the grid, while the count
    /// displayer does the per-cell work.
    /// </summary>
    class NMColorMode_density : NMColorMode
    {
        /// <summary>
        /// Created in the constructor only after EModel is assigned, because it is handed that
        /// model; assigning EModel again later does not rebuild it.
        /// </summary>
        public ColMode_CountDisplayer displayer;

        public ColorModeDensity EModel { get => (ColorModeDensity)base.EModel; set => base.EModel = value; }

        #region NMCOLOR

        public static string s_GetTypeName() { return "COLORMODE_DENSITY"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NMColorMode_density() : base()
        {
            // Id and RevisionNumber are carried over from the model the base constructor created,
            // so replacing the model keeps its identity.
            EModel = new ColorModeDensity
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Density",
                mode = ColorModeDensityConstants.PtsPerSquareMeter,
                dMax_ppm2 = 1000,
                step = 1,
                Fade = false
            };
            displayer = new ColMode_CountDisplayer(EModel);
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => EModel.dMax_ppm2, (n) => EModel.dMax_ppm2 = n, "MAX_PPM2", 0);
            ser.SerializeInt(() => EModel.step, (n) => EModel.step = n, "STEP", 1);
            ser.SerializeBool(() => EModel.Fade, (n) => EModel.Fade = n, "Fade", false);
        }

        #endregion



        /// <summary>
        /// Returns false when no continuous range applies: PtsPerSquareMeter without fade, or a
        /// mode that is neither of the two known ones.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            if (EModel.mode == ColorModeDensityConstants.PtsPerSquareMeter)
            {
                // Without fading, the PtsM2 mode shows discrete labels from getColorLabels instead
                // of a continuous range.
                if (!EModel.Fade)
                {
                    return false;
                }
                from = 0;
                // The last colour starts at step times (colours - 1); for example step 2 with 8
                // colours gives 14.
                to = EModel.step * (palette.colors.Length - 1);
                title = "Density (" + ColorModeCountExtensions.AsString(ColorModeDensityConstants.PtsPerSquareMeter) + ")";
                fade = EModel.Fade;
                return true;
            }
            if (EModel.mode != ColorModeDensityConstants.PtsPerCell)
            {
                return false;
            }
            // In PtsPerCell mode the range is 0 to dMax_ppm2, which is 0 to 1000 with the
            // constructor's default.
            from = 0;
            to = EModel.dMax_ppm2;
            title = "Density (" + ColorModeCountExtensions.AsString(ColorModeDensityConstants.PtsPerCell) + ")";
            fade = EModel.Fade;
            return true;
        }

        /// <summary>
        /// The range is handed to the displayer only, and base.setPaletteRange is not called here.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            displayer.setPaletteRange(v1, v2);
        }

        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (EModel.mode != ColorModeDensityConstants.PtsPerCell)
            {
                // int.MinValue and 1e+300 are shown as 0 density.
                int v = colorValue == int.MinValue || colorValue == 1e+300 ? 0 : (int)colorValue;
                return "Density=" + v.ToString() + " pts/cell";
            }
            if (EModel.mode != ColorModeDensityConstants.PtsPerSquareMeter)
            {
                double v = colorValue == int.MinValue || colorValue == 1e+300 ? 0 : colorValue;
                return "Density=" + v.ToString() + " pts/m2";
            }
            return null;
        }

        /// <summary>
        /// Builds one label per entry of a. For example, step 5 with four colours gives "0-4",
        /// "5-9", "10-14" and "15 (or more)": y goes 0, 5, 10, 15, and the last index takes the
        /// open-ended form.
        /// </summary>
        public override List<string> getColorLabels(int[] a, ref string title)
        {
            if (EModel.mode != ColorModeDensityConstants.PtsPerSquareMeter)
            {
                return null;
            }
            List<string> r = new List<string>(a.Length);
            int y = 0;
            for (int i = 0; i < a.Length; i++)
            {
                string label = null;
                // The last index is tested first, so the final label is open-ended even when step
                // is 1.
                if (i == a.Length - 1)
                {
                    label = y.ToString() + " (or more)";
                }
                else if (EModel.step == 1)
                {
                    label = y.ToString();
                }
                else
                {
                    label = y.ToString() + "-" + (y + EModel.step - 1).ToString();
                }

                r.Add(label);
                // Labels run from 0 in blocks of step counts per colour, and the final colour
                // covers everything above.
                y += EModel.step;
            }

            title = "Density (pts/cell)";

            return r;
        }

        /// <summary>
        /// String wrapper so the grid list can bind the mode enum by name.
        /// </summary>
        private string SHITMODE
        {
            get
            {
                return ColorModeCountExtensions.AsString(EModel.mode);
            }
            set
            {
                EModel.mode = ColorModeCountExtensions.FromString(value);
            }
        }


        /// <summary>
        /// Wrapper that exposes dMax_ppm2 to the grid slider, which refers to it by name.
        /// </summary>
        double SHITMAX
        {
            get
            {
                return EModel.dMax_ppm2;
            }
            set
            {
                EModel.dMax_ppm2 = value;
            }
        }

        /// <summary>
        /// Wrapper that exposes step to the grid's integer field, which refers to it by name.
        /// </summary>
        int SHITSTEP
        {
            get
            {
                return EModel.step;
            }
            set
            {
                EModel.step = value;
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            string[] modes = new string[] { ColorModeCountExtensions.AsString(ColorModeDensityConstants.PtsPerCell), ColorModeCountExtensions.AsString(ColorModeDensityConstants.PtsPerSquareMeter) };
            // The list refers to the wrapper property by its name string, so the string must match
            // the SHITMODE property above.
            dgc.addList("Mode", "SHITMODE", modes, "");

            // Only one of Max and Step is added, chosen by the current mode; the rebuild in
            // OnPropertyChanged swaps them when the mode changes.
            if (EModel.mode == ColorModeDensityConstants.PtsPerCell)
            {
                dgc.addSlider("Max", "SHITMAX", "pts/m2", 1, 1, 10000, "Last color in the palette represents this many points per square meter.", true);
            }
            if (EModel.mode == ColorModeDensityConstants.PtsPerSquareMeter)
            {
                dgc.addInt("Step", "SHITSTEP", "", 1, "Step in cell count per color in the palette.");
            }

            // Fade is bound straight to the model field, not through a wrapper.
            dgc.addBool("Fade", EModel, "Fade", "");

            GetDynamicGrid_Colors(dgc);
        }

        public override void OnPropertyChanged(ref int index)
        {
            base.OnPropertyChanged(ref index);
            // The grid shows different fields for each mode, so it is rebuilt after any change.
            Refresh();
        }

        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
    }
}
