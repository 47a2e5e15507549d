/*
 * Backs a form for creating or editing one virtual AIS buoy and turns its fields into a nav-sim
 * add sentence. A constructor fills the string and index fields in one of two ways: from a newly
 * allocated slot plus a map position cut to about six decimals, or from an existing Buoy. Only the
 * bool constructor builds an AutoForm. ExposeGui binds that form's controls by ref, so its three
 * combos write straight back into the index fields. Derived classes supply OnCreateClick and
 * OnCloseClick, and can use AllowedToCreateBuoy to check transmitter state and
 * CreateNavSimSentence to build the sentence text. Instances listen on the transmitter's shared
 * ResponseParsed event and take answers only while answersAwaited is above zero, raising
 * BuoyCreated or BuoyCreateFailed through GlobalSingleton.MF_BeginInvoke.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Alvetro;
using SelroNor;
using Alvetro.Common.MGeometry;
using static SelroNor.AutoControl;
using NaviModel.AIS.TCP_Communication;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.RequestSentences;
using NaviModel.AIS.NavSimCommunicationProtocol.NavSimSentences.ResponseSentences;

namespace NaviModel.AIS
{
    /// <summary>
    /// Super class to create virtual buoy.
    /// </summary>
    public abstract class BuoyCreater : AutoForm.Host
    {
        /// <summary>
        /// Supplies the buoy id, MMSI and per-channel starting minutes and slots. The bool and
        /// point constructors take a fresh one from BuoySlotHandler.GetSlot, while the Buoy
        /// constructor and SetBuoyInformation reuse the buoy's own.
        /// </summary>
        protected BuoySlotInformation slotInformation;
        /// <summary>
        /// Only the bool constructor assigns this. For every other constructor it stays null, and
        /// ShowDialog then returns without showing anything.
        /// </summary>
        protected AutoForm buoyCreaterForm;
        /// <summary>
        /// Handed to BuoyCreated when a success answer arrives. No member of this class assigns it,
        /// so the value is whatever a derived class stores here.
        /// </summary>
        protected Buoy buoy;
        /// <summary>
        /// Copied as text into the Longitude and Latitude parameters of the add sentence. New buoys
        /// get a truncated current-culture string, and edited buoys get the full ToString of the
        /// buoy's values.
        /// </summary>
        public string                                    longitude;
        public string                                    latitude;
        /// <summary>
        /// Kept as strings because they go into the sentence unchanged. New buoys take them from
        /// slotInformation, edited buoys from the Buoy.
        /// </summary>
        public string                                    startingMinuteChannelA;
        public string                                    startingSlotChannelA;
        public string                                    startingMinuteChannelB;
        public string                                    startingSlotChannelB;
        public string                                    buoyName;
        protected bool                                    slotUsed;
        /// <summary>
        /// One more than the slot id, so slot 0 gives buoy id "1". The error text for the
        /// maximum-exceeded answer says the id must lie between 1 and 30.
        /// </summary>
        public string                                    buoyId;
        /// <summary>
        /// Set only by SetBuoyInformation. After any constructor alone it is still null when
        /// CreateNavSimSentence copies it into VirtualAtoNFlag.
        /// </summary>
        protected string                                    virtualAtoNFlag;
        /// <summary>
        /// Commands this instance has written whose answers have not come yet.
        /// </summary>
        protected int                                    answersAwaited;
        private const string SLOT_INTERVAL_CHANNEL_A = "9750";
        private const string SLOT_INTERVAL_CHANNEL_B = "9750";
        private const string SLOT_INTERVAL_CHANNEL_A_TEST = "100000";
        private const string SLOT_INTERVAL_CHANNEL_B_TEST = "100000";
        public string                                    mmsi;
        /// <summary>
        /// Index into Constants.TypeChoices for the Type combo. CreateNavSimSentence sends the
        /// index number itself as the type.
        /// </summary>
        private int                                     typeIndex;
        private string                                  dimensionA;
        private string                                  dimensionB;
        private string                                  dimensionC;
        private string                                  dimensionD;
        /// <summary>
        /// Index into Constants.PowerChoices for the Power combo. Unlike type and accuracy, it is
        /// translated through Constants.PowerChoiceIndexing before sending, so the sent text need
        /// not equal the index.
        /// </summary>
        private int                                     powerIndex;
        /// <summary>
        /// Index into Constants.PositionAccuracyChoices, sent as its plain number.
        /// </summary>
        private int                                     positionAccuracyIndex;
        /// <summary>
        /// Two-digit UTC hour text; every constructor that sets it uses "00".
        /// </summary>
        private string                                  startingHourChannelA;
        private string                                  slotIntervalChannelA;
        private string                                  startingHourChannelB;
        private string                                  slotIntervalChannelB;

        /// <summary>
        /// Default constructor. Do not use this constructor.
        /// </summary>
        public BuoyCreater()
        {
            // Every constructor subscribes to the transmitter's shared ResponseParsed event, so
            // each instance receives every parsed response, and Transmitter_ResponseParsed passes
            // over those that come while it awaits no answer of its own. Only the form-closed
            // handler unsubscribes, and only this constructor path and the showForm one ever
            // create a form.
            if (BuoyManager.Transmitter != null)
                BuoyManager.Transmitter.ResponseParsed  += this.Transmitter_ResponseParsed;
            // Only the dimension, starting-hour and slot-interval fields get values here.
            // slotInformation, buoyId, mmsi, position and name stay null and the three indexes
            // stay 0, and CreateNavSimSentence would take them as they are unless
            // SetBuoyInformation fills them first.
            this.dimensionA                             = "1";
            this.dimensionB                             = "1";
            this.dimensionC                             = "1";
            this.dimensionD                             = "1";
            this.startingHourChannelA                   = "00";
            this.startingHourChannelB                   = "00";
            this.slotIntervalChannelA                   = "100000";
            this.slotIntervalChannelB                   = "100000";
        }
        /// <summary>
        /// Buoy creater constructor which creates a blank Buoy create form.
        /// </summary>
        /// <param name="showForm">Not used. The form is not shown here; ShowDialog must be called
        /// when the object is created to show the form.</param>
        public BuoyCreater(bool showForm)
        {
            // Unlike the other constructors, this one subscribes without checking
            // BuoyManager.Transmitter, so a transmitter must exist before it is called.
            BuoyManager.Transmitter.ResponseParsed      += this.Transmitter_ResponseParsed;

            // Every instance made this way takes its own slot. For example, a slot with SlotId 4
            // yields buoy id "5" and the slot's MMSI.
            this.slotInformation                        = BuoySlotHandler.GetSlot();
            this.slotUsed                               = false;
            this.buoyId                                 = (this.slotInformation.SlotId + 1).ToString();
            this.mmsi                                   = this.slotInformation.MMSI.ToString();

            // When there is no target position or no geodesy, GetCenterPosition returns a new
            // EVector3D() and its coordinates are used as they stand.
            EVector3D centerPoint                       = GetCenterPosition();
            double centerLon = centerPoint.X;
            this.longitude = "";
            // Truncating the current-culture ToString text keeps roughly six decimal
            // places: a one-digit integer part gives 8 characters (e.g. "5.1234567891" becomes
            // "5.123456"), and a longer integer part gives 9 (e.g. "12.34567891" becomes
            // "12.345678"). Strings shorter than 8 characters are kept whole.
            if (centerLon.ToString().Length < 8)
            {
                this.longitude = centerLon.ToString();
            }
            else if (centerLon.ToString().Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])[0].Length == 1)
            {
                this.longitude = centerLon.ToString().Substring(0, 8);
            }
            else
            {
                // Math.Min keeps an exactly eight-character string with a multi-digit integer
                // part, such as "12.34567", whole; Substring(0, 9) would throw on it.
                this.longitude = centerLon.ToString().Substring(0, Math.Min(9, centerLon.ToString().Length));
            }

            double centerLat = centerPoint.Y;
            this.latitude = "";
            // Latitude is cut with the same three rules. For example, "59.91273412" becomes
            // "59.912734" and "7.5" stays "7.5".
            if (centerLat.ToString().Length < 8)
            {
                this.latitude = centerLat.ToString();
            }
            else if (centerLat.ToString().Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])[0].Length == 1)
            {
                this.latitude = centerLat.ToString().Substring(0, 8);
            }
            else
            {
                this.latitude = centerLat.ToString().Substring(0, Math.Min(9, centerLat.ToString().Length));
            }

            // Defaults for a form-created buoy are type index 30, power index 3, accuracy index 1
            // and a 9750 slot interval on both channels. The point constructor differs, using
            // power index 0 and interval 100000.
            this.typeIndex                              = 30;
            this.dimensionA                             = "1";
            this.dimensionB                             = "1";
            this.dimensionC                             = "1";
            this.dimensionD                             = "1";
            this.powerIndex                             = 3;
            this.positionAccuracyIndex                  = 1;
            this.startingHourChannelA                   = "00";
            this.startingHourChannelB                   = "00";
            this.slotIntervalChannelA                   = "9750";
            this.slotIntervalChannelB                   = "9750";
            // Starting slot and minute come from the allocated slot, so each slot has its own
            // transmit timing on channels A and B.
            this.startingSlotChannelA                   = this.slotInformation.StartingSlotChannelA.ToString();
            this.startingSlotChannelB                   = this.slotInformation.StartingSlotChannelB.ToString();
            this.startingMinuteChannelA                   = this.slotInformation.StartingMinuteChannelA.ToString();
            this.startingMinuteChannelB                   = this.slotInformation.StartingMinuteChannelB.ToString();

            // Passing this as the host lets AutoForm lay out the controls through ExposeGui. The
            // FormClosed subscription is what later unsubscribes from the transmitter and runs
            // OnCloseClick.
            this.buoyCreaterForm                                    = new AutoForm(this, "Create Buoy", width: 300);
            this.buoyCreaterForm.FormClosed                         += BuoyCreaterForm_FormClosed;
        }
        /// <summary>
        /// Constructor which allows the user to edit an existing Buoy's attributes.
        /// </summary>
        /// <param name="buoy">The Buoy object which is to be edited.</param>
        public BuoyCreater(Buoy buoy)
        {
            // Builds no form and calls no GetSlot; the edited buoy keeps its own slot through
            // slotInformation below. Because there is no form, ShowDialog does nothing for this
            // instance and BuoyCreaterForm_FormClosed never runs for it. virtualAtoNFlag is not
            // copied here; SetBuoyInformation copies it.
            if (BuoyManager.Transmitter != null)
                BuoyManager.Transmitter.ResponseParsed  += this.Transmitter_ResponseParsed;

            this.buoyId                                 = buoy.BuoyId.ToString();
            this.mmsi                                   = buoy.MMSI.ToString();
            this.buoyName                               = buoy.BuoyName;
            // Position is copied without the six-decimal truncation, so the full current-culture
            // text of the stored double is kept.
            this.longitude                              = buoy.Longitude.ToString();
            this.latitude                               = buoy.Latitude.ToString();
            this.typeIndex                              = buoy.TypeIndex;
            this.dimensionA                             = buoy.DimensionA.ToString();
            this.dimensionB                             = buoy.DimensionB.ToString();
            this.dimensionC                             = buoy.DimensionC.ToString();
            this.dimensionD                             = buoy.DimensionD.ToString();
            this.powerIndex                             = buoy.PowerIndex;
            this.positionAccuracyIndex                  = buoy.PositionAccuracyIndex;
            this.startingHourChannelA                   = buoy.StartingHourChannelA;
            this.startingMinuteChannelA                 = buoy.StartingMinuteChannelA;
            this.startingSlotChannelA                   = buoy.StartingSlotChannelA.ToString();
            this.slotIntervalChannelA                   = buoy.SlotIntervalChannelA.ToString();
            this.startingHourChannelB                   = buoy.StartingHourChannelB;
            this.startingMinuteChannelB                   = buoy.StartingMinuteChannelB;
            this.startingSlotChannelB                   = buoy.StartingSlotChannelB.ToString();
            this.slotIntervalChannelB                   = buoy.SlotIntervalChannelB.ToString();
            this.slotInformation                        = buoy.SlotInformation;
        }
        /// <summary>
        /// Buoy creater constructor which allows the creation of a blank Buoy object with a given longitude and latitude.
        /// The buoy type, power and position accuracy are set to default values, the dimensions
        /// are set to 1, the channel starting hours are set to 00, and the slot interval for both channels is set to 100000.
        /// The user must edit the information to suit their needs.
        /// </summary>
        /// <param name="point"></param>
        public BuoyCreater(EVector3D point)
        {
            // Subscribes only when a transmitter exists, so this constructor also works with no
            // transmitter set.
            if (BuoyManager.Transmitter != null)
                BuoyManager.Transmitter.ResponseParsed  += this.Transmitter_ResponseParsed;

            this.slotInformation                        = BuoySlotHandler.GetSlot();
            this.slotUsed                               = false;
            this.buoyId                                 = (this.slotInformation.SlotId + 1).ToString();
            this.mmsi                                   = this.slotInformation.MMSI.ToString();
            EVector3D phom;
            // Casting to object makes this a reference null test, passing over any == operator
            // EVector3D may define. With no point, the map's target position is used, as in the
            // bool constructor.
            if ((object)point == null)
            {
                phom = GetCenterPosition();
            }
            else
            {
                // The given point is treated as local east/north and converted to degrees. Without
                // geodesy it is used unconverted, as if it already held longitude in X and
                // latitude in Y.
                var gs = GlobalSingleton.DataModel.GetGeodesy();
                if ((object)gs != null)
                    phom = gs.EN2LonLat_deg(point);
                else
                    phom = point;
            }


            // Same truncation as in the bool constructor, applied to the resolved longitude.
            double centerLon = phom.X;
            this.longitude = "";
            if (centerLon.ToString().Length < 8)
            {
                this.longitude = centerLon.ToString();
            }
            else if (centerLon.ToString().Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])[0].Length == 1)
            {
                this.longitude = centerLon.ToString().Substring(0, 8);
            }
            else
            {
                this.longitude = centerLon.ToString().Substring(0, Math.Min(9, centerLon.ToString().Length));
            }


            // Same truncation, applied to the resolved latitude.
            double centerLat = phom.Y;
            this.latitude = "";
            if (centerLat.ToString().Length < 8)
            {
                this.latitude = centerLat.ToString();
            }
            else if (centerLat.ToString().Split(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator[0])[0].Length == 1)
            {
                this.latitude = centerLat.ToString().Substring(0, 8);
            }
            else
            {
                this.latitude = centerLat.ToString().Substring(0, Math.Min(9, centerLat.ToString().Length));
            }

            this.typeIndex                              = 30;
            this.dimensionA                             = "1";
            this.dimensionB                             = "1";
            this.dimensionC                             = "1";
            this.dimensionD                             = "1";
            // Power index 0 here, against 3 in the bool constructor, so the two creation paths
            // send different power values by default.
            this.powerIndex                             = 0;
            this.positionAccuracyIndex                  = 1;
            this.startingHourChannelA                   = "00";
            this.startingHourChannelB                   = "00";
            // 100000 is the same value as the _TEST slot-interval constants, while the bool
            // constructor uses the 9750 value.
            this.slotIntervalChannelA                   = "100000";
            this.slotIntervalChannelB                   = "100000";
            this.startingSlotChannelA                   = this.slotInformation.StartingSlotChannelA.ToString();
            this.startingSlotChannelB                   = this.slotInformation.StartingSlotChannelB.ToString();
            this.startingMinuteChannelA                 = this.slotInformation.StartingMinuteChannelA.ToString();
            this.startingMinuteChannelB                 = this.slotInformation.StartingMinuteChannelB.ToString();
        }

        /// <summary>
        /// Method to expose the GUI handler for the buoy creater.
        /// </summary>
        /// <param name="handler">The handler belonging to the GUI being constructed.</param>
        public void ExposeGui(Handler handler)
        {
            // Each field is bound by ref. Every string field is read-only, so the Type, Power and
            // Position Accuracy combos are the only inputs, and each writes its selected index
            // back into the matching field.
            handler.String("Buoy ID", ref this.buoyId, readOnly: true);
            handler.String("MMSI", ref this.mmsi, readOnly: true);
            handler.String("Buoy Name", ref this.buoyName, readOnly: true);
            handler.String("Longitude", ref this.longitude, readOnly: true);
            handler.String("Latitude", ref this.latitude, readOnly: true);
            handler.Combo("Type", ref this.typeIndex, Constants.TypeChoices);
            handler.String("Dimension A", ref this.dimensionA, readOnly: true);
            handler.String("Dimension B", ref this.dimensionB, readOnly: true);
            handler.String("Dimension C", ref this.dimensionC, readOnly: true);
            handler.String("Dimension D", ref this.dimensionD, readOnly: true);
            handler.Combo("Power", ref this.powerIndex, Constants.PowerChoices);
            handler.Combo("Position Accuracy", ref this.positionAccuracyIndex, Constants.PositionAccuracyChoices);
            handler.String("Starting hour A(UTC)", ref this.startingHourChannelA, readOnly: true);
            handler.String("Starting minute A(UTC)", ref this.startingMinuteChannelA, readOnly: true);
            handler.String("Starting slot A", ref this.startingSlotChannelA, readOnly: true);
            handler.String("Slot interval A", ref this.slotIntervalChannelA, readOnly: true);
            handler.String("Starting hour B(UTC)", ref this.startingHourChannelB, readOnly: true);
            handler.String("Starting minute B(UTC)", ref this.startingMinuteChannelB, readOnly: true);
            handler.String("Starting slot B", ref this.startingSlotChannelB, readOnly: true);
            handler.String("Slot interval B", ref this.slotIntervalChannelB, readOnly: true);
            // Button order fixes the indexes onButtonClick sees: 0 is Create and 1 is Close.
            handler.Buttons("",
                            new string[] { "Create", "Close" },
                            this.onButtonClick);
        }
        /// <summary>
        /// Method to determine what to do when a button is clicked.
        /// </summary>
        /// <param name="buttonIndex">The index of the button clicked.</param>
        private void onButtonClick(int buttonIndex)
        {

            // Any other index falls through the switch and nothing happens.
            switch (buttonIndex)
            {
                case 0:
                    // The bool result of OnCreateClick is not used here.
                    OnCreateClick();
                    break;
                case 1:
                    // Closing the window runs OnCloseClick once, through BuoyCreaterForm_FormClosed.
                    this.buoyCreaterForm.Close();
                    break;
            }
        }

        /// <summary>
        /// Method to calculate the position to place the buoy.
        /// </summary>
        /// <returns>The longitude and latitude to place the buoy.</returns>
        private EVector3D GetCenterPosition()
        {
            // The target comes back in local east/north metres. A missing target or missing
            // geodesy yields a new EVector3D() instead of a converted position.
            EVector3D middleEN = GlobalSingleton.getTargetENZ_m(null);
            if ((object)middleEN == null) return new EVector3D();

            //convert local grid position to geodetic coordinates
            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            if ((object)geodesy == null) return new EVector3D();

            // X of the result is longitude and Y is latitude in degrees, which the constructors
            // read in that order.
            return geodesy.EN2LonLat_deg(middleEN);
        }
        /// <summary>
        /// Returns 0 when there is no geodesy or no target, and otherwise the longitude part of the
        /// converted target. GetGeodesy is called twice along the way.
        /// </summary>
        private double GetCenterLon()
        {
            EVector3D middleEN = GlobalSingleton.getTargetENZ_m(null);

            //convert local grid position to geodetic coordinates
            if (GlobalSingleton.DataModel.GetGeodesy() != null)
            {
                if (middleEN == null) return 0;

                return GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(middleEN).X;
            }
            else
                return 0;

        }
        /// <summary>
        /// Same as GetCenterLon but returns the latitude component, with 0 for a missing geodesy or
        /// target.
        /// </summary>
        private double GetCenterLat()
        {
            EVector3D middleEN = GlobalSingleton.getTargetENZ_m(null);

            //convert local grid position to geodetic coordinates
            if (GlobalSingleton.DataModel.GetGeodesy() != null)
            {
                if (middleEN == null) return 0;
                return GlobalSingleton.DataModel.GetGeodesy().EN2LonLat_deg(middleEN).Y;
            }
            else
                return 0;

        }
        /// <summary>
        /// Method to check whether a Buoy is allowed to be created.
        /// </summary>
        /// <returns>If a Buoy can be created.</returns>
        protected bool AllowedToCreateBuoy()
        {
            // When fake buoys are allowed, all transmitter checks are skipped. Otherwise the
            // checks run in order: transmitter present, then connected, then GNSS fix received,
            // and the first one that fails ends the method.
            if (BuoyManager.CAN_CREATE_FAKE_BUOY)
            {
                return true;
            }
            if (BuoyManager.Transmitter == null)
            {
                // Only this failure shows no message box. Like the others, it raises
                // BuoyCreateFailed through MF_BeginInvoke, so subscribers run after this method
                // has already returned false.
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    this.BuoyCreateFailed?.Invoke("Transmitter is null.");
                });
                return false;
            }
            if (!BuoyManager.Transmitter.IsConnected())
            {
                // A failed connection check both shows a message box and queues BuoyCreateFailed
                // with a shorter text.
                Alvetro.Utils.EMessageBox.Show("Transmitter is not connected. Operation was not performed.", "Operation not performed");
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    this.BuoyCreateFailed?.Invoke("Transmitter is not connected.");
                });
                return false;
            }
            // Even a connected transmitter is refused until BuoyManager reports a GNSS fix.
            if (!BuoyManager.TransmitterGNNSFixReceived)
            {
                Alvetro.Utils.EMessageBox.Show("Transmitter has not yet received its GNNS fix. Operation was not performed.", "Operation not performed");
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    this.BuoyCreateFailed?.Invoke("Transmitter has not yet received its GNNS fix.");
                });
                return false;
            }
            return true;
        }
        /// <summary>
        /// Method to create a nav-sim formatted buoy create sentence string from the buoy create/edit form input.
        /// </summary>
        /// <returns>The nav-sim formatted buoy create sentence.</returns>
        protected string CreateNavSimSentence()
        {
            // Every field is copied as text. Power is the only one mapped through a table, and
            // type and position accuracy go out as raw index numbers. A null buoyName, as after
            // the bool or point constructor, is copied unchanged.
            string createString = new NavSimSentenceAdd()
            {
                VirtualBuoyId = this.buoyId,
                MMSI = this.mmsi,
                Longitude = this.longitude,
                Latitude = this.latitude,
                Type = this.typeIndex.ToString(),
                DimensionA = this.dimensionA,
                DimensionB = this.dimensionB,
                DimensionC = this.dimensionC,
                DimensionD = this.dimensionD,
                Power = Constants.PowerChoiceIndexing[this.powerIndex],
                PositionAccuracy = this.positionAccuracyIndex.ToString(),
                StartingHourChannelA = this.startingHourChannelA,
                StartingMinuteChannelA = this.startingMinuteChannelA,
                StartingSlotChannelA = this.startingSlotChannelA,
                SlotIntervalChannelA = this.slotIntervalChannelA,
                StartingHourChannelB = this.startingHourChannelB,
                StartingMinuteChannelB = this.startingMinuteChannelB,
                StartingSlotChannelB = this.startingSlotChannelB,
                SlotIntervalChannelB = this.slotIntervalChannelB,
                VirtualBuoyName = this.buoyName,
                VirtualAtoNFlag = this.virtualAtoNFlag,
            }.ConstructSentenceStar() + "\r\n";

            // The appended "\r\n" ends the sentence with carriage return and line feed before it
            // is returned to the caller.
            return createString;
        }
        /// <summary>
        /// Show the creater form as a dialog.
        /// </summary>
        /// <param name="parent">The parent form of the creater dialog.</param>
        public void ShowDialog(Form parent)
        {
            // Only instances built by the bool constructor have a form, so for the others this
            // call does nothing.
            if (buoyCreaterForm == null) return;
            this.buoyCreaterForm.ShowDialogNoOkCancel(parent);
        }
        /// <summary>
        /// Set the information with all Buoy attributes.
        /// </summary>
        /// <param name="buoy">The buoy object whose information is to be displayed.</param>
        public void SetBuoyInformation(Buoy buoy)
        {
            // Same copying as the Buoy constructor, and it also sets virtualAtoNFlag. It neither
            // subscribes nor builds a form, so it can refill an instance made by any constructor.
            this.buoyId                                 = buoy.BuoyId.ToString();
            this.mmsi                                   = buoy.MMSI.ToString();
            this.buoyName                               = buoy.BuoyName;
            this.longitude                              = buoy.Longitude.ToString();
            this.latitude                               = buoy.Latitude.ToString();
            this.typeIndex                              = buoy.TypeIndex;
            this.dimensionA                             = buoy.DimensionA.ToString();
            this.dimensionB                             = buoy.DimensionB.ToString();
            this.dimensionC                             = buoy.DimensionC.ToString();
            this.dimensionD                             = buoy.DimensionD.ToString();
            this.powerIndex                             = buoy.PowerIndex;
            this.positionAccuracyIndex                  = buoy.PositionAccuracyIndex;
            this.startingHourChannelA                   = buoy.StartingHourChannelA;
            this.startingMinuteChannelA                 = buoy.StartingMinuteChannelA;
            this.startingSlotChannelA                   = buoy.StartingSlotChannelA.ToString();
            this.slotIntervalChannelA                   = buoy.SlotIntervalChannelA.ToString();
            this.startingHourChannelB                   = buoy.StartingHourChannelB;
            this.startingMinuteChannelB                 = buoy.StartingMinuteChannelB;
            this.startingSlotChannelB                   = buoy.StartingSlotChannelB.ToString();
            this.slotIntervalChannelB                   = buoy.SlotIntervalChannelB.ToString();
            this.slotInformation                        = buoy.SlotInformation;
            // virtualAtoNFlag gets a value only here, so a sentence built without calling this
            // method first carries a null flag.
            this.virtualAtoNFlag                        = buoy.VirtualAtoNFlag.ToString();
        }
        /// <summary>
        /// Method which performs the required operations when the form is closed.
        /// </summary>
        /// <param name="sender">The object which sent the form closed event.</param>
        /// <param name="e">The event args.</param>
        private void BuoyCreaterForm_FormClosed(Object sender, FormClosedEventArgs e)
        {
            // Needs BuoyManager.Transmitter to be non-null when the form closes. Removing both
            // handlers makes sure this cleanup and OnCloseClick run only once per form.
            BuoyManager.Transmitter.ResponseParsed      -= this.Transmitter_ResponseParsed;
            this.buoyCreaterForm.FormClosed             -= BuoyCreaterForm_FormClosed;
            // The Close button closes the window too, so this is the one place the close logic runs.
            this.OnCloseClick();
        }
        /// <summary>
        /// Method which is called when the closed button is clicked.
        /// </summary>
        protected abstract void OnCloseClick();

        /// <summary>
        /// Method which performs the required operations when the create button is clicked.
        /// </summary>
        public abstract bool OnCreateClick();

        /// <summary>
        /// Both events are raised through GlobalSingleton.MF_BeginInvoke, so subscribers run after
        /// the raising method has returned. BuoyCreateFailed carries either a check-failure text or
        /// a response message.
        /// </summary>
        public delegate void OnBuoyCreateFailed(string errorMessage);
        public event         OnBuoyCreateFailed BuoyCreateFailed;
        public delegate void OnBuoyCreated(Buoy buoy);
        public event         OnBuoyCreated BuoyCreated;
        /// <summary>
        /// Method which logs whether the create/edit request was successful.
        /// </summary>
        /// <param name="response">The type of response expected from the Transmitter.</param>
        public void Transmitter_ResponseParsed(NavSimSentenceResponse response)
        {
            // An answer names no command, so it is taken only by an instance that sent one and has
            // not had its answer yet; the other subscribers of the shared event leave it.
            if (answersAwaited == 0)
                return;
            // Each answer takes one from the count, so an instance waiting for two answers handles
            // the next two responses.
            Interlocked.Decrement(ref answersAwaited);
            string logMessage = "";
            // Only SUCCESS raises BuoyCreated and writes to GlobalSingleton.LogMessage. Every
            // error case only picks a message, which is delivered through BuoyCreateFailed below.
            switch (response.ResponseType)
            {
                // BuoyCreated passes this.buoy as it is when the queued call runs, not as it was
                // when the answer arrived.
                case NavSimSentenceResponse.RESPONSE_TYPES.SUCCESS:
                    GlobalSingleton.MF_BeginInvoke(() =>
                    {
                        this.BuoyCreated?.Invoke(this.buoy);
                    });
                    logMessage = "Success[0]: Command acknowledged and executed without any errors.";
                    GlobalSingleton.LogMessage(logMessage);
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRENT_PARAMETERS:
                    logMessage = "Error[1]: Incorrect number of parameters. Too few or too many parameters were sent. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_MMSI:
                    logMessage = "Error[2]: Incorrect MMSI value. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_TYPE:
                    logMessage = "Error[3]: Incorrect type. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_DIMENSION:
                    logMessage = "Error[4]: Incorrect dimension values. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_POWER:
                    logMessage = "Error[5]: Incorrect value of the power parameters. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_POSITION_ACCURACY:
                    logMessage = "Error[6]: Incorrect value of the position accuracy parameter. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_HOUR_CHANNEL_A:
                    logMessage = "Error[7]: Incorrect value of the start hour for A channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_MINUTE_CHANNEL_A:
                    logMessage = "Error[8]: Incorrect value of the start minute for A channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_SLOT_CHANNEL_A:
                    logMessage = "Error[9]: Incorrect value of the start slot for A channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_SLOT_INTERVAL_CHANNEL_A:
                    logMessage = "Error[10]: Incorrect value of the slot interval for A channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_HOUR_CHANNEL_B:
                    logMessage = "Error[11]: Incorrect value of the start hour for B channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_MINUTE_CHANNEL_B:
                    logMessage = "Error[12]: Incorrect value of the start minute for B channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_START_SLOT_CHANNEL_B:
                    logMessage = "Error[13]: Incorrect value of the start slot for B channel. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.INCORRECT_SLOT_INTERVAL_CHANNEL_B:
                    logMessage = "Error[14]: Incorrect value of the slot interval for B channel. Lower than the minimum value or larger than the number of available slots in a day. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.CHANNELS_INACTIVE:
                    logMessage = "Error[15]: Channel A and channel B are inactive. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.MAXIMUM_ATONS_EXCEEDED_OR_INVALID_ID:
                    logMessage = "Error[16]: The maximum value of allowed virtual buoys has been exceeded, or the chosen ID was invalid, must be between 1 and 30. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.START_UP_PROCESS_NOT_COMPLETED_YET:
                    logMessage = "Error[18]: The command was sent too early - start-up process has not been completed yet. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.VIRTUAL_AND_REAL_ATON_ARE_IDENTICAL:
                    logMessage = "Error[19]: Virtual AtoN MMSI is the same as the real AtoN MMSI - please correct eiher one. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.PARAMETER_21_INCORRECT:
                    logMessage = "Error[20]: Incorrect 21st parameter in the add command. Value should be 1 or 2. Command rejected.";
                    break;
                case NavSimSentenceResponse.RESPONSE_TYPES.ATON_NAME_TOO_LONG:
                    logMessage = "Error[21]: AtoN name too long, please make it shorter than 20 characters. Command rejected.";
                    break;
                // Response types with no case of their own, including any added later, get this
                // generic text.
                default:
                    logMessage = "Error: Something unexpected went wrong.";
                    break;
            }
            // Failure is decided by the enum's numeric value rather than by the switch, so any
            // nonzero response type delivers the message chosen above, including the default text.
            if ((int)response.ResponseType != 0)
            {
                GlobalSingleton.MF_BeginInvoke(() =>
                {
                    this.BuoyCreateFailed?.Invoke(logMessage);
                });
            }

        }
    }
}
