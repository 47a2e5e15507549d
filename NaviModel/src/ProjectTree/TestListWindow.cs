/*
 * Opens a modal list dialog titled "ABC" whose content comes from a fixed item source: three
 * column headers and four element strings.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using NaviModel.ProjectTree;
using System.Collections.Generic;

namespace NaviModel.ProjectTree
{
    public class TestListWindow
    {
        private class MyList : Alvetro.Utils.ListWindow.ListsItems
        {
            public override void GetElements(ref List<string> v)
            {
                v.Add("E1");
                v.Add("E2");
                v.Add("E3");
                v.Add("E4");
            }

            public override void GetHeaders(ref List<string> v)
            {
                v.Add("AA");
                v.Add("BB");
                v.Add("CC");
            }

            public override void SetElements(List<string> vData)
            {
            }
        }

        public static void s_onTestList()
        {
            var list = new Alvetro.Utils.ListWindow(new MyList(),"ABC");
            // ShowDialog blocks until the window closes, and each call builds a fresh item source.
            list.ShowDialog();
        }
    }
}
