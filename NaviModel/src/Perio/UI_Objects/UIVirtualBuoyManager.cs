/*
 * Tree node for a group's virtual buoys, built like the synthetic one but passing BuoyType.Virtual
 * and reporting the type name "VirtualBuoyManagerP". Created buoys go to PerioManager.AddBuoy, and
 * imported text goes to ImportBuoys as the raw string from ImportBuoyForm.
 */
using System;
using NaviModel.Perio.Buoy_Information;
using NaviModel.Perio.Forms;
using NaviModel.Perio.Logging;

namespace NaviModel.Perio.UI_Objects
{
    internal class UIVirtualBuoyManager : UIBuoyManager
    {
        public new static string s_GetTypeName() => "VirtualBuoyManagerP";
        public override string GetTypeName() => s_GetTypeName();

        public UIVirtualBuoyManager(PerioManager manager, Guid groupId) : base(manager, groupId)
        {
            base.EModel.Name = "Virtual Buoys";
        }

        protected override void OnCreateBuoy()
        {
            PerioLogger.Log("UIVirtualBuoyManager-OnCreateBuoy", "Create buoy clicked");
            if (!CreateBuoyAllowed())
                return;

            // Reads the group's mode through GetGroupWithId(groupId) to set up the form.
            AddBuoyForm addBuoyForm = new AddBuoyForm(BuoyType.Virtual, manager.GetGroupWithId(groupId).Settings.Mode);
            BuoySettings settings = addBuoyForm.ShowDialog();
            if (settings == null)
            {
                return;
            }

            PerioLogger.Log("UIVirtualBuoyManager-OnCreateBuoy", $"Buoy settings: {settings.BuoyName} & {settings.MMSI} created");
            manager.AddBuoy(groupId, settings);
        }

        protected override void OnImportBuoys()
        {
            ImportBuoyForm importBuoyForm = new ImportBuoyForm();
            string content = importBuoyForm.ShowDialog();
            // A null string means the import form returned nothing, so the import is skipped.
            if (content == null)
                return;

            manager.ImportBuoys(groupId, content, BuoyType.Virtual);
        }
    }
}
