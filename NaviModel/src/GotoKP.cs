/*
 * Shows a modal Go to dialog and moves the camera target to the place the user entered. GotoHost
 * starts from the current target in metres, and its validate callback parses each input, setting
 * pos_m and a label message. On OK, onGotoKP converts pos_m to centimetres for SetTarget and logs
 * the move. Input is tried as a timestamp first, then as a single KP value, then as a 2D or 3D
 * position.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using System;
using System.Text;
using Alvetro.Utils;

namespace NaviModel
{
	public class GotoKp
	{
		public static void onGotoKP()
		{
			GotoHost gotoHost=new GotoHost();
			AutoForm af=new AutoForm(gotoHost, "Go to", 300, true);
			if (!af.ShowDialog(GlobalSingleton.MF))
				return;
			// pos_m can be null, for example after a time input whose track lookup failed.
			if (gotoHost.pos_m == null)
				return;
			GlobalSingleton.glp.Camera.SetTarget(gotoHost.pos_m*100.0);
			ENMSelectable.logMovedTo(GlobalSingleton.glp?.Camera);
		}

		class GotoHost: AutoForm.Host
		{
			/// <summary>
			/// Starts at the current camera target in metres, or null when there is no view.
			/// </summary>
			public EVector3D pos_m=GlobalSingleton.getTargetENZ_m(null);
			string message="message";
			string s;
			public void ExposeGui(AutoControl.Handler v)
			{
				v.Label(GlobalUnitScheme.GetKPUnitShortName()+", time or 2D/3D position..");
				v.String("Where to go?", ref s, null, true, validate);
				v.Label("message", message);
			}

			/// <summary>
			/// Returns null to accept the input and an error text otherwise, setting pos_m and the
			/// label message along the way. Non-digits are stripped first, and 14 to 17 remaining
			/// digits are parsed as a timestamp in yyyyMMddHHmmssfff form and looked up on the
			/// track.
			/// </summary>
			private string validate(string input)
			{
				StringBuilder sb=new StringBuilder(100);
				foreach(char ch in input)
				{
					if (ch>='0' && ch<='9')
						sb.Append(ch);
				}
				string nums=sb.ToString();
				// test timestamps first
				DateTime time=DateTime.MinValue;
				if (time==DateTime.MinValue && 14<=nums.Length && nums.Length<=17)
				{
					time=ParsingTool.parseTime(nums, "yyyyMMddHHmmssfff");
				}
				if (time!=DateTime.MinValue)
				{
					this.message="Time";
					pos_m=null;
					var track=GlobalSingleton.DataModel.getTrack(null);
					if (track==null)
						return "No track!";
					var pos_cm=(EVector3D)track.GetPositionForTime(time, false);
					if (pos_cm==null)
						return "Couldn't get position for time";
					pos_m=pos_cm*0.01;
					return null;
				}
				// One number is read as a KP; if it does not parse with the KP unit, the input is
				// still accepted and pos_m keeps its earlier value.
				var ds=Geometry.parseLine(input, 1.0);
				if (ds.Count==1)
				{
					double kp=0;
					if (EUtil.ParseWithKPUnit(input, ref kp))
					{
						message=GlobalUnitScheme.GetKPUnitShortName();
						pos_m=GlobalSingleton.DataModel.KpToPosition(kp);
						if (pos_m==null)
							return "No runline!";
						// z stays in centimetres here, with int.MinValue meaning not found. The
						// survey height at the KP point is tried first, then the current target
						// height, and only a found value replaces pos_m.z.
						double z=int.MinValue;
						if (z==int.MinValue)
						{
							var sv=GlobalSingleton.DataModel.GetSurvey();
							if (sv!=null)
								z=sv.GetFastZ(pos_m.x*100, pos_m.y*100);
						}
						if (z==int.MinValue)
						{
							var gv=GlobalSingleton.getTargetENZ_cm(null);
							if (gv!=null)
								z=gv.z;
						}
						if (z!=int.MinValue)
							pos_m.z=z*0.01;
					}
					return null;
				}
				if (ds.Count==2)
				{
					// Two numbers are taken as x and y, and the current target height in metres is
					// appended as the third value.
					ds.Add(GlobalSingleton.glp.Camera.TargetENZ_cm.z*0.01);
				}
				if (ds.Count==3)
				{
					// Each coordinate goes through the unit scheme to metres.
					double x=GlobalUnitScheme.GetXYValueInMeter(ds[0]);
					double y=GlobalUnitScheme.GetXYValueInMeter(ds[1]);
					double z=GlobalUnitScheme.GetZValueInMeter(ds[2]);
					pos_m=new EVector3D(x, y, z);
					message="Position";
					return null;
				}
				// Any other count of numbers clears the message and rejects the input.
				message="";
				return "Invalid input, please enter "+GlobalUnitScheme.GetKPUnitShortName()+", time or position to go to";
			}
		}
	}
}
