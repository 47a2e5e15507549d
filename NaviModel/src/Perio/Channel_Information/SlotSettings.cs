/*
 * Holds how many buoys a group has and how many slots separate them. Both values are kept as
 * strings so the GUI handler can edit them by ref with validation, and they are parsed to int on
 * each read of the public properties. Defaults depend on the UI version flag and the license type,
 * and the validators enforce the matching minimums and the license limit. Serialize and
 * Deserialize store the raw strings under Slot_Settings.
 */
using System.Xml.Linq;
using NaviModel.Perio.UI_Objects;
using static SelroNor.AutoControl;

namespace NaviModel.Perio.Channel_Information
{
    internal class SlotSettings
    {
        private const string XmlSlotSettings = "Slot_Settings";
        private const string XmlNumberOfBuoys = "Number_Of_Buoys";
        private const string XmlSlotsBetweenBuoys = "Slots_Between_Buoys";
        private string slotsBetweenBuoys;
        private string numberOfBuoys;

        /// <summary>
        /// Parses on every read, so text that never passed validation, such as a value read by
        /// Deserialize, throws here.
        /// </summary>
        public int SlotsBetweenBuoys
        {
            get { return int.Parse(this.slotsBetweenBuoys); }
        }

        public int NumberOfBuoys
        {
            get { return int.Parse(this.numberOfBuoys); }
        }

        public SlotSettings(int numberOfBuoys, int slotsBetweenBuoys) : this(numberOfBuoys.ToString(), slotsBetweenBuoys.ToString())
        {
        }

        public SlotSettings(string numberOfBuoys, string slotsBetweenBuoys)
        {
            this.numberOfBuoys = numberOfBuoys;
            this.slotsBetweenBuoys = slotsBetweenBuoys;
        }

        /// <summary>
        /// Leaves both strings null, so Deserialize must run before either property is read.
        /// </summary>
        public SlotSettings()
        {
        }

        public static SlotSettings GetDefaultSettings()
        {
            string slotsBetweenBuoySlots;
            // The default spacing equals the minimum that IsValidSlotsBetweenBuoys accepts for the
            // same version flag: 10 or 200.
            if (UIPerio.NewVersion)
            {
                slotsBetweenBuoySlots = "10";
            }
            else
            {
                slotsBetweenBuoySlots = "200";
            }

            string numberOfBuoys;
            LicenseType license = Utility.GetPerioLicense().Type;
            switch (license)
            {
                case LicenseType.Lite: numberOfBuoys = "10"; break;
                case LicenseType.Standard: numberOfBuoys = "25"; break;
                case LicenseType.Pro: numberOfBuoys = "50"; break;
                default: numberOfBuoys = "25"; break;
            }
            return new SlotSettings(numberOfBuoys, slotsBetweenBuoySlots);
        }

        public void ExposeGui(Handler handler)
        {
            handler.String("Buoys in group", ref this.numberOfBuoys, validationFunction: IsValidNumberOfBuoys);
            handler.String("Slots between buoys", ref this.slotsBetweenBuoys, validationFunction: IsValidSlotsBetweenBuoys);
        }

        /// <summary>
        /// Returns null for valid input and an error message otherwise. The checks run in order, so
        /// with a license allowing 300 buoys, an entry of 250 passes the license check but fails
        /// the 200 cap.
        /// </summary>
        private string IsValidNumberOfBuoys(string input)
        {
            if (!int.TryParse(input, out int number)) return "Must only contain numbers";
            if (number < 1) return "Must be at least 1 buoy";
            PerioLicense license = Utility.GetPerioLicense();
            if (number > license.BuoysAllowed) return $"Entered value [{number}] cannot be more than what is allowed by your license [{license.BuoysAllowed}]";
            if (number > 200) return "Cannot be more than 200";
            return null;
        }

        private string IsValidSlotsBetweenBuoys(string input)
        {
            // Text beyond the int range fails TryParse and is reported as not numeric; the upper
            // bound of 3239999 is the same in both versions.
            bool canBeParsed = int.TryParse(input, out int number);
            if (UIPerio.NewVersion)
            {
                if (!canBeParsed) return "Must only contain numbers";
                if (number < 10) return "Must be at least 10 slots between each buoy";
                if (number > 3239999) return "Cannot be more than 3239999";
            }
            else
            {
                if (!canBeParsed) return "Must only contain numbers";
                if (number < 200) return "Must be at least 200 slots between each buoy";
                if (number > 3239999) return "Cannot be more than 3239999";
            }
            return null;
        }

        public XElement Serialize()
        {
            return new XElement(XmlSlotSettings,
                new XElement(XmlNumberOfBuoys, this.numberOfBuoys),
                new XElement(XmlSlotsBetweenBuoys, this.slotsBetweenBuoys)
            );
        }

        public void Deserialize(XElement slotSettingsRoot)
        {
            // The stored text is not validated here; it is checked only when the properties parse
            // it.
            this.numberOfBuoys = slotSettingsRoot.Element(XmlNumberOfBuoys).Value;
            this.slotsBetweenBuoys = slotSettingsRoot.Element(XmlSlotsBetweenBuoys).Value;
        }
    }
}
