/*
 * A project-tree node for scan-fit calculation areas, offering two context commands. "Create Area"
 * installs a PointSelectTool as the data model's input listener, so the user picks the area
 * interactively. "Recalculate All Areas" recalculates every EScanFitArea returned by
 * getSelectables and reports how many were processed in a message box.
 */
using Alvetro.MGeodesy;
using NaviModel.ProjectTree;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;

namespace NaviModel.Background
{
    internal class NMScanFit : ENMSelectable
    {
        public static string s_GetTypeName()
        {
            return "SCANFIT";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override void GetContextMenuItems(ToolStripItemCollection items)
        {
            base.GetContextMenuItems(items);
            items.Add("Create Area");
            items.Add("Recalculate All Areas");
        }

        public override int OnContextMenuCommand(int nIndex)
        {
            // The checks follow the order of the added items: index 0 creates an area and index 1
            // recalculates. The index comes back reduced by two.
            nIndex = base.OnContextMenuCommand(nIndex);

            if (nIndex-- == 0)
                AddCalculationArea();

            if (nIndex-- == 0)
                ReCalculateArea();

            return nIndex;
        }

        public void ReCalculateArea()
        {
            List<EScanFitArea> scanFitAreas = getSelectables<EScanFitArea>();
            int count = 0;
            foreach (EScanFitArea scanfit in scanFitAreas)
            {
                // Null entries are skipped and not counted, so the reported number can be smaller
                // than the list.
                if (scanfit != null)
                {
                    scanfit.RecalculateScanFitArea();
                    count++;
                }
            }

            System.Windows.MessageBox.Show(count.ToString() + " areas have been recalculated.");
        }

        public void AddCalculationArea()
        {
            PointSelectTool operation = new PointSelectTool();
            // The same tool object serves as both listener arguments.
            GlobalSingleton.DataModel.SetInputListener(operation, operation);
        }

        public NMScanFit()
        {
            EModel.Name = "Scan Fit";
        }
    }
}
