/*
 * Presents a selectable model element as a status item with a button, labels and a context menu.
 * The element is held through an NMReference, and its PropertyChanged events are forwarded. A
 * global timer also calls OnTick, which compares status, state, selection, label and
 * behavior-action flags against earlier values and raises notices only for what changed. WPF key
 * presses are converted to Windows Forms key arguments and passed to the element. A click selects
 * the element, and the context command builds a Windows Forms menu from the tree strategy.
 */
using ViewModelBase = WorkspaceEditorAbstractions.ViewModels.ViewModelBase;
using NaviModel.MissionPlan;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Input;

using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils.WPF;
using MSwinFormsKeys = System.Windows.Forms.Keys;
using MSwinFormsKeyEventArgs = System.Windows.Forms.KeyEventArgs;
using MSwpfInput = System.Windows.Input;
using NaviModel.RawIoMonitor;

namespace NaviModel.WPF.ViewModels
{
    public class ItemWithStatusAndButtonViewModel : ViewModelBase
    {
        /// <summary>
        /// Every member reaches the element through Target; the Owner setter replaces it and
        /// subscribes to the new element.
        /// </summary>
        public NMReference<ENMSelectable> _ownerRef = new NMReference<ENMSelectable>();

        public ItemWithStatusAndButtonViewModel(ENMSelectable e)
        {
            _ownerRef.Target = e;
            SubscribeToOwnerOnPropertyChanged();

            // Registers OnTick with the global timer, passing 500 as its interval argument, so
            // bound values refresh by polling as well as through forwarded events.
            Alvetro.Utils.GlobalTimer.addTimerTarget(this.OnTick, 500);
        }

        #region keys
        public void OnKeyDown(KeyEventArgs args)
        {
            // Auto-repeat events from a held key are dropped, so the element gets one key down per
            // physical press.
            if (args.IsRepeat)
                return;

            MSwinFormsKeyEventArgs wfArgs = ToWinforms(args);
            this.Owner?.OnKeyDown(wfArgs);
        }
        public void OnKeyUp(KeyEventArgs args)
        {
            // A selectable takes key presses only (ESelectable.OnKeyDown), so a release reaches none.
        }
        public static MSwinFormsKeyEventArgs ToWinforms(KeyEventArgs keyEventArgs)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
            // that key is used instead. Its virtual key code is then OR-ed with the modifier
            // flags; for example, Ctrl+S gives Keys.S | Keys.Control.
            MSwpfInput.Key systemKey = keyEventArgs.Key == MSwpfInput.Key.System ? keyEventArgs.SystemKey : keyEventArgs.Key;
            return new MSwinFormsKeyEventArgs((MSwinFormsKeys)MSwpfInput.KeyInterop.VirtualKeyFromKey(systemKey) | ToWinforms(keyEventArgs.KeyboardDevice.Modifiers));
        }

        /// <summary>
        /// Each WPF modifier flag is OR-ed in as the matching Windows Forms flag; Keys.None is zero
        /// and adds nothing. For example, Alt plus Shift gives Keys.Alt | Keys.Shift.
        /// </summary>
        public static MSwinFormsKeys ToWinforms(MSwpfInput.ModifierKeys modifier)
        {
            MSwinFormsKeys alt = System.Windows.Forms.Keys.None;
            if (modifier.HasFlag(MSwpfInput.ModifierKeys.Alt))
            {
                alt |= System.Windows.Forms.Keys.Alt;
            }
            if (modifier.HasFlag(MSwpfInput.ModifierKeys.Control))
            {
                alt |= System.Windows.Forms.Keys.Control;
            }
            if (modifier.HasFlag(MSwpfInput.ModifierKeys.None))
            {
                alt |= System.Windows.Forms.Keys.None;
            }
            if (modifier.HasFlag(MSwpfInput.ModifierKeys.Shift))
            {
                alt |= System.Windows.Forms.Keys.Shift;
            }
            return alt;
        }
        #endregion


