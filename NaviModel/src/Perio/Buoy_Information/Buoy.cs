/*
 * Represents one buoy of a group. It holds an id, the group it belongs to, the group it is
 * currently active in, its type and an always-on flag, with the AIS data kept in a BuoySettings
 * object. Most getters and grid rows read from Settings, so replacing Settings through Update
 * changes what the buoy reports and then calls the registered Refresh callback. The GUI and grid
 * code look up the owning group through the manager by GroupId. Serialize writes the buoy and its
 * settings as one Buoy element, while Deserialize restores only the active group, type and
 * always-on flag and takes the id from its caller.
 */
using System;
using System.Xml.Linq;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using NaviModel.Perio.Clustering;
using NaviModel.Perio.Group_Information;

namespace NaviModel.Perio.Buoy_Information
{
    internal abstract class Buoy : IBuoy, IRefreshable, IClusterSerializable
    { 
        private const string xmlActiveGroupId = "Active_Group_Id";
        private const string xmlType = "Type";
        private const string xmlAlwaysOn = "Always_On";
        private readonly PerioManager manager;
        /// <summary>
        /// Set only through SetAlwaysOn or Deserialize; it is shown read-only in the grid and saved
        /// under Always_On.
        /// </summary>
        private bool isAlwaysOn;

        public Action Refresh { get; set; }
        public BuoySettings Settings { get; set; }
        public Guid GroupId { get; set; }
        public Guid Id { get; set; }
        public BuoyType BuoyType { get; set; }
        /// <summary>
        /// DateTime.MinValue marks a buoy from which no signal has been seen; LastSeenAsString
        /// shows it as Never.
        /// </summary>
        public DateTime LastSeen { get; set; } = DateTime.MinValue;
        /// <summary>
        /// Stays Guid.Empty until assigned; IsActive compares a group id against this value.
        /// </summary>
        public Guid ActiveGroupId { get; set; } = Guid.Empty;
        public BuoyConsistencyState ConsistencyState { get; set; } = BuoyConsistencyState.NotChecked;

        /// <summary>
        /// A new random Id is made here, and Deserialize later replaces it with the id it is given.
        /// </summary>
        public Buoy(Guid groupId, BuoySettings settings, PerioManager manager)
        {
            this.manager = manager;
            this.Id = Guid.NewGuid();
            this.Settings = settings;
            this.GroupId = groupId;
        }

        public void Update(BuoySettings settings)
        {
            Settings = settings;
            // Refresh must be registered through RegisterRefreshAction before Update is called,
            // because it is invoked without a null check.
            this.Refresh();
        }

        public void SetAlwaysOn(bool alwaysOn)
        {
            this.isAlwaysOn = alwaysOn;
        }

        public void ExposeGui(Handler handler)
        {
            // The group mode decides which settings fields are shown, so GroupId must name a group
            // the manager can return.
            Settings.ExposeGui(handler, this.manager.GetGroupWithId(this.GroupId).Settings.Mode);
        }

        private string IdAsString => Id.ToString();
        private string ConsistencyStateAsString => ConsistencyState.FriendlyName();
        private string LastSeenAsString
        {
            get { return !LastSeen.Equals(DateTime.MinValue) ? LastSeen.ToStringEE() : "Never"; }
        }
        /// <summary>
        /// True only when the group the buoy belongs to is also the one it is active in.
        /// </summary>
        private bool IsActiveInGroup => IsActive(GroupId);
        private string ActiveGroupName => manager.GetGroupWithId(GroupId).Settings.Name;

        public void GetDynamicGrid(dynamicGridContent dgc)
        {
            // The grid reads the rows below by member name from the client object, which is why
            // private properties are passed through nameof; the previous client object is restored
            // at the end.
            DynamicClientObject.SetClientObject(dgc, this);
            dgc.addCategory("Buoy Information");
            dgc.addString("Id", nameof(IdAsString), "The internal id of the buoy (different from the AIS id)");
            dgc.addString("Consistency state", nameof(ConsistencyStateAsString), "Shows the current consistency state of the buoy. Not checked indicates the state of the buoy is yet to be checked. Inconsistent means the buoy exists in Perio, however, no AIS signal for the buoys has been received. Consistent means the buoy exists in Perio and in AIS");
            dgc.addString("Last seen", nameof(LastSeenAsString), "Shows the time of the latest signal received for this buoy.");

            bool isActive = this.IsActiveInGroup;
            dgc.addBool("Is active", nameof(IsActiveInGroup), "Indicates whether the buoy is currently active");
            // The group name row is added only when the buoy is active in its own group.
            if (isActive) dgc.addString("Active group name", nameof(ActiveGroupName), "Name of the group buoy is active in");

            dgc.addBool("Is Always On", nameof(isAlwaysOn), "Indicates whether the buoy is always on").setReadOnly(true);
            this.Settings.GetDynamicGrid(dgc);
            DynamicClientObject.RestoreClientObject(dgc);
        }

        public bool IsActive(Guid groupId)
        {
            return groupId == ActiveGroupId; 
        }

        public bool IsAlwaysOn()
        {
            return this.isAlwaysOn;
        }

        public BuoyConsistencyState GetConsistencyState()
        {
            return ConsistencyState;
        }

        public int GetTypeIndex()
        {
            return Settings.TypeIndex;
        }

        public string GetName()
        {
            return Settings.BuoyName;
        }

        public string GetMMSI()
        {
            return Settings.MMSI;
        }

        public double GetLongitude()
        {
            return Settings.Longitude;
        }

        public double GetLatitude()
        {
            return Settings.Latitude;
        }

        public void RegisterRefreshAction(Action Refresh)
        {
            this.Refresh = Refresh;
        }

        public ClusterConfigDataType ClusterType => ClusterConfigDataType.Buoy;

        public XElement Serialize()
        {
            return new XElement("Buoy",
                new XElement("Id", Id),
                new XElement("Group_Id", GroupId),
                new XElement(xmlActiveGroupId, ActiveGroupId),
                new XElement(xmlType, BuoyType),
                new XElement(xmlAlwaysOn, isAlwaysOn),
                Settings.Serialize()
            );
        }

        public void Deserialize(Guid buoyId, XElement buoyRoot)
        {
            Id = buoyId;
            // Guid parsing, Enum.Parse and bool.Parse throw if an element is missing or malformed;
            // Group_Id and the Settings element are not read here.
            ActiveGroupId = new Guid(buoyRoot.Element(xmlActiveGroupId).Value);
            BuoyType = (BuoyType) Enum.Parse(typeof(BuoyType), buoyRoot.Element(xmlType).Value);
            isAlwaysOn = bool.Parse(buoyRoot.Element(xmlAlwaysOn).Value);
        }
    }
}
