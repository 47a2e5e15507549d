/*
 * Keeps a list of `UserEvent`s plus a cursor. Entries before the cursor are applied, and entries
 * from it on are undone and can be redone. The list box mirrors the list index for index and
 * paints undone entries in a darker color. `AddEvent` runs on the main form through `MF_Invoke`.
 * It drops any redo tail, appends, and caps the list at 500. Undo and Redo move the cursor, call
 * the event's target, then repaint and call `DataModel.OnUpdate`. Both refuse while `CmdManager`
 * has queued jobs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using System.Collections.Concurrent;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel {
	public class HistoryWindow : SelroNor.EDockForm, IHistory {
		public static string s_GetPersistString() { return "HistoryWindow"; }
		protected override string GetPersistString() { return s_GetPersistString(); }

		// historia
		private List<UserEvent> m_vHistory = new List<UserEvent>();
		/// <summary>
		/// Ranges from 0 to `m_vHistory.Count`, and equals the count when nothing is undone.
		/// </summary>
		private int m_nCursor = 0;

		private IContainer components = null;
		private ToolStrip toolStrip1;
		private ToolStripButton toolStripButton1;
		private ToolStripContainer toolStripContainer1;
		private ToolStripButton toolStripButton2;
		private ListBox listBox1;
		private ToolStripButton toolStripButton3;

		public HistoryWindow() {
			InitializeComponent();

			// histories listbox setup
			listBox1.BorderStyle = BorderStyle.None;
			this.Text = "Undo/Redo History";
			MainForm.setDocking(this, DockState.DockRight);
		}

		private void listBox1_DrawItem(object sender, DrawItemEventArgs e) {
			if(e.Index >= 0) {
				object it = listBox1.Items[e.Index];
				Font f = listBox1.Font;
				Color c;
				// Example: with 3 entries and cursor 2, the first two are drawn in `ControlText`
				// and the third in `ControlDarkDark`. Item text comes from the event's `ToString`.
				if(e.Index < m_nCursor) {
					c = SystemColors.ControlText;
				} else {
					c = SystemColors.ControlDarkDark;
				}
				e.Graphics.DrawString(it.ToString(), f, new SolidBrush(c), e.Bounds);
			}
		}

		void undoButton_Click(object sender, EventArgs e) {
			if(GlobalSingleton.CmdManager.queueSize() != 0) {
				EMessageBox.ShowWarning("Undo is now allowed when jobs are running!", "Can't undo now!");
				return;
			}

			// Each `sScopeBeg` is closed by the matching `sScopeEnd` in reverse order around each
			// nested step. The `undo3` label includes the event type.
			int nd = ECrashLog.sScopeBeg("undo1");
			if(m_nCursor > 0) {
				int nd3 = ECrashLog.sScopeBeg("undo2");
				// Pre-decrement: with cursor 3, the event at index 2 is undone and the cursor
				// becomes 2.
				UserEvent ue = m_vHistory[--m_nCursor];
				if(ue != null) {
					var o = listBox1;
					var dm = GlobalSingleton.DataModel;
					int nd4 = ECrashLog.sScopeBeg("undo3" + ue.GetType()?.ToString());
					ue.Undo();
					if(o != null) {
						int nd2 = ECrashLog.sScopeBeg("undo4");
						o.Invalidate();
						if(dm != null) {
							int nd6 = ECrashLog.sScopeBeg("undo5");
							dm.OnUpdate(null, null);
							ECrashLog.sScopeEnd(nd6);
						}
						ECrashLog.sScopeEnd(nd2);
					}
					ECrashLog.sScopeEnd(nd4);
				}
				ECrashLog.sScopeEnd(nd3);
			}
			ECrashLog.sScopeEnd(nd);
		}

		void redoButton_Click(object sender, EventArgs e) {
			if(GlobalSingleton.CmdManager.queueSize() != 0) {
				EMessageBox.ShowWarning("Undo is now allowed when jobs are running!", "Can't undo now!");
				return;
			}

			if(m_nCursor < m_vHistory.Count) {
				// Post-increment: with cursor 2, the event at index 2 is redone and the cursor
				// becomes 3.
				m_vHistory[m_nCursor++].Redo();
				listBox1.Invalidate();
				GlobalSingleton.DataModel.OnUpdate(null, null);
			}
		}

		/// <summary>
		/// A new list is assigned instead of clearing the existing one. This is also the action of
		/// `toolStripButton3`, which is hidden.
		/// </summary>
		public void Reset() {
			m_vHistory = new List<UserEvent>();
			m_nCursor = 0;
			listBox1.Items.Clear();
		}

		public void AddEvent(UserEvent ue, bool bPerformRedoAction) {
			if(ue == null)
				return;

			GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(delegate () {
				// Example: with 5 entries and cursor 3, the 2 undone entries are removed, the list
				// box is trimmed to 3, the new event becomes the 4th entry, and the cursor becomes
				// 4.
				m_vHistory.RemoveRange(m_nCursor, m_vHistory.Count - m_nCursor);
				while(listBox1.Items.Count > m_vHistory.Count) {
					listBox1.Items.RemoveAt(listBox1.Items.Count - 1);
				}
				m_vHistory.Add(ue);
				listBox1.Items.Add(ue);
				// Beyond 500 entries the oldest are removed from both the list and the list box,
				// so their indexes stay aligned.
				while(m_vHistory.Count > 500) {
					m_vHistory.RemoveAt(0);
					listBox1.Items.RemoveAt(0);
				}
				m_nCursor = m_vHistory.Count;
				// When true, the event is applied here after it is recorded.
				if(bPerformRedoAction)
					ue.Redo();
			}));
		}

		private void toolStripButton3_Click(object sender, EventArgs e) {
			Reset();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// `OwnerDrawFixed` routes item painting to `listBox1_DrawItem`, and `SelectionMode.None`
		/// disables selection.
		/// </summary>
		private void InitializeComponent() {
			ComponentResourceManager resources = new ComponentResourceManager(typeof(HistoryWindow));
			this.toolStrip1 = new ToolStrip();
			this.toolStripButton1 = new ToolStripButton();
			this.toolStripButton2 = new ToolStripButton();
			this.toolStripButton3 = new ToolStripButton();
			this.toolStripContainer1 = new ToolStripContainer();
			this.listBox1 = new ListBox();
			this.toolStrip1.SuspendLayout();
			this.toolStripContainer1.BottomToolStripPanel.SuspendLayout();
			this.toolStripContainer1.ContentPanel.SuspendLayout();
			this.toolStripContainer1.SuspendLayout();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Dock = DockStyle.None;
			this.toolStrip1.GripMargin = new Padding(0);
			this.toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
			this.toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolStripButton1,
				this.toolStripButton2,
				this.toolStripButton3});
			this.toolStrip1.Location = new Point(3, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new Size(117, 25);
			this.toolStrip1.TabIndex = 4;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolStripButton1
			// 
			this.toolStripButton1.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton1.Image = ((Image)(resources.GetObject("toolStripButton1.Image")));
			this.toolStripButton1.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripButton1.ImageTransparentColor = Color.Magenta;
			this.toolStripButton1.Name = "toolStripButton1";
			this.toolStripButton1.Padding = new Padding(5, 0, 5, 0);
			this.toolStripButton1.Size = new Size(30, 22);
			this.toolStripButton1.Text = "Undo";
			this.toolStripButton1.Click += new EventHandler(this.undoButton_Click);
			// 
			// toolStripButton2
			// 
			this.toolStripButton2.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton2.Image = ((Image)(resources.GetObject("toolStripButton2.Image")));
			this.toolStripButton2.ImageScaling = ToolStripItemImageScaling.None;
			this.toolStripButton2.ImageTransparentColor = Color.Magenta;
			this.toolStripButton2.Name = "toolStripButton2";
			this.toolStripButton2.Padding = new Padding(5, 0, 5, 0);
			this.toolStripButton2.Size = new Size(30, 22);
			this.toolStripButton2.Text = "Redo";
			this.toolStripButton2.Click += new EventHandler(this.redoButton_Click);
			// 
			// toolStripButton3
			// 
			this.toolStripButton3.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStripButton3.Image = NaviModel.Properties.Resources.status_red;
			this.toolStripButton3.ImageTransparentColor = Color.Magenta;
			this.toolStripButton3.Name = "toolStripButton3";
			this.toolStripButton3.Size = new Size(23, 22);
			this.toolStripButton3.Text = "Clear";
			this.toolStripButton3.Visible = false;
			this.toolStripButton3.Click += new EventHandler(this.toolStripButton3_Click);
			// 
			// toolStripContainer1
			// 
			this.toolStripContainer1.BottomToolStripPanel.Controls.Add(this.toolStrip1);
			this.toolStripContainer1.BottomToolStripPanel.RenderMode = ToolStripRenderMode.System;
			this.toolStripContainer1.ContentPanel.Controls.Add(this.listBox1);
			this.toolStripContainer1.ContentPanel.Size = new Size(356, 402);
			this.toolStripContainer1.Dock = DockStyle.Fill;
			this.toolStripContainer1.LeftToolStripPanelVisible = false;
			this.toolStripContainer1.Location = new Point(0, 0);
			this.toolStripContainer1.Name = "toolStripContainer1";
			this.toolStripContainer1.RightToolStripPanelVisible = false;
			this.toolStripContainer1.Size = new Size(356, 427);
			this.toolStripContainer1.TabIndex = 5;
			this.toolStripContainer1.Text = "toolStripContainer1";
			this.toolStripContainer1.TopToolStripPanelVisible = false;
			// 
			// listBox1
			// 
			this.listBox1.Dock = DockStyle.Fill;
			this.listBox1.DrawMode = DrawMode.OwnerDrawFixed;
			this.listBox1.FormattingEnabled = true;
			this.listBox1.Location = new Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.SelectionMode = SelectionMode.None;
			this.listBox1.Size = new Size(356, 402);
			this.listBox1.TabIndex = 0;
			this.listBox1.DrawItem += new DrawItemEventHandler(this.listBox1_DrawItem);
			// 
			// HistoryWindow
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(356, 427);
			this.Controls.Add(this.toolStripContainer1);
			this.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.MinimumSize = new Size(100, 200);
			this.Name = "HistoryWindow";
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.TabText = "Undo/Redo History";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.toolStripContainer1.BottomToolStripPanel.ResumeLayout(false);
			this.toolStripContainer1.BottomToolStripPanel.PerformLayout();
			this.toolStripContainer1.ContentPanel.ResumeLayout(false);
			this.toolStripContainer1.ResumeLayout(false);
			this.toolStripContainer1.PerformLayout();
			this.ResumeLayout(false);
		}
	}

	/// <summary>
	/// Forwards `Undo` and `Redo` to its target and passes itself, so the target can read subclass
	/// data from the event.
	/// </summary>
	public class UserEvent {
		public Undoable m_target;
		public UserEvent(Undoable u) {
			m_target = u;
		}
		public void Undo() { m_target.Undo(this); }
		public void Redo() { m_target.Redo(this); }
	}

	/// <summary>
	/// A sample `Undoable`. `Undo` and `Redo` ignore any event that is not a `NewValueEvent`.
	/// </summary>
	public class SomeUndoable : Undoable {
		class NewValueEvent : UserEvent {

			public int nNewValue;
			public int nOldValue;

			public NewValueEvent(Undoable u)
				: base(u) {
			}

			public override string ToString() {
				return "New value " + nNewValue.ToString();
			}
		};

		private int m_nValue;

		public void Undo(UserEvent ue) {
			if(ue is NewValueEvent) {
				NewValueEvent nve = (NewValueEvent)ue;
				m_nValue = nve.nOldValue;
			}
		}
		public void Redo(UserEvent ue) {
			if(ue is NewValueEvent) {
				NewValueEvent nve = (NewValueEvent)ue;
				m_nValue = nve.nNewValue;
			}
		}

		/// <summary>
		/// Each event stores the current `m_nValue` as the old value and is added with
		/// `bPerformRedoAction` true, so adding it applies the new value.
		/// </summary>
		public void MakeSomeActions(HistoryWindow hw) {
			NewValueEvent nve = null;
			nve = new NewValueEvent(this);
			nve.nOldValue = m_nValue;
			nve.nNewValue = 10;
			hw.AddEvent(nve, true);
			nve = new NewValueEvent(this);
			nve.nOldValue = m_nValue;
			nve.nNewValue = 20;
			hw.AddEvent(nve, true);
			nve = new NewValueEvent(this);
			nve.nOldValue = m_nValue;
			nve.nNewValue = 30;
			hw.AddEvent(nve, true);
		}
	}
}