        protected virtual void OnTick()
        {
            // Each begin call names a group that is checked on its own, and the add calls supply
            // the values compared for it. A notice is raised only when isDirty returns true.
            var dirty = DirtyCheck.getList(this);
            // A different owner GUID means a different element, so every owner-derived property
            // and both key commands are announced together.
            if (dirty.begin("owner").add(Owner?.GUID.GetHashCode()).isDirty())
            {
                OnPropertyChanged("Status");
                OnPropertyChanged("State");
                OnPropertyChanged("IsSelected");
                OnPropertyChanged("Label");
                OnPropertyChanged("IsEnabled");
                OnPropertyChanged("KeyReleaseCommand");
                OnPropertyChanged("KeyDownCommand");
            }
            
            if (dirty.begin("WPFStatusItemForMissionPlanStatus").add(this.Status.GetHashCode()).isDirty())
                OnPropertyChanged("Status");

            if (dirty.begin("WPFStatusItemForMissionPlanState").add(this.State.GetHashCode()).isDirty())
                OnPropertyChanged("State");

            // Selection is compared as its text, "True" or "False", rather than as a hash.
            if (dirty.begin("WPFStatusItemForMissionPlanSelected").add(this.IsSelected.ToString()).isDirty())
                OnPropertyChanged("IsSelected");

            if (dirty.begin("Label").add(this.Label.GetHashCode()).isDirty())
            {
                OnPropertyChanged("Label");
            }

            // The behavior view model is rebuilt on each read, so only its enabled and visible
            // flags are compared. A change in either one announces the whole property.
            if (dirty.begin("BehaviorActionItemViewModel")
                .add(this.BehaviorActionItemViewModel?.IsEnabled).add(this.BehaviorActionItemViewModel?.IsVisible)
                .isDirty())
                OnPropertyChanged("BehaviorActionItemViewModel");
        }
        /// <summary>
        /// Elements without IItemStatus report the defaults On and Ok.
        /// </summary>
        public virtual ItemStatusType Status => OwnerWithStatus?.Status ?? ItemStatusType.On; 
        public virtual ItemStateType State => OwnerWithStatus?.State ?? ItemStateType.Ok;
        public virtual bool IsSelected => Owner?.IsSelected() ?? false;
        public string Label => Owner?.Label ?? "";
        public string Label2 => GetLabel2() ?? "";

        /// <summary>
        /// This needs an owner, unlike IsEnabled, which reads the same m_bVisible flag but gives
        /// false when there is none.
        /// </summary>
        public virtual bool Visible
        {
            get => Owner.m_bVisible;
            set
            {
                if (value == Owner.m_bVisible)
                    return;
                Owner.m_bVisible = value;
                OnPropertyChanged("Visible");
            }
        }
        public List<string> LabelsList => GetLabelsList() ?? new List<string>();


        public bool IsEnabled => Owner?.m_bVisible ?? false;

        public Bitmap ThreedotsBitmap => ThemeManager.current.GetThemeBitmap("Threedots", 30);

        public IItemStatus OwnerWithStatus => _ownerRef?.Target as IItemStatus;
        /// <summary>
        /// Assigning null first drops the subscription on the current element; the subscribe call
        /// then finds no owner and does nothing.
        /// </summary>
        public ENMSelectable Owner
        {
            get => this._ownerRef?.Target;
            set
            {
                if(value == null)
                    UnsubscribeFromOwnerOnProperty();
                this._ownerRef.Target = value;
                SubscribeToOwnerOnPropertyChanged();
            }
        }

        private void SubscribeToOwnerOnPropertyChanged()
        {
            if (this.Owner != null)
            {
                if (this.Owner is INotifyPropertyChanged owner)
                {
                    owner.PropertyChanged += OnOwnerPropertyChanged;
                }
            }
        }

        private void UnsubscribeFromOwnerOnProperty()
        {
            if (this.Owner != null)
            {
                if (this.Owner is INotifyPropertyChanged owner)
                {
                    owner.PropertyChanged -= OnOwnerPropertyChanged;
                }
            }
        }

