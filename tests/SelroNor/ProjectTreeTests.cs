/*
 * Builds small ESelectable trees under a document and checks adding, removing, selecting and
 * moving nodes, path queries, and status bulbs. Node records what the tree calls on it. Document
 * hands each selection and refresh to every attached view. Each View records what it is told, so
 * the tests can compare the order of calls with the tree's state afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using SelroNor;
using Xunit;

namespace Tests.SelroNorUi
{
    [Collection("WinForms")]
    public class ProjectTreeTests
    {
        /// <summary>A node that records what the tree tells it.</summary>
        private class Node : ESelectable
        {
            /// <summary>
            /// Every callback the tree makes on this node, in order.
            /// </summary>
            public readonly List<string> log = new List<string>();
            public bool removable = true;

            public Node(string name) : base(name) { }

            public override void OnAdded() => log.Add("added");
            public override void OnRemoved(RemoveEvents mode) => log.Add("removed " + mode);
            public override void OnChildRemoved(ESelectable sel) => log.Add("child removed " + sel.GetLabel());
            /// <summary>
            /// A parent with removable set to false refuses to let any child be removed.
            /// </summary>
            public override bool CanRemoveChild(ESelectable sel) => removable;
        }

        private class Folder : Node
        {
            public Folder(string name) : base(name) { }
        }

        /// <summary>The document at the root, as the data model is: it passes selections and refreshes to its views.</summary>
        private class Document : Node, IDocument
        {
            /// <summary>
            /// Filled through Attach; the views get attached when they are constructed, since no
            /// test calls Attach itself.
            /// </summary>
            public readonly List<EDockForm> views = new List<EDockForm>();

            public Document() : base("Repository") { }

            /// <summary>
            /// Selections and refreshes that reach the document go out to the views with the
            /// document as sender.
            /// </summary>
            public override void Select(ESelectable selectable) => OnSelect(this, selectable);
            public override void Refresh(ESelectable selectable) => OnRefresh(this, selectable);
            public void Attach(IView view) { views.Add((EDockForm)view); view.SetDocument(this); }
            /// <summary>
            /// Passes the sender on to every view, which lets the view that started a selection
            /// skip it, as the first test shows.
            /// </summary>
            public void OnSelect(object sender, ESelectable selectable) { foreach (var v in views) v.OnSelect(sender, selectable); }
            public void OnRefresh(object sender, ESelectable selectable) { foreach (var v in views) v.OnRefresh(sender, selectable); }
            public void OnUpdate(object sender, object param) { foreach (var v in views) v.OnUpdate(sender, param); }
        }

        private class View : EDockForm
        {
            public readonly List<string> seen = new List<string>();

            public View(IDocument doc) : base(doc, "view") { }

            public override void OnSelect(ESelectable selectedObject) => seen.Add("select " + selectedObject.GetLabel());
            public override void OnRefresh(ESelectable selectedObject) => seen.Add("refresh " + selectedObject.GetLabel());
        }

        [Fact]
        public void NodesJoinAndLeaveTheTreeAndViewsHearOfIt()
        {
            var doc = new Document();
            var view = new View(doc);
            var other = new View(doc);
            var survey = new Folder("Survey");
            var line = new Node("Line 1");
            doc.AddChild(survey);
            survey.AddChild(line);
            Assert.Same(survey, line.m_Parent);
            Assert.Equal(new[] { "added" }, line.log);
            // Each AddChild refreshes the parent, so the two adds give the Repository refresh and
            // then the Survey refresh.
            Assert.Equal(new[] { "refresh Repository", "refresh Survey" }, view.seen);

            // A selection made in one view reaches the others through the document, not itself.
            view.seen.Clear();
            other.seen.Clear();
            doc.OnSelect(view, line);
            Assert.Empty(view.seen);
            Assert.Equal(new[] { "select Line 1" }, other.seen);
            // A selection made on a node rises to the document, which is the sender here, so the
            // first view hears of it too.
            line.Select(line);
            Assert.Equal(new[] { "select Line 1" }, view.seen);

            // Delete unlinks the node, tells it the mode RemovedByUser, and then tells the former
            // parent which child went.
            line.OnDelete(null, EventArgs.Empty);
            Assert.Null(line.m_Parent);
            Assert.Empty(survey.m_Children);
            Assert.Equal(new[] { "added", "removed RemovedByUser" }, line.log);
            Assert.Equal("child removed Line 1", survey.log.Last());
        }

        [Fact]
        public void ARefusedRemovalKeepsTheNode()
        {
            var doc = new Document();
            var survey = new Folder("Survey") { removable = false };
            var line = new Node("Line 1");
            doc.AddChild(survey);
            survey.AddChild(line);
            // CanRemove is false because the parent refuses, so the delete below changes nothing.
            Assert.False(line.CanRemove());
            line.OnDelete(null, EventArgs.Empty);
            Assert.Same(survey, line.m_Parent);
            Assert.Equal(new[] { "added" }, line.log);
        }

        [Fact]
        public void TreeQueriesWalkDepthFirstAndUpwards()
        {
            var doc = new Document();
            var events = new Folder("Events");
            var group = new Folder("Pipe");
            var a = new Node("Anode");
            var b = new Node("Field joint");
            doc.AddChild(events);
            events.AddChild(group);
            group.AddChild(a);
            events.AddChild(b);
            var c = new Node("Kink");
            // Kink goes in ahead of Anode, which gives Pipe the children Kink then Anode.
            group.InsertChildBefore(a, c);

            // The walk is depth-first, each parent before its children, and leaves out the
            // document: Pipe's children come before Events' second child.
            Assert.Equal(new[] { "Events", "Pipe", "Kink", "Anode", "Field joint" }, doc.getSelectables<Node>().Select(n => n.GetLabel()));
            Assert.Same(group, a.getParent<Folder>());
            Assert.True(a.HasAncestor(doc));
            Assert.False(b.HasAncestor(group));
            // With null, the path runs up to the root without naming it, and ends with a slash.
            Assert.Equal("Events/Pipe/Anode/", a.GetTreePath(null));
            // The path stops below the Document ancestor, and the Substring strips the leading
            // "Events/".
            Assert.Equal("Pipe/Anode", a.GetTreePath_withoutbuggyendingslash(typeof(Document)).Substring("Events/".Length));
            // Stopping at the nearest Folder leaves only the node's own name.
            Assert.Equal("Anode", a.GetTreePath_withoutbuggyendingslash(typeof(Folder)));

            Node prev, next;
            ESelectable.getPrevNextSiblings(a, out prev, out next);
            Assert.Same(c, prev);
            // Anode is now last among Pipe's children, so it has no next sibling.
            Assert.Null(next);

            a.OnMoveUp(null, EventArgs.Empty);
            Assert.Equal(new[] { "Anode", "Kink" }, group.m_Children.Cast<ESelectable>().Select(n => n.GetLabel()));
            // A second move up, made while the node is already first, leaves it at index 0.
            a.OnMoveUp(null, EventArgs.Empty);
            Assert.Same(a, group.m_Children[0]);
        }

        [Fact]
        public void StatusBulbsTakeTheColourOfTheirKind()
        {
            var tni = new TreeNodeInfo();
            tni.status_bulps.Add(StatusBulbs.Type.GreenOk, "No edits");
            tni.status_bulps.Add(StatusBulbs.Type.RedBness, "Writeback needed");
            // Passing false picks the second text, and the bulb gets the grey asserted below.
            tni.status_bulps.Add(false, "Receiving data", "No data incoming");
            tni.status_bulps.Add(new ColorWidget(System.Drawing.Color.Teal));
            var b = tni.status_bulps.status_bulps;
            Assert.Equal(4, tni.status_bulps.Count);
            // Each kind maps to a fixed colour, which these assertions pin exactly; a ColorWidget
            // keeps its own colour.
            Assert.Equal(System.Drawing.Color.FromArgb(7, 108, 7), b[0].GetColor());
            Assert.Equal(System.Drawing.Color.FromArgb(149, 20, 20), b[1].GetColor());
            Assert.Equal("No data incoming", b[2].text);
            Assert.Equal(System.Drawing.Color.FromArgb(64, 64, 64), b[2].GetColor());
            Assert.Equal(System.Drawing.Color.Teal, b[3].GetColor());
        }
    }
}
