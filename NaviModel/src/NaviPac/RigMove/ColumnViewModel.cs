/*
 * Keeps a list of column settings for a view, saves and loads them, and lets the user switch
 * column visibility in a dialog. The property getter rebuilds the settings when none has a header.
 * Loading sorts them by display index. The edit button opens a checkbox form, whose results are
 * copied back by position.
 */
using System.Collections.Generic;
using System.Linq;
using SelroNor;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace NaviModel.NaviPac.RigMove
{
	public class ColumnViewModel : ENMSelectable, INotifyPropertyChanged
	{
		/// <summary>
		/// Holds two parallel lists built from the same settings array, so checkbox i shows header
		/// i and edits visibility i.
		/// </summary>
		private class ColumnSelector : AutoForm.Host
		{
			public List<bool> columnsVisibility;
			private List<string> columnNames;

			public ColumnSelector(ColumnSetting[] cs)
			{
				columnsVisibility = cs.Select((ColumnSetting o) => o.Visible).ToList();
				columnNames = cs.Select((ColumnSetting o) => o.Header).ToList();
			}

			public void ExposeGui(AutoControl.Handler v)
			{
				v.CheckBoxes("Columns", ref columnsVisibility, columnNames);
			}
		}

		protected ColumnSetting[] _columnSettings;

		public ColumnSetting[] ColumnSettings
		{
			get
			{
				// Re-initializes when no setting has a non-empty header, which also covers an
				// empty array.
				if (!_columnSettings.Any((ColumnSetting o) => !string.IsNullOrEmpty(o.Header)))
				{
					_columnSettings = InitializeColumnsSettings();
				}
				return _columnSettings;
			}
			set
			{
				_columnSettings = value;
			}
		}

		protected virtual ColumnSetting[] InitializeColumnsSettings()
		{
			return null;
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
			if (ser.IsSaving())
			{
				ser.SerializeList(ref _columnSettings, "ColumnsSettingsV1");
			}
			if (ser.IsLoading())
			{
				ColumnSetting[] a = _columnSettings.ToArray();
				ser.SerializeList(ref a, "ColumnsSettingsV1");
				// Loaded settings are sorted by DisplayIndex, so array order matches display
				// order, e.g. indices 2,0,1 become 0,1,2.
				a = a.OrderBy((ColumnSetting o) => o.DisplayIndex).ToArray();
				_columnSettings = a.ToArray();
			}
		}

		public override string GetTypeName()
		{
			return "ColumnViewModel";
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory("View Properties");
			dgc.addTextButton("Columns", () => "Edit Columns", delegate
			{
				OnChangeColumnsClick();
			}, "");
		}

		public virtual bool OnChangeColumnsClick()
		{
			ColumnSelector host = new ColumnSelector(ColumnSettings);
			// A dialog that is not confirmed leaves every setting unchanged and reports false.
			if (!new AutoForm(host, "Select Columns", 300, okDialog: false, null, null, 600).ShowDialog(GlobalSingleton.MF))
			{
				return false;
			}
			// Index i relies on the selector having been built from this same array in the same
			// order.
			for (int i = 0; i < ColumnSettings.Length; i++)
			{
				ColumnSettings[i].Visible = host.columnsVisibility[i];
			}
			return true;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The null-conditional call skips raising the event when nothing is subscribed.
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
