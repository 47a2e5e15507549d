/*
 * Holds a group's name, working mode and slot settings, and moves them between an edit GUI and
 * XML. ExposeGui edits the values through a Handler. Serialize and Deserialize write and read a
 * Settings element. Slot settings are shown and written only when Mode is Automatic, so a manual
 * group carries no slot data in XML.
 */
using System.Xml.Linq;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Perio.Channel_Information;

namespace NaviModel.Perio.Group_Information
{
    /// <summary>
    /// Settings used for initializing groups
    /// </summary>
    internal class GroupSettings
    {
        /// <summary>
        /// Group Name
        /// </summary>
        public string Name;

        public SlotSettings SlotSettings;

        /// <summary>
        /// Set the working mode of the group
        /// </summary>
        public GroupMode Mode;

        /// <summary>
        /// These element names are shared by Serialize and Deserialize, so changing one breaks
        /// reading XML written with the other.
        /// </summary>
        private const string XmlSettings = "Settings";

        private const string XmlName = "Name";

        private const string XmlMode = "Mode";

        private const string XmlSlotSettings = "Slot_Settings";

        private const int NameSize = 24;

        private System.Collections.Generic.List<string> modeChoiceOptions;

        private int modeChoiceIndex;

        public GroupSettings()
        {            
            // The combo list is built here because ExposeGui needs it. GetDefaultSettings also
            // relies on it, since object initializers run after the constructor.
            InitializeModeChoiceOptions();
        }

        private void InitializeModeChoiceOptions()
        {
            modeChoiceOptions = new System.Collections.Generic.List<string>()
            {
                GroupMode.Automatic.FriendlyName(),
                GroupMode.Manual.FriendlyName()
            };
        }

        public static GroupSettings GetDefaultSettings()
        {
            return new GroupSettings 
            { 
                Name = "Group 1",
                SlotSettings = SlotSettings.GetDefaultSettings(),
                Mode = GroupMode.Automatic,
            };
        }

        /// <summary>
        /// Expose GUI
        /// </summary>
        public void ExposeGui(Handler handler)
        {
            handler.setNameSize(NameSize);
            handler.String(XmlName, ref Name,nameValidator:Utility.IsGroupNameValid);
            // The combo index is cast straight to and from GroupMode, so the order of
            // modeChoiceOptions (Automatic at 0, Manual at 1) must match the enum's numeric
            // values.
            modeChoiceIndex = (int) Mode;
            handler.Combo(XmlMode, ref modeChoiceIndex, modeChoiceOptions);
            Mode = (GroupMode) modeChoiceIndex;
            if (Mode == GroupMode.Automatic) 
            {
                // A group switched to automatic in the GUI may have no slot settings yet, so
                // defaults are created before they are shown.
                if (SlotSettings == null)
                    SlotSettings = SlotSettings.GetDefaultSettings();
                SlotSettings.ExposeGui(handler);
            }
        }

        public XElement Serialize()
        {
            if (Mode == GroupMode.Automatic)
                return new XElement(XmlSettings,
                                    new XElement(XmlName, Name),
                                    new XElement(XmlMode, Mode),
                                    SlotSettings.Serialize());

            return new XElement(XmlSettings,
                                    new XElement(XmlName, Name),
                                    new XElement(XmlMode, Mode));
        }

        public void Deserialize(XElement settingsRoot)
        {
            Name = settingsRoot.Element(XmlName).Value;
            // Enum.Parse reads the enum name that Serialize wrote. An unknown name, or a missing
            // Name or Mode element, throws.
            Mode = (GroupMode) System.Enum.Parse(typeof(GroupMode), settingsRoot.Element(XmlMode).Value);

            // In manual mode SlotSettings is left as it was, which is null on a freshly built
            // instance.
            if (Mode != GroupMode.Automatic) 
                return;
            SlotSettings = new SlotSettings();
            SlotSettings.Deserialize(settingsRoot.Element(XmlSlotSettings));
        }
    }
}
