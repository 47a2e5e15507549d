/*
 * Shows a read-only window that lists one buoy's properties as header and label pairs. ExposeGui
 * builds the rows, turning index fields into text through the Constants choice arrays and
 * zero-padding the start minutes, and Show opens the form over the main form.
 */
using SelroNor;
using static SelroNor.AutoControl;
using System;

namespace NaviModel.AIS
{
    internal class BuoyPropertyWindow : AutoForm.Host
    {
        AutoForm buoyPropertyWindow;

        Buoy buoy;

        public BuoyPropertyWindow(Buoy buoy)
        {
            this.buoy = buoy;

            buoyPropertyWindow = new AutoForm(this, "Buoy Properties", 300, false, null, null, 600);
        }

        /// <summary>
        /// All rows are built inside one try block. An exception, for example an index outside a
        /// Constants choice array, ends the list at that row and is swallowed, so only the rows
        /// before it appear.
        /// </summary>
        public void ExposeGui(Handler handler)
        {
            try
            {
                LabelAndHeader(handler, "Id", buoy.BuoyId.ToString());
                LabelAndHeader(handler, "MMSI", buoy.MMSI);
                LabelAndHeader(handler, "Name", buoy.BuoyName);
                LabelAndHeader(handler, "Longitude", buoy.Longitude.ToString());
                LabelAndHeader(handler, "Latitude", buoy.Latitude.ToString());
                LabelAndHeader(handler, "Northing", buoy.Northing.ToString());
                LabelAndHeader(handler, "Easting", buoy.Easting.ToString());
                LabelAndHeader(handler, "Type", Constants.TypeChoices[buoy.TypeIndex]);
                LabelAndHeader(handler, "Dimension A", buoy.DimensionA.ToString());
                LabelAndHeader(handler, "Dimension B", buoy.DimensionB.ToString());
                LabelAndHeader(handler, "Dimension C", buoy.DimensionC.ToString());
                LabelAndHeader(handler, "Dimension D", buoy.DimensionD.ToString());
                LabelAndHeader(handler, "Power", Constants.PowerChoices[buoy.PowerIndex]);
                LabelAndHeader(handler, "Position Accuracy", Constants.PositionAccuracyChoices[buoy.PositionAccuracyIndex]);
                // Only the minute is padded: hour 7 and minute 5 display as "7:05".
                LabelAndHeader(handler, "Start Time A", buoy.StartingHourChannelA.ToString() + ":" + GetFormattedStartMinuteString(buoy.StartingMinuteChannelA.ToString()));
                LabelAndHeader(handler, "Start Slot A", buoy.StartingSlotChannelA.ToString());
                LabelAndHeader(handler, "Slot Interval A", "Once every " + buoy.SlotIntervalChannelA.ToString() + " slots");
                LabelAndHeader(handler, "Broadcasting Interval A", "Once every " + buoy.BroadcastingIntervalChannelA.ToString() + " seconds");
                LabelAndHeader(handler, "Start Time B", buoy.StartingHourChannelB.ToString() + ":" + GetFormattedStartMinuteString(buoy.StartingMinuteChannelB.ToString()));
                LabelAndHeader(handler, "Start Slot B", buoy.StartingSlotChannelB.ToString());
                LabelAndHeader(handler, "Slot Interval B", "Once every " + buoy.SlotIntervalChannelB.ToString() + " slots");
                LabelAndHeader(handler, "Broadcasting Interval B", "Once every " + buoy.BroadcastingIntervalChannelB.ToString() + " seconds");
                LabelAndHeader(handler, "Is Active", buoy.IsActive.ToString());
                LabelAndHeader(handler, "Consistency state", buoy.ConsistencyState.ToString());
                LabelAndHeader(handler, "Is Always On", buoy.IsAlwaysOn.ToString());
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The header text also serves as the label's key, so two rows with the same header share a
        /// key.
        /// </summary>
        private void LabelAndHeader(Handler handler, string header, string text)
        {
            handler.LabelHeader(header);
            handler.Label(header, text, false);
        }

        /// <summary>
        /// A one-character minute gets a leading zero ("5" becomes "05"); longer strings such as
        /// "12" are returned unchanged.
        /// </summary>
        private string GetFormattedStartMinuteString(string startMinute)
        {
            if (startMinute.Length == 1)
            {
                return "0" + startMinute;
            }
            return startMinute;
        } 

        public void Show()
        {
            buoyPropertyWindow.Show(GlobalSingleton.MF, true);
        }
    }
}
