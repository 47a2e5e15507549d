/*
 * Lays out a control row for each light in the shared list: a label, an intensity slider, Off/On
 * buttons and 0/50/100% preset buttons, followed by an Add light button. ExposeGui is the entry
 * point on each layout pass. When the dirty check reports a changed light count, it asks the form
 * to rebuild instead of laying out rows. Button callbacks store the clicked row's light in
 * currentLight before acting on it. Adding a light only raises OnBowTechLightAdded with the
 * dialog's setting, and this class never adds to the list itself.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using Alvetro.Common.Utils;
using NaviModel.ROV_Protocols.Lights;

namespace NaviModel.ROV_Protocols.Code_Name_Flappy
{
    internal class FlappyLightControlView : Host
    {
        /// <summary>
        /// Held by reference from the caller, so lights added elsewhere appear here once the count
        /// change triggers a rebuild.
        /// </summary>
        private readonly List<ILight> lights;

        /// <summary>
        /// The light targeted by the last clicked button row; the button callbacks set it just
        /// before OnOnOffClick or OnPercentClick read it.
        /// </summary>
        private ILight currentLight;

        /// <summary>
        /// Raised with a new BowTechLight built from the add dialog's setting; nothing is raised
        /// when the dialog returns null.
        /// </summary>
        public event BowTechLightAdded OnBowTechLightAdded;

        public delegate void BowTechLightAdded(BowTechLight light);

        public FlappyLightControlView(List<ILight> lights)
        {
            this.lights = lights;
        }

        private void ExposeLights(Handler handler)
        {
            // Separators go only between rows and are labelled with the row index, so row 0 has
            // none before it.
            for (int i = 0; i < lights.Count; i++)
            {
                if (i != 0)
                {
                    handler.Separator(string.Format("{0}", i));
                }

                SetupLight(handler, lights[i], i);
            }
        }

        private void SetupLight(Handler handler, ILight light, int lightIndex)
        {
            SetupLightLabel(handler, lightIndex);
            SetupLightSlider(handler, light, lightIndex);
            SetupLightButtons(handler, lightIndex);
        }

        private void SetupLightLabel(Handler handler, int lightIndex)
        {
            handler.Label(string.Format("Light {0}", lightIndex + 1));
        }

        private void SetupLightSlider(Handler handler, ILight light, int lightIndex)
        {
            // Both copies start at the light's level and only lightAdjustValue goes to the slider
            // by ref, so a difference means the user moved it; a level of 40 dragged to 70 calls
            // AdjustLightLevel(70), while an untouched slider makes no call.
            int lightAdjustValue = light.LightLevel;
            int lightCurrentValue = light.LightLevel;
            string spaces = ComputeSpaces(lightIndex);
            handler.Slider("Intensity" + spaces, ref lightAdjustValue, 0, 100, false, true);
            if (lightCurrentValue != lightAdjustValue)
            {
                light.AdjustLightLevel(lightAdjustValue);
            }
        }

        /// <summary>
        /// Returns count spaces, which are appended to the row labels so each row's texts differ;
        /// index 2 gives "Intensity" plus two spaces.
        /// </summary>
        private string ComputeSpaces(int count)
        {
            string spaces = string.Empty;
            for (int i = 0; i < count; i++)
            {
                spaces += " ";
            }

            return spaces;
        }

        private void SetupLightButtons(Handler handler, int lightIndex)
        {
            var spaces = ComputeSpaces(lightIndex);
            // Captured per row so each callback acts on the light this row was drawn for, not on
            // whatever sits at the index later.
            var rowLight = lights[lightIndex];
            handler.Buttons("Light" + spaces, new string[] { "Off", "On" }, i => { currentLight = rowLight; OnOnOffClick(i); });
            handler.Buttons("%" + spaces, new string[] { "0%", "50%", "100%" }, i => { currentLight = rowLight; OnPercentClick(i); });
        }

        private void OnOnOffClick(int index)
        {
            switch (index)
            {
                case 0: // Off
                    currentLight.TurnOff();
                    break;
                case 1: // On
                    currentLight.TurnOn();
                    break;
            }
        }

        /// <summary>
        /// Maps preset index 0, 1, 2 to levels 0, 50, 100; any other index does nothing.
        /// </summary>
        private void OnPercentClick(int index)
        {
            switch (index)
            {
                case 0:
                    currentLight.AdjustLightLevel(0);
                    break;
                case 1:
                    currentLight.AdjustLightLevel(50);
                    break;
                case 2:
                    currentLight.AdjustLightLevel(100);
                    break;
            }
        }

        private void ExposeAddLightButton(Handler handler)
        {
            handler.Button("Add light", OnAddLight);
        }

        private void OnAddLight()
        {
            FlappyAddLightView view = new FlappyAddLightView();
            // A null setting means the dialog produced none, so no light is created.
            BowTechLightSetting setting = view.ShowDialog();
            if (setting == null)
            {
                return;
            }

            OnBowTechLightAdded?.Invoke(new BowTechLight(setting));
        }

        public void ExposeGui(Handler handler)
        {
            if (DirtyCheck.begin(this, "lightList").add(lights.Count).isDirty())
            {
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
            }
            else
            {
                ExposeLights(handler);

                // Two separators with different blank texts (three and four spaces) leave space
                // before the Add light button.
                handler.Separator("   ");
                handler.Separator("    ");
                
                ExposeAddLightButton(handler);
            }
        }
    }
}
