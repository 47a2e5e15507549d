/*
 * Wraps one SensorSettings record as a selectable model item and lists its sensor type, sequence
 * number and parameters in the info window and the dynamic grid. The wrap method stores the record
 * and sets the item's name, and getInfo and requestValues read ss without a null check, so wrap
 * has to run before them. Only integer parameters are queued as requests on the given RovControl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using System.Drawing.Drawing2D;

using gl = CaltaTec.eGl;
using System.Windows.Forms;
using static SelroNor.InfoWindow;
using SelroNor;
using System.Text;
using NaviScanCommunication;
using Alvetro.Common.ESerializer;
using EUtils = Alvetro.Utils.EUtil;

namespace NaviModel
{
	class NMSensorSettings : ENMSelectable
	{
		public SensorSettings ss;
		
		public override void getInfo(InfoWindowItems q)
		{
			q.addString("Sensor", NaviScanPackages.getSensorType(ss.sensor.type));
			q.addString("Number", ss.sensor.seq.ToString());
			// Each parameter goes to both overloads, and C# picks the overload from the static
			// type of the cast.
			foreach(var item in ss.parameters)
			{
				// Each parameter is tried as both types; the wrong cast yields null and is
				// skipped.
				getInfo(item as SensorSettings.FloatParam, q);
				getInfo(item as SensorSettings.IntParam, q);
			}
		}
		
		private void getInfo(SensorSettings.FloatParam p, InfoWindowItems q)
		{
			// A null here means the parameter was not this subtype, so it adds nothing.
			if(p == null) return;
			string name = HumanReadable.SensorSettingParam(p.param_id);
			q.addString(name + " writable", p.writable ? "YES" : "NO");
			q.addString(name + " min", p.min.ToString());
			q.addString(name + " max", p.max.ToString());
		}

		private void getInfo(SensorSettings.IntParam p, InfoWindowItems q)
		{
			if(p == null) return;
			string name = HumanReadable.SensorSettingParam(p.param_id);
			q.addString(name + " writable", p.writable ? "YES" : "NO");
			q.addString(name + " min", p.min.ToString());
			q.addString(name + " max", p.max.ToString());
		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			// This method skips all sensor rows while ss is unset.
			if(ss != null)
			{
				dgc.addStringReadOnly("Sensor", NaviScanPackages.getSensorType(ss.sensor.type));
				dgc.addStringReadOnly("Number", ss.sensor.seq.ToString());
				dgc.addCategory("Parameters");
				// OfType filters out float parameters and any null entries.
				foreach(var item in ss.parameters.OfType<SensorSettings.IntParam>())
				{
					string name = HumanReadable.SensorSettingParam(item.param_id);
					// Values are shown as "?" for integer parameters only.
					dgc.addStringReadOnly(name, "?");
				}
			}
		}

		internal void wrap(SensorSettings ss)
		{
			this.ss = ss;
			// Name is sensor type plus sequence number.
			EModel.Name = NaviScanPackages.getSensorType(ss.sensor.type) + " " + ss.sensor.seq;
		}

		public void requestValues(RovControl rc)
		{
			foreach(var item in ss.parameters)
			{
				// Non-integer parameters arrive as null, which requestIntegerParameter
				// skips.
				requestIntegerParameter(item as SensorSettings.IntParam, rc);
			}
		}

		private void requestIntegerParameter(SensorSettings.IntParam p, RovControl rc)
		{
			if(p == null) return;
			List<byte> param = new List<byte>();
			// BitConverter writes bytes in the machine's byte order, so type and seq take two
			// bytes each, followed by param_id.
			param.AddRange(BitConverter.GetBytes((short)ss.sensor.type));
			param.AddRange(BitConverter.GetBytes((short)ss.sensor.seq));
			param.AddRange(BitConverter.GetBytes(p.param_id));

			string prefix = NaviScanPackages.getSensorType(ss.sensor.type);
			// Random sequence id in the range 0 to 9999.
			ushort seqId = (ushort)DataModel.random.Next(0, 10000);
			// The label joins sensor type, sequence number and parameter name.
			rc.addRequest("Request " + prefix + " " + ss.sensor.seq + " " + HumanReadable.SensorSettingParam(p.param_id), seqId);
		}
	}
}
