/*
 * Builds demo windows that exercise the AutoForm and AutoControl widgets. Each host class
 * describes its controls in ExposeGui by calling an AutoControl.Handler, binding most controls by
 * ref to its own fields. The static s_on… entry points create hosts, wrap them in AutoForm windows
 * over GlobalSingleton.MF, and often lay them out with showFormSideBySide. Some demos hand one
 * host instance to two windows, so both windows edit the same fields. The static fields of
 * Settings are read by Advanced, ButtonsClick and SomeFloatingAutoForm each time their ExposeGui
 * runs, so one window steers the others.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
internal class AutoFormTests
{
    public static void s_onTestAutoFormHide()
    {
        //show two autoforms, one with one object and one of one controller. The controller determines who is shown in the object.
        HideController hc = new HideController();
        // The object keeps this controller instance and reads its flags on every ExposeGui pass,
        // so both windows below must wrap these same two instances for the link to hold.
        HideObject ho = new HideObject(hc);


        Form a = new AutoForm(hc, "Control");
        Form b = new AutoForm(ho, "Object");

        showFormSideBySide(a, b);
    }

    /// <summary>
    /// Four public flags, each bound by ref to a checkbox here and read directly by HideObject when
    /// it builds its rows.
    /// </summary>
    class HideController : AutoForm.Host
    {
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Check("Show double A", ref showa);
            v.Check("Show double B", ref showb);
            v.Check("Show double C", ref showc);
            v.Check("Show string", ref showstring);
        }

        public bool showa = true;
        public bool showb = true;
        public bool showc = true;
        public bool showstring = true;
    }

    class HideObject : AutoForm.Host
    {
        HideController cc;
        double a = 1;
        double b = 2;
        double c = 3;
        string s = "123";
        public HideObject(HideController cc)
        {
            this.cc = cc;
        }
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Section("AA");
            // The last argument is the matching controller flag, read at build time; this is how
            // the controller decides which rows the object shows.
            v.Double("Double A", ref a, "uu", 1.0, null, true, 2, cc.showa);
            v.Double("Double B", ref b, "uu", 1.0, null, true, 2, cc.showb);
            v.Section("BB");
            v.Double("Double C", ref c, "uu", 1.0, null, true, 2, cc.showc);
            v.String("String", ref s, null, true, null, cc.showstring);
        }
    }

    /// <summary>
    /// formA and formB wrap the same host, so an edit in one changes the fields the other shows;
    /// formC reads the same fields through getInfo.
    /// </summary>
    public static void s_onTestAutoForm()
    {
        SomeAutoHost someAutoHost = new SomeAutoHost();
        Form formA = new AutoForm(someAutoHost,"Settings");
        Form formB = new AutoForm(someAutoHost, "Settings (copy)");
        Form formC = new InfoWindow(someAutoHost);

        showFormSideBySide(formA, formB, formC);

    }

    /// <summary>
    /// Serves three roles: editable rows through ExposeGui, read-only rows through getInfo for
    /// InfoWindow, and named entries through GetLabel and GetDynamicGrid. check1..check3, c2 and c3
    /// appear only in getInfo, while c1 is also editable in the form.
    /// </summary>
    class SomeAutoHost : AutoForm.Host, InfoWindow.Host, dynamicGridContent.IPropertyHost
    {
        private bool mycheck = true;
        private double mydouble = 1.12;
        private int myint = 6;
        private string mystring = "Some string";
        private int myradio = 1;
        private int mycombo = 2;
        private double myslider = 5;
        private Color mycheckcolorcolor = Color.Red;
        private bool mycheckcolorbool = true;
        private bool check1 = true;
        private bool check2 = true;
        private bool check3 = true;
        private Color c1 = Color.Red;
        private Color c2 = Color.Green;
        private Color c3 = Color.Blue;

        private bool tab = true;
        private string kk = "Halvor";

        public void ExposeGui(AutoControl.Handler v)
        {
            v.Section("Basics");
            v.Label("Label");
            v.Check("Check [g]",ref mycheck);
            // The error argument is computed from the current value on each pass: "ERROR" when
            // mydouble is exactly 0, otherwise null.
            v.DoubleWithXYUnit("Double",ref mydouble, 1, mydouble == 0 ? "ERROR" : null);
            v.Int("Int", ref myint, "k", 1);
            v.String("String",ref mystring);
            v.Color("Some Color", ref c1);

            v.Check("Settings enabled", ref tab, true);
            // tabIn gets the checkbox value from the row above, and tabOut closes the block, so
            // the pair encloses only the Halvor row.
            v.tabIn(tab);
            v.String("Halvor", ref kk);
            v.tabOut();

            string[] choices = new string[] { "0 Red", "1 Little[g]", "2 Fox" };
            v.Radio("Radio",ref myradio,new List<string>(choices));
            v.Combo("Combo", ref mycombo, new List<string>(new string[] { "AA", "BB", "CC", "DD" }),true);
            // Checked during the build, so the label is present only when the combo index is 0 at
            // the moment ExposeGui runs.
            if(mycombo == 0)
            {
                v.Label("Combo is 0");
            }
            v.Slider("Slider", ref myslider,0,20);
            // onClick receives the button index (0 for "Skin", 1 for "Nothing"); the index is not
            // used there.
            v.Buttons("Buttons",new string[] {"Skin","Nothing" }, onClick);
            v.CheckColor("CheckColor [g]", ref mycheckcolorbool, ref mycheckcolorcolor);
            v.Section("Advanced");
            v.Label("'Radio' points to an integer");
            // Binds the same myradio field as the Radio row, so picking radio option 2 makes this
            // row read 2, and typing 0 here selects the first option.
            v.Int("Value of Radio",ref myradio, "", 1);
        }

        public void onClick(int idx)
        {
            // The returned value is discarded with the discard pattern.
            _ = Alvetro.Common.Utils.Temp.get("TestAutoForm");
        }

        public void getInfo(InfoWindow.InfoWindowItems q)
        {
            // Passes the current field values by value, so the info window sees them as of this
            // call; checks and colors 1 to 3 are added in pairs under the same label.
            q.addBool("Check",mycheck);
            q.addInt("Int",myint, 1, "", 4);
            q.addDouble("Double", mydouble, 1, "", 6);
            q.addDouble("slider", myslider, 1, "", 2);
            q.addInt("Radio",myradio, 1, "", 0);
            q.addBool("1",check1);
            q.addColor("1",c1);
            q.addBool("2", check2);
            q.addColor("2", c2);
            q.addBool("3", check3);
            q.addColor("3", c3);
        }

        public string GetLabel()
        {
            return "Test";
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The first two string arguments repeat the field names mydouble and mycheck, so
            // renaming those fields leaves these strings unchanged.
            dgc.addDoubleWithXYUnit("mydouble", "mydouble", description: "dette er description for mydouble");
            dgc.addBool("mycheck", "mycheck", description: "dette er description for mydouble");
        }
    }

    

    public static void s_onTestSimpleGridControl()
    {

        // Eleven toggle entries, all starting false; only their name and value are used below.
        List<toggleButton> tt = new List<toggleButton>()
        {
            new toggleButton(){name = "1111", value = false},
            new toggleButton(){name = "22222", value = false},
            new toggleButton(){name = "33333", value = false},
            new toggleButton(){name = "4444", value = false},
            new toggleButton(){name = "5", value = false},
            new toggleButton(){name = "50", value = false},
            new toggleButton(){name = "500", value = false},
            new toggleButton(){name = "5000", value = false},
            new toggleButton(){name = "6", value = false},
            new toggleButton(){name = "60", value = false},
            new toggleButton(){name = "600", value = false },
        };
        // names and values are parallel lists built in the same order, so values[i] belongs to
        // names[i] for all 11 entries.
        List<string> names = tt.Select(o => o.name).ToList();
        List<bool> values = tt.Select(o => o.value).ToList();

        SimpleGridControl c = new SimpleGridControl() { names = names, values = values };

        // Both windows wrap the same SimpleGridControl, so they share its names and values lists.
        AutoForm f = new AutoForm(c, "Control1");
        f.Show(GlobalSingleton.MF, true, null);

        f = new AutoForm(c, "Control2");
        f.Show(GlobalSingleton.MF, true, null);
    }

    public class SimpleGridControl : AutoForm.Host
    {
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Label("Show me as a label");
            // values is passed by ref, so the handler may assign a new list to the field; names is
            // passed as is.
            v.MultiSelectRowQ("H11", names, ref values);
            v.RadioEnum("Radio", ref cc, false);
        }

        public List<string> names = new List<string>();
        public List<bool> values = new List<bool>();

        enum choices { choice1, choice2, choice3 }
        /// <summary>
        /// Bound by ref to RadioEnum, starting at choice1.
        /// </summary>
        choices cc = choices.choice1;
    }

    class toggleButton
    {
        public string name;
        public bool value;
    }

    static void showFormSideBySide(params Form[] forms)
    {
        //Show all in global's mainform centers, but in same positions as target's argument.
        //(so we can rearrange them. just remember the user still needs to close all of them)
        foreach(var f in forms)
        {
            // An AutoForm is shown through its own Show overload, chosen at compile time because
            // f2 has the AutoForm type; any other Form uses Form.Show with the main form as owner.
            var f2 = f as AutoForm;

            if (f2 == null) f.Show(GlobalSingleton.MF);
            else f2.Show(GlobalSingleton.MF);
        }

        var tb = GlobalSingleton.MF.Bounds;
        // The main form's screen bounds become the area to split among the forms.
        var x = new ERectangle(tb.Left, tb.Top, tb.Width, tb.Height);
        // Passes one width per form, in the same order as forms, plus 20; parts[i] is then used as
        // the slot for forms[i].
        var parts = x.SplitHorizontal(forms.Select(k => (double)k.Width).ToArray(), 20);
        for(int i=0;i<forms.Length;i++)
        {
            var ff = forms[i];
            var p = parts[i];
            // The slot is taken to the form's height, and its top-left corner, truncated to int,
            // becomes the form's location.
            var pi = p.inflateToHeight_(ff.Height);
            ff.Location = new Point((int)pi.Left, (int)pi.Top);
        }
    }
    
    /// <summary>
    /// Shows rows with extra buttons, labels and toggles attached. The label callbacks (tt, qq, ee)
    /// and button setup callbacks (kk, SetupButton) fill a settings object, and most of them read
    /// Settings, so enabled and error come from that window.
    /// </summary>
    class Advanced : AutoForm.Host
    {
        bool locked;
        double d = 123;
        string s = "Jeps";
        public void ExposeGui(AutoControl.Handler v)
        {
            var onChange = v.action;

            // Each button call returns the row, so the calls chain; kk is passed as the setup
            // callback and sets each button's enabled state from Settings.enabled.
            v.JekRow("Some button").button("123", onClick, kk).button("3456", onClick, kk);
            v.JekRow("Some button 2").button("123", onClick, kk, -1).button("3456", onClick, kk, -1);
            v.Button("Button", () => { onClick(); }, false, Settings.enabled);
            v.Buttons("Buttons", new string[]{ "Some","Buttons"}, onClick, new bool[] { Settings.enabled, Settings.enabled }, Settings.enabled);
            v.Label("Label");

            // att is handed the row of this Double and appends a label, two buttons, a toggle and
            // a lock button to it.
            v.Double("Heading", ref d, "deg", 1, null, Settings.enabled, -1, att, true);
            v.String("jek 1", ref s, Settings.error, Settings.enabled)
                .button("A",onClick,null, 3, Settings.enabled)
                .button("B", onClick, null, 3, Settings.enabled)
                .label(tt, 3);

            v.String("jek 2", ref s, Settings.error, Settings.enabled)
                .button("C", onClick, null, 3, Settings.enabled)
                .label(tt, 3)
                .button("D  ", onClick, null, 3, Settings.enabled)
                ;

            v.String("jek 3", ref s, Settings.error, Settings.enabled)
                .label(tt,3)
                .button("E", onClick, null, 3, Settings.enabled)
                .button("F  ", onClick, null, 3, Settings.enabled)
                ;

            v.LabelHeader("Header");
            var sf = Workspace.Functions.getFunctions();

            foreach(var fname in new string[] { "toggle3DButton", "toggle2DButton", "OnNorthUp" })
            {
                // Names are looked up in lower case in the collection returned by getFunctions.
                var f = sf[fname.ToLower()];
                // f is declared inside the loop, so each lambda captures its own function and each
                // button runs the function it was built for.
                v.Button(f.Text, () => { f.Functionality(null); }, false, Settings.enabled, f.IconName);
            }

            v.JekRow("Label")
                .label(ee);
        }

        void ee(AutoControl.LabelSettings ls, int i)
        {
            ls.text = "Alarm";
            ls.status = AutoControl.LabelSettings.eStatus.warning;
        }

        void tt(AutoControl.LabelSettings s,int i)
        {
            s.text = "6";
            s.alignx = 1;
        }

        void att(AutoControl.Row r)
        {
            r.label(qq,5);
            r.button(" - ", onClick, null,0,Settings.enabled);
            r.button(" + ", onClick, null, 0, Settings.enabled);
            // Binds locked by ref, the same field SetupButton reads to choose the lock image.
            r.toggle(ref locked,Settings.enabled);
            r.button(" L ", OnClick, SetupButton,10);
        }

        void qq(AutoControl.LabelSettings s,int i)
        {
            s.alignx = 1;
            s.text = "341";
            // Status is Good when Settings.error is null or empty; any other text gives warning.
            s.status = string.IsNullOrEmpty(Settings.error) ? AutoControl.LabelSettings.eStatus.Good : AutoControl.LabelSettings.eStatus.warning;
        }

        void SetupButton(string text, AutoControl.ButtonSettings s)
        {
            s.enabled = Settings.enabled;
            // The image follows the toggle bound to locked, and the text is blanked so only the
            // image labels the button.
            s.image = locked ? "Lock_on" : "Lock_off";
            s.text = string.Empty;
        }

        void OnClick(string obj)
        {
            EMessageBox.Show(obj);
        }

        void kk(string s,AutoControl.ButtonSettings bs) { bs.enabled = Settings.enabled; }
    }

    /// <summary>
    /// Its fields are static, so every Settings instance and every other host reading them shares
    /// one set of values.
    /// </summary>
    class Settings : AutoForm.Host
    {
        public static bool enabled = true;
        public static string error = string.Empty;
        public static bool logarithmic = false;

        public void ExposeGui(AutoControl.Handler v)
        {
            var onChange = v.action;
            var onAccept = v.action;

            v.Check("Enabled", ref enabled);
            v.String("Error", ref error);
            v.Check("Logaritmic", ref logarithmic);

            v.Button("Rebuild",onRebuild);
        }

        void onRebuild()
        {
            // Increments the rev counter on the shared default skin; no other state changes here.
            AutoControl.defaultSkin.rev++;
        }
    }

    /// <summary>
    /// Three overloads; a method group like onClick resolves by the expected delegate, so Buttons
    /// (index), Button (no argument) and the row buttons (string) each get a different one.
    /// </summary>
    public static void onClick(int i)
    {
        EMessageBox.Show("Clicked " + i, "Click");
    }

    public static void onClick()
    {
        EMessageBox.Show("Clicked");
    }

    public static void onClick(string s)
    {
        EMessageBox.Show(s);
    }


    /// <summary>
    /// Compares the older row layouts with the newer aligned rows, all driven by Settings.
    /// </summary>
    class SomeFloatingAutoForm : AutoForm.Host
    {
        double a = 1;
        double dslider = 3;
        float fslider = 4;
        int islider = 5;
        string somestring = "somestring";
        bool somecheck = true;
        int combo_index = 0;
        someenum _someenum = someenum.aa;
        public void ExposeGui(AutoControl.Handler v)
        {
            var onChange = v.action;
            var onAccept = v.action;

            // Copies Settings once per pass, so every row in this pass, and the lambdas below, see
            // the same values.
            bool localenabled = Settings.enabled;
            string localerror = Settings.error;
            bool locallogarithmic = Settings.logarithmic;

            v.Section("Old layout");
            v.DoubleButton("Double button", ref a, "k", 1, "Action", onClick, localerror, localenabled);
            v.StringButton("StringButton", ref this.somestring, new string[] { "..." }, onClick, localenabled);
            v.StringButton("StringButton 2", ref this.somestring, new string[] { "<", ">" }, onClick, localenabled);
            v.StringButtonsReadOnly("StringButtonReadOnly", new string[] { "..." }, () => { return this.somestring; }, onClick, null, null, () => { return localerror; }, localenabled);

            v.Section("New alignment");
            v.Check("Check", ref somecheck, false, localenabled);
            v.Double("Double", ref a, "px", 1, localerror, localenabled);
            v.Slider("Slider (double)", ref this.dslider, 0, 100, locallogarithmic, localenabled);
            v.Slider("Slider (float)", ref this.fslider, 0, 100, locallogarithmic, localenabled);
            v.Slider("Slider (int)", ref this.islider, 0, 10, locallogarithmic, localenabled);
            v.String("String", ref somestring, localerror, localenabled);
            // Radio and Combo both bind combo_index, so picking "HSV" in one sets index 1 in the
            // other.
            v.Radio("Radio", ref combo_index, new List<string>() { "RBG", "HSV", "USV" }, false, localenabled);
            v.Combo("Combo", ref combo_index, new List<string>() { "RBG", "HSV", "USV" }, false, localerror, localenabled);
            v.Combo<someenum>("Combo Enum", ref _someenum, false, false, localerror, localenabled);
            v.Buttons("Buttons", new string[] { "Recent test" }, new Action<int>((int i) => { this.onRecentTest(); }), new bool[] { localenabled }, true);
        }

        void onRecentTest()
        {
            // Every call in the loop uses this same identifier.
            var recentId = "caption 5481";

            //loop so we can click recent test again
            while (AutoForm.getFromUser<RecentTest>(recentId) != null)
            {
                //does nothing
            }
        }

        enum someenum { aa, bb, cc}
        class RecentTest : AutoForm.Host
        {
            bool enabled = true;
            string error = string.Empty;
            string s = "defaultstring";
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Section("Setup");
                v.Check("Enabled", ref enabled);
                v.String("Error", ref error);

                v.Section("String");
                v.String("new string", ref s, error, enabled, isok);
            }

            /// <summary>
            /// Validator for the row above: null when the text is null or empty, and "error" for
            /// any other text, so "abc" gives "error".
            /// </summary>
            string isok(string arg)
            {
                if (string.IsNullOrEmpty(arg)) return null;
                return "error";
            }
        }
    }

    /// <summary>
    /// Five roll buttons; the middle caption shows the current rollTarget, so it reads the new
    /// value on the next pass after a click.
    /// </summary>
    class ButtonsClick : AutoForm.Host
    {
        int rollTarget = 0;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Label("AA","ROLL");
            v.Label("BB","0",3);
            v.Buttons("|1", new string[] { "<< ", "<  ", rollTarget.ToString()+"  ", ">  ", ">> " }, onClickR, null, Settings.enabled);
        }

        void onClickR(int i)
        {
            onClickq(i, ref rollTarget);
        }

        /// <summary>
        /// Each index runs its own branch, and an index outside 0 to 4 leaves target unchanged.
        /// Buttons 0 and 4 always move at least one step, then stop on the next multiple of 5: from
        /// 7, index 0 gives 6, then 5; from 5 it goes to 0; from 7, index 4 gives 10.
        /// </summary>
        void onClickq(int i, ref int target)
        {
            if (i == 0)
            {
                do
                {
                    target--;
                } while (target % 5 != 0);
            }
            if (i == 1)
            {
                target--;
            }
            if (i == 2)
            {
                double d = target;
                // target changes only when GetUserValue returns true; the entry is kept as a
                // double and then rounded.
                if (EUtil.GetUserValue("Roll", "Roll", ref d, "deg"))
                {
                    // Math.Round uses banker's rounding by default, so 2.5 gives 2 and 3.5 gives
                    // 4.
                    target = (int)Math.Round(d);
                }
            }
            if (i == 3)
            {
                target++;
            }
            if (i == 4)
            {
                do
                {
                    target++;
                } while (target % 5 != 0);
            }
        }
    }

    class SliderTest : AutoForm.Host
    {
        int a;
        double k_cm = 100;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Double("Raw value (cm)", ref k_cm, "cm", 1);
            // This slider and the Double row above both bind k_cm, with a range of 0 to 1000.
            v.SliderWithXYUnit("With XY unit", ref k_cm, 0, 1000, 0.01);
            v.Slider("Slider", ref a, 0, 10);
        }
    }

    class UnitsTest : AutoForm.Host
    {
        double k_m = 100;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.DoubleWithXYUnit("Some length", ref k_m);
        }
    }

    class ButtonTest : AutoForm.Host
    {
        bool show;

        public void ExposeGui(AutoControl.Handler v)
        {
            // onClick flips show, so the label is present after an odd number of clicks, once the
            // form is built again.
            v.Button("Click me", onClick, true);
            if (show) v.Label("This is a label");
        }

        void onClick()
        {
            show = !show;
        }
    }

    class SectionsTest : AutoForm.Host
    {
        /// <summary>
        /// Every Int row binds the same field a; "int 23" is added only while on is true.
        /// </summary>
        bool on = true;
        int a = 1;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Section("1");
            v.Int("int 11",ref a);
            v.Int("int 12",ref a);
            v.Int("int 13", ref a);
            v.Section("2");
            v.Int("int 21",ref a);
            v.Int("int 22",ref a);
            v.Check("Show", ref on, true);
            if(on)
                v.Int("int 23",ref a);

            v.Section("3");
            v.Int("int 31",ref a);
            v.Int("int 32", ref a);
            v.Int("int 33", ref a);
        }
    }

    class CustomTest : AutoForm.Host
    {
        double a = 10;
        double b = 11;
        string s = "1234";
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Double("A", ref a, "", 1);
            v.String("String",ref s);
            v.Separator("frt");
            // paint receives the graphics and an ERectangle and outlines it in red, truncating the
            // coordinates to int.
            v.CustomDraw("VV", 200, paint);
            v.Separator("frt2");
            v.Double("B", ref b, "", 1);
        }

        void paint(System.Drawing.Graphics graphics, ERectangle rectangle)
        {
            graphics.DrawRectangle(Pens.Red, (int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Width, (int)rectangle.Height);
        }
    }
    
    class ScrollTest : AutoForm.Host
    {
        double a = 10;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.CustomDraw("A", 200, paint);
            v.Separator("B");
            v.Double("C", ref a, "", 1);
            v.Separator("D");
            v.CustomDraw("E", 200, paint);
        }

        void paint(System.Drawing.Graphics graphics, ERectangle rectangle)
        {
            graphics.DrawRectangle(Pens.Red, (int)rectangle.Left, (int)rectangle.Top, (int)rectangle.Width, (int)rectangle.Height);
        }
    }

    class ComboTest : AutoForm.Host
    {
        int index = 1;
        int num = 7;
        public void ExposeGui(AutoControl.Handler v)
        {
            v.Int("Choices", ref num);

            // The Radio and both Combos share index, so a choice in one is seen by the others.
            v.Radio("Radio", ref index, getStrings());

            // defaultStyle is static and set just before each Combo is built; after a pass it is
            // left at STANDARD for any combo built later.
            AutoControlCombo.defaultStyle = (int)AutoControlCombo.defaultStyles.DROPDOWN;
            v.Combo("Dropdown", ref index, getStrings());

            AutoControlCombo.defaultStyle = (int)AutoControlCombo.defaultStyles.STANDARD;
            v.Combo("Standard", ref index, getStrings());
        }

        /// <summary>
        /// Builds the labels "1" to num: with num = 7 the list is "1".."7", and with num of 0 or
        /// less it is empty.
        /// </summary>
        List<string> getStrings()
        {
            var a = new List<string>();
            for (int i = 0; i < num; i++)
            {
                a.Add((i + 1).ToString());
            }

            return a;
        }
    }

    class ACTest : AutoForm.Host
    {
        class FilesTest : AutoForm.Host
        {
            List<string> files = new List<string>();
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Files("Files", files, ".xyz");
            }

            public static void execute()
            {
                // Returns when getFromUser gives null; otherwise each entry in files is shown, one
                // per line, under a heading.
                var ff = AutoForm.getFromUser<FilesTest>("Files test");
                if (ff == null) return;

                var res = new StringBuilder();
                res.AppendLine("Selected files:");
                foreach (var i in ff.files)
                {
                    res.AppendLine(i);
                }

                EMessageBox.Show(res.ToString(), "Files test result");
            }
        }

        class RowNameTest : AutoForm.Host
        {
            int cnt = 0;
            public void ExposeGui(AutoControl.Handler v)
            {
                // The part before '|' changes with cnt on each pass while the part after it stays
                // "id"; the two rows below share the name "Samename" and differ only after '|'.
                v.JekRow(cnt.ToString() + "|id").label("Name changes", -1);
                v.JekRow("Samename|K1").label("id=K1", -1);
                v.JekRow("Samename|K2").label("id=K2", -1);
                // Incremented after the rows are built, so the first pass shows "0", the next "1",
                // and so on.
                cnt++;
            }
        }

        class SomeRecent : AutoForm.Host
        {
            double d1 = 1;
            double d2 = 2;
            double d3 = 3;
            double d4 = 4;

            string s1 = "s1";
            string s2 = "s2";
            string s3 = "s3";
            string s4 = "s4";
            public void ExposeGui(AutoControl.Handler v)
            {
                v.Label("Double");
                v.Double("d1", ref d1);
                // One row holding three Double fields, each bound by ref to its own field.
                v.KRow("DOUBLEROW")
                    .Double(ref d2)
                    .Double(ref d3)
                    .Double(ref d4);

                v.Label("String");
                v.String("s1", ref s1);
                v.KRow("STRINGROW")
                    .text(ref s2)
                    .text(ref s3)
                    .text(ref s4);
            }
        }

        /// <summary>
        /// Buttons that open each smaller test, either through getFromUser with a caption or
        /// through show&lt;T&gt;, which uses the class name as title.
        /// </summary>
        public void ExposeGui(AutoControl.Handler v)
        {
            var onChange = v.action;

            v.Button("Files", FilesTest.execute);
            v.Button("ButtonTest", () => { AutoForm.getFromUser<ButtonTest>("ButtonTest"); });
            v.Button("ButtonsClick", () => { AutoForm.getFromUser<ButtonsClick>("ButtonsClick"); });
            v.Button("SectionsTest", () => { AutoForm.getFromUser<SectionsTest>("SectionsTest"); });
            v.Button("SliderTest", () => { show<SliderTest>(); });
            v.Button("UnitsTest", () => { show<UnitsTest>(); });
            v.Button("Advanced", () => { AutoForm.getFromUser<Advanced>("Advanced"); });
            v.Button("Recent test", () => { AutoForm.getFromUser<SomeRecent>("Reset and Recent"); });
            v.Button("Separator", () => { show<SeparatorTest>(); });
            v.Button("ComboTest", () => { AutoForm.getFromUser<ComboTest>("ComboTest"); });
            v.Button("CustomTest", () => { AutoForm.getFromUser<CustomTest>("CustomTest"); });
            v.Button("ScrollTest", () => { AutoForm.getFromUser<ScrollTest>("ScrollTest"); });
            v.Button("Row name test", () => { AutoForm.getFromUser<RowNameTest>("Row name test"); });
        }
    }

    class SeparatorTest : AutoForm.Host
    {
        double a = 1;
        public void ExposeGui(AutoControl.Handler v)
        {

            // Fifteen Double rows all bound to a, with a separator before every row but the first,
            // so 14 separators.
            for (int i = 0; i < 15; i++)
            {
                if (i > 0) v.Separator(i.ToString());
                v.Double("some thing " + i.ToString(), ref a);
            }
        }
    }

    static void show<T>() where T : AutoForm.Host
    {
        // Needs a public parameterless constructor at runtime, which the nested test classes have
        // by default; otherwise MissingMethodException is thrown.
        T obj = Activator.CreateInstance<T>();
        AutoForm f = new AutoForm(obj, obj.GetType().Name);
        f.Show(GlobalSingleton.MF);
    }

    public static void s_onAutoControlTest()
    {
        AutoForm af = new AutoForm(new ACTest(), "AutoControlTest");
        af.Show(GlobalSingleton.MF, false, null);
        return;
    }

    public static void s_onAcSkin()
    {
        SomeFloatingAutoForm someForm = new SomeFloatingAutoForm();
        // formA edits the shared default skin itself and is drawn with a separate skin, so its own
        // look does not depend on what it edits.
        Form formA = new AutoForm(AutoControl.defaultSkin, "Default skin (for dialogs)", skin: new AutoControl.ACSkin("SkinningSkin"));
        Form formB = new AutoForm(new Settings(), "Settings");
        // formC and formD share one host, and formB edits the Settings statics that this host and
        // Advanced read when they build.
        Form formC = new AutoForm(someForm, "Some form 5932");
        Form formD = new AutoForm(someForm, "Some copy");
        Form formE = new AutoForm(new Advanced(), "Advanced");

        showFormSideBySide(formA, formB, formC, formD, formE);
    }
}
}
