/*
 * Provides a test object that carries one property of each kind: state, enum, numeric, string,
 * bool, button and text command. It also defines the property classes themselves. Each someprop
 * subclass registers itself in a ProjectPropertyIndex, adds a row to a dynamic grid, and writes a
 * line to the info window; the host forwards all of these calls to its props list. The host's
 * enabled and valid flags are copied onto every property on each timer tick, so toggling them in
 * the grid reaches every property on the next tick.
 */
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.InfoWindow;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace NaviModel.TouchTest {


    class NMTouchHost : ENMSelectable, IProjectPropertyOwner{

        /// <summary>
        /// Filled once in the constructor and never replaced. Every interface method iterates over
        /// it.
        /// </summary>
        List<someprop> props;

        /// <summary>
        /// Bound by name in GetDynamicGrid, so renaming these two fields breaks the "Enabled" and
        /// "Valid" grid rows.
        /// </summary>
        public bool enabled = true;
        public bool valid = true;

        public NMTouchHost() {
            props = getProps();
        }

        /// <summary>
        /// Builds a fresh set of properties for each host, so two hosts never share property
        /// objects or values. Ids "1" to "7" must stay unique because getProperty matches on them.
        /// </summary>
        static List<someprop> getProps() {
            List<someprop> res = new List<someprop>();
            var state = new someState("state", "Touch test", "1");
            var en = new someEnum("enum", "Touch test", "2", new string[] { "A", "B", "C" }, 0);
            var nm = new someNumeric("numeric", "Touch test", "3", 1, "", 1, 8);
            var str = new someString("string", "Touch test", "4", "Area 1");
            var b = new someBool("bool", "Touch test","5");
            var but = new someButton("button", "Touch test", "6");
            var textCommand = new someTextCommand("textcommand", "Touch test", "7");

            res.Add(state);
            res.Add(en);
            res.Add(nm);
            res.Add(str);
            res.Add(b);
            res.Add(but);
            res.Add(textCommand);
            return res;
        }


        public static void s_onTouchTest() {
            new NMTouchHost().addToProject();
        }

        public void getProjectProperties(ProjectPropertyIndex v) {
            foreach (var p in props) {
                p.addPropertyIndex(this, v);
            }
        }

        public IProjectProperty getProperty(string id) {
            foreach (var p in props) {
                if (p.id == id) return p;
            }
            return null;
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            base.GetDynamicGrid(dgc);
            // Puts the host's own flags under "Common" and the property rows under "Properties",
            // after the base rows.
            dgc.addCategory("Common");
            dgc.addBool("Enabled", "enabled", "");
            dgc.addBool("Valid", "valid", "");
            dgc.addCategory("Properties");
            foreach (var p in props) {
                p.GetDynamicGrid(dgc);
            }
        }

        public override void getInfo(InfoWindowItems iw) {
            base.getInfo(iw);
            foreach (var p in props) {
                p.getInfo(iw);
            }
        }

        public override bool OnTimer(int ticks) {
            // Pushes the host flags onto every property on each tick, overwriting any value a
            // property had. isValid and isEnabled then report the host's setting.
            foreach (var p in props) {
                p.enabled = enabled;
                p.valid = valid;
            }
            return false;
        }


    }

    /// <summary>
    /// Common base for the property kinds. It stores the display name, category and id, and answers
    /// isValid and isEnabled from two public flags that start true.
    /// </summary>
    abstract class someprop : IProjectProperty {
        public string name;
        public string cat;
        public string id;
        public bool valid = true;
        public bool enabled = true;
        public someprop(string name, string cat, string id) {
            this.name = name;
            this.cat = cat;
            this.id = id;
        }
        /// <summary>
        /// Each subclass calls the index method that matches its own kind, passing the owner
        /// together with the stored name, category and id.
        /// </summary>
        public abstract void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v);

        public bool isValid() {
            return valid;
        }

        public bool isEnabled() {
            return enabled;
        }

        public abstract void GetDynamicGrid(dynamicGridContent dgc);
        public abstract void getInfo(InfoWindowItems iw);
    }

    class someString : someprop, IProjectString {
        string s;
        public someString(string name, string cat, string id, string s) : base(name, cat, id) {
            this.s = s;
        }
        
        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addString(owner, name, cat, id);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            // The grid edits the field named "s" by its string name, so that name must match the
            // field.
            dgc.addString(name, this, "s", "");
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addString(name, s);
        }

        public string getValue() {
            return s;
        }

        public void setValue(string d) {
            s = d;
        }


    }
    /// <summary>
    /// Numeric property whose value is always kept inside [min, max] by the val setter.
    /// </summary>
    class someNumeric : someprop, IProjectNumeric {
        public someNumeric(string name, string cat, string id, double val, string unit, 
            double min, double max) : base(name, cat, id) {
            // min and max are assigned before val because the val setter clamps against them. Set
            // earlier, it would clamp against 0 and 0.
            this.min = min;
            this.max = max;
            this.val = val;
            this.unit = unit;
        }

        double _val;
        /// <summary>
        /// limit clamps the value into [min, max]. For LF Gain, 100 becomes 80 and -20 becomes -9.
        /// </summary>
        public double val { get => _val; set => _val = value.limit(min, max); }

        public double min { get; }
        public double max { get; }
        public string unit { get; }

        public double getValue() {
            return val;
        }

        public string getUnit() {
            return unit;
        }

        public void setValue(double d) {
            val = d.limit(min, max);
        }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addNumeric(owner, name, cat, id);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            // The grid edits the property by the name "val", so changes made in the grid pass
            // through the clamping setter.
            dgc.addDouble(name, this, "val", unit);
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addDouble(name, val, 1, unit);
        }

        public double getMin() {
            return min;
        }

        public double getMax() {
            return max;
        }
    }

    /// <summary>
    /// Bool property with no icon. The grid edits the public field val directly.
    /// </summary>
    class someBool : someprop, IProjectBool {
        public bool val;
        
        public someBool(string name, string cat, string id) : base(name, cat, id) { }

        public Bitmap Icon() {
            return null;
        }

        public bool isChecked() {
            return val;
        }

        /// <summary>
        /// Flips the stored value. Calling it twice restores the original.
        /// </summary>
        public void toggle() {
            val = !val;
        }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addBool(owner, name, cat, id);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            dgc.addBool(name, this, "val");
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addBool(name, val);
        }
    }
    /// <summary>
    /// Enum property that stores the chosen position as an index into a private copy of the
    /// choices.
    /// </summary>
    class someEnum : someprop, IProjectEnum {
        List<string> choices;

        int current;

        /// <summary>
        /// The setter finds the text with IndexOf, which gives -1 when the text is not among the
        /// choices. The getter reads choices at the stored index.
        /// </summary>
        public string currentString { get => choices[current]; set => current = choices.IndexOf(value); }

        public someEnum(string name, string cat, string id, string[] choices, int current) : base(name, cat, id) {
            this.current = current;
            // Copies the array into a list, so later changes to the caller's array do not affect
            // the choices.
            this.choices = new List<string>(choices);
        }

        public List<string> getChoices() {
            return choices;
        }

        public int getSelectedItem() {
            return current;
        }

        public void setSelectedItem(int index) {
            // Stores the index as given. currentString and getInfo then read choices at that
            // position.
            current = index;
        }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addEnum(owner, name, cat, id);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            // The grid shows a drop-down of choices bound by name to currentString, so a selection
            // is stored back as an index.
            dgc.addList(name, this, "currentString", choices);
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addString(name, currentString);
        }
    }

    /// <summary>
    /// Button property. Executing it shows a message box titled "Click" with the button's name.
    /// </summary>
    class someButton : someprop, IProjectButton {
        public someButton(string name, string cat, string id) : base(name, cat, id) { }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addButton(owner, name, cat, id);
        }

        public void execute() {
            EMessageBox.Show(name, "Click");
        }

        /// <summary>
        /// Adds nothing to the grid, so buttons are reachable only through the property index.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addString(name, "-");
        }

        public Bitmap Icon() {
            return null;
        }
    }

    class someTextCommand : someprop, IProjectTextCommand {
        public someTextCommand(string name, string cat, string id) : base(name, cat, id) { }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addTextCommand(owner, name, cat, id);
        }

        /// <summary>
        /// Shows the entered text in a message box titled "TextCommand".
        /// </summary>
        public void execute(string s) {
            EMessageBox.Show(s, "TextCommand");
        }

        /// <summary>
        /// Adds nothing to the grid. Text commands are reached only through the property index.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc) {
            
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addString(name, "-");
        }

        public Bitmap Icon() {
            return null;
        }
    }



    /// <summary>
    /// State property that holds one text. The part before the first '{' is the value, and the rest
    /// is the attributes.
    /// </summary>
    class someState : someprop, IProjectState {

        string state;

        public someState(string name, string cat, string id) : base(name, cat, id) {
            state = "value of state";
        }

        /// <summary>
        /// For "12.3{color}" this returns "12.3", and getAttributes returns "{color}" including the
        /// brace. Without a brace, the whole text is returned here and getAttributes returns "".
        /// </summary>
        public string getValue() {
            var p = state.IndexOf('{');
            if (p >= 0) {
                return state.Substring(0, p);
            }
            return state;
        }

        public override void addPropertyIndex(ENMSelectable owner, ProjectPropertyIndex v) {
            v.addState(owner, name, cat, id);
        }

        public override void GetDynamicGrid(dynamicGridContent dgc) {
            // The grid edits the raw field "state" by name, attribute part included.
            dgc.addString(name, this, "state");
        }

        public override void getInfo(InfoWindowItems iw) {
            iw.addString(name, getValue());
        }

        public string getAttributes() {
            var p = state.IndexOf('{');
            if (p >= 0) {
                return state.Substring(p);
            }
            return "";
        }

        public string getType() {
            return "string";
        }
    }
}
