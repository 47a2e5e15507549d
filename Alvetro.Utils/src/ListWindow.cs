/*
 * Dialog that lets the user view and edit a list of text entries supplied by a ListsItems model.
 * Each entry is split on the model's tokens into the cells of one ListView row, under headers that
 * the model provides. Add New and double-click ask for a line of text, check it with ParseEntry,
 * and insert or rewrite a row; Delete removes the selected rows. Only the OK button writes the
 * rows back through SetElements, with cells joined by the first token.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Alvetro.Utils
{
	public class ListWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Model behind the window. An entry is one string whose columns are separated by any
		/// character in m_SplitToken.
		/// </summary>
		public abstract class ListsItems 
		{
			/// <summary>
			/// Splitting accepts any of these characters, but rebuilding entries on OK joins cells
			/// with the first one only.
			/// </summary>
			public char[] m_SplitToken = { '¤' };
			public abstract void GetHeaders(ref List<String> v);
			public abstract void GetElements(ref List<String> v);
			public abstract void SetElements(List<String> vData);
			/// <summary>
			/// Accepts any non-null entry with an empty message; overrides add their own checks,
			/// and a false result with an empty message rejects the entry silently.
			/// </summary>
			public virtual Boolean ParseEntry(String sEntry, out String sErrorMessage)
			{
				if (sEntry == null)
				{
					sErrorMessage = "String could not be passed.";
					return false;
				}
				sErrorMessage = "";
				return true;
			}

			public virtual String[] SplitEntry(String sEntry)
			{
				return sEntry.Split(m_SplitToken);
			}
		}
		public ListWindow(ListsItems listItems, String title)
		{
			m_ListParser = listItems;
			InitializeComponent();
			Text = title;
			List<String> headers = new List<String>(), elements = new List<String>();
			// Passed by ref because a model may replace the list instead of filling it, as
			// FolderList does.
			m_ListParser.GetHeaders(ref headers);
			m_ListParser.GetElements(ref elements);

			for (int i = 0; i < headers.Count; i++)
			{
				ColumnHeader newHeader = new ColumnHeader();
				newHeader.Text = headers[i];
				// Columns share the list width equally, and listView1_SizeChanged repeats this on
				// resize.
				newHeader.Width = listView1.Width / headers.Count;
				listView1.Columns.Add(newHeader);
			}

			for (int i = 0; i < elements.Count; i++)
			{
				// The first part becomes the row text and the rest become subitems, so "a¤b" fills
				// two cells.
				String[] vSplitEntries = elements[i].Split(m_ListParser.m_SplitToken);
					
				ListViewItem newItem = listView1.Items.Add(vSplitEntries[0]);
				for (int j = 1; j < vSplitEntries.Length; j++)
				{
					newItem.SubItems.Add(vSplitEntries[j]);
				}
			}
		}

		private void listView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyData == Keys.Delete)
			{
				List<int> restoreThisShit = new List<int>();
				for (int i = 0; i < listView1.SelectedIndices.Count; i++)
				{
					restoreThisShit.Add(listView1.SelectedIndices[i]); 
				}
				// Removes from the last collected index backwards, so deleting a row does not
				// shift the indices still waiting to be removed.
				restoreThisShit.Reverse();
				for (int i = 0; i < restoreThisShit.Count; i++)
				{
					listView1.Items.RemoveAt(restoreThisShit[i]);
				}
			}
		}

		private void button2_Click(object sender, System.EventArgs e)
		{
			List<String> v = new List<String>();
			m_ListParser.GetHeaders(ref v);
			String vShowData = "Add new item";
			// The delimiter hint appears only when the model has more than one column.
			if (v.Count > 1)
			{
				vShowData +=" (";
				foreach (char t in m_ListParser.m_SplitToken)
				{
					vShowData += t + " ";
				}
				vShowData += ") can be used as delimiter";
			}
            String returnString = EUtil.GetUserString(vShowData, "New Item", "");
			// A null result ends the add with no change.
			if (returnString == null) return;
			String vError = "";
			if (m_ListParser.ParseEntry(returnString, out vError))
			{
				String[] vSplitEntries = returnString.Split(m_ListParser.m_SplitToken);
				int index = listView1.Items.Count;
				// The new row goes right after the last entry in SelectedIndices, for example at 6
				// when that entry is 5; with no selection it is appended.
				if (listView1.SelectedIndices.Count > 0)
				{
					index = listView1.SelectedIndices[listView1.SelectedIndices.Count - 1] + 1;
				}
				ListViewItem newItem = listView1.Items.Insert(index, vSplitEntries[0]);
				for (int j = 1; j < vSplitEntries.Length; j++)
				{
					newItem.SubItems.Add(vSplitEntries[j]);
				}
			}
			else
			{
				if (vError != "")
				{
					EMessageBox.Show(vError, "Error");
				}
			}		
		}

		private void listView1_SizeChanged(object sender, System.EventArgs e)
		{
			for (int i = 0; i < listView1.Columns.Count; i++)
			{
				listView1.Columns[i].Width = listView1.Width / listView1.Columns.Count;
			}
		}

		/// <summary>
		/// Rebuilds every entry from the rows, trimming subitem cells but not the row text, and
		/// hands the new list to the model. Deletions and additions reach the model only here; the
		/// button's DialogResult of OK then closes the form.
		/// </summary>
		private void button1_Click(object sender, System.EventArgs e)
		{
			List<String> vData = new List<string>();
			for (int i = 0; i < listView1.Items.Count; i++)
			{
				ListViewItem vItem = listView1.Items[i];
				String sData = vItem.Text;
				for (int j = 1; j < vItem.SubItems.Count; j++)
				{
					sData += m_ListParser.m_SplitToken[0] + vItem.SubItems[j].Text.Trim();
				}
				vData.Add(sData);
			}
			m_ListParser.SetElements(vData);
		}

		private void listView1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (listView1.SelectedIndices.Count > 0)
			{
				// Only the first selected row is edited.
				ListViewItem vItem = listView1.Items[listView1.SelectedItems[0].Index];
				String sData = vItem.Text;
				for (int j = 1; j < vItem.SubItems.Count; j++)
				{
					sData += m_ListParser.m_SplitToken[0] + vItem.SubItems[j].Text.Trim();
				}
                String returnString = EUtil.GetUserString("", "Edit Item", sData);
				if (returnString == null) return;
				String vError = "";
				if (m_ListParser.ParseEntry(returnString, out vError))
				{
					String[] vSplitEntries = returnString.Split(m_ListParser.m_SplitToken);
					// Subitem 0 is the row text, so entry parts map one to one onto cells.
					// Existing cells are overwritten, extra parts are appended, and surplus cells
					// are removed afterwards. For example three cells edited to "x¤y" leave two.
					for (int j = 0; j < vSplitEntries.Length; j++)
					{
						if (j < vItem.SubItems.Count)
							vItem.SubItems[j].Text = vSplitEntries[j];
						else
							vItem.SubItems.Add(vSplitEntries[j]);
					}
					while (vItem.SubItems.Count > vSplitEntries.Length)
					{
						vItem.SubItems.RemoveAt(vItem.SubItems.Count - 1);
					}
				}
				else
				{
					if (vError != "")
					{
						EMessageBox.Show(vError, "Error");
					}
				}		
			}
		}

		#region Disopose
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion
		#region windows Form Designer generated code

		#region Locals

		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.IContainer components;

		#endregion

		private void InitializeComponent()
		{
			this.button2 = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// button2
			// 
			this.button2.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.button2.Location = new System.Drawing.Point(12, 345);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(74, 23);
			this.button2.TabIndex = 7;
			this.button2.Text = "Add New...";
			this.button2.UseVisualStyleBackColor = true;
			this.button2.Click += new System.EventHandler(this.button2_Click);
			// 
			// listView1
			// 
			this.listView1.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
									| System.Windows.Forms.AnchorStyles.Left)
									| System.Windows.Forms.AnchorStyles.Right);
			this.listView1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.listView1.FullRowSelect = true;
			this.listView1.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(12, 12);
			this.listView1.Name = "listView1";
			this.listView1.ShowGroups = false;
			this.listView1.Size = new System.Drawing.Size(222, 327);
			this.listView1.TabIndex = 6;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = System.Windows.Forms.View.Details;
			this.listView1.SizeChanged += new System.EventHandler(this.listView1_SizeChanged);
			this.listView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.listView1_KeyDown);
			this.listView1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.listView1_MouseDoubleClick);
			// 
			// button1
			// 
			this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(92, 345);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 5;
			this.button1.Text = "OK";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// ListWindow
			// 
			this.AcceptButton = this.button1;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(242, 380);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.listView1);
			this.Controls.Add(this.button1);
			this.MinimumSize = new System.Drawing.Size(182, 155);
			this.Name = "ListWindow";
			this.Text = "ListWindow";
			this.ResumeLayout(false);
		}
		#endregion
		ListsItems m_ListParser;   
	}
}
