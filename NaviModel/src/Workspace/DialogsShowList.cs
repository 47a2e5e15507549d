/*
 * Stores which dialog buttons are displayed, using the ShowList storage with a default document
 * that lists every DropFileImportDialog button as shown.
 */
using System;

namespace NaviModel.Workspace
{
    public class DialogsShowList : ShowList
    {
        public override string GetXMLTag() => "DialogShowListXML"; 

        public override string GetDefault()
        {
            return string.Format("<{0} version='1.0' date='{1:yyyy-MM-dd}' time='{1:HH:mm:ss}'>\r\n" +
                "  <DropFileImportDialog>\r\n" +
                "    <Point_Cloud Show=\"true\" />\r\n" +
                "    <DTM_Model Show=\"true\" />\r\n" +
                "    <TIN_Model Show=\"true\" />\r\n" +
                "    <Import Show=\"true\" />\r\n" +
                "    <Cancel Show=\"true\" />\r\n" +
                "  </DropFileImportDialog>\r\n" +
                "</{0}>", GetXMLTag(), System.DateTime.Now);
        }

        public override string GetFileName() => "DialogShowList.xml";

        /// <summary>
        /// A button is hidden only when an entry exists and is false; keys with no entry are
        /// displayed.
        /// </summary>
        public bool DisplayMessageBoxButtons(string sKey, string sButton)
        {
            LoadData();
            string xmlkey = GetXMLKey(sKey, sButton);
            return (!_ShowList.ContainsKey(xmlkey)) || _ShowList[xmlkey];
        }
    }
}
