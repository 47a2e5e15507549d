/*
 * Model object that hosts a block-selector form for the S.V. profile manager and keeps its name in
 * step with the manager's profile line. The constructor builds the form with both selection
 * callbacks, stores the manager reference, and names the model once if a line is already
 * available. OnTimer repeats that renaming each time it runs. UpdateBlocksForProfileLine renames
 * the model, replaces the held block list and hands the list, with its colours, to the form.
 */
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;
using System;
using System.Collections.Generic;

namespace NaviModel.SVProfiles
{
    public class NMSVBlockSelector : ENMSelectable
    {
        private SVBlockSelectorForm _selectorForm;

        private readonly Action<NMSVProfile> _selectedSvProfileOnSelectCallback;
        private readonly Action<SVPBlockNM> _selectedBlockOnSelectCallback;

        public NMReference<NMSVProfileManager> _svpMangerReference = new NMReference<NMSVProfileManager>();

        // The blocks selected for processing.
        private List<ISVPBlock> _selectedBlocks = new List<ISVPBlock>();

        public NMSVBlockSelector(NMSVProfileManager svpManager, Action<NMSVProfile> selectedSvProfileOnSelectCallback, Action<SVPBlockNM> selectedBlockOnSelectCallback)
        {
            _selectedSvProfileOnSelectCallback = selectedSvProfileOnSelectCallback;
            _selectedBlockOnSelectCallback = selectedBlockOnSelectCallback;

            _selectorForm = new SVBlockSelectorForm(svpManager, _selectedSvProfileOnSelectCallback, _selectedBlockOnSelectCallback);

            _svpMangerReference.Target = svpManager;

            // When the manager has no line yet, the model and form keep their default names until
            // a later OnTimer call or block update supplies one.
            if (_svpMangerReference.Target.TryGetProfileLine(out var lineSelectedForProcessing))
            {
                UpdateModelName(lineSelectedForProcessing);
            }
        }

        public override SelroNor.EDockForm getForm()
        {
            return _selectorForm;
        }

        private void UpdateModelName(EDigitizedLine line)
        {
            // A null line gives "Block selector (profile undefined)". A line named A gives "Block
            // selector (profile A)". The same text goes to both the model and the form title.
            string lineName = line != null ? $"profile {line?.GetName()}" : "profile undefined";
            var name = $"Block selector ({lineName})";
            EModel.Name = name;
            _selectorForm.Text = name;
        }

        public override bool OnTimer(int ticks)
        {
            if (_svpMangerReference.Target.TryGetProfileLine(out var lineSelectedForProcessing))
            {
                UpdateModelName(lineSelectedForProcessing);
            }
            
            // The renaming is done before deferring to the base timer handling, whose result is
            // returned unchanged.
            return base.OnTimer(ticks);
        }

        /// <summary>
        /// Draws nothing in the 3D view; the selector only shows its form.
        /// </summary>
        public override void DrawGL(CaltaTec.GLParameters Glp)
        {

        }

        public override void drawProfile(Alvetro.Utils.GraphicsWrapper g, EProfile.profileDefinition profile)
        {
        }

        public void UpdateBlocksForProfileLine(List<ISVPBlock> selectedBlocks, List<System.Drawing.Color> selectedBlocksColor, EDigitizedLine profileLineSelectedForProcessing)
        {
            UpdateModelName(profileLineSelectedForProcessing);
            // Clearing first makes the held list contain exactly the latest selection instead of
            // accumulating blocks from earlier calls.
            _selectedBlocks.Clear();
            _selectedBlocks.AddRange(selectedBlocks);
            _selectorForm.AddBlockControls(_selectedBlocks, selectedBlocksColor);
        }
    }
}
