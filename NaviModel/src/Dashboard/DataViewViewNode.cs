/*
 * Dashboard view that lists one KeyValueWidget per chosen live-data key in a list layout.
 * onNewDataView asks the user for keys and adds a new view to the model. The context menu then
 * lets the user add free text or change the set of keys. OnAddRemoveLiveData adds widgets for new
 * keys and removes those whose key was dropped.
 */
using Alvetro.Utils.LiveData;
using Alvetro.Utils;
using System.Collections.Generic;
using System.Windows.Forms;
using SelroNor;
using System.Linq;

namespace NaviModel.Dashboard
{
    public class DataViewViewNode : NMDashboardView
    {
        public static void onNewDataView()
        {
            var newKeys = NMDashboardView.getItemsFromUser();
            // Null from the picker means the user cancelled, so no view is created.
            if (newKeys == null)
                return;
            var dw = new DataViewViewNode();
            dw.AddLiveData(newKeys);
            GlobalSingleton.DataModel.GetViews().AddChild(dw);
        }

        internal void AddLiveData(IEnumerable<TimeSeriesKey> newKeys)
        {
            foreach (var k in newKeys)
            {
                // Null keys are skipped; the provider cast yields null when the provider is not an
                // ENMSelectable.
                if (k != null)
                {
                    var lk = k.DataProvider as ENMSelectable;
                    var w = new KeyValueWidget(lk, k.DataName);
                    AddChild(w);
                }
            }
        }

        public static string s_GetTypeName() { return "DataViewViewNode"; }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public DataViewViewNode()
        {
            layout = new ListView();
            EModel.Name = "DataView";
            _canAddWidgets = false; //This only makes sense if we add widgets for streams..

        }
        public override void ExtraWidgetContextMenuItems(ToolStripItemCollection items)
        {
            base.ExtraWidgetContextMenuItems(items);
            items.Add("Add Free Text");
            items.Add("Add/Remove live data");
        }

        public override int ExtraWidgetOnContextMenuCommand(int nIndex)
        {
            nIndex = base.ExtraWidgetOnContextMenuCommand(nIndex);
            // The base returns the index left after its own items, and each item here consumes one
            // step: 0 is Add Free Text and 1 is Add/Remove live data. The remainder is returned
            // for further handlers; e.g. with 1 left, the first test fails and leaves 0, so the
            // second matches.
            if (nIndex-- == 0)
                onAddFreeTextWidget();
            if (nIndex-- == 0)
                OnAddRemoveLiveData();
            return nIndex;
        }

        private void OnAddRemoveLiveData()
        {
            var theWidgets = getSelectables<KeyValueWidget>();
            var selectedKeys = theWidgets.Select(x => x.GetLiveDataKey()).ToList();
            
            // The picker starts with the keys already shown and offers double and string series.
            var newKeys = GlobalSingleton.LiveDataHandler.SelectLiveDataTypes(new List<System.Type>() { typeof(double), typeof(string) }, selectedKeys);
            if (newKeys == null)
                return;
            // The difference is taken in both directions: keys no longer selected lose their
            // widgets, newly selected keys get one, and keys in both are left alone. E.g. shown
            // {A,B} and picked {B,C} adds C and removes A.
            var missing = selectedKeys.Except(newKeys).ToList();
            
            var toAdd = newKeys.Except(selectedKeys).ToList();
            AddLiveData(toAdd);
            if (missing.Any())
            {
                foreach (var w in theWidgets.Where(x => missing.Contains(x.GetLiveDataKey())))
                {
                    RemoveChild(w);
                }
            }
        }
    }

}