        /// <summary>
        /// The element's notice is forwarded under the same name, so bindings named after element
        /// properties update. A Model change also refreshes Label, Label2 and LabelsList.
        /// </summary>
        private void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
            if (e.PropertyName == "Model")
            {
                OnPropertyChanged("Label");
                OnPropertyChanged("Label2");
                OnPropertyChanged("LabelsList");
            }
        }

        /// <summary>
        /// Elements without IOwnerWithDifferentLabels get an empty string, and Label2 also turns a
        /// null result into an empty string.
        /// </summary>
        protected virtual string GetLabel2()
        {
            if (Owner is IOwnerWithDifferentLabels ownerWithDifferentLabels)
            {
                return ownerWithDifferentLabels.GetLabel2();
            }
            else return "";
        }

        protected virtual List<string> GetLabelsList()
        {
            if (Owner is IOwnerWithDifferentLabels ownerWithDifferentLabels)
            {
                return ownerWithDifferentLabels.GetLabelsList();
            }
            else return new List<string>();
        }

        #region ICommands
        private ICommand _clickCommand;
        public ICommand ClickCommand => _clickCommand ?? (_clickCommand = new RelayCommand(this.OnClick, this.CanExecute));

        private ICommand _contextMenuCommand;
        public ICommand ContextMenuCommand => _contextMenuCommand ?? (_contextMenuCommand = new RelayCommand(this.OnContextMenu, this.CanExecute));

        private RelayCommand<MSwpfInput.KeyEventArgs> _keyDownCommand;
        /// <summary>
        /// The key commands execute whenever CanExecute allows, which is always unless a subclass
        /// overrides it.
        /// </summary>
        public RelayCommand<MSwpfInput.KeyEventArgs> KeyDownCommand => _keyDownCommand ?? (_keyDownCommand = new RelayCommand<MSwpfInput.KeyEventArgs>(this.OnKeyDown, x => this.CanExecute()));
        private RelayCommand<MSwpfInput.KeyEventArgs> _keyReleaseCommand;
        public RelayCommand<MSwpfInput.KeyEventArgs> KeyReleaseCommand => _keyReleaseCommand ?? (_keyReleaseCommand = new RelayCommand<MSwpfInput.KeyEventArgs>(this.OnKeyUp, x => this.CanExecute()));
        #endregion

        /// <summary>
        /// The element is selected first, then TreeViewStrategy fills the strip with its entries.
        /// Tag links the strip back to this view model, and the menu opens at the cursor's screen
        /// position. Item clicks are routed to the shared data model's handler.
        /// </summary>
        protected virtual void OnContextMenu()
        {
            ENMSelectable self = this.Owner;
            if (self == null)
                return;

            self.Select(self);

            var cms = new System.Windows.Forms.ContextMenuStrip();
            ITreeFormsContext context = self;
            if (context != null)
                TreeViewStrategy.FetchContextMenuItems(context, cms);
           
            cms.Tag = this;
            
            System.Drawing.Point mousePos = System.Windows.Forms.Cursor.Position;
            cms.Show(mousePos);
            cms.ItemClicked += GlobalSingleton.DataModel.cms_ItemClicked;
        }

        protected virtual bool CanExecute()
        {
            return true;
        }

        protected virtual void OnClick()
        {
            Owner?.Select(Owner);
        }

        /// <summary>
        /// Both properties build a new ActionItemViewModel on each read. For elements without
        /// IBehaviorAction the wrapped item is null and the label is hidden.
        /// </summary>
        public ActionItemViewModel BehaviorActionItemViewModel => new ActionItemViewModel((Owner as IBehaviorAction)?.BehaviorAction) { ShowLabelWithImage = (Owner as IBehaviorAction)?.ShowLabelWithImage() ?? false };
        public ActionItemViewModel BehaviorSettingsActionItemViewModel => new ActionItemViewModel((Owner as IBehaviorAction)?.BehaviorSettingsAction) { ShowLabelWithImage = (Owner as IBehaviorAction)?.ShowLabelWithImage() ?? false };
    }
}
