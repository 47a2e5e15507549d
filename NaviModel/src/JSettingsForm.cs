/*
 * Builds a settings editor for a Host by having the host report its settings through one
 * SettingsList, whose action field picks the mode: 0 creates a label and textbox per setting, 1
 * copies textbox text into the host's variables, and 2 writes variable values into the textboxes.
 * setHost runs mode 0, then mode 2, then lays the controls out in rows. Leaving any textbox calls
 * apply, which runs mode 1 and then mode 2.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using Alvetro.Utils;

namespace NaviModel
{
	public partial class JSettingsForm : Form
	{
		public Host host;

		private SettingsList settingsList;

		public JSettingsForm()
		{
			InitializeComponent();
		}
		public void setHost(Host h)
		{
			host = h;
			// Removes the designer's controls and any from an earlier host before the generated
			// ones are added.
			Controls.Clear();
			settingsList = new SettingsList(this,0);
			host.getSettings(settingsList);
			settingsList.toControls(host);
			// position them
			int y = 0;
			// Each property becomes one row, with its controls placed left to right at their
			// preferred sizes. The row is as tall as its tallest control, so a row with heights 13
			// and 20 moves y down by 20.
			for (int i = 0; i < settingsList.v.Count; i++)
			{
				List<Control> v = settingsList.v[i].getControls();
				int h2 = 0;
				int x = 0;
				for (int j = 0; j < v.Count; j++)
				{
					Control c = v[j];
					c.Location = new Point(x,y);
					c.Size = c.PreferredSize;
					if (c.Size.Height>h2)
					{
						h2 = c.Size.Height;
					}
					x += c.Size.Width;
					Controls.Add(c);
				}
				y += h2;
			}
		}
		/// <summary>
		/// Reading back right after writing makes each length box show its value reformatted by
		/// EUtil.Format.
		/// </summary>
		internal void apply()
		{
			settingsList.toVariables(host);
			settingsList.toControls(host);
		}





		public class Property
		{
			public JSettingsForm form;
			public string name;
			public Label label;
			public virtual List<Control> getControls()
			{
				return null;
			}
		}
		private class String : Property
		{
			private TextBox tb;

			public String(JSettingsForm f, string name, string value)
			{
				this.form = f;
				this.name = name;
				this.label = new Label();
				label.Text = name;
				this.tb = new TextBox();
				tb.BorderStyle = BorderStyle.None;
				tb.Text = value;
				tb.Leave += new EventHandler(this.tb_Leave);
			}

			public override List<Control> getControls()
			{
				return new List<Control>{label, tb};
			}
			private void tb_Leave(object sender, EventArgs e)
			{
				form.apply();
			}

			internal void copyToVariable(ref string s)
			{
				s = tb.Text;
			}
		}
		private class Length : Property
		{
			private TextBox tb;
			private string unit;

			public Length(JSettingsForm f, string name, double value, string unit)
			{
				this.form = f;
				this.name = name;
				this.unit = unit;
				this.label = new Label();
				label.Text = name;
				this.tb = new TextBox();
				tb.BorderStyle = BorderStyle.None;
				tb.Leave += new EventHandler(this.tb_Leave);
			}

			public override List<Control> getControls()
			{
				return new List<Control>{label, tb};
			}
			private void tb_Leave(object sender, EventArgs e)
			{
				form.apply();
			}

			internal void copyToVariable(ref double d)
			{
				EUtil.Parse(tb.Text, ref d, 1d);
			}

			internal void copyToControls(ref double d)
			{
				tb.Text = EUtil.Format(d, unit, 1d);
			}
		}




		public class SettingsList
		{
			public List<Property> v = new List<Property>();
			public int action;
			private SortedDictionary<string, Property> map = new SortedDictionary<string, Property>();

			private JSettingsForm form;

			public SettingsList(JSettingsForm form, int action)
			{
				this.form = form;
				this.action = action;
			}
			private void addProperty(Property p)
			{
				v.Add(p);
				// With a duplicate name, v keeps both properties but map keeps only the last, so
				// later passes reach only that one.
				map[p.name] = p;
			}

			internal void Length(string name, ref double d, string unit)
			{
				switch (action)
				{
					case 0: addProperty(new Length(form, name, d, unit)); break;

					case 1:
						{
							// Passes 1 and 2 find properties by name, so the host must report the
							// same names on every call. The as cast gives null when the name
							// belongs to a String property, and the setting is then skipped.
							Length p = map[name] as Length;
							if (p==null)
							{
								return;
							}
							p.copyToVariable(ref d);
							break;
						}
					case 2:
						{
							Length p = map[name] as Length;
							if (p == null)
							{
								return;
							}
							p.copyToControls(ref d);

							break;
						}
				}
			}

			

			/// <summary>
			/// There is no case 2, so toControls leaves string textboxes holding whatever text they
			/// already have.
			/// </summary>
			internal void String(string name, ref string s)
			{
				switch (action)
				{
					case 0: addProperty(new String(form, name, s)); break;

					case 1:
						{
							String p = map[name] as String;
							if (p == null)
							{
								return;
							}
							p.copyToVariable(ref s);
							break;
						}

				}
			}

			internal void toVariables(Host host)
			{
				action = 1;
				host.getSettings(this);
			}

			internal void toControls(Host host)
			{
				action = 2;
				host.getSettings(this);
			}
		}
		public interface Host
		{
			void getSettings(SettingsList v);
		}
	}
}
