/*
 * Models an AIS buoy as a selectable scene object: it holds the AIS fields parsed from an NMEA
 * sentence, places and picks the buoy in the 3D view, and activates or deactivates it through
 * generic creater and deleter helpers. A static factory picks the VirtualBuoy or SyntheticBuoy
 * subclass, and that subclass builds the buoy through the protected Set* helpers, which turn
 * string fields into numbers. Activation and deactivation share one state field: each resets it to
 * UNKNOWN, subscribes handlers that set SUCCEEDED or FAILED, then blocks in a polling loop that
 * pumps the message queue until a result arrives or five seconds pass. The context menu, property
 * grid and serializer expose the same fields, and OnTimer refreshes the view when activity or
 * consistency changes.
 */
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace NaviModel.AIS
{
  public abstract class Buoy : ENMSelectable
  {
    #region Enums

    /// <summary>
    /// Selects which concrete subclass the static CreateBuoyFromSentence factory instantiates.
    /// </summary>
    public enum BUOY_TYPES
    {
      VIRTUAL,
      SYNTHETIC
    }

    /// <summary>
    /// Result of a pending activate or deactivate request; UNKNOWN means still waiting, and the
    /// wait loop runs only while the value stays UNKNOWN.
    /// </summary>
    public enum ACTIVITY_OPERATION_STATES
    {
      UNKNOWN,
      SUCCEEDED,
      FAILED
    }

    /// <summary>
    /// Drives the text color: CONSISTENT is lime, INCONSISTENT is red, and NOT_CHECKED falls back
    /// to the base color; activation resets it to NOT_CHECKED.
    /// </summary>
    public enum CONSISTENCY_STATES
    {
      CONSISTENT,
      INCONSISTENT,
      NOT_CHECKED
    }

    #endregion

    #region Public Variables

    // Serialized
    public int BuoyId;
    /// <summary>
    /// Kept as the raw string for display and serialization; SetMSSIInteger fills MMSIInteger with
    /// the parsed number separately.
    /// </summary>
    public string MMSI;
    public int MMSIInteger;
    public double Longitude;
    /// <summary>
    /// Integer form set by SetConvertedLongitude, kept beside the double Longitude; the two are
    /// filled by separate setters and are not derived from each other here.
    /// </summary>
    public int ConvertedLongitude;
    public double Latitude;
    public int ConvertedLatitude;
    public int TypeIndex;
    public int DimensionA;
    public int DimensionB;
    public int DimensionC;
    public int DimensionD;
    public int PowerIndex;
    public int PositionAccuracyIndex;
    /// <summary>
    /// Passed to the subclass factory, but not written by Serialize in this class.
    /// </summary>
    public BuoySlotInformation SlotInformation;
    public string StartingHourChannelA;
    public string StartingMinuteChannelA;
    public int StartingSlotChannelA;
    /// <summary>
    /// At 3240000 slots per 86400 seconds there are 37.5 slots per second, so for example 2250
    /// slots correspond to 60 seconds; the seconds value itself comes from
    /// Utility.SlotIntervalToBroadcastingInterval.
    /// </summary>
    public int SlotIntervalChannelA;    // Amount of slots between sendings (3240000 slots in 24h)
    public int BroadcastingIntervalChannelA;    // Seconds between sendings
    public string StartingHourChannelB;
    public string StartingMinuteChannelB;
    public int StartingSlotChannelB;
    public int SlotIntervalChannelB; // Amount of slots between sendings (3240000 slots in 24h)
    public int BroadcastingIntervalChannelB;    // Seconds between sendings
    public string BuoyName;
    public int VirtualAtoNFlag;
    /// <summary>
    /// Northing and Easting come from an EN vector through SetNorthing and SetEasting; positioning
    /// and picking use these, not Longitude and Latitude.
    /// </summary>
    public double Northing;
    public double Easting;
    /// <summary>
    /// Starts true for a newly constructed buoy, but Serialize falls back to false when the stored
    /// key is missing.
    /// </summary>
    public bool IsActive = true;
    public bool IsAlwaysOn;
    /// <summary>
    /// Not written by Serialize, so a loaded buoy keeps this initial NOT_CHECKED until something
    /// sets it.
    /// </summary>
    public CONSISTENCY_STATES ConsistencyState = CONSISTENCY_STATES.NOT_CHECKED;

    #endregion

    #region Abstract Methods

    /// <summary>
    /// Create a buoy based on the NMEA sentence.
    /// </summary>
    /// <param name="sentence"></param>
    /// <returns></returns>
    protected abstract Buoy CreateBuoyFromSentence(string sentence, string actualLongitude, string actualLatitude, BuoySlotInformation slotInformation);

    /// <summary>
    /// Delete the buoy.
    /// </summary>
    protected abstract void DeleteNow();

    /// <summary>
    /// Edit the parameters of the buoy.
    /// </summary>
    protected abstract void Edit();

    /// <summary>
    /// Activate this buoy.
    /// </summary>
    public abstract void Activate();

    /// <summary>
    /// Deactivate this buoy.
    /// </summary>
    public abstract void Deactivate();

    #endregion

    #region Private/Protected Variables

    /// <summary>
    /// Upper bound in seconds for WaitForActivityOperationResponse before the pending operation is
    /// marked FAILED.
    /// </summary>
    protected const int waitTimeout_s = 5;
    /// <summary>
    /// Poll period of the wait loop; with the 5 s timeout that is roughly 200 polls before giving
    /// up.
    /// </summary>
    protected const int waitSleep_ms = 25;
    /// <summary>
    /// Shared by ActivateBuoy and DeactivateBuoy and written by the four event listeners, so only
    /// one activity operation per buoy can be tracked at a time.
    /// </summary>
    protected ACTIVITY_OPERATION_STATES activityOperationState;

    #endregion

    #region Public Methods

    /// <summary>
    /// Create a buoy based on the NMEA sentence.
    /// </summary>
    /// <param name="sentence"></param>
    /// <param name="actualLongitude"></param>
    /// <param name="actualLatitude"></param>
    /// <param name="slotInformation"></param>
    /// <param name="buoyType"></param>
    /// <returns></returns>
    public static Buoy CreateBuoyFromSentence(string sentence, string actualLongitude, string actualLatitude, BuoySlotInformation slotInformation, BUOY_TYPES buoyType)
    {
      // The new instance is only a dispatch target: the protected overload on it builds and
      // returns the buoy that the caller gets.
      Buoy buoy;
      switch (buoyType)
      {
        case BUOY_TYPES.VIRTUAL:
          buoy = new VirtualBuoyInformation.VirtualBuoy();
          break;

        case BUOY_TYPES.SYNTHETIC:
          buoy = new SyntheticBuoyInformation.SyntheticBuoy();
          break;

        // Reached only for values outside the two enum members, such as a cast integer, and then
        // the caller gets null.
        default:
          return null;
      }

      // Returns whatever the subclass override returns, which may be a different object from the
      // temporary instance created above.
      return buoy.CreateBuoyFromSentence(sentence, actualLongitude, actualLatitude, slotInformation);
    }

    public override EVector3D GetCenterPositionENZ_cm()
    {
      // Scales Easting and Northing by 100 to give the centimetre position the method name
      // promises, with Z fixed at 0.
      return new EVector3D(Easting * 100, Northing * 100, 0);
    }

    public override TouchedObject GetMouseTouchPoint(GLParameters glp)
    {
      EVector3D centerENZ_cm = new EVector3D(Easting * 100, Northing * 100, 0);
      // Pick radius is half of a 10-unit on-screen size converted to centimetres at the buoy's
      // depth, so the hit area stays the same on screen as the camera zooms.
      double size_cm = glp.Camera.LogicSizeFast_cm(10, centerENZ_cm) * 0.5;
      // Compares squared distances to avoid a square root; a mouse ray farther than the radius
      // from the center returns null, meaning no hit.
      if (centerENZ_cm.SquaredDistanceToLine(glp.Camera.MouseRaySource, glp.Camera.MouseRayDirection) > size_cm * size_cm)
        return null;

      return new TouchedObject(centerENZ_cm, this, null);
    }

    protected void SetBuoyId(string virtualBuoyId)
    {
      BuoyId = Utility.String2Int(virtualBuoyId);
    }

    protected void SetMSSIInteger(string mmsi)
    {
      // The method name is spelled MSSI while the field is MMSI; callers must use the name as it
      // stands.
      MMSIInteger = Utility.String2Int(mmsi);
    }

    protected void SetLongitude(string longitude)
    {
      Longitude = Utility.String2Double(longitude);
    }

    protected void SetConvertedLongitude(string longitude)
    {
      ConvertedLongitude = Utility.String2Int(longitude);
    }

    protected void SetLatitude(string latitude)
    {
      Latitude = Utility.String2Double(latitude);
    }

    protected void SetConvertedLatitude(string latitude)
    {
      ConvertedLatitude = Utility.String2Int(latitude);
    }

    protected void SetNorthing(EVector3D EN)
    {
      Northing = EN.Y;
    }
    protected void SetEasting(EVector3D EN)
    {
      Easting = EN.X;
    }

    protected void SetType(string type)
    {
      TypeIndex = Utility.String2Int(type);
    }

    protected void SetDimensionA(string dimensionA)
    {
      DimensionA = Utility.String2Int(dimensionA);
    }

    protected void SetDimensionB(string dimensionB)
    {
      DimensionB = Utility.String2Int(dimensionB);
    }

    protected void SetDimensionC(string dimensionC)
    {
      DimensionC = Utility.String2Int(dimensionC);
    }

    protected void SetDimensionD(string dimensionD)
    {
      DimensionD = Utility.String2Int(dimensionD);
    }

    protected void SetPower(string power)
    {
      // Exact string match maps "0" to index 3, "01" to 0, "2" to 1 and "3" to 2; any other text,
      // including null, takes the default branch, which logs and uses index 3.
      switch (power)
      {
        case "0":
          PowerIndex = 3;
          break;

        case "01":
          PowerIndex = 0;
          break;

        case "2":
          PowerIndex = 1;
          break;

        case "3":
          PowerIndex = 2;
          break;

        default:
          GlobalSingleton.LogError("ERROR: Invalid 'power' value. Defaulted to 12.5W.");
          PowerIndex = 3;
          break;
      }
    }
    protected void SetPositionAccuracyIndex(string positionAccuracy)
    {
      PositionAccuracyIndex = Utility.String2Int(positionAccuracy);
    }

    protected void SetStartingSlotChannelA(string startingSlotChannelA)
    {
      StartingSlotChannelA = Utility.String2Int(startingSlotChannelA);
    }

    protected void SetSlotIntervalChannelA(string slotIntervalChannelA)
    {
      SlotIntervalChannelA = Utility.String2Int(slotIntervalChannelA);
    }

    protected void SetBroadcastingIntervalChannelA(string slotIntervalChannelA)
    {
      // Takes the slot interval string rather than the already parsed SlotIntervalChannelA, so it
      // does not depend on the order in which the two setters are called.
      BroadcastingIntervalChannelA = Utility.SlotIntervalToBroadcastingInterval(slotIntervalChannelA);
    }

    protected void SetStartingSlotChannelB(string startingSlotChannelB)
    {
      StartingSlotChannelB = Utility.String2Int(startingSlotChannelB);
    }

    protected void SetSlotIntervalChannelB(string slotIntervalChannelB)
    {
      SlotIntervalChannelB = Utility.String2Int(slotIntervalChannelB);
    }

    protected void SetBroadcastingIntervalChannelB(string slotIntervalChannelB)
    {
      BroadcastingIntervalChannelB = Utility.SlotIntervalToBroadcastingInterval(slotIntervalChannelB);
    }

    protected void SetBuoyName(string buoyName)
    {
      // Keeps the plain name separately because ToggleAlwaysOn later changes EModel.Name and
      // restores it from BuoyName.
      BuoyName = buoyName;
      EModel.Name = buoyName;
    }

    protected void SetVirtualAtoNFlag(string virtualAtoNFlag)
    {
      VirtualAtoNFlag = Utility.String2Int(virtualAtoNFlag);
    }

    /// <summary>
    /// If buoy is active, return a color by its consistency state. If inactive, return gray.
    /// </summary>
    /// <returns></returns>
    public override Color GetTextColor()
    {
      // When fake buoys can be created every buoy shows lime, whatever its activity or
      // consistency.
      if (BuoyManager.CAN_CREATE_FAKE_BUOY)
      {
        return Color.Lime;
      }
      else if (IsActive)
      {
        switch (ConsistencyState)
        {
          case CONSISTENCY_STATES.CONSISTENT:
            return Color.Lime;
          case CONSISTENCY_STATES.INCONSISTENT:
            return Color.Red;
          case CONSISTENCY_STATES.NOT_CHECKED:
            return base.GetTextColor();
          default:
            return base.GetTextColor();
        }
      }
      else
        return Color.DimGray;
    }

    protected bool ActivateBuoy<T>() where T : BuoyCreater, new()
    {
      // Reset first so a result left over from an earlier operation cannot end the wait at once.
      activityOperationState = ACTIVITY_OPERATION_STATES.UNKNOWN;

      T buoyCreater = new T();
      buoyCreater.SetBuoyInformation(this);
      // Handlers are attached before OnCreateClick so a result raised during the request still
      // updates activityOperationState.
      buoyCreater.BuoyCreated += ActivityCreater_BuoyCreated;
      buoyCreater.BuoyCreateFailed += ActivityCreater_BuoyCreateFailed;
      // If the request cannot be sent, all handlers are removed, including the creater's response
      // handler on the shared transmitter, so the discarded creater stops receiving responses.
      if (!buoyCreater.OnCreateClick())
      {
        buoyCreater.BuoyCreated -= ActivityCreater_BuoyCreated;
        buoyCreater.BuoyCreateFailed -= ActivityCreater_BuoyCreateFailed;
        BuoyManager.Transmitter.ResponseParsed -= buoyCreater.Transmitter_ResponseParsed;
        return false;
      }

      // Blocks the caller until a handler sets the state or the timeout marks it FAILED.
      WaitForActivityOperationResponse();

      // Detached on both success and failure so later responses do not reach this buoy or the
      // finished creater.
      buoyCreater.BuoyCreated -= ActivityCreater_BuoyCreated;
      buoyCreater.BuoyCreateFailed -= ActivityCreater_BuoyCreateFailed;
      BuoyManager.Transmitter.ResponseParsed -= buoyCreater.Transmitter_ResponseParsed;

      if (activityOperationState == ACTIVITY_OPERATION_STATES.SUCCEEDED)
      {
        // On success the buoy is active again and its consistency is unknown until rechecked; on
        // failure or timeout IsActive is left as it was.
        IsActive = true;
        ConsistencyState = CONSISTENCY_STATES.NOT_CHECKED;
        return true;
      }
      else
        return false;
    }

    protected bool DeactivateBuoy<T>() where T : BuoyDeleter, new()
    {
      activityOperationState = ACTIVITY_OPERATION_STATES.UNKNOWN;

      T buoyDeleter = new T();
      buoyDeleter.BuoyDeleted += ActivityDeleter_BuoyDeleted;
      buoyDeleter.BuoyDeleteFailed += ActivityDeleter_BuoyDeleteFailed;
      // Same subscribe, send, wait and unsubscribe sequence as ActivateBuoy, identifying the buoy
      // to remove by BuoyId.
      if (!buoyDeleter.DeleteBuoy(BuoyId, false))
      {
        buoyDeleter.BuoyDeleted -= ActivityDeleter_BuoyDeleted;
        buoyDeleter.BuoyDeleteFailed -= ActivityDeleter_BuoyDeleteFailed;
        BuoyManager.Transmitter.ResponseParsed -= buoyDeleter.Transmitter_ResponseParsed;
        return false;
      }

      WaitForActivityOperationResponse();

      buoyDeleter.BuoyDeleted -= ActivityDeleter_BuoyDeleted;
      buoyDeleter.BuoyDeleteFailed -= ActivityDeleter_BuoyDeleteFailed;
      BuoyManager.Transmitter.ResponseParsed -= buoyDeleter.Transmitter_ResponseParsed;

      if (activityOperationState == ACTIVITY_OPERATION_STATES.SUCCEEDED)
      {
        // Only a confirmed deletion marks the buoy inactive; IsAlwaysOn is not changed here.
        IsActive = false;
        return true;
      }
      else
        return false;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Wait until the activity/deleter has succeeded, failed or timed out.
    /// </summary>
    private void WaitForActivityOperationResponse()
    {
      DateTime startTime = DateTime.Now;
      while (activityOperationState == ACTIVITY_OPERATION_STATES.UNKNOWN)
      {
        // Pumps the message queue so UI events and any handlers dispatched through it can run
        // while this method blocks the calling thread.
        Application.DoEvents();
        // Once more than 5 s have passed the state becomes FAILED, which ends the loop after this
        // iteration's sleep.
        if ((DateTime.Now - startTime).TotalSeconds > waitTimeout_s)
          activityOperationState = ACTIVITY_OPERATION_STATES.FAILED;

        Thread.Sleep(waitSleep_ms);
      }
    }

    #region Event Listeners

    /// <summary>
    /// Subscribed only during ActivateBuoy; the created buoy argument is not used, only the success
    /// is recorded.
    /// </summary>
    private void ActivityCreater_BuoyCreated(Buoy buoy)
    {
      activityOperationState = ACTIVITY_OPERATION_STATES.SUCCEEDED;
    }

    /// <summary>
    /// Logs the reason, and setting FAILED ends the wait loop.
    /// </summary>
    private void ActivityCreater_BuoyCreateFailed(string errorMessage)
    {
      GlobalSingleton.LogError("Error: Failed to activate buoy: " + errorMessage);
      activityOperationState = ACTIVITY_OPERATION_STATES.FAILED;
    }

    /// <summary>
    /// Subscribed only during DeactivateBuoy; the id argument is not checked against BuoyId.
    /// </summary>
    private void ActivityDeleter_BuoyDeleted(int id)
    {
      activityOperationState = ACTIVITY_OPERATION_STATES.SUCCEEDED;
    }

    private void ActivityDeleter_BuoyDeleteFailed(string errorMessage)
    {
      GlobalSingleton.LogError("ERROR: Failed to deactivate buoy: " + errorMessage);
      activityOperationState = ACTIVITY_OPERATION_STATES.FAILED;
    }

    #endregion

    #endregion

    #region Overridden ENMSelectable Methods

    public override bool OnTimer(int ticks)
    {
      bool retval = base.OnTimer(ticks);

      // The dirty check under the key "ActiveState" compares IsActive and ConsistencyState with
      // their last recorded values, so Refresh runs only when one of them changed.
      if (DirtyCheck.begin(this, "ActiveState").add(IsActive).add(ConsistencyState).isDirty())
      {
        Refresh();
      }

      return retval;
    }

    public override void GetContextMenuItems(ToolStripItemCollection items)
    {
      // Selects this buoy first so the menu acts on it.
      Select(this);

      items.Add("Delete");
      items.Add(new ToolStripSeparator());
      items.Add("Activate");
      items.Add("Deactivate");
      items.Add(new ToolStripSeparator());
      items.Add("Edit");
      // The check mark mirrors the current IsAlwaysOn value each time the menu is built.
      ToolStripMenuItem alwayson = (ToolStripMenuItem)items.Add("Always on");
      alwayson.Checked = IsAlwaysOn;
      items.Add("See properties");
    }
    public override int OnContextMenuCommand(int nIndex)
    {
      // Each test decrements nIndex whether or not it matches, so commands 0 to 5 map in order to
      // Delete, Activate, Deactivate, Edit, Always on and See properties; separators are not
      // counted, and this order must match GetContextMenuItems.
      if (nIndex-- == 0)
        DeleteNow();
      if (nIndex-- == 0)
        Activate();
      if (nIndex-- == 0)
        Deactivate();
      if (nIndex-- == 0)
        Edit();
      if (nIndex-- == 0)
        ToggleAlwaysOn();
      if (nIndex-- == 0)
        ShowProperties();

      // Returns the input minus six; for example 2 runs Deactivate and returns -4, while 7 runs
      // nothing and returns 1.
      return nIndex;
    }

    protected void ToggleAlwaysOn()
    {
      if (IsAlwaysOn)
      {
        IsAlwaysOn = false;
        EModel.Name = BuoyName;
      }
      else
      {
        // Turning Always On on requires an active buoy; otherwise a message box is shown and the
        // method returns without refreshing.
        if (!IsActive)
        {
          EMessageBox.Show("Buoy needs to be active in order to turn 'Always On' on.", "Buoy not active");
          return;
        }
        IsAlwaysOn = true;
        // The " (A)" suffix marks always-on buoys in the view; turning the flag off restores the
        // name from BuoyName.
        EModel.Name = BuoyName + " (A)";
      }

      Refresh();
    }

    protected void ShowProperties()
    {
      // Opened with Show, so the window is not modal and the buoy stays usable while it is open.
      var propWindow = new BuoyPropertyWindow(this);
      propWindow.Show();
    }
    #endregion

    #region Get From Index Properties

    /// <summary>
    /// These properties index the Constants choice lists directly with no range check, so the
    /// stored index must be a valid position; the property grid shows them by name as text.
    /// </summary>
    public string GetTypeFromIndex { get { return Constants.TypeChoices[TypeIndex]; } }
    public string GetPowerFromIndex { get { return Constants.PowerChoices[PowerIndex]; } }
    public string GetPositionAccuracyFromIndex { get { return Constants.PositionAccuracyChoices[PositionAccuracyIndex]; } }

    #endregion

    #region Serialization & Deserialization Methods

    /// <summary>
    /// Add the controls to the dynamic grid.
    /// </summary>
    /// <param name="dgc"></param>
    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      var additionalText = " of the buoy.";

      dgc.addCategory("General information");
      // The second argument of each entry is the member name bound as a string, so renaming a
      // field or property breaks that row; all rows are read-only.
      dgc.addBool("Is active", "IsActive", "Activity state" + additionalText).setReadOnly(true);
      dgc.addBool("Is always on", "IsAlwaysOn", "Shows whether the buoy should be considered always on, and thereby not being deactivated when 'Deactive all buoys' is pressed. To turn 'Always On' off, you can either deactivate the buoy manually, which will set 'Always On' to false, or simply select 'Always On' on an already always on buoy.").setReadOnly(true);
      dgc.addCategory("AIS Information");
      dgc.addInt("Id", "BuoyId", "", 1, "Id" + additionalText).setReadOnly(true);
      dgc.addString("MMSI", "MMSI", "MMSI" + additionalText).setReadOnly(true);
      dgc.addString("Name", "BuoyName", "Name" + additionalText).setReadOnly(true);
      dgc.addDouble("Longitude", "Longitude", "", 1, "Longitude" + additionalText).setReadOnly(true);
      dgc.addDouble("Latitude", "Latitude", "", 1, "Latitude" + additionalText).setReadOnly(true);
      dgc.addDouble("Northing", "Northing", "", 1, "Northing" + additionalText).setReadOnly(true);
      dgc.addDouble("Easting", "Easting", "", 1, "Easting" + additionalText).setReadOnly(true);
      dgc.addString("Type", "GetTypeFromIndex", "Type" + additionalText).setReadOnly(true);
      dgc.addInt("Dimension A", "DimensionA", "", 1, "Dimension A" + additionalText).setReadOnly(true);
      dgc.addInt("Dimension B", "DimensionB", "", 1, "Dimension B" + additionalText).setReadOnly(true);
      dgc.addInt("Dimension C", "DimensionC", "", 1, "Dimension C" + additionalText).setReadOnly(true);
      dgc.addInt("Dimension D", "DimensionD", "", 1, "Dimension D" + additionalText).setReadOnly(true);
      dgc.addString("Power", "GetPowerFromIndex", "Power" + additionalText).setReadOnly(true);
      dgc.addString("Position Accuracy", "GetPositionAccuracyFromIndex", "Position accuracy" + additionalText).setReadOnly(true);
      dgc.addInt("Start Hour A", "StartingHourChannelA", "", 1, "Starting hour for channel A" + additionalText).setReadOnly(true);
      dgc.addInt("Start Minute A", "StartingMinuteChannelA", "", 1, "Starting minute for channel A" + additionalText).setReadOnly(true);
      dgc.addInt("Start Slot A", "StartingSlotChannelA", "", 1, "Starting slot for channel A" + additionalText).setReadOnly(true);
      dgc.addInt("Slot Interval A", "SlotIntervalChannelA", "", 1, "Slot interval for channel A"+ additionalText + " This is the amount of slots between each broadcast of this buoy. There are 3240000 slots in 24 hours.").setReadOnly(true);
      dgc.addInt("Broadcasting Interval A", "BroadcastingIntervalChannelA", "", 1, "Broadcasting interval for channel A" + additionalText + " This is the amount of seconds between each broadcast of this buoy.").setReadOnly(true);
      dgc.addInt("Start Hour B", "StartingHourChannelB", "", 1, "Starting hour for channel B" + additionalText).setReadOnly(true);
      dgc.addInt("Start Minute B", "StartingMinuteChannelB", "", 1, "Starting minute for channel B" + additionalText).setReadOnly(true);
      dgc.addInt("Start Slot B", "StartingSlotChannelB", "", 1, "Starting slot for channel B" + additionalText).setReadOnly(true);
      dgc.addInt("Slot Interval B", "SlotIntervalChannelB", "", 1, "Slot interval for channel B" + additionalText + " This is the amount of slots between each broadcast of this buoy. There are 3240000 slots in 24 hours.").setReadOnly(true);
      dgc.addInt("Broadcasting Interval B", "BroadcastingIntervalChannelB", "", 1, "Broadcasting interval for channel B" + additionalText + " This is the amount of seconds between each broadcast of this buoy.").setReadOnly(true);
    }

    /// <summary>
    /// Serialized the buoy.
    /// </summary>
    /// <param name="ser"></param>
    public override void Serialize(ESerializer ser)
    {
      // Base data is written first, then the buoy fields under fixed keys with the given fallbacks
      // used when a key is missing on load.
      base.Serialize(ser);
      ser.SerializeInt(ref BuoyId, "Id", -1);
      ser.SerializeString(ref MMSI, "MMSI", "MMSIERROR");
      ser.SerializeInt(ref MMSIInteger, "MMSIInteger", 0);
      ser.SerializeDouble(ref Longitude, "Longitude");
      ser.SerializeInt(ref ConvertedLongitude, "ConvertedLongitude", -1);
      ser.SerializeDouble(ref Latitude, "Latitude");
      ser.SerializeInt(ref ConvertedLatitude, "ConvertedLatitude", -1);
      ser.SerializeDouble(ref Northing, "Northing");
      ser.SerializeDouble(ref Easting, "Easting");
      ser.SerializeInt(ref TypeIndex, "Type", -1);
      ser.SerializeInt(ref DimensionA, "DimensionA", -1);
      ser.SerializeInt(ref DimensionB, "DimensionB", -1);
      ser.SerializeInt(ref DimensionC, "DimensionC", -1);
      ser.SerializeInt(ref DimensionD, "DimensionD", -1);
      ser.SerializeInt(ref PowerIndex, "PowerIndex", -1);
      ser.SerializeInt(ref PositionAccuracyIndex, "PositionAccuracyIndex", -1);
      ser.SerializeString(ref StartingHourChannelA, "StartingHourChannelA", "");
      ser.SerializeString(ref StartingMinuteChannelA, "StartingMinuteChannelA", "");
      ser.SerializeInt(ref StartingSlotChannelA, "StartingSlotChannelA", -1);
      ser.SerializeInt(ref SlotIntervalChannelA, "SlotIntervalChannelA", -1);
      ser.SerializeInt(ref BroadcastingIntervalChannelA, "BroadcastingIntervalChannelA", -1);
      ser.SerializeString(ref StartingHourChannelB, "StartingHourChannelB", "");
      ser.SerializeString(ref StartingMinuteChannelB, "StartingMinuteChannelB", "");
      ser.SerializeInt(ref StartingSlotChannelB, "StartingSlotChannelB", -1);
      ser.SerializeInt(ref SlotIntervalChannelB, "SlotIntervalChannelB", -1);
      ser.SerializeInt(ref BroadcastingIntervalChannelB, "BroadcastingIntervalChannelB", -1);
      // Name and activity are stored under the "VirtualBuoyName" and "VirtualBuoyActivity" keys
      // for both subclasses; changing these keys would stop existing saved data from loading into
      // these fields.
      ser.SerializeString(ref BuoyName, "VirtualBuoyName", "VirtualBuoyNameERROR");
      ser.SerializeBool(ref IsActive, "VirtualBuoyActivity", false);

      // A missing key loads as false, so IsAlwaysOn needs no special handling when reading older
      // data without it.
      ser.SerializeBool(ref IsAlwaysOn, "IsAlwaysOn", false);
    }

    #endregion
  }
}
