/*
 * Collects every surface candidate and boundary from the data model, shows them in three drop-down
 * lists and returns the user's choice as SurfaceSettings. getSurfaceSettings builds the candidates
 * with GetModelsForVolumeCalculations, shows the window modally over the main form, and reads the
 * selected items after OK. Both surface lists get the same candidates. Model 0 starts on the
 * second entry, so by default the two surfaces differ.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.DTM.Maps;

namespace NaviModel
{
    /// <summary>
    /// Asks for the two surfaces of a volume calculation (model 1 and model 0: a survey, for a database survey
    /// one of its surfaces) and the boundary to compute within (a digitized line, a display line or a survey).
    /// </summary>
    public class SelectSurfacesWindow : Form
    {
        private readonly ComboBox comboModel1 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboModel0 = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };
        private readonly ComboBox comboBoundary = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 260 };

        /// <summary>The surfaces and boundaries in the project that a volume calculation can use.</summary>
        public static ModelInformation GetModelsForVolumeCalculations()
        {
            // A database survey adds one DBGeo for each geometry displayer of its database. Any
            // other survey adds a single DBGeo with a null displayer.
            var models = new List<DBSurvey.DBGeo>();
            foreach (var survey in GlobalSingleton.DataModel.getSelectables<BaseSurvey>())
            {
                if (survey is DBSurvey db)
                {
                    // When getDisplayers returns null, that database survey adds no surface at
                    // all.
                    var displayers = GeometryMapDisplayer.getDisplayers(db.tree?.db);
                    if (displayers != null)
                        models.AddRange(displayers.Select(d => new DBSurvey.DBGeo(survey, d)));
                }
                else
                {
                    models.Add(new DBSurvey.DBGeo(survey, null));
                }
            }
            var boundaries = new List<ENMSelectable>();
            boundaries.AddRange(GlobalSingleton.DataModel.getSelectables<EDigitizedLine>());
            boundaries.AddRange(GlobalSingleton.DataModel.getSelectables<EDisplayline>());
            // Surveys are offered as boundaries as well as surfaces.
            boundaries.AddRange(GlobalSingleton.DataModel.getSelectables<BaseSurvey>());
            // Model 1 and model 0 get separate lists with the same items, so a change to one list
            // leaves the other as it is.
            return new ModelInformation(models, new List<DBSurvey.DBGeo>(models), boundaries);
        }

        /// <summary>The user's choice; null when cancelled.</summary>
        public static SurfaceSettings getSurfaceSettings()
        {
            using (var w = new SelectSurfacesWindow(GetModelsForVolumeCalculations()))
            {
                // Anything but OK, including closing the window, returns null.
                if (w.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
                    return null;
                // The items are read before the using block disposes the window. A list with
                // nothing selected gives a null field.
                return new SurfaceSettings
                {
                    model1 = w.comboModel1.SelectedItem as DBSurvey.DBGeo,
                    model0 = w.comboModel0.SelectedItem as DBSurvey.DBGeo,
                    boundary = w.comboBoundary.SelectedItem as ENMSelectable
                };
            }
        }

        private SelectSurfacesWindow(ModelInformation models)
        {
            Text = "Select surfaces";
            Width = 440;
            Height = 200;
            comboModel1.Items.AddRange(models.vModels1.ToArray());
            comboModel0.Items.AddRange(models.vModels2.ToArray());
            comboBoundary.Items.AddRange(models.vBoundarys.ToArray());
            if (comboModel1.Items.Count > 0) comboModel1.SelectedIndex = 0;
            // Model 0 is preselected only when there are at least two candidates. With candidates
            // A, B and C, model 1 starts on A and model 0 on B. With a single candidate, model 0
            // stays empty and comes back as null.
            if (comboModel0.Items.Count > 1) comboModel0.SelectedIndex = 1;
            if (comboBoundary.Items.Count > 0) comboBoundary.SelectedIndex = 0;
            var rows = new Panel { Dock = DockStyle.Fill };
            var t = OptionRows.Create(rows);
            OptionRows.Add(t, "Model 1", comboModel1);
            OptionRows.Add(t, "Model 0", comboModel0);
            OptionRows.Add(t, "Boundary", comboBoundary);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 80 };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Width = 80 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            // The flow runs right to left, so Cancel, added first, sits at the far right and OK
            // sits to its left.
            buttons.Controls.AddRange(new Control[] { cancel, ok });
            Controls.Add(rows);
            Controls.Add(buttons);
            // Enter closes with OK and Esc closes with Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
