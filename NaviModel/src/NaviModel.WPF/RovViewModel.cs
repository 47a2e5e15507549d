using System.Collections.ObjectModel;
using System.Windows.Input;
using Alvetro.Utils;
using SelroNor;

namespace NaviModel.WPF
{
    /// <summary>
    /// One vehicle of RovGroupViewModel's list: its mission vehicle node, the label shown (the
    /// node's name, which the tree selection is matched against) and the commands of its entry:
    /// delete (the node leaves the project and the entry the list) and edit (rename).
    /// </summary>
    public class RovViewModel
    {
        public NMReference<ENMSelectable> ownerRef = new NMReference<ENMSelectable>();
        private readonly ObservableCollection<RovViewModel> siblings;

        public RovViewModel(ENMSelectable owner, ObservableCollection<RovViewModel> siblings)
        {
            ownerRef.Target = owner;
            this.siblings = siblings;
            DeleteRovCommand = new Alvetro.Utils.WPF.RelayCommand(DeleteRov);
            EditRovCommand = new Alvetro.Utils.WPF.RelayCommand(EditRov);
        }

        /// <summary>Null once the vehicle node is gone.</summary>
        public ENMSelectable Owner => ownerRef.Target;

        public string Label => Owner?.EModel.Name ?? "";

        public ICommand DeleteRovCommand { get; }

        public ICommand EditRovCommand { get; }

        private void DeleteRov()
        {
            var owner = Owner;
            var parent = owner?.m_Parent as ENMSelectable;
            if (parent != null)
            {
                parent.RemoveChild(owner, ESelectable.RemoveEvents.OnItems | ESelectable.RemoveEvents.OnSelectMgr);
                parent.Refresh();
            }
            siblings?.Remove(this);
        }

        private void EditRov()
        {
            var owner = Owner;
            if (owner == null)
                return;
            var name = EUtil.GetUserString("Vessel name", owner.EModel.Name, "");
            if (string.IsNullOrEmpty(name))
                return;
            owner.EModel.Name = name;
            owner.Refresh();
        }
    }
}
