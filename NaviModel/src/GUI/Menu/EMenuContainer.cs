/*
 * Groups child menu items, taken either from a fixed sequence or from a delegate that can be
 * refreshed through a WorkSpaceContainerUpdate event. GetItems fills the Items cache from
 * GetItemsFunc on first use. On each event, SetItems compares the cache with a fresh list and
 * replaces it only on a difference. UpdateButtonState refreshes the container's dynamic icon,
 * cascades the update to every non-null cached child, and then notifies onUpdateStatus
 * subscribers.
 */
namespace NaviModel.GUI.Menu
{
    using System;
    using NaviModel.Workspace;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;

    using static NaviModel.Workspace.Functions;

    public class EMenuContainer : EMenuItem
    {
        public delegate void UpdateStatusDelegate();
        public UpdateStatusDelegate onUpdateStatus;
        public delegate void VisibilityChanged();
        public VisibilityChanged OnVisibilityChanged;

        public EMenuContainer(string name, string text,
            IEnumerable<EMenuItem> vItems, Bitmap icon = null, 
            Func<Dictionary<string, string>, string> iconFunc = null, 
            Func<Dictionary<string, string>,bool> visibilityFunc = null, 
            Func<Dictionary<string, string>, bool> enableFunc = null) 
            : base(name, text)
        {
            // The fixed sequence is wrapped in a delegate so GetItems and SetItems handle both
            // constructors the same way.
            this.GetItemsFunc = () => vItems;
            this.Items = this.GetItems();
            this.Image = icon;
            this.IconFunc = iconFunc;
            this.VisibilityFunc = visibilityFunc;
            this.EnableFunc = enableFunc;
        }
      

        public EMenuContainer(string name, string text, Func<List<EMenuItem>> getItemsFunc, ref WorkSpaceContainerUpdate updateItemsEvent, Bitmap icon, Func<Dictionary<string, string>, bool> enableFunc = null)
            : base(name, text)
        {
            this.GetItemsFunc = getItemsFunc;
            // Delegates are immutable, so this stored copy holds only the handlers present before
            // the subscription below. Raising it from SetItems therefore does not call this
            // container's SetItems again.
            this.UpdateItemsEvent = updateItemsEvent;
            this.Items = this.GetItems();
            this.Image = icon;
            this.EnableFunc = enableFunc;

            // Since the event is passed by ref, adding the handler changes the caller's own event
            // field.
            updateItemsEvent += () => this.SetItems();
        }
        private void SetItems()
        {
            // If the stored items count differ from current then update the items and recall the update
            var items = this.GetItems();
            var itemsNew = this.GetItemsFunc();

            // A count change alone counts as a difference, for example 3 cached items against 4
            // fresh ones.
            if (items.Count() != itemsNew.Count())
            {
                this.Items = itemsNew;
                this.UpdateItemsEvent?.Invoke();
            }
            else
            {
                // Only relevant if the count is the same
                var differ = items.Where((t, i) => !t.Equals(itemsNew.ElementAt(i))).Any();
                // Items are compared by position with Equals, so the same items in a new order
                // also count as a change.
                if (differ)
                {
                    this.Items = itemsNew;
                    this.UpdateItemsEvent?.Invoke();
                }
            }
        }

        private bool _Visible = true;
        public bool Visible
		{
			get { return _Visible; }
			set 
			{ 
				// OnVisibilityChanged is raised on every assignment, even when the value does not
				// change.
				_Visible = value;
				if(this.OnVisibilityChanged != null)
				{
					this.OnVisibilityChanged();
				}
			}
		}

        public readonly Func<Dictionary<string, string>, string> IconFunc;

        public readonly Func<Dictionary<string, string>, bool> VisibilityFunc;

        public readonly Func<Dictionary<string, string>, bool> EnableFunc;

        private IEnumerable<EMenuItem> Items { get; set; }

        public Func<IEnumerable<EMenuItem>> GetItemsFunc { get; set; }

        public IEnumerable<EMenuItem> GetItems()
        {
            // The delegate result is cached, so later calls return the same sequence until
            // SetItems replaces it.
            return this.Items ?? (this.Items = this.GetItemsFunc());
        }

        public WorkSpaceContainerUpdate UpdateItemsEvent { get; set; }

        public Bitmap Image { get; private set; }

        public Bitmap DynamicImage { get; private set; }

        public string Panel { get; set; }

        public int Row { get; set; }

        public int Order { get; set; }
        private string _lastDynamicIconName;

        public override void UpdateButtonState()
        {
            if (this.IconFunc != null)
            {
                // IconFunc receives null rather than a parameter dictionary, so a delegate given
                // to a container must accept null.
                var newDynamicIconName = this.IconFunc(null);
                if (newDynamicIconName != _lastDynamicIconName)
                {
                    _lastDynamicIconName = newDynamicIconName;
                    this.DynamicImage = Functions.GetThemeIcon(_lastDynamicIconName);
                }
            }
            // The cached Items are used directly, so no fetch happens here, and null children are
            // skipped.
            if (this.Items != null)
            {
                foreach (var item in this.Items.Where(x => x != null))
                {
                    item.UpdateButtonState();
                }
            }

            this.onUpdateStatus?.Invoke();
        }
    }
}
