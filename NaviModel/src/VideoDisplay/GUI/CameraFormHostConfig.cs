/*
 * AutoForm host for editing a new camera config's name and network address. The address field's
 * button lists recent addresses stored in the Recent store under "Url". A chosen entry is written
 * by reflection into the config field of that name. The form reports a validation error while the
 * address is empty.
 */
using NaviModel.ProjectTree;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace NaviModel.VideoDisplay.GUI
{
    public class CameraFormHostConfig : SelroNor.AutoForm.Host
    {

        private CameraInstance.CameraConfig cConfig;

        public CameraInstance.CameraConfig getCameraConfig()
        {
            return cConfig;
        }

        public CameraFormHostConfig(CameraInstance.CameraConfig config)
        {
            cConfig = config;
        }

        /// <summary>
        /// The name goes through a local because the handler takes a ref. The validation flag is
        /// recomputed on each pass, so it clears once a URL is entered.
        /// </summary>
        public void ExposeGui(SelroNor.AutoControl.Handler v)
        {
            var cameraName = cConfig.EModel.Name;
            v.String("Camera name", ref cameraName);
            cConfig.EModel.Name = cameraName;
            v.StringButton("Network Address", () => cConfig.Url, (n) => { cConfig.Url = n; }, "...", () =>
            {
                recentButtonClicked("Url");
            }, true);

            v.validateError = false;
            if (string.IsNullOrEmpty(cConfig.Url)) {
                v.validateError = true;
            }
        }


        /// <summary>
        /// The stored value is split on '|': for example "a|b" gives two entries. A null key or an
        /// empty value gives an empty list.
        /// </summary>
        private List<string> getRecentFolders(string recentKey)
        {
            var strList = new List<string>();
            if (recentKey == null)
            {
                return strList;
            }
            var str_s = Alvetro.Utils.Recent.getString(recentKey, "");
            if (str_s == null || str_s == "")
            {
                return strList;
            }
            strList = new List<string>(str_s.Split('|'));
            return strList;
        }

        /// <summary>
        /// Shows no menu when there are no recent entries; otherwise the menu opens at the cursor.
        /// </summary>
        private void recentButtonClicked(string recentKey)
        {

            if (recentKey == null)
            {
                return;
            }
            var lastEntrys = getRecentFolders(recentKey);

            if (lastEntrys.Count == 0)
            {
                return;
            }

            ContextMenuStrip dropDown = new ContextMenuStrip();
            dropDown.Name = recentKey;
            for (int i = 0; i < lastEntrys.Count; i++)
            {
                dropDown.Items.Add(lastEntrys[i]).Click += new EventHandler((object sender, EventArgs EventArgs) => { stringItemClick(sender, EventArgs, recentKey); });
            }

            dropDown.Show(Cursor.Position);
        }

        /// <summary>
        /// Looks up a field named by the key. If the config has no such field, nothing changes.
        /// Otherwise the text is converted to the field's type, unwrapping Nullable, before it is
        /// set.
        /// </summary>
        private void stringItemClick(object sender, EventArgs e, string recentKey)
        {
            var senderAsMenuItem = (ToolStripMenuItem)sender;

            var current_value = senderAsMenuItem.Text;
            var field_info = cConfig.GetType().GetField(recentKey);
            if (field_info != null)
            {
                Type t = Nullable.GetUnderlyingType(field_info.FieldType) ?? field_info.FieldType;
                object safeValue = (current_value == null) ? null : Convert.ChangeType(current_value, t);
                field_info.SetValue(cConfig, safeValue);
            }
        }

    }
}
