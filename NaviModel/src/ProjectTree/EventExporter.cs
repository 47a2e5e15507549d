/*
 * Exports a list of events to a PDF table, optionally followed by image pages. A property dialog
 * picks which values become columns and which form the two caption lines under images, and the
 * choices are saved to Recent. Each selected property becomes a column that starts with its header
 * and gets one cell per event; the columns are then turned into rows. Image files found in the
 * cells become extra pages captioned with "key:  value" lines. The result goes to export.pdf in
 * the model's export path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Event;
using NaviModel.WPF.Forms;

namespace NaviModel.ProjectTree{
    class EventExporter {
        /// <summary>
        /// Dynamic entries come before static ones in the merged option list, so on a duplicate key
        /// GetProperties resolves to the dynamic pair, while the value lookup below still checks
        /// the static dictionary first.
        /// </summary>
        public static void onExportToPDF(List<NaviModel.Event.Event> evs,Dictionary<string,string> dynPropertiesDown , Dictionary<string,string> staPropertiesDown) {
            var headers = new List<List<string>>();
            List<KeyValuePair<string, string>> props = dynPropertiesDown.Concat(staPropertiesDown).ToList();
            var propertyselector = new PropertiesSelector(props);
            // Cancelling the dialog returns before anything is stored or written.
            if (!new AutoForm(propertyselector, "Select Properties", 800, false, null, null, 600).ShowDialog())
                return;
            // The three selections are saved as semicolon-joined strings before the null check on
            // selectedProperties below.
            Recent.setString("SelectedProperties", string.Join(";", propertyselector.selectedProperties.ToArray()));
            Recent.setString("PropertiesLine1", string.Join(";", propertyselector.Line1.ToArray()));
            Recent.setString("PropertiesLine2", string.Join(";", propertyselector.Line2.ToArray()));
            List<string> selectedProperties = propertyselector.selectedProperties;
            if (selectedProperties == null)
                return;
            List<KeyValuePair<string, string>> selectedProps = GetProperties(props, selectedProperties);
           List<KeyValuePair<string, string>> line1 =  GetProperties(props, propertyselector.Line1);
           List<KeyValuePair<string, string>> line2 =  GetProperties(props, propertyselector.Line2);
            // headers is a list of columns: GetHeaders gives one column per selected property, in
            // selection order, each holding only its header text so far.
            var propertyheaders = GetHeaders(selectedProps);
            headers.AddRange(propertyheaders);
            var allImages = new List<EPDF.PDFWriter.ImageForPDF>();
            foreach (var o in evs)
            {
                var extraimages = new List<EPDF.PDFWriter.ImageForPDF>();
                for (int i = 0; i < selectedProps.Count; i++)
                {
                    var key = selectedProps[i].Key;
                    var value = selectedProps[i].Value;
                    string sValue = "";
                    // Static values win over dynamic ones for a name in both dictionaries. A name
                    // in neither came from GetProperties' fallback and carries a bracketed type
                    // name, which is passed to the dynamic lookup as is.
                    if (staPropertiesDown.ContainsKey(key))
                    {
                        sValue = o.GetStaticValue(key)??"";
                    }
                    else if (dynPropertiesDown.ContainsKey(key))
                    {
                        sValue = o.GetDynamicValueStringForViewing(dynPropertiesDown[key]) ?? "";
                    }
                    else //p is a DynamicEvent Type (Easting, Latitude, etc...)
                    {
                        sValue = o.GetDynamicValueStringForViewing(value ?? "") ?? "";
                    }
                    // Only cells whose text IsImageFile accepts become extra image pages, and only
                    // when that option is set in the dialog.
                    if (propertyselector.ExportImagesToNewPages)
                    {
                        if (EPDF.PDFWriter.IsImageFile(sValue))
                            extraimages.Add(new EPDF.PDFWriter.ImageForPDF(sValue));
                    }
                        // Column i belongs to selectedProps[i], so after all events each column
                        // holds its header plus one cell per event.
                        headers[i].Add(sValue);
                }
                // Caption values are looked up only for events that yielded at least one image.
                if (extraimages.Count != 0)
                {
                    for (int i = 0; i < line1.Count; i++)
                    {
                        var key = line1[i].Key;
                        var value = line1[i].Value;
                        string sValue = "";
                        if (staPropertiesDown.ContainsKey(key))
                        {
                            sValue = o.GetStaticValue(key)??"";
                        }
                        else if (dynPropertiesDown.ContainsKey(key))
                        {
                            sValue = o.GetDynamicValueStringForViewing(dynPropertiesDown[key]) ?? "";
                        }
                        else //p is a DynamicEvent Type (Easting, Latitude, etc...)
                        {
                            sValue = o.GetDynamicValueStringForViewing(value ?? "") ?? "";
                        }
                            foreach (var image in extraimages)
                            {
                                // Every image from this event gets the same caption entries, one
                                // per Line1 property.
                                image.Line1.Add(key + ":  "+ sValue);
                            }
                    }
                    for (int i = 0; i < line2.Count; i++)
                    {
                        var key = line2[i].Key;
                        var value = line2[i].Value;
                        string sValue = "";
                        if (staPropertiesDown.ContainsKey(key))
                        {
                            sValue = o.GetStaticValue(key)??"";
                        }
                        else if (dynPropertiesDown.ContainsKey(key))
                        {
                            sValue = o.GetDynamicValueStringForViewing(dynPropertiesDown[key]) ?? "";
                        }
                        else //p is a DynamicEvent Type (Easting, Latitude, etc...)
                        {
                            sValue = o.GetDynamicValueStringForViewing(value ?? "") ?? "";
                        }
                        foreach (var image in extraimages)
                        {
                            image.Line2.Add(key + ":  "+ sValue);
                        }
                    }
                    allImages.AddRange(extraimages);
                }
            }
            // Turns columns into rows, so the first row holds the headers. Example: 2 properties
            // and 3 events give 2 columns of 4 entries each, which become 4 rows of 2 cells.
            var columns = headers.Count;
            var rows = columns == 0 ? 0 : headers[0].Count;
            var finalheaders = new List<List<string>>();
            for (var i = 0;i<rows;i++)
            {
                var row = new List<string>();
                for (var col = 0; col < columns; col++)
                    row.Add(headers[col][i]);
                finalheaders.Add(row);
            }
            // The file name is fixed, so every export targets the same path in the export folder.
            var path = Path.Combine(GlobalSingleton.DataModel.ExportPath, "export.pdf");
            EPDF.PDFWriter.WriteToPdf("Events",finalheaders, allImages, propertyselector.InsertImages, propertyselector.ImageSize,path);
            EUtil.showFileReadyMessage(path, "Export to PDF",false,true);
        }

        /// <summary>
        /// Builds one single-entry column per property from its key. If the value with brackets
        /// removed parses as a DynamicEventTypes name and that type has a non-empty unit u, the
        /// header is key plus "[u]".
        /// </summary>
        private static List<List<string>> GetHeaders(List<KeyValuePair<string, string>> properties)
        {
            var list = new List<List<string>>();

            foreach (var prop in properties)
            {
                var unit = "";
                if (Enum.TryParse(prop.Value.Replace("[", "").Replace("]", ""), out DynamicEventData.DynamicEventTypes dataType))
                {
                    string u = DynamicEventData.GetUnitForViewing(dataType);
                    if (!String.IsNullOrEmpty(u))
                    {
                        unit = "[" + u + "]";
                    }
                }

                list.Add(new List<string>() {prop.Key+unit });
            }

            return list;
        }

        /// <summary>
        /// Returns pairs in the order of the selected names. A name found among the options gives
        /// its first matching pair. Otherwise the name is read as the friendly name of a
        /// DynamicEventTypes value and stored as (name, "[value]").
        /// </summary>
        private static List<KeyValuePair<string, string>> GetProperties(List<KeyValuePair<string, string>> all, List<string> result)
        {
            var props = new List<KeyValuePair<string, string>>();
            foreach (var options in result)
            {
                var prop = all.FirstOrDefault(o => o.Key == options);
                // A default KeyValuePair has a null Key, so a null key means no option matched.
                if (prop.Key == null)
                {
                    var dataType = EnumHelper.GetEnumValueFromFriendlyName<DynamicEventData.DynamicEventTypes>(options);
                    prop = new KeyValuePair<string, string>(options, $"[{dataType}]");
                }

                props.Add(prop);
            }
            return props;
        }
    }
}
