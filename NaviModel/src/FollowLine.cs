/*
 * Simulates a position moving along a chosen line and publishes it as live data. OnTimer reloads
 * the line and its cumulative distances whenever the line's hash changes. At the set step
 * frequency it advances the distance along the line by stepTime_s * speed_mps. setdal stores that
 * distance, restarts the step clock and calls postToLiveData, which interpolates the position and
 * heading, adds uniform noise and posts X, Y, Z, DAL and Heading. s_onFollowLine ties a new
 * instance to a user-picked digitized line and to a waypoint whose easting, northing, depth and
 * gyro links read those channels.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.Utils;
using CaltaTec;
using SelroNor;
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Utils.LiveData;
using Alvetro.Utils;
using WeifenLuo.WinFormsUI.Docking;

namespace NaviModel
{
	/// <summary>
	/// Creates a self-followed vehicle, which moves along a line.
	/// Useful for testing.
	/// </summary>
	internal class FollowLine : ENMSelectable
	{
		/// <summary>
		/// Only this reference and the speed, frequency and noise values are serialized. v and vdal
		/// are derived from it in OnTimer.
		/// </summary>
		private NMReference<ENMSelectable> line=new NMReference<ENMSelectable>();
		private List<EVector3D> v;
		private List<double> vdal;
		/// <summary>
		/// MinValue makes the first isStepTime call succeed at once.
		/// </summary>
		private DateTime tlast=DateTime.MinValue;
		private double stepFrequency_Hz = 1;
		private double speed_mps = 1;
		public double _currentdal_m=0;
		private double noisexy_m;
		private double noisez_m;

		private class SettingsPanel : Host
		{
			FollowLine host;


			public SettingsPanel(FollowLine h)
			{
				host = h;
			}

			/// <summary>
			/// The sliders bind by ref straight to the host's fields. "-" and "+" move the distance
			/// with Geometry.naturalStep by -10 or 10 and post it at once through setdal.
			/// </summary>
			public void ExposeGui(Handler v)
			{
				v.JekRow("DAL")
					.label(rr)
					.button("-", onm)
					.button("+", onp);

				v.Slider("Speed", ref host.speed_mps, 0.1, 2.0, false, true, "m/s");
                v.Slider("Frequency", ref host.stepFrequency_Hz, 0.5, 10.0, true, true, "Hz");
                v.SliderWithXYUnit("Noise H", ref host.noisexy_m, 0, 1.0, 1.0, false);
                v.SliderWithXYUnit("Noise V", ref host.noisez_m, 0, 1.0, 1.0, false);
                v.Button("Bring here", onBringHere);

				v.KRow("QW1")
					.button("Reset", onReset);
			}

			void onBringHere()
			{
				host.onBringHere();
			}


			void onReset(String obj)
			{
				host.onRestart();
			}

			void onm(string obj)
			{
				double r = Geometry.naturalStep(host.currentdal_m, -10);
				host.setdal(r);
			}

			void onp(string obj)
			{
				double r = Geometry.naturalStep(host.currentdal_m, 10);
				host.setdal(r);
			}

			void rr(LabelSettings s, int i)
			{
				s.text = EUtil.FormatWithXYUnit(host.currentdal_m);
			}
		}

		private SettingsPanel settings;

		/// <summary>
		/// 2 Hz gives 0.5 s. A frequency of 0 gives positive infinity, so isStepTime would never
		/// fire.
		/// </summary>
		private double stepTime_s
		{
			get
			{
				return 1 / stepFrequency_Hz;
			}
		}

		public double currentdal_m
		{
			get
			{
				return _currentdal_m;
			}
		}

		public FollowLine()
		{
			settings = new SettingsPanel(this);
		}

		/// <summary>
		/// Resetting tlast means a manual jump is followed by a full step period before the next
		/// automatic step.
		/// </summary>
		private void setdal(double d)
		{
			_currentdal_m = d;

			tlast = DateTime.UtcNow;

			postToLiveData();
		}

		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);
			ser.SerializeReference(line, nameof(line));
			ser.SerializeDouble(ref stepFrequency_Hz, nameof(stepFrequency_Hz));
			ser.SerializeDouble(ref speed_mps, nameof(speed_mps));
			ser.SerializeDouble(ref noisexy_m, nameof(noisexy_m),0.0);
			ser.SerializeDouble(ref noisez_m, nameof(noisez_m),0.0);
		}
		/// <summary>
		/// 0 when no line is set, so removing the target also changes the value checked in OnTimer.
		/// </summary>
		private int linehash
		{
			get
			{
				return line.Target?.getPolylineCollectionHash() ?? 0;
			}
		}

		public override void GetTreeNodeInfo(TreeNodeInfo tni)
		{
			base.GetTreeNodeInfo(tni);

			String error = getError();
			if (error != null)
			{
				tni.status_bulps.Add(StatusBulbs.Type.warning, error);
			}
		}

		/// <summary>
		/// Reads the cached v, so it reflects the line as of the last reload in OnTimer.
		/// </summary>
		private string getError()
		{
			if (v==null)
			{
				return "No line selected";
			}
			if (v.Count<2)
			{
				return "Line has less than two points";
			}
			return null;
		}

		public override void GetContextMenuItems(System.Windows.Forms.ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);

			new ContextWrap(this, items)
				.add("Restart", onRestart);
		}


		private void onRestart()
		{
			setdal(0);
		}

		/// <summary>
		/// Returns without change when there is no target point or camera. It finds the segment
		/// index n and fraction r nearest the camera's position and viewing direction, and turns
		/// them into a distance along the line through vdal.
		/// </summary>
		private void onBringHere()
		{
			var wr = GlobalSingleton.getTargetENZ_cm();
			if (wr is null)
			{
				return;
			}

			ECamera cam = GlobalSingleton.glp?.Camera;
			if (cam==null)
			{
				return;
			}

			ETouchTree<EVector3D> tm = new ETouchTree(v, 1);

			tm.FindNearestAlong(cam.PositionENZ_cm, cam.m_CamZ,out int n, out double r);

			double dal= Geometry.pointAlongLine(vdal, n, r);

			setdal(dal);
		}


		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addSingleLine("Line to follow", line);
			dgc.addDouble("Step frequency", nameof(stepFrequency_Hz), "Hz");
			dgc.addDouble("Speed", nameof(speed_mps), "mps");
			dgc.addDoubleWithXYUnit("Noise H", nameof(noisexy_m));
			dgc.addDoubleWithZUnit("Noise V", nameof(noisez_m));
		}


		/// <summary>
		/// The line is reloaded before stepping, so postToLiveData works on the current v and vdal.
		/// A step at 1 m/s and 2 Hz adds 0.5 m. Refresh runs only when the error text changes.
		/// </summary>
		public override bool OnTimer(int ticks)
		{
			var bUpdated = base.OnTimer(ticks);


			if (
				DirtyCheck.begin(this, "w")		//flag and token are arbitrary
					.add(linehash)
					.isDirty()
				)
			{
				v = line.Target?.getPolylineCollectionLine();
				vdal = Geometry.calculateDal(v);
				bUpdated = true;
			}

			if (isStepTime())
			{
				setdal(_currentdal_m + stepTime_s * speed_mps);
				bUpdated = true;
			}

			if (DirtyCheck.begin(this, "status")
				.add(getError())
				.isDirty()
				)
			{
				Refresh();
			}

			return bUpdated;
		}

		/// <summary>
		/// Succeeds at most once per step period and restarts the period when it does.
		/// </summary>
		private bool isStepTime()
		{
			DateTime tnow = DateTime.UtcNow;
			if ((tnow - tlast).TotalSeconds < stepTime_s)
			{
				return false;
			}
			tlast = tnow;
			return true;
		}

		public override ViewDefinition[] GetViewDefinitions()
		{
			return new ViewDefinition[]
			{
				new ViewDefinition(this, "Follow line", 0, DockState.DockRightAutoHide)
			};
		}

		public override Host GetSettings(int settings)
		{
			return this.settings;
		}

		/// <summary>
		/// Past the line's end the distance wraps to 0, so the marker loops. The point is linearly
		/// interpolated between v[i2] and v[i2+1] by r2, and the heading is that segment's
		/// direction. Without a usable line, x, y, z and h stay NaN, and the added noise leaves
		/// them NaN.
		/// </summary>
		private void postToLiveData()
		{
			double x = double.NaN;
			double y= double.NaN;
			double z = double.NaN;
			double h = double.NaN;

			if(v!=null && v.Count>1)
			{
				if(currentdal_m> vdal.Last())
				{
					_currentdal_m = 0;
				}

				Geometry.PointAlongLine(vdal, currentdal_m, out int i2, out double r2);

				EVector3D w = (v[i2 + 1] - v[i2]) * r2 + v[i2];
				EVector3D e = v[i2 + 1] - v[i2];
				x = w.x;
				y = w.y;
				z = w.z;
				h = e.heading();
			}

			// Each value is uniform in [-noise, +noise]. X and Y share the horizontal amount and Z
			// uses the vertical one.
			double noiseX = (DataModel.random.NextDouble() * 2 - 1) * noisexy_m;
			double noiseY = (DataModel.random.NextDouble() * 2 - 1) * noisexy_m;
			double noiseZ = (DataModel.random.NextDouble() * 2 - 1) * noisez_m;

			x += noiseX;
			y += noiseY;
			z += noiseZ;



			var local_time = DateTime.Now;
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, x, "X", "Simulating", local_time);
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, y, "Y", "Simulating", local_time);
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, z, "Z", "Simulating", local_time);
			GlobalSingleton.LiveDataHandler.AddDoubleWithXYUnit(this, _currentdal_m, "DAL", "Simulating", local_time);
			GlobalSingleton.LiveDataHandler.AddData(this, h, "Heading", "Simulating", "deg", local_time);
		}

		/// <summary>
		/// The waypoint's links read this instance's "X", "Y", "Z" and "Heading" channels, so the
		/// waypoint moves with the simulated position.
		/// </summary>
		public static void s_onFollowLine(logWindowParams parameters)
		{
			if (!NMUtil.getInitialHostLineFromUser(out EDigitizedLine line, "Follow line"))
			{
				return;
			}

			FollowLine fl = new FollowLine();

			fl.line.Target = line;
            Waypoint mark = new Waypoint();


			mark.EModel.Name = "K";

			mark.SetEastingLink(fl, "X");
			mark.SetNorthingLink(fl, "Y");
			mark.SetDepthLink(fl, "Z");
			mark.SetGyroLink(fl, "Heading");


			GlobalSingleton.DataModel.GetCurrentWaypointContainer(true).AddWayPoint(mark);
			GlobalSingleton.DataModel.GetLiveDataManager(true).AddChild(fl);

			fl.OpenToolWindows();
			fl.Select(fl);

		}

	}
}
