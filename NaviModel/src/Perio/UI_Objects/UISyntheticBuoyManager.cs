/*
 * Tree node for a group's synthetic buoys: its create and import commands show forms and hand the
 * results to the PerioManager with BuoyType.Synthetic. The static and instance type names both
 * return "SyntheticBuoyManagerP".
 */
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;
using System;

namespace NaviModel.Perio.UI_Objects
{
    internal class UISyntheticBuoyManager : UIBuoyManager
    {
        /// <summary>
        /// new hides the base static; the override below routes instance calls to this one.
        /// </summary>
        public new static string s_GetTypeName() => "SyntheticBuoyManagerP";
        public override string GetTypeName() => s_GetTypeName();

        public UISyntheticBuoyManager(PerioManager manager, Guid groupId) : base(manager, groupId)
        {
            base.EModel.Name = "Synthetic Buoys";
        }

        protected override void OnCreateBuoy()
        {
            PerioLogger.Log("UISyntheticBuoyManager-OnCreateBuoy", "Create buoy clicked");
            // CreateBuoyAllowed from the base class can stop creation before any form is shown.
            if (!CreateBuoyAllowed())
                return;

            // The form is given the group's mode, looked up by groupId.
            AddBuoyForm addBuoyForm = new AddBuoyForm(BuoyType.Synthetic, manager.GetGroupWithId(groupId).Settings.Mode);
            BuoySettings settings = addBuoyForm.ShowDialog();
            if (settings == null)
            {
                return;
            }

            PerioLogger.Log("UISyntheticBuoyManager-OnCreateBuoy", $"Buoy settings: {settings.BuoyName} & {settings.MMSI} created");
            manager.AddBuoy(groupId, settings);
        }

        protected override void OnImportBuoys()
        {
            ImportBuoyForm importBuoyForm = new ImportBuoyForm();
            string content = importBuoyForm.ShowDialog();
            if (content == null)
                return;

            // The raw text from the import form is passed on as is.
            manager.ImportBuoys(groupId, content, BuoyType.Synthetic);
        }
    }
}
