/*
 * Docked panel that measures how far a vessel has moved from a marked start point, shows chosen
 * live-data keys of its Owner as child rows, and writes its own values under the "Distance
 * Counter" group. Start stores first (F) values once and last (L) values, Pause stores last values
 * and halts updates, and while counting each timer tick writes Distance between the latest
 * Position and the latest FPosition, negated when Reverse is set. The start and pause flags are
 * shared by the actions and the timer, and also decide which header actions are enabled.
 */
namespace NaviModel
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;
	using SelroNor;
	using Alvetro.Utils;
	using Alvetro.Utils.LiveData;
	using Alvetro.Common.MGeometry;
	using Alvetro.Common.ESerializer;
	using NaviModel.Dashboard;
	using NaviModel.ActionItems;

	public class DistanceCounterViewNode : DataViewWithActionsViewNode
	{
		public static new string s_GetTypeName() { return "DistanceCounterViewNode"; }
		public override string GetTypeName() => s_GetTypeName();

		public Vessel Owner
		{
			// Reading is null-safe, but setting relies on _ownerRef, which the field initializer
			// creates.
			get { return _ownerRef?.Target; }
			set { _ownerRef.Target = value; }
		}
		/// <summary>
		/// Public so Serialize can store the vessel as a reference under "Owner".
		/// </summary>
		public NMReference<Vessel> _ownerRef = new NMReference<Vessel>();
		// members
		private List<string> defaultLiveDataNames = new List<string>
		{
			"Header",
			"Distance",
			"FTime",
			"FDistance",
			"FPosition.Easting",
			"FPosition.Northing",
			"LTime",
			"LDistance",
			"LPosition.Easting",
			"LPosition.Northing"
		};

		/// <summary>
		/// Set by the first successful OnStart; no method here clears it, so Reverse stays disabled
		/// and Reset stays enabled after that.
		/// </summary>
		private bool start;
		/// <summary>
		/// Set by OnPause and cleared by OnStart; OnTimer writes Distance only while start is true
		/// and pause is false.
		/// </summary>
		private bool pause;
		private bool reverse = false;
		/// <summary>
		/// Leaves Owner and the form unset; nothing here calls Init for this path.
		/// </summary>
		public DistanceCounterViewNode() { }
		public DistanceCounterViewNode(Vessel v)
		{
			Init(v);
		}

		public void Init(Vessel v)
		{
			Owner = v;
			_form = new DataViewWithActionsForm(this);
			AddDefaultLiveData();
			((WeifenLuo.WinFormsUI.Docking.DockContent)_form).Show(GlobalSingleton.MF.DockPanel, WeifenLuo.WinFormsUI.Docking.DockState.DockRight);
		}


		/// <summary>
		/// Adds one KeyValueSelectable row per default name, each bound to the current Owner, so
		/// Owner must be set first.
		/// </summary>
		private void AddDefaultLiveData()
		{
			foreach (var s in defaultLiveDataNames)
			{
				AddChild(new KeyValueSelectable(Owner, s));
			}
		}

		protected override void AddLiveData()
		{
			var kvs = GetChildren<KeyValueSelectable>();
			var currentNames = kvs.Select(o => o.Name).ToList();
			// The returned list is the final set of rows; the two loops below apply it as a
			// difference.
			List<string> selectedNames = VehicleViewNode.GetLiveLiveDataFromUser(Owner, currentNames, "Distance Counter");

			// remove the unchecked ones
			foreach (var s in currentNames)
			{
				// Example: current {A, B}, selected {B, C}: A is removed here, B is kept, and C is
				// added by the next loop.
				if (!selectedNames.Contains(s))
				{
					var st = kvs.FirstOrDefault(o => o.Name == s);
					if (st is object)
					{
						RemoveChild(st);
					}
				}
			}

			// add the new ones
			foreach (var s in selectedNames)
			{
				if (!currentNames.Contains(s))
				{
					AddChild(new KeyValueSelectable(Owner, s));
				}
			}
		}

		/// <summary>
		/// Reset is offered only after the first Start, Pause only while counting, and Reverse
		/// can be set only before counting starts.
		/// </summary>
		public override void GetHeaderActions(ActionCollection ac)
		{
			ac.Add("Start", OnStart);
			ac.Add("Pause", OnPause).SetEnabled(start && !pause);
			ac.Add("Reset", OnReset).SetEnabled(start);
			ac.Add("Reverse", OnReverse).SetChecked(reverse).SetEnabled(!start);
		}

		private void OnReverse()
		{
			reverse = !reverse;
		}

		private void OnReset()
		{
			// If the dialog is confirmed, the entered distance and KP become both the first and
			// the current values, and the latest Position becomes the new FPosition that OnTimer
			// measures from.
			ResetSettings s = new ResetSettings();
			AutoForm af = new AutoForm(s, "Reset", 300, false, null, "ResetSettings");
			if (af.ShowDialog(GlobalSingleton.MF))
			{
				var t = DateTime.Now;
				// Needs at least one Position record in the history.
				var pos = (EVector3D)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Position").Last().Data;
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, s.distance, "FDistance", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(Owner, s.kp, "FKp", "Distance Counter", t);

				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, s.distance, "Distance", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(Owner, s.kp, "Kp", "Distance Counter", t);

				GlobalSingleton.LiveDataHandler.AddPosition(Owner, pos, "FPosition", "Distance Counter", t);
			}
		}

		private void OnPause()
		{
			// Set first so that the timer stops writing Distance from this point on.
			pause = true;
			DateTime t = DateTime.Now;

			// get values from last updates
			var pos = (EVector3D)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Position").Last().Data;
			// A missing history or record gives 0.
			var distance = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Distance")?.LastOrDefault()?.Data ?? 0d;
			var lat = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Latitude")?.LastOrDefault()?.Data ?? 0d;
			var lon = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Longitude")?.LastOrDefault()?.Data ?? 0d;
			var kp = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "KP")?.Last()?.Data ?? 0d;

			// add them as last record
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, distance, "LDistance", "Distance Counter", t);
			// The time is stored as text in the general "G" format of the local clock.
			GlobalSingleton.LiveDataHandler.AddData(Owner, t.ToString("G"), "LTime", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddPosition(Owner, pos, "LPosition", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(Owner, lat, "LLatitude", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(Owner, lon, "LLongitude", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(Owner, kp, "LKp", "Distance Counter", t);
		}

		private void OnStart()
		{
			DateTime t = DateTime.Now;

			// get values from last updates
			var posRecord = GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Position")?.Last();
			// With no Position record, it returns before any value or flag changes, so counting
			// does not start.
			if(posRecord == null)
			{
				return;
			}
			var pos = (EVector3D)posRecord.Data;

			var distance = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Distance")?.LastOrDefault()?.Data ?? 0d;
			var lat = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Latitude")?.LastOrDefault()?.Data ?? 0d;
			var lon = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Longitude")?.LastOrDefault()?.Data ?? 0d;
			var kp = (double?)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "KP")?.LastOrDefault()?.Data ?? 0d;

			// True only on the first start; resuming after Pause keeps the original first values
			// and refreshes only the last ones.
			if (!start && !pause)
			{
				// add them as first too
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, distance, "FDistance", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddData(Owner, t.ToString("G"), "FTime", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddPosition(Owner, pos, "FPosition", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(Owner, lat, "FLatitude", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(Owner, lon, "FLongitude", "Distance Counter", t);
				GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(Owner, kp, "FKp", "Distance Counter", t);
			}


			// Last Distance/Time/Position etc.
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, distance, "LDistance", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddData(Owner, t.ToString("G"), "LTime", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddPosition(Owner, pos, "LPosition", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDataWithLatFormat(Owner, lat, "LLatitude", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDataWithLonFormat(Owner, lon, "LLongitude", "Distance Counter", t);
			GlobalSingleton.LiveDataHandler.AddDoubleWithKPUnit(Owner, kp, "LKp", "Distance Counter", t);
			start = true;
			pause = false;
		}

		public override void GetFootActions(ActionCollection actionCollection)
		{
		}

		/// <summary>
		/// Only the Owner reference is added to the base data; start, pause and reverse are not
		/// written.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeReference(_ownerRef, "Owner");
		}

		public override bool OnTimer(int ticks)
		{
			var result = base.OnTimer(ticks);
			if (start && !pause)
			{
				var t = DateTime.Now;

				// get values from last updates
				var pos = (EVector3D)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "Position").Last().Data;
				var firstPos = (EVector3D)GlobalSingleton.LiveDataHandler.GetHistoryData(Owner, "FPosition").Last().Data;
				// Uses the latest FPosition from Start or Reset, so the value is measured from
				// that point and not summed along the track; if the call gives 5, Reverse writes
				// -5.
				var distance = pos.Distance(firstPos);

				if (reverse)
				{
					distance *= -1;
				}
				GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(Owner, distance, "Distance", "Distance Counter", t);

			}
			return result;
		}

		public override void GetActions(ActionCollection ac)
		{
			base.GetActions(ac);

			ac.Add("Add/Remove Live Data", AddLiveData);
		}

		/// <summary>
		/// Fields are public because ExposeGui binds them by ref to the dialog controls.
		/// </summary>
		private class ResetSettings : AutoForm.Host
		{
			public double distance = 0;
			public double kp = 0;

			public void ExposeGui(AutoControl.Handler v)
			{
				v.JekDoubleXY($"Distance", ref distance, null, true);
				// The KP field is labeled with the short name of the current KP unit.
				v.DoubleWithKPUnit(GlobalUnitScheme.GetKPUnitShortName(), ref kp, null, true);
			}
		}

	}
}
