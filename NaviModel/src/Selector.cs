/*
 * Queues a selection request from any thread and applies it on a later timer call, under one lock.
 * onTimer sets the model's selected item, then notifies each open form except the requesting one
 * and the individual property form. Tree forms get the parent of polylines and shape items, and
 * property forms show the parent while a separate individual property form shows the item.
 */
using SelroNor;
using static NaviModel.NMShapeFile;
using NaviModel.DrawingStructure;
using System;

namespace NaviModel
{
	class Selector
	{
		ESelectable _selectable;
		object _sender;
		object lockobject = new object();
		bool setSelected = false;

		/// <summary>
		/// Stores the request for onTimer instead of applying it; an item already selected is
		/// ignored, so repeated notifications do not loop.
		/// </summary>
		public void Select(object sender, ESelectable selectable)
		{
			lock (lockobject)
			{
				// prevent recursion
				if (GlobalSingleton.DataModel.isSelected(selectable))
					return;

				_selectable = selectable;
				_sender = sender;
				setSelected = true;
			}
		}

		/// <summary>
		/// Does nothing unless Select queued a request; clears the flag and references so each
		/// request is applied once.
		/// </summary>
		public void onTimer(DataModel dm)
		{
			lock (lockobject)
			{
				if (setSelected == false)
					return;

				setSelected = false;

				dm.SetSelectedItem(_selectable);
				foreach (var item in DataModel.getOpenForms())
				{
					// Skipping the sender avoids echoing the selection back to the form that
					// raised it; forms are routed by whether their name contains "tree" or
					// "property".
					if ((item is MainForm.NMPIndividualPropertyForm) == false && item != _sender)
					{
						if (item.Name.ToLower().Contains("tree"))
						{
							HandleTreeForm(item);
						}
						else if (item.Name.ToLower().Contains("property"))
						{
							HandlePropertyForm(item);
						}
						else
						{
							item.OnSelect(null, _selectable);
						}
					}
				}

				_selectable = null;
				_sender = null;
			}
		}

		/// <summary>
		/// For polylines and shape items the property form shows the parent and the item goes to an
		/// individual property form; otherwise that form is closed and the item is shown directly.
		/// </summary>
		private void HandlePropertyForm(EDockForm df)
		{
			if (_selectable is DrawingPolyline)
			{
				ENMSelectable parent = (_selectable as DrawingPolyline)?.MyParent;
				HandleIndividualPropertyForm(df, parent);
			}
			else if (_selectable is NMShapeItem)
			{
				Category parent = (_selectable as NMShapeItem)?.parentCategory;
				HandleIndividualPropertyForm(df, parent);
			}
			else
			{

				GlobalSingleton.MF.CloseIndividualPropertyForm();

				df.OnSelect(null, _selectable);
			}
		}

		private void HandleIndividualPropertyForm(EDockForm df, ENMSelectable parent)
		{
			if (parent != null)
			{
				df.OnSelect(null, parent);
			}
			GlobalSingleton.MF.GetOrCreateIndividualPropertyForm().OnSelect(null, _selectable);
		}

		private void HandleTreeForm(EDockForm df)
		{
			if (_selectable is DrawingPolyline)
			{
				ENMSelectable parent = (_selectable as DrawingPolyline)?.MyParent;
				SelectParentInTree(df, parent);
			}
			else if (_selectable is NMShapeItem)
			{
				Category parent = (_selectable as NMShapeItem)?.parentCategory;
				SelectParentInTree(df, parent);
			}
			else
			{
				df.OnSelect(null, _selectable);
			}
		}

		/// <summary>
		/// A null parent selects nothing, leaving the tree unchanged.
		/// </summary>
		private static void SelectParentInTree(EDockForm df, ENMSelectable parent)
		{
			if (parent != null)
			{
				GlobalSingleton.DataModel.SetSelectedItem(parent);
				df.OnSelect(null, parent);
			}
		}

		string getlabel(ESelectable ss)
		{
			if (ss == null)
				return "null";

			return ss.GetLabel();
		}
	}
}
