/*
 * Asks the user, through a modal form, for a source file's Z convention and its XY and Z length
 * units, and returns them as a SourceImportInfo. The inner host holds the choices, which the form
 * edits through ExposeGui. The form is built once per instance. When the dialog returns 0 and
 * "Remember choices" is ticked, the choices are written into the global import settings and the
 * mode is set to UseDefault. Later imports then read them through ScaleFinder.GetImportInfo
 * instead of asking.
 */
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using static SelroNor.AutoForm;
using static Alvetro.Utils.UnitScheme;
using static NaviModel.NaviModelOptions.GeneralSettings;

namespace NaviModel
{
    class ScaleFromUserDepthHeightXYZUnits : IScaleFromUser
    {
        private readonly ScaleFromUserDepthHeightXYZUnitsUI ui = new ScaleFromUserDepthHeightXYZUnitsUI();
        private readonly AutoForm af;

        public ScaleFromUserDepthHeightXYZUnits()
        {
            af = new AutoForm(ui, "Specify Source Info", 300, true, null,null,600);
        }
        public SourceImportInfo GetUserImportInfo()
        {
            // Whatever the dialog returns, the current UI values are returned. Before any change
            // these are the project units and orientation 1.
            if (af.ShowDialog("OK") == 0)
            {
                if (ui.ChangeToManual)
                {
                    NaviModelOptions.GeneralSettings settings = GlobalSingleton.NaviModelOptions.GetGeneralSettings();
                    // Switching to UseDefault stops later imports from showing this dialog.
                    settings.srcImportOptions = NaviModelOptions.GeneralSettings.sourceImportOptions.UseDefault;
                    settings.importZConvention = ui.ZConvention;
                    settings.importUnitXY = ui.XYunit;
                    settings.importUnitZ = ui.Zunit;
                }
            }

            // XY and Z are converted to metre factors through the properties, and the orientation
            // is the sign set by UpdateZConvension.
            return new SourceImportInfo(ui.ZorientationScale, ui.XYscale, ui.Zscale);
        }

        internal class ScaleFromUserDepthHeightXYZUnitsUI : Host
        {
            private LengthUnits xyUnit;
            private LengthUnits zUnit;
            private bool changeToManual;
            /// <summary>
            /// Index 0 is Height and 1 is Depth, in the order of the radio options.
            /// </summary>
            private int zConvensionSelectionIndex;

            public double XYscale 
            { 
                get
                {
                    // The XY-named conversion is also used for Zscale below.
                    return UnitScheme.GetXYScale2Meters(xyUnit);
                } 
            }

            public double Zscale
            {
                get
                {
                    return UnitScheme.GetXYScale2Meters(zUnit);
                }
            }

            public LengthUnits XYunit
            {
                get
                {
                    return xyUnit;
                }
            }
            public LengthUnits Zunit
            {
                get
                {
                    return zUnit;
                }
            }

            public bool ChangeToManual 
            {
                get
                {
                    return changeToManual;
                }
            }
            public double ZorientationScale
            {
                get
                {
                    return zOrientationScale;
                }
            }
            public zConventionModes ZConvention
            {
                get
                {
                    // Only index 0 means height; every other index maps to AlwaysDepth.
                    if (zConvensionSelectionIndex == 0)
                    {
                        return zConventionModes.AlwaysHeight;
                    }
                    
                    return zConventionModes.AlwaysDepth;
                }
            }
            /// <summary>
            /// Stays 1.0 until UpdateZConvension runs.
            /// </summary>
            private double zOrientationScale = 1.0;

            public ScaleFromUserDepthHeightXYZUnitsUI()
            {
                // Preselects the project's current units.
                xyUnit = GlobalUnitScheme.GetXYUnit();
                zUnit = GlobalUnitScheme.GetZUnit();
            }

            public void ExposeGui(AutoControl.Handler v)
            {
                v.Radio("Source Z convention", ref zConvensionSelectionIndex, new string[] { "Height", "Depth" });
                v.Combo("Source XY unit", ref xyUnit, false, true, null, true);
                v.Combo("Source Z unit", ref zUnit, false, true, null, true);
                v.Check("Remember choices", ref changeToManual, false, true, true);

                // The orientation sign is recomputed only when the dirty check reports that the
                // selected index changed.
                if (Alvetro.Common.Utils.DirtyCheck.begin(this, "zConventionSelectionIndex")
                    .add(zConvensionSelectionIndex).isDirty())
                {
                    UpdateZConvension(zConvensionSelectionIndex);
                }
            }

            /// <summary>
            /// Height gives -1 and Depth gives +1, the same signs GetImportInfo uses for
            /// AlwaysHeight and AlwaysDepth.
            /// </summary>
            private void UpdateZConvension(int zConvensionSelectionIndex)
            {
                if (zConvensionSelectionIndex == 0)
                {
                    zOrientationScale = -1;
                }
                else
                {
                    zOrientationScale = 1;
                }
            }
        }
    }
}
