/*
 * Supplies the rows and columns of a Windows Forms DataGridView that lists events. GetColumns
 * builds column definitions filtered and ordered by a TableSetup, and each EventItem wraps one
 * Event and registers, in m_vProperties, a getter and an optional setter under the same key names
 * the columns bind to through DataPropertyName. Through ICustomTypeDescriptor the grid sees each
 * registered key as a property (MyDescriptor), and reads and writes go through the string indexer.
 * A write parses the text, converts it from display units back to stored units and then raises
 * PropertyChanged for every key. Changes made on the wrapped Event reach the grid the same way
 * through MEvOnPropertyChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Utils;

namespace NaviModel.Event
{
    /// <summary>
    /// Wrapper for <see cref="Event"/> to be used as DataSource in the event table
    /// </summary>
    public class EventItem : ICustomTypeDescriptor, INotifyPropertyChanged
    {
        /// <summary>
        /// The wrapped event that every getter and setter reads and writes; Init subscribes to its
        /// PropertyChanged.
        /// </summary>
        public Event m_Ev;

#pragma warning disable 0067
        /// <summary>
        /// The binding grid subscribes here; NotifyPropertyChanged raises it once per registered
        /// key.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
#pragma warning restore 0067

        /// <summary>
        /// The bAny flags say whether the table holds any line, circle, rectangle or image event,
        /// so shape-specific columns appear only when needed. dynmaicKVP maps each dynamic key to a
        /// value that KeyNeedsHyperLink checks to choose between a text column and a link column.
        /// Each column's DataPropertyName must equal a key that Init registers, or its cells stay
        /// empty.
        /// </summary>
        public static List<DataGridViewColumn> GetColumns(bool bAnyLine, bool bAnyCircle, bool bAnyRectangle, bool bAnyImage, IEnumerable<string> vDynamic, IEnumerable<string> vStatic, IEnumerable<string> vLink, TableSetup tableSetup, Dictionary<string, string> dynmaicKVP)
        {
            List<DataGridViewColumn> vRet = new List<DataGridViewColumn>();

            // Every column goes through this helper into vRet, which is sorted before it is
            // returned.
            void AddColumns(DataGridViewColumn col)
            {
                vRet.Add(col);
            }

            if (tableSetup.IncludeProperty("Name"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Name" });
            }
            if (tableSetup.IncludeProperty("Type"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Type", HeaderText = "Type" });
            }
            if (tableSetup.IncludeProperty("Easting"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Easting", HeaderText = "Easting" });
            }
            if (tableSetup.IncludeProperty("Northing"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Northing", HeaderText = "Northing" });
            }
            if (tableSetup.IncludeProperty("Depth"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Depth", HeaderText = "Depth" });
            }
            if (tableSetup.IncludeProperty("Length"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Length", HeaderText = "Length" });
            }
            if (tableSetup.IncludeProperty("Width"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Width", HeaderText = "Width" });
            }
            if (tableSetup.IncludeProperty("Height"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Height", HeaderText = "Height" });
            }
            // Line and rectangle events share the "Rotation" key; Init fills it from whichever of
            // the two types the event is.
            if (bAnyLine && tableSetup.IncludeProperty("Rotation"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Rotation", HeaderText = "Rotation" });
            }
            if (bAnyCircle && tableSetup.IncludeProperty("Diameter"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Diameter", HeaderText = "Diameter" });
            }
            if (bAnyRectangle && tableSetup.IncludeProperty("Rotation"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Rotation", HeaderText = "Rotation" });
            }
            if (tableSetup.IncludeProperty("Volume"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Volume", HeaderText = "Volume" });
            }
            if (tableSetup.IncludeProperty("Area"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "Area", HeaderText = "Area" });
            }

            if (tableSetup.IncludeProperty("LinkedHeight"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "LinkedHeight", HeaderText = "Linked Height" });
            }

            if (tableSetup.IncludeProperty("LinkedLength"))
            {
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "LinkedLength", HeaderText = "Linked Length" });
            }
            if (tableSetup.IncludeProperty("LinkedHeight_KP"))
            {
                // The header shows the current KP unit taken from GlobalUnitScheme, and the
                // binding key stays fixed.
                AddColumns(new DataGridViewTextBoxColumn { DataPropertyName = "LinkedHeight_KP", HeaderText = $"Linked Height at {GlobalUnitScheme.GetKPUnit()}" });
            }
            if (vDynamic != null)
            {
                // Materialised once because the keys are enumerated twice, once for text columns
                // and once for link columns.
                var vS = vDynamic.ToList();
                // Dynamic keys that are null, empty or missing from dynmaicKVP get no column in
                // either pass.
                var vDynamicFiles = vS.Where(x => !string.IsNullOrEmpty(x) && dynmaicKVP.ContainsKey(x) == true && DynamicEventData.KeyNeedsHyperLink(dynmaicKVP[x]) == false);
                foreach (var dy in vDynamicFiles)
                {
                    // The key is built as in Init, for example "Water depth" becomes
                    // "DynamicWater_depth".
                    var dynKey = "Dynamic" + dy.Replace(' ', '_');
                    var header = dy;
                    // The match ignores case, so a header such as "KP start" has its "KP" replaced
                    // by the short KP unit name. Only the header changes, not the key.
                    if (header.ToLower().Contains("kp"))
                        header = header.Replace("kp", GlobalUnitScheme.GetKPUnitShortName(), StringComparison.InvariantCultureIgnoreCase);
                    var column = new DataGridViewTextBoxColumn { DataPropertyName = dynKey, HeaderText = header + " (Dynamic)", ReadOnly = true };
                    // The column is built first but is added only when the table setup includes
                    // the key.
                    if (tableSetup.IncludeProperty(dynKey))
                    {
                        AddColumns(column);
                    }
                }
                // The second pass turns hyperlink-type dynamic keys into read-only link columns.
                var vDynamicFilesLinks = vS.Where(x => !string.IsNullOrEmpty(x) && dynmaicKVP.ContainsKey(x) == true && DynamicEventData.KeyNeedsHyperLink(dynmaicKVP[x]));
                foreach (var dy in vDynamicFilesLinks)
                {
                    var dynKey = "Dynamic" + dy.Replace(' ', '_');
                    var column = new DataGridViewLinkColumn
                    {
                        DataPropertyName = dynKey,
                        HeaderText = dy + " (Dynamic Link)",
                        ReadOnly = true,
                        LinkBehavior = LinkBehavior.SystemDefault,
                        LinkColor = Alvetro.Utils.AlvetroWebColors.Link
                    };
                    if (tableSetup.IncludeProperty(dynKey))
                    {
                        AddColumns(column);
                    }
                }


            }

            if (vStatic != null)
            {
                foreach (var st in vStatic.Where(x => !string.IsNullOrEmpty(x)))
                {
                    // Static columns are editable. A key with brackets collapses to a shared
                    // wildcard key, for example "Color[2]" gives "StaticColor[2]" and then
                    // "StaticColor[*]", and that key is also used as the header.
                    var dynKey = "Static" + st.Replace(' ', '_');
                    var header = st + " (Static)";
                    if (dynKey.Contains("[") && dynKey.Contains("]"))
                    {
                        dynKey = dynKey.Substring(0, dynKey.IndexOf("[", StringComparison.Ordinal)) + "[*]";
                        header = dynKey;
                    }
                    var column = new DataGridViewTextBoxColumn { DataPropertyName = dynKey, HeaderText = header, ReadOnly = false };
                    if (tableSetup.IncludeProperty(dynKey))
                    {
                        AddColumns(column);
                    }
                }
            }
            if (vLink != null)
            {
                foreach (var lnk in vLink.Where(x => !string.IsNullOrEmpty(x)))
                {
                    // Link columns are editable, and their key is "Link" plus the name with spaces
                    // turned into underscores.
                    var linkKey = "Link" + lnk.Replace(' ', '_');
                    var column = new DataGridViewLinkColumn
                    {
                        DataPropertyName = linkKey,
                        HeaderText = lnk + " (Link)",
                        ReadOnly = false,
                        LinkBehavior = LinkBehavior.SystemDefault,
                        LinkColor = AlvetroWebColors.Link
                    };
                    if (tableSetup.IncludeProperty(linkKey))
                    {
                        AddColumns(column);
                    }
                }
            }
            // The image link column appears only when some event in the table has an image.
            if (bAnyImage && tableSetup.IncludeProperty("ImagePath"))
            {
                AddColumns(new DataGridViewLinkColumn
                {
                    DataPropertyName = "ImagePath",
                    HeaderText = "ImagePath",
                    ReadOnly = true,
                    LinkBehavior = LinkBehavior.SystemDefault,
                    LinkColor = Alvetro.Utils.AlvetroWebColors.Link
                });
            }
            if (tableSetup.IncludeProperty("Rejected"))
            {
                AddColumns(new DataGridViewCheckBoxColumn { DataPropertyName = "Rejected", HeaderText = "Rejected" });
            }

            // Columns are sorted by the table setup's position for the lowercased key. LINQ
            // OrderBy is stable, so columns with equal positions keep the order in which they were
            // added.
            vRet = vRet.OrderBy(x => tableSetup.IndexOf(x.DataPropertyName.ToLower())).ToList();
            return vRet;
        }

        /// <summary>
        /// Maps each column key to a getter that turns the event into display text and to a setter
        /// held as object. The setter is an Action&lt;Event, string&gt;, or null for read-only
        /// entries, and the indexer pattern-matches it before calling it.
        /// </summary>
        public readonly ConcurrentDictionary<string, Tuple<Func<Event, string>, object>> m_vProperties =
            new ConcurrentDictionary<string, Tuple<Func<Event, string>, object>>();

        /// <summary>
        /// Reads the dynamic, static and link key lists from the event itself.
        /// </summary>
        public EventItem(ref Event ev, bool bAnyLine, bool bAnyCircle, bool bAnyRectangle, bool bAnyImage, TableSetup tableSetup)
        {
            Init(ref ev, bAnyLine, bAnyCircle, bAnyRectangle, bAnyImage, ev.GetDynamicKeys(), ev.GetStaticKeys(), ev.GetLinkKeys(), tableSetup);
        }
        /// <summary>
        /// Lets the caller supply the key lists instead of reading them from the event.
        /// </summary>
        public EventItem(ref Event ev, bool bAnyLine, bool bAnyCircle, bool bAnyRectangle,bool bAnyImage, IEnumerable<string> vDynamic, IEnumerable<string> vStatic,IEnumerable<string> vLink, TableSetup tableSetup)
        {
            Init(ref ev, bAnyLine, bAnyCircle, bAnyRectangle, bAnyImage, vDynamic, vStatic,vLink, tableSetup);
        }

        /// <summary>
        /// Registers accessors only for keys the table setup includes, so excluded columns have no
        /// property. Numeric getters convert stored metres to display units and format with three
        /// decimals in the invariant culture.
        /// </summary>
        private void Init(ref Event ev, bool bAnyLine, bool bAnyCircle, bool bAnyRectangle, bool bAnyImage, IEnumerable<string> vDynamic, IEnumerable<string> vStatic, IEnumerable<string> vLink, TableSetup tableSetup)
        {
            try
            {
                m_Ev = ev;
                // With this subscription, changes made to the event elsewhere also refresh this
                // row.
                m_Ev.PropertyChanged += MEvOnPropertyChanged;
                if (tableSetup.IncludeProperty("Name"))
                {
                    AddProperty("Name", e => e.EModel.Name, (e, input) => e.EModel.Name = input);
                }
                if (tableSetup.IncludeProperty("Type"))
                {
                    // Shows the parent's name, or empty when there is no parent. Writing renames
                    // the parent, and the write is dropped when there is no parent.
                    AddProperty("Type", e => e.m_Parent?.EModel.Name ?? "", (e, input) => { if (e.m_Parent != null) e.m_Parent.EModel.Name = input; });
                }
                if (tableSetup.IncludeProperty("Easting"))
                {
                    // Commas are turned into dots before parsing, so "12,5" becomes 12.5;
                    // "1,234.5" turns into "1.234.5", fails to parse and is ignored. Text that
                    // fails to parse leaves the value unchanged.
                    AddProperty("Easting", e => GlobalUnitScheme.GetXYValue(e.Location_m.x).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Location_m.x = GlobalUnitScheme.GetXYValueInMeter(result);
                    });
                }
                if (tableSetup.IncludeProperty("Northing"))
                {
                    AddProperty("Northing", e => GlobalUnitScheme.GetXYValue(e.Location_m.y).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Location_m.y = GlobalUnitScheme.GetXYValueInMeter(result);
                    });
                }
                if (tableSetup.IncludeProperty("Depth"))
                {
                    // Depth and Height use the Z conversion, while the horizontal measures use the
                    // XY conversion.
                    AddProperty("Depth", e => GlobalUnitScheme.GetZValue(e.Location_m.z).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Location_m.z = GlobalUnitScheme.GetZValueInMeter(result);
                    });

                }

                if (tableSetup.IncludeProperty("Length"))
                {
                    AddProperty("Length", e => GlobalUnitScheme.GetXYValue(e.Length).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Length = GlobalUnitScheme.GetXYValueInMeter(result);
                    });

                }

                if (tableSetup.IncludeProperty("Width"))
                {
                    AddProperty("Width", e => GlobalUnitScheme.GetXYValue(e.Width).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Width = GlobalUnitScheme.GetXYValueInMeter(result);
                    });
                }

                if (tableSetup.IncludeProperty("Height"))
                {
                    AddProperty("Height", e => GlobalUnitScheme.GetZValue(e.Height).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            e.Height = GlobalUnitScheme.GetZValueInMeter(result);
                    });
                }

                if (tableSetup.IncludeProperty("Volume"))
                {
                    // Volume is displayed as the scale times the stored value, and input is
                    // divided by the same scale. With a scale of 2, a stored 3 shows as "6.000",
                    // and entering 6 stores 3.
                    AddProperty("Volume", e => (GlobalUnitScheme.GetVolumeUnitScale() * m_Ev.Volume).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                        {
                            m_Ev.Volume = result/GlobalUnitScheme.GetVolumeUnitScale();
                        }
                    });
                }

                if (tableSetup.IncludeProperty("Area"))
                {
                    AddProperty("Area", e => (GlobalUnitScheme.GetAreaUnitScale()*m_Ev.Area).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                        {
                            m_Ev.Area = result / GlobalUnitScheme.GetAreaUnitScale();
                        }
                    });
                }
                // Circle events expose an editable diameter. Other events in a table that has
                // circles get an empty placeholder with no setter, so the cell exists but writes
                // are ignored.
                if (m_Ev is CircleEvent cir)
                {
                    if (tableSetup.IncludeProperty("Diameter"))
                    {
                        AddProperty("Diameter", e => GlobalUnitScheme.GetXYValue(cir.Diameter_m).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                        {
                            if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                                cir.Diameter_m = GlobalUnitScheme.GetXYValueInMeter(result);
                        });
                    }
                }
                else if (bAnyCircle)
                {
                    if (tableSetup.IncludeProperty("Diameter"))
                    {
                        AddProperty("Diameter", string.Empty);
                    }
                }
                // Line events skip the rectangle placeholder so that the line branch below can
                // register the real rotation. AddProperty keeps the first registration, so when
                // the event is neither type a second placeholder call does nothing.
                if (m_Ev is RectangleEvent rec)
                {
                    if (tableSetup.IncludeProperty("Rotation"))
                    {
                        AddProperty("Rotation", e => rec.Rotation.ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                        {
                            if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                                rec.Rotation = result;
                        });
                    }
                }
                else if (bAnyRectangle && !(m_Ev is LineEvent))
                {
                    if (tableSetup.IncludeProperty("Rotation"))
                    {
                        AddProperty("Rotation", string.Empty);
                    }
                }
                if (m_Ev is LineEvent rec2)
                {
                    if (tableSetup.IncludeProperty("Rotation"))
                    {
                        AddProperty("Rotation", e => rec2.Rotation.ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                        {
                            if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                                rec2.Rotation = result;
                        });
                    }
                }
                else if (bAnyLine)
                {
                    if (tableSetup.IncludeProperty("Rotation"))
                    {
                        AddProperty("Rotation", string.Empty);
                    }
                }
                // Dynamic values are read-only because the setter is null.
                if (vDynamic != null)
                {
                    foreach (var dynKey in vDynamic.Where(x => !string.IsNullOrEmpty(x)))
                    {
                        var key = dynKey;
                        var dynmKey = "Dynamic" + dynKey.Replace(' ', '_');
                        if (tableSetup.IncludeProperty(dynmKey))
                        {
                            AddProperty(dynmKey, e =>
                            {
                                // The key itself is the fallback when the event has no dynamic
                                // string. If viewing returns the input unchanged, no value was
                                // resolved and the cell shows empty.
                                string v1 = e.GetDynamicString(key);
                                if (string.IsNullOrEmpty(v1))
                                    v1 = key;
                                var val = e.GetDynamicValueStringForViewing(v1 ?? "");
                                if (val.Equals(v1))
                                    return "";
                                // Here the hyperlink check takes the key wrapped in brackets, and
                                // a hyperlink value whose file does not exist shows as empty.
                                if (DynamicEventData.KeyNeedsHyperLink("[" + dynKey + "]") && System.IO.File.Exists(val) == false)
                                    return "";
                                return val;
                            }, null);
                        }
                    }
                }

                if (vStatic != null)
                {
                    foreach (var st in vStatic.Where(x => !string.IsNullOrEmpty(x)))
                    {
                        var key = st;
                        var key2 = key;
                        // Several bracketed keys with the same prefix share one wildcard column
                        // key. Only the first one registers, because later AddProperty calls are
                        // ignored, but that one's getter and setter use the full key.
                        if (key.Contains("[") && key.Contains("]"))
                        {
                            key2 = key2.Substring(0, key2.IndexOf("[", StringComparison.Ordinal)) + "[*]";
                        }
                        var stKey = $"Static{key2.Replace(' ', '_')}";
                        if (tableSetup.IncludeProperty(stKey))
                        {
                            if (key.Contains("[") && key.Contains("]"))
                            {
                                // For bracketed keys the stored value passes through
                                // Event.GetCurrentValueFromList before it is shown; a key absent
                                // from the event shows as empty.
                                AddProperty(stKey, e => m_Ev.ContainsStatic(key) ? Event.GetCurrentValueFromList(key, m_Ev.GetStaticValue(key)) : string.Empty, (e, input) => { e.AddStaticValue(key, input); });
                            }
                            else
                            {
                                // A missing static key shows as empty, and writing adds or updates
                                // it through AddStaticValue.
                                AddProperty(stKey, e => m_Ev.ContainsStatic(key) ? m_Ev.GetStaticValue(key) : string.Empty, (e, input) => { e.AddStaticValue(key, input); });
                            }
                        }
                    }
                }
                if (tableSetup.IncludeProperty("LinkedLength"))
                {
                    AddProperty("LinkedLength", e => GlobalUnitScheme.GetXYValue(m_Ev.LinkedLength).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            m_Ev.LinkedLength = GlobalUnitScheme.GetXYValueInMeter(result);
                    });
                }
                if (tableSetup.IncludeProperty("LinkedHeight"))
                {
                    AddProperty("LinkedHeight", e => GlobalUnitScheme.GetZValue(m_Ev.LinkedHeight).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            m_Ev.LinkedHeight = GlobalUnitScheme.GetZValueInMeter(result);
                    });
                }
                if (tableSetup.IncludeProperty("LinkedHeight_KP"))
                {
                    // The display text comes from the event, and input is converted to the stored
                    // KP value through GlobalUnitScheme.
                    AddProperty("LinkedHeight_KP", e => m_Ev.GetLinkedHeightLocationForViewing(), (e, input) =>
                    {
                        if (double.TryParse(input.Replace(',', '.'), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double result))
                            m_Ev.LinkedHeight_KP = GlobalUnitScheme.GetKPValueInKP(result);
                    });
                }

                if (vLink != null)
                {
                    foreach (var lnk in vLink.Where(x => !string.IsNullOrEmpty(x)))
                    {
                        var key = lnk;
                        var lnkKey = $"Link{lnk.Replace(' ', '_')}";
                        if (tableSetup.IncludeProperty(lnkKey))
                        {
                            // A link missing from the event shows as empty, and writing stores it
                            // through AddLinkValue.
                            AddProperty(lnkKey, e => m_Ev.ContainsLink(key) ? m_Ev.GetLinkValue(key) : string.Empty, (e, input) => { e.AddLinkValue(key, input); });
                        }
                    }
                }
                if (bAnyImage && tableSetup.IncludeProperty("ImagePath"))
                {
                    // A null or empty image path shows as an empty string.
                    AddProperty("ImagePath", e => e.imageDisplay.m_imagePath?.Length > 0 ? e.imageDisplay.m_imagePath : string.Empty, (e, input) => e.imageDisplay.m_imagePath = input);
                }
                if (tableSetup.IncludeProperty("Rejected"))
                {
                    // Shown as "True" or "False", which bool.Parse reads back. Any other text
                    // makes bool.Parse throw, and the exception propagates out of the indexer.
                    AddProperty("Rejected", e => e.Rejected.ToString(), (e, input) => e.Rejected = bool.Parse(input));
                }
            }
            catch (Exception )
            {
                // Pushes the construction parameters to the crash log, then rethrows with the
                // original stack trace.
                ECrashLog.sPushParameters().add("EventTable Init Parameter").add(bAnyCircle).add(bAnyRectangle).add(string.Join(" ", vDynamic)).add(string.Join(" ", vStatic)).add(tableSetup != null);
                throw;
            }
        }

        /// <summary>
        /// Any change on the event is forwarded as a notification for every key.
        /// </summary>
        private void MEvOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            NotifyPropertyChanged();
        }

        /// <summary>
        /// The first registration of a key wins, and later calls with the same key are ignored.
        /// </summary>
        private void AddProperty(string key, Func<Event, string> showFunc, Action<Event, string> setAction)
        {
            if (!m_vProperties.ContainsKey(key))
            { 
                m_vProperties.TryAdd(key, new Tuple<Func<Event, string>, object>(showFunc, setAction));
            }
        }

        /// <summary>
        /// A constant read-only entry: the setter is null and obj.ToString() runs on each read.
        /// </summary>
        private void AddProperty(string key, object obj)
        {
            if (!m_vProperties.ContainsKey(key))
                m_vProperties.TryAdd(key, new Tuple<Func<Event, string>, object>(e => obj.ToString(), null));
        }

        /// <summary>
        /// An unknown name reads as null. A known name runs its getter against m_Ev, so the value
        /// is always a string.
        /// </summary>
        public object this[string name]
        {
            get => m_vProperties.ContainsKey(name) ? m_vProperties[name].Item1(m_Ev) : null;

            set
            {
                // Writes are dropped silently for unknown keys and for entries with no setter,
                // such as placeholders and dynamic values.
                if (!m_vProperties.TryGetValue(name, out Tuple<Func<Event, string>, object> tryGet)) return;
                if (tryGet == null) return;
                if (!(tryGet.Item2 is Action<Event, string> a)) return;
                // A null value reaches the setter as an empty string.
                var inputStr = string.Empty;
                if (value != null)
                    inputStr = value.ToString();
                a(m_Ev, inputStr);
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers. Static sorting on Event is switched off
        /// while a notification is raised for every key, not just the changed one. An exception for
        /// one key is logged and the remaining keys are still notified. Sorting is then switched
        /// back on and the event is refreshed.
        /// </summary>
        private void NotifyPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                Event.AllowSorting = false;
                foreach (var prp in m_vProperties)
                {
                    try
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(prp.Key));
                    }
                    catch (Exception e)
                    {
                        ECrashLog.sLogMessage("ERROR : EventTable : NotifyPropertyChanged : key: " + prp.Key + "\n" + e.ToString());
                    }
                }

                Event.AllowSorting = true;
                m_Ev.Refresh(m_Ev);
            }
        }

        #region ICustomTypeDescriptor

        /// <summary>
        /// Every descriptor member except GetProperties delegates to TypeDescriptor with
        /// noCustomTypeDesc set to true. That returns default reflection-based metadata instead of
        /// calling back into this class.
        /// </summary>
        public System.ComponentModel.AttributeCollection GetAttributes()
        {
            return TypeDescriptor.GetAttributes(this, true);
        }

        public string GetClassName()
        {
            return TypeDescriptor.GetClassName(this, true);
        }

        public string GetComponentName()
        {
            return TypeDescriptor.GetComponentName(this, true);
        }

        public TypeConverter GetConverter()
        {
            return TypeDescriptor.GetConverter(this, true);
        }

        public EventDescriptor GetDefaultEvent()
        {
            return TypeDescriptor.GetDefaultEvent(this, true);
        }

        public PropertyDescriptor GetDefaultProperty()
        {
            return TypeDescriptor.GetDefaultProperty(this, true);
        }

        public object GetEditor(Type editorBaseType)
        {
            return TypeDescriptor.GetEditor(this, editorBaseType, true);
        }

        public EventDescriptorCollection GetEvents()
        {
            return TypeDescriptor.GetEvents(this, true);
        }

        public EventDescriptorCollection GetEvents(Attribute[] attributes)
        {
            return TypeDescriptor.GetEvents(this, attributes, true);
        }

        public PropertyDescriptorCollection GetProperties()
        {
            return GetProperties(null);
        }

        /// <summary>
        /// The attribute filter is ignored, and each key currently registered becomes one property.
        /// Enumeration order of the concurrent dictionary is not defined.
        /// </summary>
        public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
        {
            var props = m_vProperties.Select(x => new MyDescriptor(x.Key)).ToArray();
            return new PropertyDescriptorCollection(props);
        }

        /// <summary>
        /// Every property belongs to this item.
        /// </summary>
        public object GetPropertyOwner(PropertyDescriptor pd)
        {
            return this;
        }

        #endregion

        #region Nested type: MyDescriptor

        /// <summary>
        /// A name-only descriptor typed as object and never read-only. Reads and writes go through
        /// the EventItem indexer, so the write rules there apply.
        /// </summary>
        private class MyDescriptor : PropertyDescriptor
        {
            public MyDescriptor(string name)
                : base(name, null)
            {
            }

            public override bool CanResetValue(object component)
            {
                return true; 
            }

            public override Type ComponentType => typeof(EventItem);

            public override object GetValue(object component)
            {
                if (component is EventItem ei)
                    return ei[Name];
                return null;
            }

            public override bool IsReadOnly => false;

            public override Type PropertyType => typeof(object);

            /// <summary>
            /// Removes the key, after which reads return null, writes are ignored and GetProperties
            /// no longer lists it.
            /// </summary>
            public override void ResetValue(object component)
            {
                if (component is EventItem ei)
                {
                    ei.m_vProperties.TryRemove(Name, out _);
                }
            }

            public override void SetValue(object component, object value)
            {
                if (component is EventItem ei)
                    ei[Name] = value;
            }

            /// <summary>
            /// True while the key is still registered on the item.
            /// </summary>
            public override bool ShouldSerializeValue(object component)
            {
                return (component as EventItem).m_vProperties.ContainsKey(Name);
            }
        }

        #endregion
    }

}
