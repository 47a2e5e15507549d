using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelroNor
{
    /// <summary>
    /// The controls of a remote application (an instrument server) shown as a form: the remote
    /// describes its properties (add... calls, grouped in categories), reports their values
    /// (setReceivedValue), and every change the user makes is sent back to it as (id, text). A value
    /// sent shows as pending until the remote reports a value again; after timeout_sec without a
    /// report the last reported value shows again.
    /// </summary>
    public class Dialog : AutoForm.Host
    {
        private readonly Action<string, string> send;
        private readonly Func<bool> isConnected;

        public string name;
        public double timeout_sec = 5;
        public List<RemoteProperty> properties = new List<RemoteProperty>();
        private string category = "";

        /// <summary>send(id, value) delivers a change to the remote; isConnected tells whether it can.</summary>
        public Dialog(Action<string, string> send, Func<bool> isConnected, string name)
        {
            this.send = send;
            this.isConnected = isConnected;
            this.name = name;
        }

        /// <summary>Starts a category; the properties added next belong to it.</summary>
        public void addCategory(string id, string name)
        {
            category = id;
            Add(new RemoteCategory(), id, name, null);
        }

        public void addInt(string id, string name, string value, string min, string max, string unit) => Add(new RemoteNumeric(true, min, max, unit), id, name, value);

        public void addDouble(string id, string name, string value, string min, string max, string unit) => Add(new RemoteNumeric(false, min, max, unit), id, name, value);

        /// <summary>A choice; choices are separated by ','; the value is the index of the one chosen.</summary>
        public void addEnum(string id, string name, string value, string choices) => Add(new RemoteEnum(choices.Split(',')), id, name, value);

        /// <summary>A switch; its value is "1" or "0".</summary>
        public void addBool(string id, string name, string value) => Add(new RemoteBool(), id, name, value);

        public void addButton(string id, string name) => Add(new RemoteButton(), id, name, null);

        public void addString(string id, string name, string value) => Add(new RemoteString(), id, name, value);

        /// <summary>A command line the user types and sends.</summary>
        public void addTextCommand(string id, string name) => Add(new RemoteTextCommand(), id, name, null);

        /// <summary>A state the remote reports, shown read-only; type names its kind.</summary>
        public void addState(string id, string name, string value, string type) => Add(new RemoteState { type = type }, id, name, value);

        private void Add(RemoteProperty p, string id, string name, string value)
        {
            p.dialog = this;
            p.id = id;
            p.cat = category;
            p.name = name;
            p.received = value;
            p.connected = isConnected?.Invoke() ?? false; // null: the owner sets each property's connection itself
            properties.Add(p);
        }

        /// <summary>The property with that id (the first one), or null.</summary>
        public RemoteProperty getProperty(string id) => properties.FirstOrDefault(p => p.id == id);

        /// <summary>Follows the connection and drops sent values the remote has not answered within timeout_sec.</summary>
        public void onTimer()
        {
            bool? c = isConnected?.Invoke();
            DateTime now = DateTime.UtcNow;
            foreach (RemoteProperty p in properties)
            {
                p.connected = c ?? p.connected;
                if (p.pending != null && (now - p.sentAt).TotalSeconds > timeout_sec)
                    p.pending = null;
            }
        }

        /// <summary>One row per property, a section per category; rows of a disconnected remote are disabled.</summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            foreach (RemoteProperty p in properties)
                if (p.visible)
                    p.Expose(v);
        }

        /// <summary>A property of the remote: its id, category, name and the value last reported or sent.</summary>
        public class RemoteProperty
        {
            internal Dialog dialog;
            public string id;
            public string cat;
            internal string name;
            internal string received;
            internal string pending;
            internal DateTime sentAt;
            public bool connected;
            public bool enabled = true;
            public bool visible = true;

            public string getName() => name;

            /// <summary>The value as the remote knows it (or as last sent, while unanswered).</summary>
            public string getValueToSend() => pending ?? received ?? "";

            public virtual string getValueForUI() => getValueToSend();

            /// <summary>
            /// A value reported by the remote. It replaces a value sent and not yet answered only
            /// when force is set; success false means the remote refused the last change.
            /// </summary>
            public void setReceivedValue(string val, bool enabled = true, bool visible = true, bool success = true, bool force = false)
            {
                if (pending == null || force || !success)
                {
                    received = val;
                    pending = null;
                }
                this.enabled = enabled;
                this.visible = visible;
            }

            public void setConnected(bool value)
            {
                connected = value;
            }

            public void setConnectedAndEnabled(bool value)
            {
                connected = value;
                enabled = value;
            }

            /// <summary>Sends a new value to the remote; it shows as pending until answered.</summary>
            protected void Send(string value)
            {
                if (!connected || !enabled)
                    return;
                pending = value;
                sentAt = DateTime.UtcNow;
                dialog.send(id, value);
            }

            internal virtual void Expose(AutoControl.Handler v)
            {
                v.Label(name, getValueForUI());
            }
        }

        public class RemoteCategory : RemoteProperty
        {
            internal override void Expose(AutoControl.Handler v) => v.Section(name);
        }

        public class RemoteBool : RemoteProperty
        {
            public bool val => getValue();

            public bool getValue() => getValueToSend() == "1";

            public void toggle() => Send(getValue() ? "0" : "1");

            public override string getValueForUI() => getValue() ? "On" : "Off";

            internal override void Expose(AutoControl.Handler v)
            {
                bool b = getValue();
                v.Check(name, ref b, false, connected && enabled);
                if (b != getValue())
                    toggle();
            }
        }

        public class RemoteButton : RemoteProperty
        {
            public void execute() => Send("1");

            /// <summary>Setting it sends a press, as execute does.</summary>
            public bool dirty
            {
                get => false;
                set
                {
                    if (value)
                        execute();
                }
            }

            internal override void Expose(AutoControl.Handler v) => v.Button(name, execute, false, connected && enabled);
        }

        public class RemoteTextCommand : RemoteProperty
        {
            private string text = "";

            public void execute(string s) => Send(s);

            internal override void Expose(AutoControl.Handler v)
            {
                v.String(name, ref text);
                v.Button("Send " + name, () => execute(text), false, connected && enabled);
            }
        }

        public class RemoteString : RemoteProperty
        {
            public void setValue(string val) => Send(val);

            internal override void Expose(AutoControl.Handler v)
            {
                string s = getValueForUI();
                v.String(name, ref s, null, connected && enabled);
                if (s != getValueForUI())
                    setValue(s);
            }
        }

        public class RemoteState : RemoteProperty
        {
            public string type;

            public string getAttributes() => type;
        }

        /// <summary>A number within min..max (either may be empty), whole or not, in unit.</summary>
        public class RemoteNumeric : RemoteProperty
        {
            public readonly bool whole;
            public readonly double min = double.NegativeInfinity, max = double.PositiveInfinity;
            public readonly string unit;

            internal RemoteNumeric(bool whole, string min, string max, string unit)
            {
                this.whole = whole;
                this.unit = unit ?? "";
                double d;
                if (double.TryParse(min, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    this.min = d;
                if (double.TryParse(max, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                    this.max = d;
            }

            public double getValue()
            {
                double d;
                return double.TryParse(getValueToSend(), NumberStyles.Float, CultureInfo.InvariantCulture, out d) ? d : 0;
            }

            /// <summary>Sends d (rounded for a whole number); a value outside min..max is not sent.</summary>
            public void setValue(double d)
            {
                if (d < min || d > max)
                    return;
                Send(whole ? Math.Round(d).ToString(CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
            }

            internal override void Expose(AutoControl.Handler v)
            {
                double d = getValue();
                v.Double(name, ref d, unit, 1, null, connected && enabled);
                if (d != getValue())
                    setValue(d);
            }
        }

        /// <summary>A choice among named options; the value is the option's index.</summary>
        public class RemoteEnum : RemoteProperty
        {
            private readonly List<string> choices;

            internal RemoteEnum(IEnumerable<string> choices) { this.choices = choices.ToList(); }

            public List<string> GetChoices() => choices;

            public int getSelectedIndex()
            {
                int i;
                return int.TryParse(getValueToSend(), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : -1;
            }

            public void setSelectedIndex(int index)
            {
                if (index >= 0 && index < choices.Count)
                    Send(index.ToString(CultureInfo.InvariantCulture));
            }

            public override string getValueForUI()
            {
                int i = getSelectedIndex();
                return i >= 0 && i < choices.Count ? choices[i] : getValueToSend();
            }

            internal override void Expose(AutoControl.Handler v)
            {
                int i = getSelectedIndex();
                v.Combo(name, ref i, choices, false, null, connected && enabled);
                if (i != getSelectedIndex())
                    setSelectedIndex(i);
            }
        }
    }
}
