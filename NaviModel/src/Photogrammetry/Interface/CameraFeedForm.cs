/*
 * A dockable window tied to an owning node: it reports that node as its owner, builds its persist
 * string from it, and returns itself as both control and form.
 */
using System;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel.Photogrammetry.Interface
{
	public class CameraFeedForm : EDockForm, ICameraFeedForm
	{
		private readonly ENMSelectable owner;

		public CameraFeedForm(ENMSelectable owner)
		{
			this.owner = owner;
		}

		public override ESelectable getOwner()
		{
			return owner;
		}

		protected override string GetPersistString()
		{
			return MainForm.getReferencedPersistString("ViewForm", this.getOwner());
		}

		public Control GetControl()
		{
			return this;
		}

		public EDockForm GetForm()
		{
			return this;
		}

		/// <summary>
		/// Forwards the interface's HandleCreated to the control's own event, so subscribers
		/// through the interface hear each native window creation.
		/// </summary>
		event EventHandler ICameraFeedForm.HandleCreated
		{
			add => base.HandleCreated += value;
			remove => base.HandleCreated -= value;
		}
	}
}
