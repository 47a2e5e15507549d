/*
 * Base dialog logic for editing an existing virtual buoy. The Buoy constructor copies the buoy's
 * values into text and index fields. ExposeGui binds those fields by ref to AutoForm controls, so
 * user edits land directly in them. CreateBuoySentence joins them into a comma-separated $VATONADD
 * line. Subclasses supply the Edit, Close and buoy-creation behaviour, using the protected timing
 * constants and the delete and create state fields.
 */
using Alvetro.Utils;
using NaviModel.AIS.TCP_Communication;
using System;
using System.Windows.Forms;

using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.RequestSentences;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS
{
	abstract class BuoyEditor : SelroNor.AutoForm.Host
	{
		protected const int waitTimeoutReAdd_s = 20;
		protected const int waitTimeout_s = 5;
		protected const int waitSleep_ms = 25;

		protected BuoySlotInformation slotInformation = null;

		protected enum DELETE_STATES
		{
			UNKNOWN,
			SUCCEEDED,
			FAILED
		}
		protected enum CREATE_STATES
		{
			UNKNOWN,
			SUCCEEDED,
			FAILED
		}
		
		protected SelroNor.AutoForm buoyEditorForm;
		protected Buoy oldBuoy;
		protected Buoy newBuoy;

		private String newBuoyId;
		private String mmsi;
		protected String longitude;
		protected String latitude;
		private Int32 typeIndex;
		private String dimensionA;
		private String dimensionB;
		private String dimensionC;
		private String dimensionD;
		private Int32 powerIndex;
		private Int32 positionAccuracyIndex;
		private String startingHourChannelA;
		private String startingMinuteChannelA;
		private String startingSlotChannelA;
		private String broadcastingIntervalChannelA;
		private String startingHourChannelB;
		private String startingMinuteChannelB;
		private String startingSlotChannelB;
		private String broadcastingIntervalChannelB;
		private String buoyName;
		protected Boolean isActive;

		protected String oldBuoyId;
		/// <summary>
		/// Each starts at UNKNOWN.
		/// </summary>
		protected BuoyEditor.DELETE_STATES deleteState = DELETE_STATES.UNKNOWN;
		protected BuoyEditor.CREATE_STATES createState = CREATE_STATES.UNKNOWN;

		protected abstract void OnEditClick();
		protected abstract void OnCloseClick();
		protected abstract void CreateNewBuoy();

		/// <summary>
		/// Leaves buoyEditorForm null, so ShowDialog on such an instance returns without showing
		/// anything.
		/// </summary>
		public BuoyEditor()
		{
			
		}
		
		public BuoyEditor(Buoy buoy)
		{
			oldBuoy = buoy;

			// Any exception while copying is swallowed. Fields assigned before the throw keep
			// their values and later ones stay at defaults; a null buoy leaves all of them at
			// defaults. The form is still created either way.
			try
			{
                oldBuoyId = buoy.BuoyId.ToString();
                // newBuoyId and mmsi have no control in ExposeGui, so the sentence always carries
                // the original buoy's ID and MMSI.
                newBuoyId = oldBuoyId;
                mmsi = buoy.MMSI.ToString();
                longitude = buoy.Longitude.ToString();
                latitude = buoy.Latitude.ToString();
                typeIndex = buoy.TypeIndex;
                dimensionA = buoy.DimensionA.ToString();
                dimensionB = buoy.DimensionB.ToString();
                dimensionC = buoy.DimensionC.ToString();
                dimensionD = buoy.DimensionD.ToString();
                powerIndex = buoy.PowerIndex;
                positionAccuracyIndex = buoy.PositionAccuracyIndex;
                startingHourChannelA = buoy.StartingHourChannelA.ToString();
                startingMinuteChannelA = buoy.StartingMinuteChannelA.ToString();
                startingSlotChannelA = buoy.StartingSlotChannelA.ToString();
                broadcastingIntervalChannelA = buoy.BroadcastingIntervalChannelA.ToString();
                startingHourChannelB = buoy.StartingHourChannelB.ToString();
                startingMinuteChannelB = buoy.StartingMinuteChannelB.ToString();
                startingSlotChannelB = buoy.StartingSlotChannelB.ToString();
                broadcastingIntervalChannelB = buoy.BroadcastingIntervalChannelB.ToString();
                buoyName = buoy.BuoyName;
                isActive = buoy.IsActive;
                slotInformation = buoy.SlotInformation;
            }
            catch (Exception)
			{
            }

			buoyEditorForm = new SelroNor.AutoForm(this, "Edit Virtual Buoy");
        }

		public void ExposeGui(SelroNor.AutoControl.Handler handler)
		{
			// Values are bound by ref, so what the user types replaces the copied text with no
			// validation at this point.
			handler.String("Buoy Name", ref buoyName, null, true);
			handler.String("Longitude", ref longitude, null, true);
			handler.String("Latitude", ref latitude, null, true);
			handler.Combo("Type", ref typeIndex, Constants.TypeChoices);
			handler.String("Dimension A", ref dimensionA, null, true);
			handler.String("Dimension B", ref dimensionB, null, true);
			handler.String("Dimension C", ref dimensionC, null, true);
			handler.String("Dimension D", ref dimensionD, null, true);
			handler.Combo("Power", ref powerIndex, Constants.PowerChoices);
			handler.Combo("Position Accuracy", ref positionAccuracyIndex, Constants.PositionAccuracyChoices);
			handler.String("Starting hour for A", ref startingHourChannelA, null, true);
			handler.String("Starting minute for A", ref startingMinuteChannelA, null, true);
			handler.String("Starting slot for A", ref startingSlotChannelA, null, true);
			handler.String("Slot interval A(seconds)", ref broadcastingIntervalChannelA, null, true);
			handler.String("Starting hour for B", ref startingHourChannelB, null, true);
			handler.String("Starting minute for B", ref startingMinuteChannelB, null, true);
			handler.String("Starting slot for B", ref startingSlotChannelB, null, true);
			handler.String("Slot interval B(seconds)", ref broadcastingIntervalChannelB, null, true);
			handler.Buttons("", new string[] { "Edit", "Close" }, onButtonClick);
		}

		private void onButtonClick(int buttonIndex)
		{
			switch (buttonIndex)
			{
				case 0:
					OnEditClick();
					break;
				case 1:
					OnCloseClick();
					break;
			}
		}

	


		/// <summary>
		/// Field order is fixed: ID, MMSI, converted longitude and latitude, type index, four
		/// dimensions, and power mapped through Constants.PowerChoiceIndexing rather than sent as
		/// its index. Then come the position-accuracy index and the A and B schedules, whose
		/// intervals in seconds are turned into slot intervals by Utility. The buoy name is last,
		/// followed by a trailing comma.
		/// </summary>
		protected String CreateBuoySentence()
		{
			String convertedLon = ConvertLatLong(longitude);
			String convertedLat = ConvertLatLong(latitude);

			String sentence = String.Join(",", "$VATONADD", newBuoyId,
					mmsi, convertedLon, convertedLat, typeIndex.ToString(),
					dimensionA, dimensionB, dimensionC, dimensionD,
					Constants.PowerChoiceIndexing[powerIndex], positionAccuracyIndex.ToString(),
					startingHourChannelA, startingMinuteChannelA, startingSlotChannelA,
					Utility.BroadcastingIntervalToSlotInterval(broadcastingIntervalChannelA).ToString(), startingHourChannelB, startingMinuteChannelB,
					startingSlotChannelB, Utility.BroadcastingIntervalToSlotInterval(broadcastingIntervalChannelB).ToString(), buoyName) + ",";

			return sentence;
		}

		private String ConvertLatLong(String value)
		{
			// A parse result of -1 skips conversion and is sent as "-1". An entered value of
			// exactly -1 takes the same path.
			Double valueAsDouble = Utility.String2Double(value);
			if(valueAsDouble != -1)
			{
				return Utility.ConvertLatLong(valueAsDouble).ToString();
			}
			else
			{
				return valueAsDouble.ToString();
			}
		}

		public void ShowDialog(Form parent)
		{
			// Null only when the parameterless constructor was used.
			if (buoyEditorForm == null)
				return;

			buoyEditorForm.ShowDialogNoOkCancel(parent);
		}
	}
}
