/*
 * Holds the AIS data of one buoy and builds it from three sources: importer field results,
 * type-based defaults and clicker presets. Each builder sets Id to -1. The importer takes the
 * position and dimension from its results, while the other two use a 1,1,1,1 dimension and a
 * position at the current target, converted to longitude and latitude. Channel settings are
 * attached only when importer advanced fields are used or a default buoy is made for a manual
 * group. GetDynamicGrid and Serialize skip ChannelSettings when it is null, while ExposeGui reads
 * it only in manual mode. Serialize and Deserialize round-trip the fields as a Settings element
 * with an optional Channel_Settings child.
 */
using System.Xml.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel.Perio.Group_Information;
using NaviModel.Perio.Importer_Information;
using NaviModel.Perio.Channel_Information;
using NaviModel.Perio.Clicker_Information;
using System.Collections.Generic;
using System.Globalization;
using System;

namespace NaviModel.Perio.Buoy_Information
{
    internal class BuoySettings
    {
        /// <summary>
        /// Null unless set by UpdateChannelSettings or Deserialize.
        /// </summary>
        public ChannelSettings ChannelSettings;
        public BuoyDimension Dimension;
        public string BuoyName;
        public string MMSI;
        public double Longitude;
        public double Latitude;
        public int PositionAccuracyIndex;
        public int PowerIndex;
        public int TypeIndex;
        /// <summary>
        /// The builders set 1 for virtual buoys and 2 for synthetic ones; importer results always
        /// get 1.
        /// </summary>
        public int AtoNFlag;
        /// <summary>
        /// Every builder sets -1 here, and Deserialize does not read it back.
        /// </summary>
        public int Id;
        public BuoyType BuoyType;

        private const string xmlMMSI = "MMSI";
        private const string xmlBuoyName = "Name";
        private const string xmlLongitude = "Longitude";
        private const string xmlLatitude = "Latitude";
        private const string xmlTypeIndex = "Type_Index";
        private const string xmlPowerIndex = "Power_Index";
        private const string xmlPositionAccuracyIndex = "Position_Accuracy_Index";

        /// <summary>
        /// Maps the stored index to its display text; an index outside the choices array throws,
        /// and the same holds for the two properties below.
        /// </summary>
        public string GetTypeFromIndex
        {
            get { return Utility.TypeChoices[TypeIndex]; }
        }

        public string GetPowerFromIndex
        {
            get { return Utility.PowerChoices[PowerIndex]; }
        }

        public string GetPositionAccuracyFromIndex
        {
            get { return Utility.PositionAccuracyChoices[PositionAccuracyIndex]; }
        }

        public BuoySettings Clone()
        {
            // Copies the scalar fields and gives the clone its own BuoyDimension, so editing one
            // dimension does not change the other. ChannelSettings is not copied, so the clone's
            // is null.
            return new BuoySettings
            {
                Id = Id,
                BuoyType = BuoyType,
                MMSI = MMSI,
                BuoyName = BuoyName,
                AtoNFlag = AtoNFlag,
                Longitude = Longitude,
                Latitude = Latitude,
                TypeIndex = TypeIndex,
                PowerIndex = PowerIndex,
                PositionAccuracyIndex = PositionAccuracyIndex,
                Dimension = new BuoyDimension(Dimension.A, Dimension.B, Dimension.C, Dimension.D)
            };
        }

        public static BuoySettings GetImporterSettings(Dictionary<FieldName, object> results, BuoyType buoyType, bool useAdvancedFields)
        {
            BuoySettings settings = new BuoySettings();
            settings.BuoyType = buoyType;
            // Each lookup throws if the key is missing. Each unboxing cast throws if the stored
            // value is not exactly the expected type, for example an int stored where a double is
            // read.
            settings.MMSI = (string) results[FieldName.MMSI];
            settings.BuoyName = (string) results[FieldName.BuoyName];
            settings.AtoNFlag = 1; //AIS_TO_NAVIGATION_MARK
            settings.Longitude = (double) results[FieldName.Longitude];
            settings.Latitude = (double) results[FieldName.Latitude];
            settings.TypeIndex = (int) results[FieldName.Type];
            settings.PowerIndex = (int) results[FieldName.Power];
            settings.PositionAccuracyIndex = (int) results[FieldName.Accuracy];
            settings.Dimension = new BuoyDimension((int) results[FieldName.DimensionA], (int) results[FieldName.DimensionB],
                (int) results[FieldName.DimensionC], (int) results[FieldName.DimensionD]);
            settings.Id = -1;

            // Without advanced fields ChannelSettings stays null.
            if (useAdvancedFields)
            {
                Channel channelA = new Channel("A", (int) results[FieldName.StartingHourA], (int) results[FieldName.StartingMinuteA], (int) results[FieldName.StartingSlotA], (int) results[FieldName.SlotIntervalA]);
                Channel channelB = new Channel("B", (int) results[FieldName.StartingHourB], (int) results[FieldName.StartingMinuteB], (int) results[FieldName.StartingSlotB], (int) results[FieldName.SlotIntervalB]);

                settings.UpdateChannelSettings(new ChannelSettings(channelA, channelB));
            }

            return settings;
        }

