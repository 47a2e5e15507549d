/*
 * Mission type that talks to the vehicle through an exporter. It stores a send-over-TCP flag,
 * which is serialized and passed to MissionPlanExportSaberTooth. Instruments are loaded lazily
 * from the configured instrument file. When one behavior follows another, a ChangeRoute finished
 * event is added to the earlier one. The vessel configuration's IP address, port and instrument
 * file are exposed in the settings dialogs and in the property grid, which shows them only under a
 * MissionVehicle parent. OnNewMissionSettings replaces the parent vehicle's configuration with
 * defaults before building its fields.
 */
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.BusinessLogic;
using NaviModel.MissionPlan.Datamodel;
using NaviModel.MissionPlan.Datamodel.MissionPlanning.VesselConfigurations;
using NaviModel.MissionPlan.ExportBehaviors;
using NaviModel.MissionPlan.MissionTypes;
using NaviModel.RovMission;
using System;
using System.Collections.Generic;
using Alvetro.Common.ESerializer;
using SelroNor;
using System.Linq;
using Alvetro.Utils;
using System.IO;
using NaviModel.ActionItems;
using static SelroNor.AutoControl;

namespace NaviModel.MissionPlan.MissionTypes
{
	public class SaberTooth : Mission
	{
		/// <summary>
		/// True unless the bool constructor sets it; serialized, and handed to the exporter.
		/// </summary>
		private bool doSendOnTCP = true;
		/// <summary>
		/// Radio choice kept between calls: 0, 1 and 2 stand for the v1 file, the v2 file and a
		/// custom file.
		/// </summary>
		private int instrumentConfigSelectedIndex = 0;

		public SaberTooth()
		{
		}

		public SaberTooth(bool doSendOnTCP)
		{
			this.doSendOnTCP = doSendOnTCP;
		}

		protected override Mission returnSpecificInstanceOfMyself()
		{
			return new SaberTooth();
		}

		public override void SetInstruments()
		{
			_instruments = ReadInstruments();
		}

		/// <summary>
		/// The current _instruments list is passed along with the configured file name.
		/// </summary>
		private List<RovInstrument> ReadInstruments()
		{
			return InstrumentReader.ReadInstruments(vesselConfiguration.InstrumentConfigurationFileName, _instruments);
		}

		/// <summary>
		/// Reads only when the list is null or empty and caches the result, so an empty read is
		/// retried on the next access.
		/// </summary>
		public override List<RovInstrument> PredefinedInstruments
		{
			get
			{
				if (_instruments != null && _instruments.Any()) return _instruments;
				return _instruments = ReadInstruments();
			}
		}

		/// <summary>
		/// After the base link, a FinishedEvent is added to the earlier behavior when the current
		/// item is a MissionBehavior. A non-null lastBehavior of another type makes the cast null
		/// and the Add throw.
		/// </summary>
		protected override void AddEvent(MissionControlItem lastBehavior, MissionControlItem currentBehavior)
		{
			base.AddEvent(lastBehavior, currentBehavior);

			var missionRoute = currentBehavior as MissionBehavior;

			if (missionRoute != null && lastBehavior != null)
			{
				var lastItem = lastBehavior as MissionBehavior;
				lastItem.EModel.sabertoothEvents.Add(new FinishedEvent()
				{
					EventAction = SaberToothEvent.SaberToothEventAction.ChangeRoute,
					Mission = this,
					MissionName = this.EModel.Name,
					MissionRouteRef = new NMReference<MissionBehavior>() { Target = missionRoute },
					Name = "Finished Event",
				});
			}
		}



		public override List<Type> GetExportTypes()
		{
			var result = new List<Type>();

			result.Add(typeof(NaviModel.MissionPlan.Behaviors.iSaberToothBehavior));

			return result;
		}

		public static String s_GetTypeName()
		{
			return "SaberTooth";
		}

		public override String GetTypeName()
		{
			return s_GetTypeName();
		}

		/// <summary>
		/// Exports only; nothing is sent from here.
		/// </summary>
		protected override void GetUploadActions(ENMSelectable sel, ActionCollection ac)
		{
			string iconName = "Export_darktheme_32";
			string uploadMissionName = "Upload Mission";
			ac.Add(uploadMissionName, () =>
			{
				OnExport(sel);
			}, iconName)
			.SetVisible(true);
		}



