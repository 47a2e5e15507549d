/*
 * Lets the user build an ordered chain of selection filters, run it against each data source that
 * connects, and tick which of the resulting sound velocity profiles to hand back to the caller. A
 * template filter chosen in the combo box shows its settings and is cloned into the chain by "Add
 * to chain". "Apply filter chain" turns each chain entry into a query filter, refills the checked
 * profile list and checks every item. "Apply selections" and OK pass the checked profiles and the
 * chain to the update callback, while Cancel refills the chain from the backup taken at
 * construction or at the last apply. With Ctrl held, clicking a profile sends it to the select
 * callback, and the check event does not update its Selected flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.Licence.EUtil;
using SelroNor;
using Alvetro.SVProfiles;
using Alvetro.Utils;

namespace NaviModel.SVProfiles
{
    public partial class SVProfileSelectorForm : EDockForm
    {
        private List<ISVPDataSource> _dataSourceList;
        private List<AbstractNMSelectionFilter> _filterList;
        /// <summary>
        /// The chain as last applied: at first it is the caller's own list, and after each apply it
        /// is a fresh clone. Cancel copies its entries back into the working chain.
        /// </summary>
        private List<AbstractNMSelectionFilter> _filterChainBackup;
        /// <summary>
        /// Working clones edited in the dialog. The binding list below wraps this same list, so
        /// Remove, Insert and Clear through either one act on the same entries.
        /// </summary>
        private List<AbstractNMSelectionFilter> _filterChain;
        private BindingList<AbstractNMSelectionFilter> _filterChainBindingList;
        /// <summary>
        /// Index into the template list _filterList, not into the chain. It is set from the combo
        /// box's SelectedIndex.
        /// </summary>
        private int _activeFilterIndex;
        private BindingList<NMSVProfile> _selectedSVProfilesBindingList;
        private Action<List<NMSVProfile>, List<AbstractNMSelectionFilter>> _selectedSVProfileListUpdateCallback;
        private Action<NMSVProfile> _selectedSvProfileOnSelectCallback;
        /// <summary>
        /// True from a Ctrl key-down until a key-up without Ctrl. While set, clicks report a
        /// profile instead of changing its Selected flag.
        /// </summary>
        private bool _moveToItemClicked;

        /// <summary>
        /// Replaces the designer's button captions with glyphs. The full constructor runs this
        /// first.
        /// </summary>
        public SVProfileSelectorForm()
        {
            InitializeComponent();
            Icon = EUtil.getApplicationIcon();

            ShowInTaskbar = false;

            StartPosition = FormStartPosition.CenterParent;
            buttonMoveFilterUp.Text = "▲";
            buttonMoveFilterDown.Text = "▼";
            buttonDeleteFilter.Text = "✖";
            buttonEditFilter.Text = "✎";
            buttonAddFilterToChain.Text = "Add to chain";
            buttonApplyFilterChain.Text = "Apply filter chain";
        }

        /// <summary>
        /// When the incoming chain is empty, a select-all filter is seeded and applied at once. The
        /// caller then receives every profile through the update callback before the dialog is ever
        /// used.
        /// </summary>
        public SVProfileSelectorForm(List<ISVPDataSource> dataSourceList, List<AbstractNMSelectionFilter> filterList,
            List<AbstractNMSelectionFilter> filterChain,
            Action<List<NMSVProfile>, List<AbstractNMSelectionFilter>> selectedSVProfileListUpdateCallback,
            Action<NMSVProfile> selectedSVProfileOnSelectCallback)
            : this()
        {
            _dataSourceList = dataSourceList;
            _filterList = filterList;
            _filterChainBackup = filterChain;
            // Cloning keeps edits made in the dialog off the caller's filter objects until a
            // selection is applied.
            _filterChain = CreateWorkingClone(filterChain);
            _filterChainBindingList = new BindingList<AbstractNMSelectionFilter>(_filterChain);
            _selectedSVProfilesBindingList = new BindingList<NMSVProfile>();

            var availableFilterBindingSource = new BindingSource { DataSource = _filterList };
            comboBoxFiltersAvailableForSelection.DataSource = availableFilterBindingSource;

            var activeFilterBindingSource = new BindingSource { DataSource = _filterChainBindingList };
            listBoxFilterChain.DataSource = activeFilterBindingSource;
            var filteredProfilesBindingSource = new BindingSource { DataSource = _selectedSVProfilesBindingList };
            checkedListBoxFilteredProfiles.DataSource = filteredProfilesBindingSource;

            _selectedSVProfileListUpdateCallback = selectedSVProfileListUpdateCallback;
            _selectedSvProfileOnSelectCallback = selectedSVProfileOnSelectCallback;
            Text += " (" + SVPHelper.GetDataSourceNames(_dataSourceList) + ")";

            // The count of the caller's list equals that of the working clone, because the clone
            // copies every entry.
            if (filterChain.Count == 0)
            {
                _filterChainBindingList.Add(new NMSelectionFilterSelectAll());
                buttonApplyFilterChain_Click(buttonApplyFilterChain, null);
                buttonApplyProfileSelections_Click(buttonApplyProfileSelections, null);
            }
        }

        /// <summary>
        /// Returns one clone per entry, in the same order, so an empty chain gives an empty list.
        /// </summary>
        private List<AbstractNMSelectionFilter> CreateWorkingClone(List<AbstractNMSelectionFilter> filterChain)
        {
            var workingCopyList = new List<AbstractNMSelectionFilter>();
            foreach (var filter in filterChain)
            {
                workingCopyList.Add((AbstractNMSelectionFilter)filter.Clone());
            }
            return workingCopyList;
        }

        /// <summary>
        /// Gives a new list that holds the same filter objects as the binding list.
        /// </summary>
        public List<AbstractNMSelectionFilter> GetFilterChain()
        {
            return _filterChainBindingList.ToList();
        }

        /// <summary>
        /// Returns only profiles whose Selected flag the ItemCheck handler has set. The binding
        /// list is null only when the parameterless constructor was used.
        /// </summary>
        public List<NMSVProfile> GetSelectedProfileList()
        {
            if (_selectedSVProfilesBindingList == null)
            {
                return new List<NMSVProfile>();
            }
            return _selectedSVProfilesBindingList.Where(x => x.Selected).ToList();
        }

        AbstractNMSelectionFilter ActiveFilter
        {
            get
            {
                return _filterList[_activeFilterIndex];
            }
        }

        /// <summary>
        /// Shows the chosen template's own settings control, replacing whatever the settings panel
        /// held before.
        /// </summary>
        private void comboBoxFiltersAvailableForSelection_SelectedIndexChanged(object sender, EventArgs e)
        {
            var cb = (ComboBox)sender;
            if (cb == null)
            {
                return;
            }
            UpdateActiveFilterFromControl(cb);
            var filterControl = ActiveFilter.GetFilterControl();
            panelFilterSettingsDynamic.Controls.Clear();
            panelFilterSettingsDynamic.Controls.Add(filterControl);
        }

        private void UpdateActiveFilterFromControl(ComboBox cb)
        {
            _activeFilterIndex = cb.SelectedIndex;
        }

        /// <summary>
        /// Each click adds a separate clone, so adding the same template twice gives two
        /// independent chain entries that can be edited apart.
        /// </summary>
        private void buttonAddFilterToChain_Click(object sender, EventArgs e)
        {
            var cp = (AbstractNMSelectionFilter)ActiveFilter.Clone();
            _filterChainBindingList.Add(cp);
        }

        private void buttonMoveFilterUp_Click(object sender, EventArgs e)
        {
            MoveSelectedItem(listBoxFilterChain, _filterChainBindingList, -1);
        }

        private void buttonMoveFilterDown_Click(object sender, EventArgs e)
        {
            MoveSelectedItem(listBoxFilterChain, _filterChainBindingList, 1);
        }

        /// <summary>
        /// Example with four entries: selected index 2 and direction -1 give newIndex 1. The entry
        /// is removed, then inserted at 1, ahead of the entry that was there. Index 0 with -1 gives
        /// -1, and index 3 with +1 gives 4; both are rejected, so nothing moves.
        /// </summary>
        private static void MoveSelectedItem(ListBox listBox, BindingList<AbstractNMSelectionFilter> bindingList, int direction)
        {
            // Checking selected item
            if (listBox.SelectedItem == null || listBox.SelectedIndex < 0)
                return; // No selected item

            // Calculate new index using move direction
            int newIndex = listBox.SelectedIndex + direction;

            // Checking bounds of the range
            if (newIndex < 0 || newIndex >= listBox.Items.Count)
                return; // Index out of range 

            // Get references to selected item and its current checkstate - for moving it
            AbstractNMSelectionFilter selectedItem = (AbstractNMSelectionFilter)listBox.SelectedItem;

            // The filter chain box is a plain ListBox, so this cast yields null for the current
            // callers. The check-state branch serves only a CheckedListBox.
            CheckedListBox checkedListBox = listBox as CheckedListBox;
            CheckState currentCheckState = CheckState.Unchecked;
            if (checkedListBox != null)
            {
                currentCheckState = checkedListBox.GetItemCheckState(checkedListBox.SelectedIndex);
            }

            // Removing removable element
            bindingList.Remove(selectedItem);
            // Insert it in new position
            bindingList.Insert(newIndex, selectedItem);
            // Restore selection
            listBox.SetSelected(newIndex, true);

            // If it is a checked list box, restore check state
            checkedListBox?.SetItemCheckState(newIndex, currentCheckState);
        }

        /// <summary>
        /// Removes the entry by reference, so only that entry leaves the chain, even when another
        /// entry was cloned from the same template.
        /// </summary>
        private void buttonDeleteFilter_Click(object sender, EventArgs e)
        {
            if (listBoxFilterChain.SelectedItem == null || listBoxFilterChain.SelectedIndex < 0)
            {
                return;
            }

            var selectedItem = (AbstractNMSelectionFilter)listBoxFilterChain.SelectedItem;
            _filterChainBindingList.Remove(selectedItem);
        }

        /// <summary>
        /// Shows the selected chain entry's settings control, so edits go to that clone and not to
        /// the template.
        /// </summary>
        private void buttonEditFilter_Click(object sender, EventArgs e)
        {
            if (listBoxFilterChain.SelectedItem == null || listBoxFilterChain.SelectedIndex < 0)
            {
                return;
            }
            var filter = (AbstractNMSelectionFilter)listBoxFilterChain.SelectedItem;
            if (filter == null)
            {
                return;
            }
            var uc = filter.GetFilterControl();
            panelFilterSettingsDynamic.Controls.Clear();
            panelFilterSettingsDynamic.Controls.Add(uc);
        }

        /// <summary>
        /// Builds query filters from the chain in list order, then collects profiles from each data
        /// source in turn. Sources whose Connect returns false are skipped without notice, and the
        /// profiles of the others are appended in source order.
        /// </summary>
        private void buttonApplyFilterChain_Click(object sender, EventArgs e)
        {
            var filterChain = new List<ISVPSelectionFilter>();
            foreach (var filter in _filterChainBindingList)
            {
                filterChain.Add(filter.GetFilter());
            }

            // Clearing first makes a re-apply replace the list instead of appending to it.
            _selectedSVProfilesBindingList.Clear();
            foreach (var dataSource in _dataSourceList)
            {
                if (!dataSource.Connect())
                {
                    continue;
                }
                var svProfileList = dataSource.GetSvProfiles(filterChain);
                foreach (var svProfile in svProfileList)
                {
                    _selectedSVProfilesBindingList.Add(new NMSVProfile(svProfile) { ShowName = true});
                }
            }

            // Zero results only raises a warning, and the method continues with an empty list.
            if (_selectedSVProfilesBindingList.Count == 0)
            {
                EMessageBox.ShowWarning("Applying current filter chain resulted in zero profiles being selected.", "Filter warning");
            }

            // Checking every item raises ItemCheck for each one, which sets its Selected flag to
            // true.
            buttonSelectAllProfiles_Click(sender, e);
        }

        /// <summary>
        /// Selecting a chain entry shows that entry's settings control in the settings panel.
        /// </summary>
        private void listBoxFilterChain_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (listBoxFilterChain.SelectedItem == null || listBoxFilterChain.SelectedIndex < 0)
            {
                return;
            }
            var filter = (AbstractNMSelectionFilter)listBoxFilterChain.SelectedItem;
            if (filter == null)
            {
                return;
            }
            var uc = filter.GetFilterControl();
            panelFilterSettingsDynamic.Controls.Clear();
            panelFilterSettingsDynamic.Controls.Add(uc);
        }

        private void buttonSelectAllProfiles_Click(object sender, EventArgs e)
        {
            ChangeAllProfileCheckStateTo(true);
        }

        private void buttonDeselectAllProfiles_Click(object sender, EventArgs e)
        {
            ChangeAllProfileCheckStateTo(false);
        }

        /// <summary>
        /// Each SetItemChecked call raises ItemCheck, so the profiles' Selected flags follow the
        /// check marks.
        /// </summary>
        private void ChangeAllProfileCheckStateTo(bool isChecked)
        {
            for (int i = 0; i < checkedListBoxFilteredProfiles.Items.Count; i++)
            {
                checkedListBoxFilteredProfiles.SetItemChecked(i, isChecked);
            }
        }

        /// <summary>
        /// e.Index matches the binding list position, because the checked list box is bound to that
        /// list.
        /// </summary>
        private void checkedListBoxFilteredProfiles_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            if (_moveToItemClicked)
            {
                return;
            }
            var profile = _selectedSVProfilesBindingList[e.Index];
            profile.Selected = e.NewValue == CheckState.Checked;
        }

        /// <summary>
        /// Applies the selection first, so the callback has already run when the dialog returns OK.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e)
        {
            buttonApplyProfileSelections_Click(sender, e);
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>
        /// Puts the backup's entries back into the list that the binding list wraps, so
        /// GetFilterChain afterwards returns the backup entries themselves, not clones.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e)
        {
            _filterChain.Clear();
            _filterChain.AddRange(_filterChainBackup);
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void buttonApplyProfileSelections_Click(object sender, EventArgs e)
        {
            // Make a copy of current filter chain in case the dialog is closed by cancel
            _filterChainBackup = CreateWorkingClone(GetFilterChain());
            // Each GetFilterChain call builds its own list, so the backup and the chain passed to
            // the callback are separate lists.
            _selectedSVProfileListUpdateCallback.Invoke(GetSelectedProfileList(), GetFilterChain());
        }

        /// <summary>
        /// The flag stays set while Ctrl is held and is cleared in KeyUp.
        /// </summary>
        private void checkedListBoxFilteredProfiles_KeyDown(object sender, KeyEventArgs e)
        {
            if (CtrlIsPressed(e))
            {
                _moveToItemClicked = true;
            }
        }

        private void checkedListBoxFilteredProfiles_KeyUp(object sender, KeyEventArgs e)
        {
            if (!CtrlIsPressed(e) && _moveToItemClicked)
            {
                _moveToItemClicked = false;
            }
        }

        private static bool CtrlIsPressed(KeyEventArgs e)
        {
            return e.Control;
        }

        /// <summary>
        /// With Ctrl held, the clicked item goes to the select callback instead of being recorded
        /// as a selection change.
        /// </summary>
        private void checkedListBoxFilteredProfiles_Click(object sender, EventArgs e)
        {
            if (_moveToItemClicked)
            {
                var p = (NMSVProfile) checkedListBoxFilteredProfiles.SelectedItem;
                _selectedSvProfileOnSelectCallback.Invoke(p);
            }
        }

        /// <summary>
        /// Swaps in the new sources, rebuilds the title from a fixed prefix and the source names,
        /// and re-runs the current chain against the new sources.
        /// </summary>
        public void UpdateDatasourceList(List<ISVPDataSource> newSourceList)
        {
            _dataSourceList = newSourceList;
            Text = @"SV Profile Selector (" + SVPHelper.GetDataSourceNames(_dataSourceList)+ ")";

            buttonApplyFilterChain_Click(buttonApplyFilterChain, null);
        }
    }
}
