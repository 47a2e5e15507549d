/*
 * Offers dropped ASCII .tpp files as a touch pad panel and, when chosen, loads them all into one
 * new touchpad view.
 */
using Alvetro;
using Alvetro.Common.ESerializer;
using SelroNor;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel.Touchpad
{
    public class TouchpadDragDrop
    {
        public static void _GetDropActions(DropInfo di, DropActions da)
        {
            var l = new List<EFileInfo>();
            foreach (var x in di.Files)
                if (x.IsAscii && x.FileExtension == ".tpp")
                    l.Add(x);

            da.Add(l, "Touch pad panel", onDropFiles);
        }

        static void onDropFiles(IEnumerable<EFileInfo> obj)
        {
            var tpvn = new TouchpadViewNode();
            foreach (EFileInfo l in obj)
            {
                // Loaded objects that are not a TouchWidget are ignored; onRepair runs before the
                // view joins the model.
                if (Alvetro.Common.ESerializer.ESerializer.Load(l.fn, GlobalSingleton.DataModel) is TouchWidget w)
                    tpvn.AddChild(w);
            }
            tpvn.onRepair();
            GlobalSingleton.DataModel.GetViews().AddChild(tpvn);
        }
    }
}
