/*
 * Keeps the uncertainty settings of each vessel instrument, each one persisted as a text settings
 * file under the program data folder. The constructor creates one Instrument per eligible sensor
 * type, plus a single position instrument and a single echosounder. For every one it loads the
 * file and immediately writes it back. The getters hand out these same objects, so changes made
 * through them reach disk only when save() is called.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel.TPUTPE
{
	class TPEVesselSetup
	{
		/// <summary>
		/// Subclasses extend ListSettings by calling the base first, so the instrument name is
		/// handled before their own values; each call passes the field's current value as its
		/// default.
		/// </summary>
		public abstract class InstrumentBase : ISettingsObject
		{
			public string m_Name;
			virtual public void ListSettings(ESettingsFile sf)
			{
				sf.String(ref m_Name, "Instrument_Name", m_Name);
			}
				
			/// <summary>
			/// The returned string names the folder the settings file is kept in.
			/// </summary>
			public abstract string getType();
		}

		public class Instrument : InstrumentBase
		{
			public NaviEditBlock.Sensors type;
			public double uncertainty = 0.1;

			public Instrument(string name, NaviEditBlock.Sensors type)
			{
				this.m_Name = name;
				this.type = type;
			}

			public override void ListSettings(ESettingsFile sf)
			{
				base.ListSettings(sf);
				sf.Double(ref uncertainty, "Instrument_Uncertainty", uncertainty);
			}

			public override string getType()
			{
				// Each sensor type gets its own folder, named after the enum value.
				return type.ToString();
			}
		}

		public class PositionInstrument : InstrumentBase
		{
			public double m_PosObservationH = 0.1;
			public double m_PosObservationV = 0.1;

			public override void ListSettings(ESettingsFile sf)
			{
				base.ListSettings(sf);
				sf.Double(ref m_PosObservationH, "Instrument_Horizontal_Uncertainty", m_PosObservationH);
				sf.Double(ref m_PosObservationV, "Instrument_Vertical_Uncertainty", m_PosObservationV);
			}

			public override string getType()
			{
				return "Position";
			}
		}

		public class EcSound : InstrumentBase
		{
			public double m_1_recieveBeamWidth_deg = 2.5;
			public double m_2_transmitBeamWidth_deg = 2.5;
			public double m_3_RangeSampligResolution = 0.025;
			public double m_4_RangeSampligResolutionForPhase_m = 0.025;
			public double m_5_PulseLength_ms = 0.2;
			public double m_6_PhaseDetectionCutOff_deg = 60;
			public double m_7_SamplingSpeed_kHz = 30;
			public bool m_8_UsePhaseDetectionFromData = false;

			public override void ListSettings(ESettingsFile sf)
			{
				base.ListSettings(sf);
				sf.Double(ref m_1_recieveBeamWidth_deg, "Recieve_BeamWidth_deg", m_1_recieveBeamWidth_deg);
				sf.Double(ref m_2_transmitBeamWidth_deg, "Transmit_BeamWidth_deg", m_2_transmitBeamWidth_deg);
				sf.Double(ref m_3_RangeSampligResolution, "RangeSampligResolution", m_3_RangeSampligResolution);
				sf.Double(ref m_4_RangeSampligResolutionForPhase_m, "PhasesamplingResolution", m_4_RangeSampligResolutionForPhase_m);
				sf.Double(ref m_5_PulseLength_ms, "PulseLength_ms", m_5_PulseLength_ms);
				sf.Double(ref m_6_PhaseDetectionCutOff_deg, "PhaseDetectionCutOff", m_6_PhaseDetectionCutOff_deg);
				sf.Double(ref m_7_SamplingSpeed_kHz, "SamplingSpeed_kHz", m_7_SamplingSpeed_kHz);
				sf.Boolean(ref m_8_UsePhaseDetectionFromData, "UsePhaseDetectionData", m_8_UsePhaseDetectionFromData);
			}

			public override string getType()
			{
				return "Echosounder";
			}
		}

		private Dictionary<NaviEditBlock.Sensors, Instrument> instruments;
		private PositionInstrument position_instrument;
		private EcSound echosounder_instrument;

		public TPEVesselSetup(NaviEditBlock NEBlock)
		{
			instruments = new Dictionary<NaviEditBlock.Sensors, Instrument>();
			// Primary_Navigation, Echo, Multibeam and Preferred_Navigation get no entry, and
			// sensors the block has no info for are left out, so the dictionary holds at most one
			// Instrument per remaining type.
			foreach (NaviEditBlock.Sensors sensorType in System.Enum.GetValues(typeof(NaviEditBlock.Sensors)).Cast<NaviEditBlock.Sensors>())
			{
				if (sensorType == NaviEditBlock.Sensors.Primary_Navigation) continue;
				if (sensorType == NaviEditBlock.Sensors.Echo) continue;
				if (sensorType == NaviEditBlock.Sensors.Multibeam) continue;
				if (sensorType == NaviEditBlock.Sensors.Preferred_Navigation) continue;

				var nm = NEBlock.getSensorInfo(sensorType);
				if (nm == null) continue;
				Instrument ins = new Instrument(nm.Name, sensorType);
				instruments[sensorType] = ins;
				init_from_programdata(ins);
			}

			position_instrument = new PositionInstrument();
			// The position instrument takes its name from the primary navigation sensor.
			position_instrument.m_Name = NEBlock.getSensorInfo(NaviEditBlock.Sensors.Primary_Navigation).Name;
			echosounder_instrument = new EcSound();
			// The echosounder takes its name from the first echo mounting.
			echosounder_instrument.m_Name = NEBlock.VesselInfo.getEchoMounting(0).Name;
			init_from_programdata(position_instrument);
			init_from_programdata(echosounder_instrument);
		}

		public Instrument getCurrentDeviceSetup(NaviEditBlock.Sensors sensorType)
		{
			Instrument v;
			if (instruments.TryGetValue(sensorType, out v)) return v;

			// A missing type yields a new default Instrument with a null name and uncertainty 0.1;
			// it is not added to the dictionary, so save() never writes it.
			return new Instrument(null, NaviEditBlock.Sensors.Preferred_Navigation);
		}

		/// <summary>
		/// Loading before saving means an existing file is read and then rewritten, and on the
		/// first run a file is written holding the defaults.
		/// </summary>
		private static void init_from_programdata(InstrumentBase i)
		{
			load(i);
			save(i);
		}

		private static void load(InstrumentBase i)
		{
			ESettingsFile.load(i, getfn(i));
		}

		private static void save(InstrumentBase i)
		{
			ESettingsFile.save(i, getfn(i));
		}

		/// <summary>
		/// The path is program data/TPU/Instruments/getType()/legal form of the name plus .txt; the
		/// folder is created if absent, so both load and save can rely on it.
		/// </summary>
		private static string getfn(InstrumentBase i)
		{
			String dir = Path.Combine(Alvetro.Utils.EUtil.GetProgramDataFolder(), "TPU", "Instruments", i.getType());
			Directory.CreateDirectory(dir);
			var fn = Alvetro.Utils.EUtil.GetLegalFileName(i.m_Name) + ".txt";
			return Path.Combine(dir, fn);
		}

		public EcSound getCurrentEchoSounderSetup()
		{
			return echosounder_instrument;
		}

		public PositionInstrument getCurrentPositionSetup()
		{
			return position_instrument;
		}

		/// <summary>
		/// Writes every stored instrument, then the position and echosounder ones, each through the
		/// static one-argument save overload.
		/// </summary>
		public void save()
		{
			foreach (var i in instruments.Values)
			{
				save(i);
			}
			save(position_instrument);
			save(echosounder_instrument);
		}
	}
}
