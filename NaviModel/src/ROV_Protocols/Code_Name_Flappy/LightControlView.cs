/*
 * Shows a separate light window in which each light in the shared list gets a label, an intensity
 * slider, and Off/On and 0/50/100% buttons. BowTechLights also get an editable address field, and
 * a discovery button with progress follows the rows. Show opens the window at most once at a time,
 * guarded by isOpen, which OnClosing clears. ExposeGui runs on each layout pass and asks the form
 * to rebuild whenever the dirty check sees the light count or the discovery progress change.
 * Edited addresses are kept in a list indexed by the light's position among BowTechLights, so
 * edits persist between layout passes.
 */
using System.Linq;
using System.Collections.Generic;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;

using Alvetro.Common.Utils;
using NaviModel.ROV_Protocols.Lights;

namespace NaviModel.ROV_Protocols.Code_Name_Flappy
{
    internal class LightControlView : Host
    {
        private readonly List<ILight> lights;
        /// <summary>
        /// Edited addresses, one per BowTechLight, filled in the constructor and extended when a
        /// light added later is first laid out.
        /// </summary>
        private readonly List<int> addresses;
        private readonly BowTechDiscoverer bowTechDiscoverer;
        /// <summary>
        /// Created anew by each Show; OnClosing detaches from it.
        /// </summary>
        private AutoForm lightForm;

        private ILight currentLight;

        /// <summary>
        /// True while a window opened by Show is still open; it stops a second window from being
        /// created.
        /// </summary>
        private bool isOpen;

        public LightControlView(List<ILight> lights, BowTechDiscoverer bowTechDiscoverer)
        {
            this.lights = lights;
            this.bowTechDiscoverer = bowTechDiscoverer;
            addresses = new List<int>();
            InitializeAddresses();
        }

        public void Show()
        {
            if (isOpen)
            {
                return;
            }

            lightForm = new AutoForm(this, "Light View", 300, false, null, null, 600);
            lightForm.onClosing += OnClosing;
            // Set before ShowDialogNoOkCancel, which returns only once the window has closed.
            isOpen = true;
            lightForm.ShowDialogNoOkCancel(GlobalSingleton.MF);
        }

        /// <summary>
        /// Records the current address of each BowTechLight in list order and skips other light
        /// types, so addresses lines up with the BowTechLights only.
        /// </summary>
        private void InitializeAddresses()
        {
            for (int i = 0; i < lights.Count; i++)
            {
                var light = lights[i] as BowTechLight;
                if (light == null)
                {
                    continue;
                }

                addresses.Add(light.Address);
            }
        }

        private void SetupNoLights(Handler handler)
        {
            handler.Label("No lights discovered");
        }

        private void SetupLights(Handler handler)
        {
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
            SetupChangeAddress(handler, light, lightIndex);
        }

        private void SetupLightLabel(Handler handler, int lightIndex)
        {
            handler.Label(string.Format("Light {0}", lightIndex + 1));
        }

        private void SetupLightSlider(Handler handler, ILight light, int lightIndex)
        {
            // Only a changed slider value reaches the light: a level of 40 moved to 70 calls
            // AdjustLightLevel(70).
            int lightAdjustValue = light.LightLevel;
            int lightCurrentValue = light.LightLevel;
            string spaces = ComputeSpaces(lightIndex);
            handler.Slider("Intensity" + spaces, ref lightAdjustValue, 0, 100, false, true);
            if (lightCurrentValue != lightAdjustValue)
            {
                light.AdjustLightLevel(lightAdjustValue);
            }
        }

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
            // The captured light, not the index, decides which light a click acts on.
            var rowLight = lights[lightIndex];
            handler.Buttons("Light" + spaces, new string[] { "Off", "On" }, index => { currentLight = rowLight; OnOnOffClick(index); });
            handler.Buttons("%" + spaces, new string[] { "0%", "50%", "100%" }, index => { currentLight = rowLight; OnPercentClick(index); });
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
        /// Preset 0, 1, 2 sets the level to 0, 50, 100; other indices are ignored.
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

        private void SetupChangeAddress(Handler handler, ILight light, int lightIndex)
        {
            var bowTechLight = light as BowTechLight;
            if (bowTechLight == null)
            {
                return;
            }

            // Indexed by the count of BowTechLights before this one; a light added later gets
            // its entry when first laid out.
            int addressIndex = lights.Take(lightIndex).Count(l => l is BowTechLight);
            // Example: for lights [BowTech A, other X, BowTech B], B at index 2 gets addressIndex
            // 1; if addresses holds only A's entry, B's current address is appended first.
            if (addressIndex >= addresses.Count)
            {
                addresses.Add(bowTechLight.Address);
            }

            // The value is read from addresses rather than from the light, so text typed into the
            // field survives the next layout pass; on every pass it is written back and passed to
            // ChangeAddress.
            int address = addresses[addressIndex];
            string spaces = ComputeSpaces(lightIndex);
            handler.Int("Address" + spaces, ref address);
            addresses[addressIndex] = address;
            bowTechLight.ChangeAddress(address);
        }

        private void SetupDiscoverer(Handler handler)
        {
            string discoveryText;
            // While discovery runs, the button text carries the percentage and the last Button
            // argument is false.
            if (bowTechDiscoverer.IsDiscovering)
            {
                discoveryText = string.Format("Discover lights, Progress: {0}%", bowTechDiscoverer.DiscoveryProgress);
            }
            else
            {
                discoveryText = "Discover lights";
            }

            handler.Button(discoveryText, OnDiscoverClick, true, !bowTechDiscoverer.IsDiscovering);
        }

        private void OnDiscoverClick()
        {
            bowTechDiscoverer?.StartDiscovery();
        }

        /// <summary>
        /// Detaches the handler and clears isOpen so that a later Show can open a fresh window.
        /// </summary>
        private void OnClosing(Host h, System.ComponentModel.CancelEventArgs e)
        {
            lightForm.onClosing -= OnClosing;
            isOpen = false;
        }

        public void ExposeGui(Handler handler)
        {
            // Including DiscoveryProgress makes each progress change rebuild the form, which
            // refreshes the discovery button text.
            if (DirtyCheck.begin(this, "lightList").add(lights.Count).add(bowTechDiscoverer.DiscoveryProgress).isDirty())
            {
                handler.f.ignoreEvents = false;
                handler.f.renewGui();
            }
            else
            {
                // With an empty list the discovery button is still laid out, so lights can be
                // found from an empty window.
                if (!lights.Any())
                {
                    SetupNoLights(handler);
                }
                else
                {
                    SetupLights(handler);
                }

                SetupDiscoverer(handler);
            }
        }
    }
}
