/*
 * Round-trips an options tree through the serializer and then shows it in the options dialog.
 * Config is the root and acts as the factory that rebuilds pages by type name during Load. Logging
 * is the one page: it serializes a flag and exposes it to a property grid. After loading, the
 * dialog's tree must list the page, selecting it makes the page current, and its grid shows the
 * flag's label.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using SelroNor.OptionsDialog;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class OptionsDialogTests
    {
        private class Logging : EOptionsItem
        {
            public bool logToFile = true;

            public Logging() { EModel.Name = "Logging"; }

            public override string GetTypeName() => "Logging";

            /// <summary>
            /// The same ref call writes the field when saving and fills it when loading, with true
            /// as the default.
            /// </summary>
            public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
            {
                ser.SerializeBool(ref logToFile, "logToFile", true);
            }

            public override void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addBool("Log to file", "logToFile", "");
            }
        }

        private class Config : EOptions
        {
            public Config() : base("Configuration") { }

            /// <summary>
            /// Any other type name gets null, so Logging is the only page kind this tree can
            /// rebuild.
            /// </summary>
            public override Alvetro.Common.ESerializer.ESerializable CreateSerializable(string sTypeName, string guid) =>
                sTypeName == "Logging" ? new Logging() : null;
        }

        [Fact]
        public void TreeSavesAndLoadsItsPagesAndTheDialogShowsThem()
        {
            var doc = new Config();
            // The flag is set against its default of true, so the load below proves it was really
            // read back.
            doc.AddChild(new Logging { logToFile = false });
            var ms = new MemoryStream();
            Assert.True(new Alvetro.Common.ESerializer.ESerializer(ms).Save(doc, "Configuration"));

            var loaded = new Config();
            // The loaded object serves both as the target and as the factory passed to Load.
            Assert.True(new Alvetro.Common.ESerializer.ESerializer(new MemoryStream(ms.ToArray())).Load(loaded, "Configuration", loaded));
            Logging page = loaded.m_Children.OfType<Logging>().Single();
            Assert.False(page.logToFile);

            using (var dlg = new EOptionsDialog(loaded))
            {
                // The dialog is shown first so that its tree exists before it is queried.
                dlg.Show();
                var tree = dlg.Controls.OfType<TreeView>().Single();
                // Pages hang under a root node, so the first page is the first child of node 0.
                Assert.Equal("Logging", tree.Nodes[0].Nodes[0].Text);
                tree.SelectedNode = tree.Nodes[0].Nodes[0];
                Assert.Same(page, dlg.Current);
                // The page's own control holds the property grid, whose selected object is the
                // grid content built by GetDynamicGrid.
                var grid = ((EOptionsDynPropGridControl)page.GetControl()).grid;
                Assert.Equal("Log to file", ((dynamicGridContent)grid.SelectedObject).GetProperties()[0].DisplayName);
            }
        }
    }
}
