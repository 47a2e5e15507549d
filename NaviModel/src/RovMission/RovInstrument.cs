/*
 * Wraps an instrument model (name, type, id, enabled flag and a list of typed attributes) for
 * mission planning. It shows the instrument in the settings GUI, persists it through ESerializer,
 * and builds XML Action and Event elements for export. The settings dialog saves the instrument to
 * a memory stream before it opens and reloads from that stream if the dialog returns Cancel, which
 * rolls back edits made in the form. All XML builders read the same model: power-channel elements
 * are produced only when HasPowerChannel is set, and the finished events fall back to the
 * attributes' default values.
 */
using static NaviModel.ENMSelectable;
using Alvetro.Common.AlertCenter;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel;
using NaviModel.ActionItems;
using NaviModel.MissionPlan;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.MissionBehavior;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using RovInstrumentModel = NaviModel.MissionPlan.DataModel.MissionPlanning.Instrument.RovInstrument;
using InstrumentValueConfig = NaviModel.MissionPlan.Datamodel.MissionPlanning.Instrument.InstrumentValueConfig;

namespace NaviModel.RovMission
{
    public class RovInstrument : IObjectFactory, ESerializable
    {
        /// <summary>
        /// Backing model; the field initializer is replaced again by each constructor.
        /// </summary>
        RovInstrumentModel _model = new RovInstrumentModel();

        public RovInstrumentModel Model
        {
            get
            {
                return _model;
            }
            set
            {
                _model = value;
            }
        }

        /// <summary>
        /// Full copy through the model's own Clone, unlike the virtual clone() below, which copies
        /// only the name and the enabled flag.
        /// </summary>
        public RovInstrument Clone()
        {
            RovInstrument clone = new RovInstrument();
            clone._model = _model.Clone();
            return clone;
        }

        public List<InstrumentValueConfig> cloneAttributes()
        {
            return Model.CloneAttributes();
        }

        public List<InstrumentValueConfig> Attributes
        {
            get
            {
                return Model.Attributes;
            }
            set
            {
                Model.Attributes = value;
            }
        }

        public string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// The instance GetTypeName returns this same string, so the static and instance forms
        /// always agree.
        /// </summary>
        public static string s_GetTypeName()
        {
            return "RovInstrument|VesselInstrument";
        }

        /// <summary>
        /// The bulb is green while the instrument is enabled and blue otherwise; clicking the
        /// button opens the settings dialog.
        /// </summary>
        public void OnSettings(Handler v)
        {
            string lbl = GetLabel();
            v.ButtonWithBulb(lbl, lbl + " Settings", OnInstrumentSettingsClicked,
                Model.Enabled ? Color.Green : Color.Blue, false, true);

            // DirtyCheck tracks Enabled under the "settings" key; when it reports a change, the
            // whole handler is flagged dirty.
            if (DirtyCheck.begin(this, "settings").add(Model.Enabled).isDirty())
            {
                v.dirty = true;
            }
        }

        /// <summary>
        /// Saves a snapshot of this instrument, shows the settings form, and restores the snapshot
        /// if the user cancels.
        /// </summary>
        void OnInstrumentSettingsClicked()
        {
            var settings = new InstrumentSettings(this);
            var ms = new System.IO.MemoryStream();

            AutoForm form = new AutoForm(settings, _model.m_sName + " Instrument Settings");
            form.set(VirtualScreen.skin);

            // Saves under the key "L" and rewinds to position 0 so that a later Load reads the
            // snapshot from its start.
            Stream fs = ms;
            ESerializer ser = new ESerializer(fs);
            ser.Save(this, "L");
            fs.Position = 0;

            // Only a Cancel result restores the snapshot; any other result keeps the edits the
            // form has already written into the model.
            if (form.ShowDialog(GlobalSingleton.MF, "OK", new List<DialogResult>() { DialogResult.OK }) == DialogResult.Cancel)
            {
                // The RefManager is published in Temp only for the duration of the Load, then
                // removed.
                var refManager = new RefManager();
                Temp.set("refmanager", refManager);
                ser.Load(this, "L", new SimpleObjectFactory());
                Temp.remove("refmanager");
            }

        }

