/*
 * Covers the special row kinds of dynamicGridContent, VesselSetup, and its echo sounder
 * uncertainty equations. The row kinds are a two-ended range, a text-plus-button row, an object
 * list, a placeholder shown until the value is edited, and a row that opens a form. Each row is a
 * dynamicEntry that can also be used directly as a PropertyDescriptor, and onChanged fires once
 * per accepted edit. VesselSetup is checked for cloning, equality, and equality that ignores one
 * sensor/parameter pair.
 */
using System;
using System.ComponentModel;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class GridRowsAndSetupTests
    {
        private class Palette
        {
            public double palette_from = -10;
            /// <summary>
            /// The far end is a float while the near end is a double, so the range row has to write
            /// each member as its own type.
            /// </summary>
            public float palette_to = 5;
        }

        private class PickRow : TextButtonEntry
        {
            public string picked = "<NONE>";

            public PickRow() : base("Boundary", "The boundary") { }

            /// <summary>
            /// The row raises onChanged itself, so the grid finds out about a change made by a
            /// click.
            /// </summary>
            public override void onClick() { picked = "Area 1"; onChanged?.Invoke(); }

            public override string getDisplayValue() => picked;

            /// <summary>
            /// Only an empty string resets to "&lt;NONE&gt;". Any other text leaves the picked
            /// value as it was.
            /// </summary>
            public override void setValue(string s) { if (s == "") picked = "<NONE>"; }
        }

        [Fact]
        public void RangeRowEditsBothEndsAndRefusesOtherText()
        {
            var p = new Palette();
            var dgc = new dynamicGridContent();
            dgc.addCategory("Color");
            // The object is passed explicitly instead of through currentClientObject, so both ends
            // bind to fields of p.
            dynamicEntry e = dgc.addRange("Range", "palette_from", "palette_to", "m", 1, null, "", p);
            int changes = 0;
            e.onChanged += () => changes++;

            // The range is written as "from; to", so -10 and 5 are shown as "-10; 5".
            Assert.Equal("-10; 5", e.GetValue(dgc));
            e.SetValue(dgc, "-2.5; 7");
            Assert.Equal(-2.5, p.palette_from);
            Assert.Equal(7f, p.palette_to);
            Assert.Equal(1, changes);
            // "3" has no second value, so it is refused with ArgumentException and neither end
            // changes.
            Assert.Throws<ArgumentException>(() => e.SetValue(dgc, "3"));
            Assert.Equal(-2.5, p.palette_from);
        }

        [Fact]
        public void TextButtonRowShowsItsTextAndJoinsTheCategory()
        {
            var dgc = new dynamicGridContent();
            dgc.addCategory("Limits");
            var row = new PickRow();
            // The row takes the category that was current when it was added, here "Limits".
            dgc.add(row);

            PropertyDescriptor d = dgc.GetProperties()[0];
            Assert.Equal("Limits", d.Category);
            Assert.Equal("<NONE>", d.GetValue(dgc));
            row.onClick();
            Assert.Equal("Area 1", d.GetValue(dgc));
            d.SetValue(dgc, "");
            Assert.Equal("<NONE>", d.GetValue(dgc));
        }

        private class Layout
        {
            public string n;
            /// <summary>
            /// The list row shows and matches objects by this text.
            /// </summary>
            public override string ToString() => n;
        }

        private class Dashboard
        {
            public static readonly Layout[] layouts = { new Layout { n = "Squares" }, new Layout { n = "List" } };
            public Layout layout = layouts[0];
        }

        [Fact]
        public void ObjectListRowHoldsTheObjectChosen()
        {
            var d = new Dashboard();
            var dgc = new dynamicGridContent { currentClientObject = d };
            // The list holds objects rather than strings. The converter maps the text "List" to
            // the matching instance, and the field receives that same instance.
            dynamicEntry e = dgc.addList("Strategy", "layout", Dashboard.layouts, "");

            Assert.Equal("Squares", e.Converter.ConvertTo(e.GetValue(dgc), typeof(string)));
            e.SetValue(dgc, e.Converter.ConvertFrom("List"));
            Assert.Same(Dashboard.layouts[1], d.layout);
            // No object's text is "Grid", so the conversion throws.
            Assert.Throws<ArgumentException>(() => e.Converter.ConvertFrom("Grid"));
        }

        [Fact]
        public void SetupClonesAreValuesAndCompareExceptOneValue()
        {
            var a = new VesselSetup();
            a.setValue(VesselSetup.Sensor.MB0, VesselSetup.Parameter.Rotation_X, 0.5);
            // The clone compares equal, yet changing it later leaves the original untouched.
            VesselSetup b = a.Clone();
            Assert.Equal(a, b);

            b.setValue(VesselSetup.Sensor.MB0, VesselSetup.Parameter.TimeLag, 12);
            Assert.Equal(0, a.getValue(VesselSetup.Sensor.MB0, VesselSetup.Parameter.TimeLag));
            Assert.NotEqual(a, b);
            // EqualExcept ignores only the given sensor/parameter pair. MB0/TimeLag is the single
            // difference, so it returns true; MB1/TimeLag isn't that difference, so it returns
            // false.
            Assert.True(b.EqualExcept(a, VesselSetup.Sensor.MB0, VesselSetup.Parameter.TimeLag));
            Assert.False(b.EqualExcept(a, VesselSetup.Sensor.MB1, VesselSetup.Parameter.TimeLag));
        }

        [Fact]
        public void EchoSounderEquationsReadTheConstantSlots()
        {
            var calc = new VesselSetup.EchoSounderUncertaintyCalc
            {
                m_sBeamRangeUncertaintyEq = "r * 0.002 + 0.05",
                m_sPhaseBeamAngleUncertaintyEq = "0.1",
                m_sAmplitudeBeamAngleUncertaintyEq = "t * 2",
            };
            // The asserts show slot 17 feeding r and slot 19 feeding t. For example, 100 × 0.002 +
            // 0.05 = 0.25, and 0.3 × 2 = 0.6.
            calc.m_Constants[17] = 100;
            calc.m_Constants[19] = 0.3;

            Assert.Equal(0.25, calc.getSounderRangeUncertainty(), 9);
            // The test expects an argument of 1 to use the phase equation and any other value, 2
            // or -1, to use the amplitude equation.
            Assert.Equal(0.1, calc.getSounderAngleUncertainty(1), 9);
            Assert.Equal(0.6, calc.getSounderAngleUncertainty(2), 9);
            Assert.Equal(0.6, calc.getSounderAngleUncertainty(-1), 9);
            calc.m_sBeamRangeUncertaintyEq = "";
            // An empty equation gives 0 instead of failing.
            Assert.Equal(0, calc.getSounderRangeUncertainty());
        }

        private class Cloud
        {
            public double PointSize = 2;
            public double Range = 5;
        }

        [Fact]
        public void OverwrittenRowShowsTheGivenValueUntilEditedAndTheGridHearsOfEdits()
        {
            var c = new Cloud();
            var dgc = new dynamicGridContent { currentClientObject = c };
            dgc.addDouble("Range", "Range", "m", 1, "");
            // DoOverwrite makes the row show "<DIFFERS>" instead of the field. After the first
            // edit, the row shows the real value.
            dynamicEntry size = dgc.addDouble("Point Size", "PointSize", "px", 1, "").DoOverwrite("<DIFFERS>");
            int heard = -1;
            // The handler receives the index of the edited row, which is 1 here because Point Size
            // was added second.
            dgc.onPropertyChanged += (ref int index, dynamicEntry e) => heard = index;

            Assert.Equal("<DIFFERS>", dgc[1].GetValue(dgc));
            dgc[1].SetValue(dgc, 3.0);
            Assert.Equal(3.0, c.PointSize);
            Assert.Equal(3.0, size.GetValue(dgc));
            Assert.Equal(1, heard);
            // DoOverwrite returned the same entry and added no row, so the grid still has 2 rows.
            Assert.Equal(2, dgc.Count);
        }

        private class Picker : FormContainer
        {
            public string chosen = "None", pending;
            public System.Windows.Forms.DialogResult answer;

            /// <summary>
            /// The dialog is faked: it only stages a choice and returns the preset answer.
            /// OKClicked then decides whether that choice is kept.
            /// </summary>
            public override System.Windows.Forms.DialogResult ShowDialog() { pending = "Gyro: Heading"; return answer; }

            /// <summary>
            /// The choice is copied only here, so a Cancel answer leaves the previous value.
            /// </summary>
            public override void OKClicked() => chosen = pending;

            public override string ToString() => chosen;
        }

        [Fact]
        public void FormRowTakesTheChoiceOnlyOnOk()
        {
            var p = new Picker { answer = System.Windows.Forms.DialogResult.Cancel };
            var dgc = new dynamicGridContent();
            dynamicEntry e = dgc.addForm("Position data", p, "");
            int changes = 0;
            e.onChanged += () => changes++;
            // The form row opens the FormContainer through the UITypeEditor it supplies. The
            // editor is called without a context or service provider.
            var editor = (System.Drawing.Design.UITypeEditor)e.GetEditor(typeof(System.Drawing.Design.UITypeEditor));

            // With a Cancel answer, the value stays "None" and onChanged doesn't fire.
            editor.EditValue(null, null, e.GetValue(dgc));
            Assert.Equal("None", e.GetValue(dgc));
            p.answer = System.Windows.Forms.DialogResult.OK;
            // With an OK answer, EditValue returns the new choice and onChanged fires exactly
            // once.
            Assert.Equal("Gyro: Heading", editor.EditValue(null, null, e.GetValue(dgc)));
            Assert.Equal(1, changes);
        }
    }
}
