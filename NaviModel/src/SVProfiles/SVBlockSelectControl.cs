/*
 * Shows one block as a colored header with its name, a "Keep fixed" checkbox and a list of its
 * linked SV profiles, and reports user picks through two callbacks passed at construction. The
 * block constructor sets Block, then builds the name label's tooltip and fills the list from that
 * block. Choosing a list entry calls the profile callback only while Ctrl is held in the list, and
 * double-clicking the name calls the block callback.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Alvetro.SVProfiles;

namespace NaviModel.SVProfiles
{
    public partial class SVBlockSelectControl : UserControl
    {
        /// <summary>
        /// Null means no block is assigned, and the label then reads "Not assigned".
        /// </summary>
        private ISVPBlock _block = null;
        private Color _blockColor = Color.White;
        private ToolTip _svpNameTooltip = null;

        /// <summary>
        /// Read once at construction and used only to format the center time in the tooltip.
        /// </summary>
        private readonly string dateTimeFormatString;

        /// <summary>
        /// Set on a Ctrl key-down in the list and cleared on a later key-up without Ctrl, so plain
        /// selection changes or arrow-key moves fire no callback.
        /// </summary>
        private bool _moveToEnabled = false;

        /// <summary>
        /// Both callbacks stay null after the parameterless constructor, and every call uses ?. so
        /// they do nothing then.
        /// </summary>
        private readonly Action<NMSVProfile> _selectedSvProfileOnSelectCallback;
        private readonly Action<SVPBlockNM> _selectedBlockOnSelectCallback;

        public SVBlockSelectControl()
        {
            InitializeComponent();

            blockColorPanel.BackColor = _blockColor;
            keepFixedCheckBox.Checked = true;
            blockNameLabel.Text = "Not assigned";

            dateTimeFormatString = SVPHelper.GetDateTimeFormatString();
        }

        /// <summary>
        /// this() runs first so the designer controls exist before the Block setter writes the
        /// label, and block must not be null because both helpers read its members.
        /// </summary>
        public SVBlockSelectControl(ISVPBlock block,
            Action<NMSVProfile> selectedSvProfileOnSelectCallback,
            Action<SVPBlockNM> selectedBlockOnSelectCallback) : this()
        {
            _selectedSvProfileOnSelectCallback = selectedSvProfileOnSelectCallback;
            _selectedBlockOnSelectCallback = selectedBlockOnSelectCallback;
            
            Block = block;

            UpdateTooltip(Block);
            UpdateSvpList(Block);
        }

        private void UpdateSvpList(ISVPBlock block)
        {
            svProfilesListBox.Items.Clear();
            // The items are the profile objects themselves, so SelectedItem can later be cast back
            // to NMSVProfile.
            block.GetLinkedProfiles().ForEach(svp => svProfilesListBox.Items.Add(svp));
        }

        private void UpdateTooltip(ISVPBlock block)
        {
            var str = new StringBuilder();
            str.AppendLine($@"Name: {block.Name}");
            str.AppendLine($@"File ID: {block.ID}");
            str.AppendLine();
            str.AppendLine($@"Selection interval:");
            str.AppendLine($@"Center time: {block.CenterTime.ToString(dateTimeFormatString)}");
            // TotalSeconds keeps fractions, so a 90.5 second span shows as "Duration: 90.5 [s]".
            str.AppendLine($@"Duration: {block.Duration.TotalSeconds} [s]");
            _svpNameTooltip = new ToolTip()
            {
                IsBalloon = true,
                ShowAlways = false
            };
            _svpNameTooltip.SetToolTip(blockNameLabel, str.ToString());
        }

        public ISVPBlock Block
        {
            get { return _block; }
            set
            {
                _block = value;
                blockNameLabel.Text = _block == null ? "Not assigned" : _block.Name;
            }
        }

        public void SetBlockColor(Color blockColor)
        {
            _blockColor = blockColor;
            // The name label and checkbox sit on this panel, so the block's color shows as their
            // background.
            blockColorPanel.BackColor = blockColor;
        }

        public bool IsFixed
        {
            get { return keepFixedCheckBox.Checked; }
            set
            {
                keepFixedCheckBox.Checked = value;
            }
        }

        private void svProfilesListBox_SelectedValueChanged(object sender, EventArgs e)
        {
            if (_moveToEnabled)
            {
                // SelectedItem is null when the selection is cleared, and the callback then
                // receives null.
                _selectedSvProfileOnSelectCallback?.Invoke((NMSVProfile)svProfilesListBox.SelectedItem);
            }
        }

        //https://www.codeproject.com/tips/630637/detecting-if-shift-alt-ctrl-key-state-are-pressed
        private static bool CtrlIsPressed(KeyEventArgs e)
        {
            return e.Control;
        }

        private void svProfilesListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (CtrlIsPressed(e))
            {
                _moveToEnabled = true;
            }
        }

        private void svProfilesListBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (!CtrlIsPressed(e) && _moveToEnabled)
            {
                _moveToEnabled = false;
            }
        }

        private void blockNameLabel_DoubleClick(object sender, EventArgs e)
        {
            // The stored block's runtime type must be SVPBlockNM for this cast, and a null block
            // is passed on as null.
            _selectedBlockOnSelectCallback?.Invoke((SVPBlockNM)_block);
        }
    }
}