        /// <summary>
        /// Holds the instrument through a weak reference, so the form host does not keep it alive;
        /// ExposeGui draws nothing once the instrument has been collected.
        /// </summary>
        private class InstrumentSettings : AutoForm.Host
        {
            public WeakReference<RovInstrument> InstrumentRef = new WeakReference<RovInstrument>(null);
            public InstrumentSettings(RovInstrument i)
            {
                InstrumentRef.SetTarget(i);
            }

            public void ExposeGui(Handler v)
            {
                RovInstrument instrument;
                if (InstrumentRef.TryGetTarget(out instrument))
                {
                    instrument.GetInstrumentSettings(v);
                }
            }
        }

        /// <summary>
        /// Only this constructor sets Enabled to true; the name-only constructor leaves it at the
        /// model's default.
        /// </summary>
        public RovInstrument()
        {
            _model = new RovInstrumentModel();
            _model.Enabled = true;
        }

        public RovInstrument(string name)
        {
            _model = new RovInstrumentModel();
            _model.m_sName = name;
        }

        public RovInstrument(string name, string type, bool hasPowerChannel, string id, List<InstrumentValueConfig> attributes, string onid = "", string offid = "")
        {
            _model = new RovInstrumentModel(id, type, name, id, attributes, false, hasPowerChannel);
        }

        /// <summary>
        /// The JSON state carries only the name and the enabled flag.
        /// </summary>
        internal JsonRovMissionClasses.JInstrumentState asjson()
        {
            return new JsonRovMissionClasses.JInstrumentState
            {
                name = _model.m_sName,
                enabled = _model.Enabled
            };
        }

        /// <summary>
        /// Virtual so subclasses can create their own type and reuse fill for the shared fields.
        /// </summary>
        public virtual RovInstrument clone()
        {
            var clone = new RovInstrument();
            fill(clone);
            return clone;
        }

        protected void fill(RovInstrument clone)
        {
            clone._model.m_sName = _model.m_sName;
            clone._model.Enabled = _model.Enabled;
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
           
        }

        public string GetName()
        {
            return _model.m_sName;
        }

        public bool GetEnabled()
        {
            return _model.Enabled;
        }

        public void SetEnabled(bool b)
        {
            _model.Enabled = b;
        }
        
        public ESerializable CreateSerializable(string sTypeName, string guid = null)
        {
            return GlobalSingleton.DataModel.CreateSerializable(sTypeName, guid);
        }

        /// <summary>
        /// A missing key returns default(T), e.g. 0 for int or null for string. A present value is
        /// converted with Convert.ChangeType, e.g. "42" with T = int gives 42, and a value that
        /// cannot be converted throws.
        /// </summary>
        public static T GetSettingOrDefault<T>(string settingName) where T : IConvertible
        {
            var setting = ConfigurationManager.AppSettings[settingName];
            if(setting == null)
            {
                return default(T);
            }

            return (T)Convert.ChangeType(setting, typeof(T));
        }

