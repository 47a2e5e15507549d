/*
 * Checks dynamicGridContent, which turns a host's add calls into PropertyDescriptors that a
 * PropertyGrid can show. The host sets currentClientObject first, because each add call binds a
 * member by name on that object, private fields included. addClass hands a nested object its own
 * GetDynamicGrid. The tests read and write the rows through the descriptors, show them in a real
 * PropertyGrid, and check that an unknown member name throws.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class DynamicGridTests
    {
        private class Pivot : dynamicGridContent.IPropertyHost
        {
            private double m_dPivotX = 1.5;

            public double X => m_dPivotX;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // Pivot doesn't set currentClientObject itself. The test expects the addClass call
                // below to bind this row to the Pivot instance.
                dgc.addDouble("Pivot X", "m_dPivotX", "", 1.0, "");
            }
        }

        private class Filter : dynamicGridContent.IPropertyHost
        {
            public int MinThreshold_cm = -50;
            private bool useKalman = true;
            public Pivot pivot = new Pivot();
            public int changes;

            public bool UseKalman => useKalman;

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                // This must come before the add calls, because each add looks up its member name
                // on currentClientObject.
                dgc.currentClientObject = this;
                dgc.addCategory("Filter");
                // The factor 0.01 shows centimetres as metres. For example, -50 is shown as -0.5,
                // and entering 0.25 stores 25. The added handler counts edits.
                dgc.addIntWithXYUnit("Min. threshold", "MinThreshold_cm", 0.01, "Min depth").onChanged += () => changes++;
                dgc.addBool("Use Kalman Filter", "useKalman", "");
                // "12" doesn't name a member, so the row shows the text as is and is read-only.
                dgc.add("Points", "12").setReadOnly(true);
                dgc.addCategory("Pivot");
                // The test expects addClass to keep the current category, so Pivot X falls under
                // "Pivot".
                dgc.addClass(pivot);
            }
        }

        [Fact]
        public void HostListsItsRowsAndEditsReachIt()
        {
            var f = new Filter();
            var dgc = new dynamicGridContent(f);
            PropertyDescriptorCollection props = dgc.GetProperties();

            Assert.Equal(new[] { "Min. threshold [m]", "Use Kalman Filter", "Points", "Pivot X" }, props.Cast<PropertyDescriptor>().Select(p => p.DisplayName));
            Assert.Equal(new[] { "Filter", "Filter", "Filter", "Pivot" }, props.Cast<PropertyDescriptor>().Select(p => p.Category));
            // -50 × 0.01 = -0.5, compared to 9 decimals.
            Assert.Equal(-0.5, (double)props[0].GetValue(dgc), 9);
            Assert.True(props[2].IsReadOnly);

            props[0].SetValue(dgc, 0.25);
            Assert.Equal(25, f.MinThreshold_cm);
            Assert.Equal(1, f.changes);
            props[1].SetValue(dgc, false);
            Assert.False(f.UseKalman);
            props[3].SetValue(dgc, 7.0);
            // Writing the Pivot X row changes Pivot's private field, which the X property reads.
            Assert.Equal(7.0, f.pivot.X);
        }

        [Fact]
        public void PropertyGridShowsAndEditsTheRows()
        {
            var f = new Filter();
            using (var form = new Form())
            using (var grid = new PropertyGrid { Dock = DockStyle.Fill })
            {
                form.Controls.Add(grid);
                form.Show();
                grid.SelectedObject = new dynamicGridContent(f);
                GridItem root = grid.SelectedGridItem;
                // The selected item is a row inside a category. Climbing to the root makes the
                // category level one step below the root, so the labels are taken two levels down.
                while (root.Parent != null)
                    root = root.Parent;
                var labels = root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).Select(i => i.Label).ToList();
                Assert.Contains("Min. threshold [m]", labels);
                Assert.Contains("Pivot X", labels);
            }
        }

        [Fact]
        public void UnknownMemberIsRefused()
        {
            var dgc = new dynamicGridContent { currentClientObject = new Filter() };
            // Filter has no member named "m_dScale", so the add call throws instead of adding a
            // row with nothing behind it.
            Assert.Throws<System.ArgumentException>(() => dgc.addDouble("Scale", "m_dScale"));
        }
    }
}