		public override void OnSettings(Handler v)
		{
			base.OnSettings(v);

			// validationResult is computed once, from the address held when this field is built.
			v.String("SaberTooth IP Address",
			getValue: () =>
			{
				return vesselConfiguration.IPAddress;
			},
				setValue: (value) =>
				{
					vesselConfiguration.IPAddress = value;
				},
						validationResult: string.IsNullOrEmpty(vesselConfiguration.IPAddress)
						|| !System.Net.IPAddress.TryParse(vesselConfiguration.IPAddress, out _)
						? "It must be a valid IP Address"
						: null,
				wideLabel: true);
			v.Int("Port", () => { return vesselConfiguration.Port; }, (value) => { vesselConfiguration.Port = value; });

			v.Section("Instruments");

		}

		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);

			dgc.addCategory("SaberTooth Server");

			var parent = getParent<MissionVehicle>(); // Only show for vehicle, not for goalsetting.
			if (parent != null)
			{
				dgc.addString("IP Address", vesselConfiguration, "IPAddress");
				dgc.addInt("Port", vesselConfiguration, "Port", "", 1, "");

			}
		}

		/// <summary>
		/// The flag is handled before the base fields, by ref so the same call can read it as well
		/// as write it.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			ser.SerializeBool(ref doSendOnTCP, "doSendOnTCP");
			base.Serialize(ser);
		}

		public override IMissionPlanExport GetExport(ENMSelectable s)
		{
			return new MissionPlanExportSaberTooth(s, doSendOnTCP);
		}

		public override BehaviourEvents GetBehaviorEvents()
		{
			return new SaberToothEvents(this);
		}

		/// <summary>
		/// The parent vehicle gets fresh default settings, including the v1 instrument file, before
		/// the address and port fields are built.
		/// </summary>
		public override void OnNewMissionSettings(Handler v)
		{
			base.OnNewMissionSettings(v);
			getParent<MissionVehicle>().VesselConfiguration = new VesselConfiguration()
			{
				IPAddress = "127.0.0.1",
				Port = 1234,
				MissionType = typeof(SaberTooth),
				InstrumentConfigurationFileName = "SaberToothV1.xml",
			};

			v.String("SaberTooth IP Address",
			getValue: () =>
			{
				return vesselConfiguration.IPAddress;
			},
				setValue: (value) =>
				{
					vesselConfiguration.IPAddress = value;
				},
						validationResult: string.IsNullOrEmpty(vesselConfiguration.IPAddress)
						|| !System.Net.IPAddress.TryParse(vesselConfiguration.IPAddress, out _)
						? "It must be a valid IP Address"
						: null,
				wideLabel: true);
			v.Int("Port", () => { return vesselConfiguration.Port; }, (value) => { vesselConfiguration.Port = value; });
			ExposeGuiAddInstrumentConfiguration(ref v);
		}

		/// <summary>
		/// Maps the radio index to an instrument file name. For the custom choice, a name that is
		/// not .xml, or that is one of the two predefined files, is replaced by a starting folder
		/// for the chooser. After the chooser, only the file name is kept: a chosen path ending in
		/// Custom.xml is stored as Custom.xml.
		/// </summary>
		public void ExposeGuiAddInstrumentConfiguration(ref Handler v)
		{
			//Choose instrument configuration file.
			int selectedIndex = instrumentConfigSelectedIndex;

			v.Radio("Instrument configuration file", ref selectedIndex, new List<string>() { "Sabertooth v1", "Sabertooth v2", "Custom" });
			instrumentConfigSelectedIndex = selectedIndex;
			if (selectedIndex == 0)
			{
				vesselConfiguration.InstrumentConfigurationFileName = "SaberToothV1.xml";
			}
			else if (selectedIndex == 1)
			{
				vesselConfiguration.InstrumentConfigurationFileName = "SaberToothV2.xml";
			}
			else if (selectedIndex == 2)
			{
				//If the file is not an .xml file or is one of the predefined files, set to directory of programdata/MissionConfigFiles.
				if (!Path.GetExtension(vesselConfiguration.InstrumentConfigurationFileName).Equals(".xml", StringComparison.OrdinalIgnoreCase)
					|| vesselConfiguration.InstrumentConfigurationFileName == "SaberToothV1.xml"
					|| vesselConfiguration.InstrumentConfigurationFileName == "SaberToothV2.xml"  )
				{
					// GetDirectoryName takes the parent of the program data folder, and
					// MissionConfigFiles is appended to it.
					vesselConfiguration.InstrumentConfigurationFileName = Path.Combine(Path.GetDirectoryName(EUtil.GetProgramDataFolder()), "MissionConfigFiles");
				}

				string filter = "";
				v.File(() => vesselConfiguration.InstrumentConfigurationFileName,
					(string value) => { vesselConfiguration.InstrumentConfigurationFileName = value; },
					"Choose file",
					filter,
					wideLabel: true);

				vesselConfiguration.InstrumentConfigurationFileName = Path.GetFileName(vesselConfiguration.InstrumentConfigurationFileName);
			}
		}

	}
}
