using System;
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.WPF.Forms;

namespace NaviModel.ProjectTree
{
    class PropertiesSelector : AutoForm.Host
    {
       /// <summary>
       /// These two flags and ImageSize are never stored in Recent, so each new selector starts
       /// with both flags true and a size of 50, whatever was chosen last time.
       /// </summary>
       public bool InsertImages=true;
       public bool ExportImagesToNewPages=true;
       public int ImageSize=50;
       /// <summary>
       /// These three lists hold property keys, and the exporter matches each key against the Key
       /// of an entry in all.
       /// </summary>
       public List<string> selectedProperties = new List<string>();
       public List<string> Line1 = new List<string>();
       public List<string> Line2 = new List<string>();
       /// <summary>
       /// Name and value pairs offered for selection; only the keys are shown in the selection
       /// forms.
       /// </summary>
       private List<KeyValuePair<string, string>> all = new List<KeyValuePair<string, string>>();
       public PropertiesSelector(List<KeyValuePair<string, string>> allProperties)
        {
            all = allProperties;
            // Each list is stored in Recent as one ';'-joined string, so a property name
            // containing ';' would split into two entries on reload.
            selectedProperties = Recent.getString("SelectedProperties", string.Join(";", GetDefaultProperties())).Split(';').ToList();
            // Line1 and Line2 fall back to their own defaults separately, so a remembered table
            // selection can be paired with default captions.
            Line1 = Recent.getString("PropertiesLine1", string.Join(";", GetDefaultPropertiesLine1())).Split(';').ToList();
            Line2 = Recent.getString("PropertiesLine2", string.Join(";", GetDefaultPropertiesLine2())).Split(';').ToList();
        }
        /// <summary>
        /// Starts from the defaults rather than the remembered choice; returns null when the dialog
        /// is cancelled.
        /// </summary>
        public List<string> GetPropertiesFromUser()
        {
            List<string> selectedProperties = GetDefaultProperties();

            var form = new UserSelectionForm( all.Select(o=>o.Key) , selectedProperties, "Properties", "Properties", "Export To PDF");

            // Any dialog result other than OK returns null instead of a partial selection.
            if (form?.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return null;
            return form.Result();
        }

        /// <summary>
        /// Video1StillImage uses ToString() while the rest use FriendlyName(), so lookups by this
        /// entry depend on the raw enum name.
        /// </summary>
        static List<string> GetDefaultProperties()
        {
            return new List<string>() {
                DynamicEventData.DynamicEventTypes.Date.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Easting.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Northing.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Depth.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Level1.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Level2.FriendlyName(),
                DynamicEventData.DynamicEventTypes.KP.FriendlyName(),
                DynamicEventData.DynamicEventTypes.DistanceToRunline.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Video1.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Video1StillImage.ToString(),
            };
        }
        /// <summary>
        /// Line 1 and Line 2 name the values captioned under each image page, one "key:  value"
        /// entry per property.
        /// </summary>
        static List<string> GetDefaultPropertiesLine1()
        {
            return new List<string>() {
                DynamicEventData.DynamicEventTypes.Level1.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Easting.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Depth.FriendlyName(),

                DynamicEventData.DynamicEventTypes.Date.FriendlyName(),
            };
        }
         static List<string> GetDefaultPropertiesLine2()
        {
            return new List<string>() {
                DynamicEventData.DynamicEventTypes.Level2.FriendlyName(),
                DynamicEventData.DynamicEventTypes.Northing.FriendlyName(),
                DynamicEventData.DynamicEventTypes.KP.FriendlyName(),
                DynamicEventData.DynamicEventTypes.DistanceToRunline.FriendlyName(),
            };
        }

        /// <summary>
        /// The controls shown depend on ExportImagesToNewPages and InsertImages, so changing either
        /// check changes what this form lays out.
        /// </summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Check("Export Images To New Pages", ref ExportImagesToNewPages, true, true);
            v.Button("Select Properties", ()=> {
                // The current list is passed in as the preselection, so the form opens with the
                // last choice ticked.
                var form = new UserSelectionForm(all.Select(o => o.Key), selectedProperties
                 , "Properties",
                    "Properties",
                    "Export To PDF");
                 if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The selection is replaced only on OK; cancelling keeps the previous list.
                    selectedProperties = form.Result();
                }
            });
            // The list is shown joined with ", ", not the ';' used for storage, e.g. "Date,
            // Easting".
            v.String("Selected Properties.", string.Join(", ", selectedProperties));
            if(ExportImagesToNewPages) { 
            v.Label(" Images are not placed in the table, Select the properties to be displayed on the Image pages");
            v.Button("Line 1", () => {
                var form = new UserSelectionForm(all.Select(o => o.Key), Line1
                 , "Line 1 Properties",
                    "Properties",
                    "Export To PDF");
                 if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Line1 = form.Result();
                }
            });
            v.String("Line 1.", string.Join(", ", Line1));
            v.Button("Line 2", () => {
                var form = new UserSelectionForm(all.Select(o => o.Key), Line2
                 , "Line 2 Properties",
                    "Properties",
                    "Export To PDF");
                 if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    Line2 = form.Result();
                }
            });
            v.String("Line 2.", string.Join(", ", Line2));
            }
            // This check is independent of the image pages check, so images can go in the table,
            // on their own pages, in both or in neither.
            v.Check("Insert Images into table", ref InsertImages, true, true);
            if (InsertImages)
            {
                v.Label("Images are placed in the table with a width and height of the image size");
                // No range is enforced here; the exporter passes the entered integer straight to
                // the PDF writer as the image width and height.
                v.Int("Image Size", ref ImageSize);
            }
        }
    }
}
