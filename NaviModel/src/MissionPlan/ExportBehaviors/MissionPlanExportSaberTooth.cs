/*
 * Builds a Mission XML document for a SaberTooth vehicle from the iSaberToothBehavior items under
 * the selected item. It saves the document as Upload.mission under the vehicle's mission path, and
 * then either sends it over TCP or offers file options. The SaberTooth is the owner itself or its
 * nearest SaberTooth parent. Its stored IP address and port fill an ExportSettings dialog, which
 * is shown only in TCP mode, and confirmed values are written back to the vehicle configuration.
 * If sending fails or there is no URI, the user can open the folder, save a copy elsewhere, or
 * stop. Abort sends an empty string to the stored endpoint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Windows.Forms;
using Alvetro.Utils;
using NaviModel.Geofences;
using Alvetro.Common.MGeometry;
using NaviModel.RovMission;
using System.IO;
using System.Net;
using SelroNor;
using static SelroNor.AutoControl;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
using AlvetroIO = Alvetro.Utils.AlvetroIO;

namespace NaviModel.MissionPlan.ExportBehaviors
{
  internal class MissionPlanExportSaberTooth : IMissionPlanExport
  {
    private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();
    
    /// <summary>
    /// Values edited in the upload dialog; they are filled from and written back to the vehicle's
    /// configuration.
    /// </summary>
    public class ExportSettings : AutoForm.Host
    {
      public string IpAddress = null;
      public int Port;

      public void ExposeGui(Handler v)
      {
        v.Section("Connection");
        // The third argument is the validation text. It is non-null while the address is empty or
        // can't be parsed by IPAddress.TryParse.
        v.String("SaberTooth IP Address", ref IpAddress, (string.IsNullOrEmpty(IpAddress) || !IPAddress.TryParse(IpAddress, out var _)) ? "It must be a valid IP Address" : null, true);
        v.Int("Port", ref Port);
        v.Section("Settings");
      }
    }

    /// <summary>
    /// With doSendOnTCP false, no dialog is shown; the mission is only written to disk, and the
    /// file-location prompt follows.
    /// </summary>
    public MissionPlanExportSaberTooth(ENMSelectable o, bool doSendOnTCP = true)
    {
      this.doSendOnTCP = doSendOnTCP;
      owner.Target = o;
    }

    public string[] GetFilters()
    {
      string[] filter = { "mission (*.mission)|*.mission" };
      return filter;
    }

    public void OnExport()
    {
      Alvetro.Utils.AlvetroIO.EUri uri = null;
      ENMSelectable target = owner?.Target;
      var exportSettings = new ExportSettings();

      SaberTooth iDrix;
      if (target is SaberTooth iDrix2)
      {
        iDrix = iDrix2;
        exportSettings.IpAddress = iDrix2.vesselConfiguration.IPAddress;
        exportSettings.Port = iDrix2.vesselConfiguration.Port;
      }
      else
      {
        iDrix = target?.getParent<SaberTooth>();
        // If neither the owner nor any ancestor is a SaberTooth, nothing is exported.
        if (iDrix == null) return;
        exportSettings.IpAddress = iDrix.vesselConfiguration.IPAddress;
        exportSettings.Port = iDrix.vesselConfiguration.Port;
      }

      if (doSendOnTCP)
      {
        // Cancelling the dialog stops before any file is written.
        if (!new AutoForm(exportSettings, "SaberTooth Upload Settings", 300, true, null, "SaberToothUploadSettings").ShowDialog(GlobalSingleton.MF))
        {
          return;
        }

        // The confirmed address and port are stored on the vehicle, so the next export or Abort
        // uses them.
        iDrix.vesselConfiguration.IPAddress = exportSettings.IpAddress;
        iDrix.vesselConfiguration.Port= exportSettings.Port;
        uri = new AlvetroIO.EUri("tcp", exportSettings.IpAddress)
        {
          Port = exportSettings.Port
        };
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

      List<EVector3D> points = new List<EVector3D>();
      List<double> travelTimes = new List<double>();
      // Points are gathered in child order into one list, and times into another. A behavior with
      // null points adds no points but still adds its time.
      foreach (MissionBehavior mb in iSaberToothBehaviors)
      {
        var pts = mb.GetPoints_m();
        if (pts != null)
        {
          points.AddRange(pts);
        }

        double t = mb.GetTime();
        travelTimes.Add(t);
      }

      double missionLength = Alvetro.Common.MGeometry.Geometry.calculateLength(points,false);
      double travelTime = travelTimes.Sum();
      // StartRouteId is the first behavior's Id, or "0" when there are no behaviors or the first
      // one isn't a MissionControlItem.
      var firstMissionBehavior = iSaberToothBehaviors.FirstOrDefault() as MissionControlItem;
      var xml = new XElement("Mission",
        new XAttribute("name", target.EModel.Name),
        new XAttribute("id", iDrix.Id),
        new XElement("ProtocolVersion", "2"),
        new XElement("StartRouteId", firstMissionBehavior?.Id ?? "0"),
        new XElement("MissionDistance", missionLength),
        new XElement("MissionTime", travelTime)
      );
      // Each behavior adds its own XML element as a child, in list order.
      foreach (iSaberToothBehavior behavior in iSaberToothBehaviors)
      {
        var behaviorXml = behavior.GetSaberToothExportString();
        xml.Add(behaviorXml);
      }

      // The file is written before any sending, so a copy exists on disk even when the TCP send
      // succeeds. mostRecentFileDir is kept for the "Open file location" option.
      string path = iDrix.getParent<MissionVehicle>().MissionPath();
      mostRecentFileDir = Path.Combine(path, iDrix.m_Parent.EModel.Name, iDrix.EModel.Name);
      Directory.CreateDirectory(mostRecentFileDir);
      string filePath = Path.Combine(mostRecentFileDir, "Upload.mission");
      WriteToFile(filePath, xml.ToString());
      if (doSendOnTCP)
      {
        SendViaTcp(uri, xml.ToString());
      }
      else
      {
        SaveToFileOptionsNoTCP(xml.ToString());
      }
    }
    /// <summary>
    /// Newlines are removed so the whole mission is written as a single line. A new stream is
    /// opened and disposed on each call. Any exception is logged and leads to the failure prompt,
    /// and so does a null URI.
    /// </summary>
    private void SendViaTcp(AlvetroIO.EUri uri, string s)
    {
      if (uri != null)
      {
        try
        {
          string s2 = s.Replace("\n", "");
          // Create IOStream
          AlvetroIO.AlvetroIO.IOStream ioStream = AlvetroIO.AlvetroIO.CreatePort(uri, FileAccess.ReadWrite);
          ioStream.WriteLine(s2);
          ioStream.Dispose();
        }
        catch (Exception ex)
        {
          GlobalSingleton.LogError("ERR33912" + ex.Message);
          SaveToFileOptionsTCPFailed(s);
        }
      }
      else
      {
        SaveToFileOptionsTCPFailed(s);
      }
    }

    private int GetFileLocationBox()
    {
      // SaveToFileOptions reads the result as the button position in the "|" list: 0 opens the
      // folder, 1 saves a copy, 2 does nothing.
      return EMessageBox.Show("Saved Mission To file","Saving Mission", "Open file location|Save to new location|Continue");
    }
    private int GetOptionFailedSendTCP()
    {
      return EMessageBox.Show("Ip Address or port invalid, or connection not made. Saving mission to drive.", "Upload Error", "Open file location|Save to new location|Cancel");
    }

    private void SaveToFileOptionsNoTCP(string s)
    {
      int fileBoxReturn = GetFileLocationBox();
      SaveToFileOptions(fileBoxReturn, s);
    }
    private void SaveToFileOptionsTCPFailed(string s)
    {
      int fileBoxReturn = GetOptionFailedSendTCP();
      SaveToFileOptions(fileBoxReturn, s);
    }

    /// <summary>
    /// The option is a button index from one of the two prompts. Any value other than 0 or 1 does
    /// nothing.
    /// </summary>
    private void SaveToFileOptions(int option, string stringMission)
    {
      if (option == 2) { return; }
      if (option == 0)
      {
        //opens file explorer
        EProcess.Start("explorer.exe", mostRecentFileDir);
      }
      if (option == 1)
      {
        // A copy goes to a location the user picks; cancelling the dialog or a null writer ends
        // quietly.
        string fn = EFile.saveFileDialog(string.Join("|", GetFilters()), null, "missionFolder", "upload");
        if (string.IsNullOrEmpty(fn))
          return;
        StreamWriter writer = EFile.writeFile(fn);
        if (writer == null)
          return;
        writer.WriteLine(stringMission);
        writer.Close();
        if (!string.IsNullOrEmpty(fn))
          EUtil.showFileReadyMessage(fn, "File successfully saved");
      }
    }

    /// <summary>
    /// Set by OnExport before either prompt can appear, so option 0 opens the folder of the latest
    /// export.
    /// </summary>
    private string mostRecentFileDir { get; set; }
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

    private bool doSendOnTCP = false;
    /// <summary>
    /// Sends an empty string to the vehicle's stored endpoint. If the send fails, the usual failure
    /// prompt appears.
    /// </summary>
    public void Abort()
    {
      ENMSelectable target = owner?.Target;
      if (target == null)
      {
        return;
      }

      if (target is SaberTooth drix)
      {
        SendViaTcp(new AlvetroIO.EUri("tcp", drix.vesselConfiguration.IPAddress)
        {
          Port = drix.vesselConfiguration.Port
        }, "");
      }
      else
      {
        SaberTooth drix2 = target.getParent<SaberTooth>();
        SendViaTcp(new AlvetroIO.EUri("tcp", drix2.vesselConfiguration.IPAddress)
        {
          Port = drix2.vesselConfiguration.Port
        }, "");
      }
    }
  }

  
}