        public static BuoySettings GetDefaultSettings(BuoyType buoyType, GroupMode groupMode)
        {
            BuoySettings settings = new BuoySettings();
            settings.BuoyType = buoyType;
            // Only Virtual and Synthetic are handled; any other type leaves MMSI and BuoyName null
            // and AtoNFlag at 0.
            switch (buoyType)
            {
                case BuoyType.Virtual: settings.MMSI = "990006000"; settings.BuoyName = "VIRTUAL_BUOY"; settings.AtoNFlag = 1; break;
                case BuoyType.Synthetic: settings.MMSI = "990001000"; settings.BuoyName = "SYNTHETIC_BUOY"; settings.AtoNFlag = 2; break;
            }

            // Places the buoy at the current target position. If no geodesy is available, the
            // helper returns new EVector3D() instead of a converted position.
            EVector3D center = GetCenterLatLon(GlobalSingleton.getTargetENZ_m(null));
            settings.Longitude = center.X;
            settings.Latitude = center.Y;
            settings.TypeIndex = 30;
            settings.PowerIndex = 3;

            // PositionAccuracyIndex should be irrelevant for virtual buoys since they are
            // supposed to be 100% accurate, however, AIS defines positions as less than 10m
            // uncertainty as high (1) and the rest are low (0)
            settings.PositionAccuracyIndex = 1;

            settings.Dimension = new BuoyDimension(1, 1, 1, 1);
            settings.Id = -1;

            // Only manual groups get default channels A and B; otherwise ChannelSettings stays
            // null.
            if (groupMode == GroupMode.Manual)
            {
                Channel channelA = Channel.GetDefaultSettings("A");
                Channel channelB = Channel.GetDefaultSettings("B");
                settings.UpdateChannelSettings(new ChannelSettings(channelA, channelB));
            }

            return settings;
        }

        public static BuoySettings GetPresetClickerSettings(PresetBuoyClickInfo presets)
        {
            BuoySettings settings = new BuoySettings();
            settings.BuoyType = presets.BuoyType;
            settings.MMSI = presets.MMSI;
            settings.BuoyName = presets.BuoyName;
            // The preset supplies MMSI and name directly, so only AtoNFlag depends on the type. No
            // channel settings are attached here, whatever the group mode.
            switch (presets.BuoyType)
            {
                case BuoyType.Virtual: settings.AtoNFlag = 1; break;
                case BuoyType.Synthetic: settings.AtoNFlag = 2; break;
            }

            EVector3D center = GetCenterLatLon(GlobalSingleton.getTargetENZ_m(null));
            settings.Longitude = center.X;
            settings.Latitude = center.Y;
            settings.TypeIndex = presets.TypeChoice;
            settings.PowerIndex = presets.PowerIndex;

            // PositionAccuracyIndex should be irrelevant for virtual buoys since they are
            // supposed to be 100% accurate, however, AIS defines positions as less than 10m
            // uncertainty as high (1) and the rest are low (0)
            settings.PositionAccuracyIndex = 1;

            settings.Dimension = new BuoyDimension(1, 1, 1, 1);
            settings.Id = -1;

            return settings;
        }

        public void UpdateChannelSettings(ChannelSettings channelSettings)
        {
            // Null is ignored, so this method cannot clear existing channel settings.
            if (channelSettings == null) return;
            this.ChannelSettings = channelSettings;
        }

