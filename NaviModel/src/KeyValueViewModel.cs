/*
 * Binds a KeyValueSelectable to a WPF view by polling instead of listening for events. The timer
 * callback hashes Value, Name, IsValid and Visible. Each hash is compared through DirtyCheck
 * entries "AA" to "DD" stored for this instance, and PropertyChanged is raised only for properties
 * whose hash changed. Clicking selects the owner.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Utils.WPF;
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using NaviModel;
using System.Linq;
using System.Windows.Input;


namespace NaviModel
{
	public class KeyValueViewModel : ViewModelBase
	{
		public NMReference<KeyValueSelectable> _ownerRef = new NMReference<KeyValueSelectable> ();
		public string Value { get { return Owner?.Value; } }
		public string Name { get { return Owner?.Name; } }
		public bool IsValid { get { return Owner?.IsValid ?? false; } }
		public bool Visible { get { return Owner?.m_bVisible ?? false; } }
		public KeyValueSelectable Owner { get { return _ownerRef?.Target; } set { _ownerRef.Target = value; } }
		
		public KeyValueViewModel (KeyValueSelectable v)
		{
			Owner = v;
			// OnTimer is registered with GlobalTimer at 500 and calls back repeatedly; the
			// constructor is the only place it is registered.
			GlobalTimer.addTimerTarget(OnTimer, 500);
		}
		
		void OnTimer()
		{
			Hash valueh = new Hash();
			// Value is read before IsValid. Reading Value runs KeyValue.GetValue, which refreshes
			// the validity flag, so IsValid then matches the value just read.
			valueh.add(Value);
			Hash nameh = new Hash();
			nameh.add(Name);
			Hash validh = new Hash();
			validh.add(IsValid);
			DirtyCheck.DirtyList dl = DirtyCheck.getList(this);

			// Each key keeps the last hash it saw. isDirty is true when the new hash differs from
			// it, so an unchanged value raises no notification.
			if (dl.begin("AA").add(valueh.val).isDirty())
				OnPropertyChanged("Value");

			if (dl.begin("BB").add(nameh.val).isDirty())
				OnPropertyChanged("Name");
			
			if (dl.begin("CC").add(validh.val).isDirty())
				OnPropertyChanged("IsValid");

			Hash visibleh = new Hash();
			visibleh.add(Visible);

			if (dl.begin("DD").add(visibleh.val).isDirty())
				OnPropertyChanged("Visible");
		}
		
		ICommand _clickCommand;

		public ICommand ClickCommand
		{
			get 
			{
				// The command is created on first access and reused afterwards. CanExecute always
				// allows it, and subclasses can override both CanExecute and OnClick.
				if(_clickCommand == null)
					_clickCommand = new RelayCommand(OnClick, CanExecute);
				
				return _clickCommand;
			}
		}
		
		protected virtual bool CanExecute()
		{
			return true;
		}
		
		protected virtual void  OnClick()
		{
			Owner?.Select(Owner);
		}
	}
}