        /// <summary>
        /// Draws the Enabled check box, then one editor for each attribute, chosen by its Type
        /// string. Attributes whose type is not BOOL, INT or DOUBLE get no editor. Each edited
        /// value is written back into attribute.Value as a string.
        /// </summary>
        protected void GetInstrumentSettings(Handler v)
        {
            v.Check2(
                     "Enabled",
                     () => Model.Enabled,
                     n => { Model.Enabled = n; });

            foreach (InstrumentValueConfig attribute in Model.Attributes)
            {
                switch (attribute.Type)
                {
                    case "BOOL":
                        bool b = Convert.ToBoolean(attribute.Value);
                        v.Check2(attribute.DisplayName, ref b, false, true);
                        // Written back in lowercase, so the value is stored as "true" or "false"
                        // rather than "True" or "False".
                        attribute.Value = b.ToString().ToLower();
                        break;

                    case "INT":
                        int value = Convert.ToInt32(attribute.Value);
                        // If Min or Max cannot be parsed, an alert is raised and the bounds are
                        // left at 0, but the editor is still shown.
                        int max = 0, min = 0;
                        try
                        {
                            min = Convert.ToInt32(attribute.Min);
                            max = Convert.ToInt32(attribute.Max);
                        }
                        catch
                        {
                            AlertAbout.Alert(AlertAbout.AlertType.Error, "jk354gdf823rnkjg98s3h4df",
                                "Error parsing min/max values in instrument config file.", DateTime.Now);
                        }

                        // The last argument is the error text. It is null only when HasConditions
                        // holds and the value lies within [min, max]; e.g. value 5 with Min "0"
                        // and Max "10" gives no error, and value 12 gives the range message.
                        v.Int(attribute.DisplayName, ref value, attribute.Unit, 1,
                            attribute.HasConditions && value >= min && value <= max
                                ? (string)null
                                : ("Value needs to between " + attribute.Min + " and " + attribute.Max));
                        attribute.Value = value.ToString();
                        break;

                    case "DOUBLE":
                        // Parsed in the invariant culture, so "2.5" reads as 2.5 under any locale.
                        // Min and Max are parsed here without a try block, so a malformed bound
                        // throws.
                        double doubleValue = Convert.ToDouble(attribute.Value, CultureInfo.InvariantCulture);
                        double minVal = Convert.ToDouble(attribute.Min, CultureInfo.InvariantCulture);
                        double maxVal = Convert.ToDouble(attribute.Max, CultureInfo.InvariantCulture);
                        v.Double(attribute.DisplayName, ref doubleValue, attribute.Unit, 1,
                            attribute.HasConditions && doubleValue >= minVal && doubleValue <= maxVal
                                ? (string)null
                                : ("Value needs to between " + attribute.Min + " and " + attribute.Max));
                        // Stored in the invariant culture, the form the parse above reads back.
                        attribute.Value = doubleValue.ToString(CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        /// <summary>
        /// One method both saves and loads, through getter and setter pairs. The key names must
        /// stay stable for existing files to load. When a key is absent, HasPowerChannel defaults
        /// to true and Enabled to false.
        /// </summary>
        public void Serialize(ESerializer ser)
        {
            ser.SerializeString(() => Model.Type, n => { Model.Type = n; }, "type", "");
            ser.SerializeString(() => Model.Id, n => { Model.Id = n; }, "Id", "");
            ser.SerializeString(() => Model.Name, n => { Model.Name = n; }, "Name", "");
            ser.SerializeString(() => Model.m_sName, n => { Model.m_sName = n; }, "m_sName", "");
            ser.SerializeListPropertiesOnly(() => Model.Attributes, n => { Model.Attributes = n; }, "Attributes");
            ser.SerializeBool(() => Model.HasPowerChannel, n => { Model.HasPowerChannel = n; }, "HasPowerChannel", true);
            ser.SerializeBool(() => Model.Enabled, n => { Model.Enabled = n; }, "Enabled", false);
        }

        /// <summary>
        /// Returns null when the instrument has no power channel; otherwise PowerOn mirrors the
        /// Enabled flag as "true" or "false".
        /// </summary>
        public XElement GetInstrumentPowerChannel()
        {
            if (!_model.HasPowerChannel)
                return null;
            XElement xml = new XElement("Action");
            string powerOn = _model.Enabled ? "true" : "false";
            xml.Add(new XAttribute("type", "PowerChannel"),
                    new XAttribute("name", _model.m_sName.ToString(CultureInfo.InvariantCulture)),
                    new XElement("Id", _model.Id.ToString(CultureInfo.InvariantCulture)),
                    new XElement("PowerOn", powerOn.ToString(CultureInfo.InvariantCulture)));
            return xml;
        }

        /// <summary>
        /// Adds one child element per attribute, named by attribute.Name. A disabled instrument
        /// exports the default values instead of the edited ones: for an attribute named Gain with
        /// Value "5" and DefaultValue "1", an enabled instrument gives &lt;Gain&gt;5&lt;/Gain&gt;
        /// and a disabled one gives &lt;Gain&gt;1&lt;/Gain&gt;.
        /// </summary>
        public XElement GetInstrumentSettings()
        {
            XElement xml = new XElement("Action");
            xml.Add(
                new XAttribute("type", _model.Type),
                new XAttribute("name", _model.m_sName),
                new XElement("Id", _model.Id.ToString(CultureInfo.InvariantCulture)));
            foreach (InstrumentValueConfig attribute in _model.Attributes)
            {
                xml.Add(new XElement(attribute.Name,
                    _model.Enabled
                        ? attribute.Value.ToString(CultureInfo.InvariantCulture)
                        : attribute.DefaultValue.ToString(CultureInfo.InvariantCulture)));
            }

            return xml;
        }

        /// <summary>
        /// Builds a Finished event with an empty name, whose action sets every attribute back to
        /// its default value.
        /// </summary>
        public XElement GetInstrumentFinishedEventSettings()
        {
            XElement xml = new XElement("Event",
                new XAttribute("type", "Finished"),
                new XAttribute("name", ""));
            XElement action = new XElement("Action",
                new XAttribute("type", _model.Type.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("name", _model.m_sName.ToString(CultureInfo.InvariantCulture)),
                new XElement("Id", _model.Id.ToString(CultureInfo.InvariantCulture)));
            foreach (InstrumentValueConfig attribute in _model.Attributes)
            {
                if (attribute.Type == "BOOL")
                {
                    // This lowercases the BOOL default on the model itself, not only in the
                    // output, so the stored DefaultValue changes as a side effect.
                    attribute.DefaultValue = attribute.DefaultValue.ToLower();
                }
                action.Add(new XElement(attribute.Name, attribute.DefaultValue.ToString(CultureInfo.InvariantCulture)));
            }

            xml.Add(action);
            return xml;
        }

        /// <summary>
        /// Builds a Finished event that switches the power channel off; returns null when the
        /// instrument has no power channel.
        /// </summary>
        public XElement GetInstrumentFinishedPowerChannelEvent()
        {
            if (!_model.HasPowerChannel)
            {
                return null;
            }
            XElement xml = new XElement("Event",
                new XAttribute("type", "Finished"),
                new XAttribute("name", _model.m_sName.ToString(CultureInfo.InvariantCulture)));
            XElement action = new XElement("Action",
                new XAttribute("type", "PowerChannel"),
                new XAttribute("name", _model.m_sName.ToString(CultureInfo.InvariantCulture)),
                new XElement("Id", _model.Id.ToString(CultureInfo.InvariantCulture)),
                new XElement("PowerOn", "false"));
            xml.Add(action);
            return xml;
        }

        ///<summary>
        /// Get instrument name if it has a real name or the ID.
        /// </summary>
        /// <returns><see cref="string"/></returns>
        public string GetLabel()
        {
            return !string.IsNullOrEmpty(_model.Name) ? _model.Name : _model.m_sName;
        }

        public string GetOnId()
        {
            // Returns "1" when no attribute is named OnId or when that attribute's Value is null;
            // GetOffId follows the same rule with "0".
            return Model.Attributes.FirstOrDefault(o => o.Name == "OnId")?.Value ?? "1";
        }

        public string GetOffId()
        {
            return Model.Attributes.FirstOrDefault(o => o.Name == "OffId")?.Value ?? "0";
        }
    }
}