        public void ExposeGui(Handler handler, GroupMode groupMode, bool editing = false)
        {
            // When editing an existing buoy, the MMSI field is not offered.
            if (!editing)
            {
                handler.String(xmlMMSI, ref MMSI, validationFunction: null);
            }

            handler.String("Buoy Name", ref BuoyName, validationFunction: Utility.IsBuoyNameValid);
            handler.Double(xmlLongitude, ref Longitude, useGui: true, signif: 6);
            handler.Double(xmlLatitude, ref Latitude, useGui: true, signif: 6);
            handler.Combo("Type", ref TypeIndex, Utility.TypeChoices);

            // Dimension must already be set before this call.
            Dimension.ExposeGui(handler);

            handler.Combo("Power", ref PowerIndex, Utility.PowerChoices);
            handler.Combo("Position Accuracy", ref PositionAccuracyIndex, Utility.PositionAccuracyChoices);

            // In manual mode ChannelSettings must already exist, since it is dereferenced without
            // a check.
            if (groupMode == GroupMode.Manual)
            {
                ChannelSettings.ExposeGui(handler);
            }
        }

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addCategory("AIS Information");
            dgc.addInt("Id", nameof(Id), "", 1, "Id of the buoy.").setReadOnly(true);
            // The XML name constants double as grid property names here because they match the
            // field names MMSI, Longitude and Latitude.
            dgc.addString(xmlMMSI, xmlMMSI, "MMSI of the buoy.").setReadOnly(true);
            dgc.addString(xmlBuoyName, nameof(BuoyName), "Name of the buoy.").setReadOnly(true);
            dgc.addDouble(xmlLongitude, xmlLongitude, "", 1, "Longitude of the buoy.").setReadOnly(true);
            dgc.addDouble(xmlLatitude, xmlLatitude, "", 1, "Latitude of the buoy.").setReadOnly(true);
            dgc.addString("Type", nameof(GetTypeFromIndex), "Type of the buoy.").setReadOnly(true);
            Dimension.GetDynamicGrid(dgc);
            dgc.addString("Power",  nameof(GetPowerFromIndex), "Power of the buoy.").setReadOnly(true);
            dgc.addString("Position Accuracy", nameof(GetPositionAccuracyFromIndex), "Position accuracy of the buoy.").setReadOnly(true);
            if(ChannelSettings != null) { ChannelSettings.GetDynamicGrid(dgc); }
            DynamicClientObject.RestoreClientObject(dgc);
        }

        private static EVector3D GetCenterLatLon(EVector3D centerEN)
        {
            // Returns new EVector3D() when the data model has no geodesy; otherwise it converts
            // the east/north position to degrees, with X read by callers as longitude and Y as
            // latitude.
            var geodesy = GlobalSingleton.DataModel.GetGeodesy();
            if (geodesy == null) return new EVector3D();

            return geodesy.EN2LonLat_deg(centerEN);
        }

        public XElement Serialize()
        {
            // XElement writes double values in invariant form, which is why Deserialize parses
            // them with InvariantCulture.
            XElement buoySettings = new XElement("Settings",
                new XElement(xmlMMSI, MMSI),
                new XElement(xmlBuoyName, BuoyName),
                new XElement(xmlLongitude, Longitude),
                new XElement(xmlLatitude, Latitude),
                new XElement(xmlTypeIndex, TypeIndex),
                Dimension.Serialize(),
                new XElement(xmlPowerIndex, PowerIndex),
                new XElement(xmlPositionAccuracyIndex, PositionAccuracyIndex)
            );

            // Channel settings are written only when present, so a buoy without them round-trips
            // with no Channel_Settings child.
            if (ChannelSettings != null)
            {
                buoySettings.Add(new XElement(ChannelSettings.Serialize()));
            }

            return buoySettings;
        }

        /// <summary>
        /// Id, BuoyType and AtoNFlag are not in the element and keep their current values; a
        /// missing or non-numeric child throws.
        /// </summary>
        public void Deserialize(XElement settingsRoot)
        {
            MMSI = settingsRoot.Element(xmlMMSI).Value;
            BuoyName = settingsRoot.Element(xmlBuoyName).Value;
            Longitude = Double.Parse(settingsRoot.Element(xmlLongitude).Value, CultureInfo.InvariantCulture);
            Latitude = Double.Parse(settingsRoot.Element(xmlLatitude).Value, CultureInfo.InvariantCulture);
            TypeIndex = int.Parse(settingsRoot.Element(xmlTypeIndex).Value);
            // A new BuoyDimension is created because Dimension is null on an object built with the
            // default constructor.
            Dimension = new BuoyDimension();
            Dimension.Deserialize(settingsRoot.Element("Dimension"));
            PowerIndex = int.Parse(settingsRoot.Element(xmlPowerIndex).Value);
            PositionAccuracyIndex = int.Parse(settingsRoot.Element(xmlPositionAccuracyIndex).Value);

            XElement channelSettingsRoot = settingsRoot.Element("Channel_Settings");
            // Without a Channel_Settings child, any existing ChannelSettings is left as it was.
            if (channelSettingsRoot == null) return;
            ChannelSettings = new ChannelSettings();
            ChannelSettings.Deserialize(channelSettingsRoot);
        }
    }
}
