/*
 * Tracks the distance from a chosen object to the mouse cursor. The object is picked in a dialog
 * when GetLiveDataNode creates the node, which then stores it in FromRef and names the node after
 * it. On each timer tick where the object or cursor has moved, it publishes a header, stores the
 * computed distance in the shared settings result and feeds waypoint live data. DrawGL draws from
 * that stored result, using the 2D or 3D range to match the camera.
 */
using System;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils.LiveData;
using CaltaTec;
using NaviModel.Live_Data;

namespace NaviModel
{
    public class LiveDistanceToMouseCursorProvider : LiveDistanceProviderBase
    {
        private readonly WaypointLiveDataProducer _waypointLiveDataProducer;

	    /// <summary>
	    /// Recomputed on each access, turning centimetres into metres (250 cm gives 2.5 m); callers
	    /// multiply by 100 to get centimetres back.
	    /// </summary>
	    private EVector3D CursorPoint_m => MouseTouchInfo.PositionAlways_cm * 0.01;

        private LiveDistanceToMouseCursorProvider()
        {
	        _waypointLiveDataProducer = new WaypointLiveDataProducer(GlobalSingleton.LiveDataHandler);
        }

        public static LiveDistanceToMouseCursorProvider GetLiveDataNode()
        {
			LiveDistanceToMouseCursorProvider ret = new LiveDistanceToMouseCursorProvider();
			// The constructor is private, so every instance passes through Init and its selection
			// dialog.
			ret.Init();

			return ret;
		}

		private void Init()
		{
			SelectLine form = new SelectLine();
			if (new AutoForm(form, "Select Line", 300, false, null, null, 600).ShowDialog(GlobalSingleton.MF))
			{
				FromRef = form.From;
				UpdateInfo();
			}
			// Runs even when the dialog is cancelled; From then stays unset and OnTimer only calls
			// the base.
			showTo = false;
		}
		
		private void UpdateInfo()
		{
			SetName();
		}

		public override string GetTypeName()
		{
			return s_GetTypeName();
		}

		public static string s_GetTypeName()
		{
			return "LiveDistanceToMouseCursorProvider";
		}

		public void SetName()
		{
			EModel.Name = $"Distance from: {From} to Mouse Cursor";
		}

		public override bool OnTimer(int ticks)
        {
	        if (From == null)
		        return base.OnTimer(ticks);

			// Watches From's easting, northing and depth and the cursor X, Y and Z; when none
			// changed since the last check, the calculation is skipped.
			if (!DirtyCheck.begin(this, nameof(LiveDistanceToMouseCursorProvider)).add(From?.Easting).add(From?.Northing).add(From?.Depth).add(CursorPoint_m?.X).add(CursorPoint_m?.Y).add(CursorPoint_m?.Z).isDirty())
				return base.OnTimer(ticks);

            if (CursorPoint_m == null)
                return base.OnTimer(ticks);

			string title = $"{From.EModel.Name + " " + UnicodeStrings.RightArrow()} Mouse Cursor";
			GlobalSingleton.LiveDataHandler.AddData(this, title, "Header", "Mouse Cursor");

			_liveDistanceSettings.liveDistanceResult =
				LiveDistanceProviderGen2.CalculateDistance(this, From, CursorPoint_m, true);

			_waypointLiveDataProducer.ProduceWaypointLiveData(this, From, CursorPoint_m * 100d);

			return base.OnTimer(ticks);
		}


		protected override void getPropertyFlags(PropertyFlags pf)
		{
			base.getPropertyFlags(pf);
			pf.hasVisible = true;
		}

		public override void DrawGL(GLParameters Glp)
		{
			base.DrawGL(Glp);

            if (CursorPoint_m == null)
                return;

            EVector3D c_ptcm = CursorPoint_m * 100d;

			var drawRange = Glp.Camera.Display2D ? _liveDistanceSettings.liveDistanceResult.Range2D_m : _liveDistanceSettings.liveDistanceResult.Range3D_m;
			LiveDistanceProviderGen2.DrawDistanceProvider(Glp, c_ptcm, From?.GetCenterPositionENZ_cm(), drawRange, 
				_liveDistanceSettings.liveDistanceResult.GridBearing_deg, _liveDistanceSettings);
        }

		public override void Notify(NotificationType nEvent, Object o)
		{
			if (nEvent == NotificationType.OnNewProjectLoaded)
			{
				// Rebuilds the name so the label shows From after a project load.
				UpdateInfo();
			}
			base.Notify(nEvent, o);
		}
		public override bool IsValidData()
		{
			if (From == null || !From.IsValidData()) return false;
			return true;
		}


		private class SelectLine : AutoForm.Host
		{
			public NMReference<E3DLink> From = new NMReference<E3DLink>();
			public void ExposeGui(Handler v)
			{
				AutoFormObjectSelecter.Selectable(v, nameof(From), From, nameof(From), true); 
			}
		}
	};
}
