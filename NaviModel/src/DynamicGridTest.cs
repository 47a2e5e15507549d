/*
 * A selectable test object that exercises the dynamic grid's list and index editors.
 * s_onDynamicGridTest creates one and adds it to the project. GetDynamicGrid registers editors
 * whose second arguments match the fields index, currentSomeObject and somesel. getInfo reports
 * the current values of index and currentSomeObject.
 */
using System.Collections.Generic;

namespace NaviModel
{
    class DynamicGridTest : ENMSelectable
    {
        int index;
        SomeObject currentSomeObject;
        List<SomeObject> v = new List<SomeObject>();
        NMReference<ENMSelectable> somesel = new NMReference<ENMSelectable>();
        public DynamicGridTest()
        {
            v.Add(new SomeObject("K0"));
            v.Add(new SomeObject("K1"));
            v.Add(new SomeObject("K2"));
            // Starts on the first entry, so the info window shows K0 rather than <NULL> until the
            // user picks another entry.
            currentSomeObject = v[0];
        }
        public static void s_onDynamicGridTest()
        {
            new DynamicGridTest().addToProject();
        }
        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addCategory("List");
            dgc.addList("index", "index", new string[] { "A", "B", "C" }, "");
            dgc.addList("someobject", "currentSomeObject", v, "");
            dgc.addList("somesel", somesel, GlobalSingleton.DataModel.GetChildren<ENMSelectable>(), "", false);

            // The second category binds the same index and somesel fields again. It differs from
            // the first by the extra text argument to addIndex and by passing true as the final
            // argument to addList.
            dgc.addCategory("List with nothing");
            dgc.addIndex("index", "index", new string[] { "A", "B", "C" }, "dette er -1", "");
            dgc.addList("somesel", somesel, GlobalSingleton.DataModel.GetChildren<ENMSelectable>(), "", true);

        }
        public override void getInfo(SelroNor.InfoWindow.InfoWindowItems iw)
        {
            base.getInfo(iw);
            iw.addInt("index", index);
            // currentSomeObject is null-checked here before ToString is called.
            iw.addString("someobject", currentSomeObject == null ? "<NULL>" : currentSomeObject.ToString());
        }

        /// <summary>
        /// ToString returns the label given at construction, so the list shows K0, K1 and K2.
        /// </summary>
        class SomeObject
        {
            string s;
            public SomeObject(string s)
            {
                this.s = s;
            }
            public override string ToString()
            {
                return s;
            }
        }
    }
}
