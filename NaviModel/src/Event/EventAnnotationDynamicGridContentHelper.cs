using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace NaviModel.Event
{
    public class EventAnnotationDynamicGridContentHelper
    {
        /// <summary>
        /// Add annotation to Properties with a button and split to multiple lines
        /// </summary>
        /// <param name="dgc"></param>
        /// <param name="vDynData"></param>
        /// <param name="sel"></param>
        public static void AddAnnotation(dynamicGridContent dgc,
            List<KeyValuePair<string, string>> vDynData,
            ENMSelectable sel, string annotationSeparator)
        {
            // An empty or null separator setting falls back to '|'.
            char separatorChar = string.IsNullOrEmpty(annotationSeparator) ? '|' : annotationSeparator[0];
            for (int i = 0; i < vDynData.Count; i++)
            {
                var dynData = vDynData[i];
                // Only the first key matching "annotation" case-insensitively is handled, because
                // the loop breaks after it.
                if (dynData.Key.ToLower().Equals("annotation"))
                {
                    var lines = dynData.Value;
                    for (int j = 0; j < lines.Trim().Split(separatorChar).Length; j++)
                    {
                        var line = lines.Trim().Split(separatorChar)[j];
                        // line is declared inside the loop, so each button's closure captures its
                        // own text rather than the last one.
                        dgc.addTextButton($"Line {j + 1}", () => line, () => onAnnotationClick(dynData, sel, separatorChar),
                            $"Edit annotation pattern. The line delimiter is the {separatorChar} character, separator can be changed in event collection properties. \n" +
                            "Left([Level1],3)-decimal([NaviModelUniqueID],5);E[Easting]N[Northing]\n " );
                    }
                    //dynamic annotation is replaced with a sequence of text columns with buttons filled with annotation info content.
                    vDynData.RemoveAt(i--); 
                    break;
                }
            }
        }

        public static void onAnnotationClick(KeyValuePair<string, string> dynData, ENMSelectable sel, char separator)
        {
            List<string> list = dynData.Value.Trim().Split(separator).ToList();
            List<EUtil.InputVar> vInputs = new List<EUtil.InputVar>();
            //Prepare input options
            for (int i = 0; i < list.Count; i++)
            {
                string annotation = list[i].Trim();
                vInputs.Add(new EUtil.InputVar($"Line {i + 1}", annotation));
            }
            // Open edit window
            var userStrings = EUtil.GetMultiUserString("", "Annotation", vInputs);
            // If inputs are not empty
            if (userStrings != null && !userStrings.All(string.IsNullOrEmpty))
            {
                //Join lines with a separator
                string annotation = string.Join(separator.ToString(), userStrings);
                if (sel is EventCollection eventCollection)
                {
                    eventCollection.AddDynamicValue(dynData.Key, annotation);
                }
                // An EventCollection also passes this type test, so the value is set twice for
                // collections.
                if (sel is EventType eventType) // EventCollection is EventType
                {
                    eventType.AddDynamicValue(dynData.Key, annotation); //EventCollection does not override AddDynamicValue
                }

                // The flag is set before Refresh so the refresh is forced.
                Alvetro.Common.Utils.Temp.setBool("ForceRefresh", true);
                sel.Refresh();
                
                return;
            }
        }

    }
}
