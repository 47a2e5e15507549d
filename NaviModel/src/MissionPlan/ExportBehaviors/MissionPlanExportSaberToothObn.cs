/*
 * Exports an ocean-bottom-node mission. It collects the iSaberToothBehavior items under the
 * selected item, or the item itself, and builds a Mission XML document with ProtocolVersion,
 * StartRouteId, MissionDistance and MissionTime plus one element from each behavior. It writes the
 * document to Upload.mission in a folder under the mission manager's path. It then sends NMEA
 * commands telling the node to delete its current missions and load that file. The mission is the
 * owner or its nearest OceanBottomNodeMission parent; if there is none, or no mission path,
 * nothing is written. Sending requires the ROV's connection and permission flags. Abort does
 * nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Alvetro.Utils;
using NaviModel.Geofences;
using Alvetro.Common.MGeometry;
using NaviModel.RovMission;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
using System.IO;

namespace NaviModel.MissionPlan.ExportBehaviors
{
  internal class MissionPlanExportSaberToothObn : IMissionPlanExport
  {
    private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();

    public MissionPlanExportSaberToothObn(ENMSelectable o)
    {
      owner.Target = o;
    }

    public string[] GetFilters()
    {
      string[] filter = { "mission (*.mission)|*.mission" };
      return filter;
    }
    public void OnExport()
    {
      //sends mission file to bsr and tells bsr to load mission
      string filePath = "";
      ENMSelectable target = owner?.Target;
      OceanBottomNodeMission oceanBottomNodeMission;
      if (target is OceanBottomNodeMission mission)
      {
        oceanBottomNodeMission = mission;
      }
      else
      {
        oceanBottomNodeMission = target?.getParent<OceanBottomNodeMission>();
        // If neither the owner nor any ancestor is an OceanBottomNodeMission, the export stops.
        if (oceanBottomNodeMission == null) return;
      }

      List<ExclusionZone> list = new List<ExclusionZone>();
      if (target is SaberTooth && ExclusionZone.GetAllNoGoZonesInProject() is null)
      {
        list = new List<ExclusionZone>();
      }

      var iSaberToothBehaviors = target?.GetChildren<MissionControlItem>().OfType<iSaberToothBehavior>().ToList();
      // If there are no matching children, the owner itself is used when it is a behavior.
      if (!iSaberToothBehaviors.Any() && target is iSaberToothBehavior item)
      {
        iSaberToothBehaviors.Add(item);
      }

      //format mission file
      string path = oceanBottomNodeMission.getParent<OceanBottomNodeMissionManager>().MissionPath();
      // Stops before any XML is built or any file is written.
      if (path is null)
      {
        //path couldn't be found
        return;
      }
      List<EVector3D> points = new List<EVector3D>();
      List<double> travelTimes = new List<double>();
      // Only behaviors that are also MissionBehavior add points and time. Every behavior still
      // adds its XML element below.
      foreach (iSaberToothBehavior behav in iSaberToothBehaviors)
      {
        if (behav is MissionBehavior mb)
        {
          var pts = mb.GetPoints_m();
          if (pts != null)
          {
            points.AddRange(pts);
          }

          double t = mb.GetTime();
          travelTimes.Add(t);
        }
      }

      double missionLength = Alvetro.Common.MGeometry.Geometry.calculateLength(points, false);
      double travelTime = travelTimes.Sum();
      var firstMissionBehavior = iSaberToothBehaviors.FirstOrDefault() as MissionControlItem;
      // Both the name and the id attributes take the mission's Id.
      var xml = new XElement("Mission",
        new XAttribute("name", oceanBottomNodeMission.Id),
        new XAttribute("id", oceanBottomNodeMission.Id),
        new XElement("ProtocolVersion", "2"),
        new XElement("StartRouteId", firstMissionBehavior?.Id ?? "0"),
        new XElement("MissionDistance", missionLength),
        new XElement("MissionTime", travelTime)
      );
      foreach (iSaberToothBehavior behavior in iSaberToothBehaviors)
      {
        var behaviorXml = behavior.GetSaberToothExportString();
        xml.Add(behaviorXml);
      }

      // The folder is path/parent name/mission name and is created if it is missing; the same path
      // is then passed in the load command.
      string missionDir = Path.Combine(path, oceanBottomNodeMission.m_Parent.EModel.Name, oceanBottomNodeMission.EModel.Name);
      Directory.CreateDirectory(missionDir);
      filePath = Path.Combine(missionDir, "Upload.mission");
      WriteToFile(filePath, xml.ToString());
      sendLoadMissionCommand(filePath, oceanBottomNodeMission);
    }

    private void sendLoadMissionCommand(string filePath, OceanBottomNodeMission m)
    {
      // The node and the ROV are found through parents; the vessel's ObjectNo, as a string,
      // addresses both messages.
      OceanBottomNode bsr = m.getParent<OceanBottomNode>();
      OceanBottomNodeRov rov = m.getParent<OceanBottomNodeMissionManager>()._oceanBottomNodeRovRef.Target;
      var bsrno = rov.OceanBottomNodeVessel.ObjectNo;

      //check internet connection
      if (!rov.internetConnection)
      {
        // Without a connection, or without permission, a message is shown and no command is sent,
        // although the file has already been written.
        EMessageBox.Show("Tried to load missions, but there is no ethernet connection.");
        return;
      }
      //check modification allowed
      if (!rov.ModifyMissionsAllowed)
      {
        EMessageBox.Show("Tried to load missions, but it's not allowed.");
        return;
      }

      // The delete command is sent first and the load command after it. The delete's success
      // callback does nothing, and each call carries its own failure text.
      string[] deleteCommand = { "DLM", RalnotraNetworkConnection.protocolVersion, "", "Y" };
      bsr.SendMessageNMEA(deleteCommand, bsrno.ToString(), () =>
      {
        return;
      }, "Deleting existing missions before loading new ones failed.");

      string[] loadMissionCommand = { "LDM", RalnotraNetworkConnection.protocolVersion, filePath, "F" };
      // On success the user is told that the files were saved and sent.
      bsr.SendMessageNMEA(loadMissionCommand, bsrno.ToString(), () =>
      {
        EMessageBox.Show("The mission files have been saved and sent.");
      }, "Load mission failed. Try again.");
    
    }

    public void Abort() { }

    /// <summary>
    /// Returns silently when the name is empty or the writer can't be created.
    /// </summary>
    private void WriteToFile(string fn, string s)
    {
      if (string.IsNullOrEmpty(fn))
        return;

      StreamWriter writer = EFile.writeFile(fn);
      if (writer == null)
        return;

      writer.WriteLine(s);
      writer.Close();
    }
  }

  
}
