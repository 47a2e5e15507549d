/*
 * Sends an iDrix vehicle's route over TCP as a GeoJSON FeatureCollection or as joined GPRTX text,
 * whichever export type the settings dialog selects. The IDrix is the owner or its nearest IDrix
 * parent. Its stored IP address, port and export type fill the dialog, and the confirmed values
 * are written back before the text is built. Project no-go zones are added as exclusion features
 * in the GeoJSON form only when the owner is the IDrix itself. A failed send, or a missing URI,
 * leads to an offer to save the text, with a file filter that follows the vehicle's export type.
 * Abort sends an empty string to the stored endpoint.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using SelroNor;
using Alvetro.Utils;
using NaviModel.Geofences;
using NaviModel.MissionPlan.Behaviors;
using NaviModel.MissionPlan.MissionTypes;
using AlvetroIO = Alvetro.Utils.AlvetroIO;

namespace NaviModel.MissionPlan.ExportBehaviors
{
  public class MissionPlanExportiDrix : IMissionPlanExport
  {
    private NMReference<ENMSelectable> owner = new NMReference<ENMSelectable>();

    public class ExportSettings : AutoForm.Host
    {
      public string IpAddress = null;
      public int Port;
      /// <summary>
      /// Not loaded from the vehicle, so each dialog starts at 1.
      /// </summary>
      public double MinSegmentLength_m = 1;
      public IDrix.iDrixExportTypes exportType;

      public void ExposeGui(SelroNor.AutoControl.Handler v)
      {
        v.Section("Connection");
        v.String("iDrix IP Address", ref IpAddress, (string.IsNullOrEmpty(IpAddress) || !IPAddress.TryParse(IpAddress, out var _)) ? "It must be a valid IP Address" : null, true);
        v.Int("Port", ref Port);
        v.Section("Settings");
        v.JekDoubleXY("Minimum Segment Length", ref MinSegmentLength_m);
        v.RadioEnum("ExportType", ref exportType);
      }
    }

    public MissionPlanExportiDrix(ENMSelectable o)
    {
      owner.Target = o;
    }

    /// <summary>
    /// Picks the filter from the vehicle's export type: GeoJSON gives *.geojson, GPRTX gives *.txt,
    /// and no IDrix or any other type falls back to *.geojson.
    /// </summary>
    public string[] GetFilters()
    {
      string[] result = new string[1] { "GeoJSON (*.geojson)|*.geojson" };
      string[] result2 = new string[1] { "txt (*.txt)|*.txt" };
      IDrix drix = null;
      ENMSelectable target = owner?.Target;
      if (target is IDrix iDrix)
      {
        drix = iDrix;
      }
      else
      {
        drix = target?.getParent<IDrix>();
        if (drix == null)
        {
          return result;
        }
      }

      if (drix.exportType == IDrix.iDrixExportTypes.GeoJSON)
      {
        return result;
      }

      if (drix.exportType == IDrix.iDrixExportTypes.GPRTX)
      {
        return result2;
      }

      return result;
    }

    public void OnExport()
    {
      AlvetroIO.EUri uri = null;
      ENMSelectable target = owner?.Target;
      ExportSettings exportSettings = new ExportSettings();
      IDrix iDrix = null;
      if (target is IDrix iDrix2)
      {
        iDrix = iDrix2;
        exportSettings.IpAddress = iDrix2.IpAddress;
        exportSettings.Port = iDrix2.Port;
        exportSettings.exportType = iDrix2.exportType;
      }
      else
      {
        iDrix = target?.getParent<IDrix>();
        if (iDrix == null)
        {
          return;
        }

        exportSettings.IpAddress = iDrix.IpAddress;
        exportSettings.Port = iDrix.Port;
        exportSettings.exportType = iDrix.exportType;
      }

      // Cancelling the dialog stops before anything is built or sent.
      if (!new AutoForm(exportSettings, "iDrix Upload Settings").ShowDialog(GlobalSingleton.MF))
      {
        return;
      }

      iDrix.IpAddress = exportSettings.IpAddress;
      iDrix.Port = exportSettings.Port;
      uri = new AlvetroIO.EUri("tcp", exportSettings.IpAddress)
      {
        Port = exportSettings.Port
      };
      // The type is stored on the vehicle before the text is built, so GetFilters, called later by
      // WriteToFile, offers the matching extension.
      iDrix.exportType = exportSettings.exportType;
      List<ExclusionZone> list = new List<ExclusionZone>();
      // Zones are loaded only when the owner is the IDrix itself; a null result becomes an empty
      // list.
      if (target is IDrix)
      {
        list = (ExclusionZone.GetAllNoGoZonesInProject() ?? new List<ExclusionZone>());
      }

      string s = "";
      // If the type is neither GeoJSON nor GPRTX, s stays empty and that empty string is still
      // sent.
      if (iDrix.exportType == IDrix.iDrixExportTypes.GeoJSON)
      {
        s = ExportGeoJson(target, exportSettings, list);
      }
      else if (iDrix.exportType == IDrix.iDrixExportTypes.GPRTX)
      {
      
        s = ExportGPRTX(target, exportSettings, list);
      }
      SendViaTcp(uri, s);
    }

    /// <summary>
    /// Each item's GPRTX text is appended with no separator, so an empty list gives "".
    /// </summary>
    private string ExportGPRTX(ENMSelectable sel, ExportSettings es, List<ExclusionZone> zones)
    {
      string result = "";
      List<IGeoJSONBehavior> list = sel?.GetChildren<MissionControlItem>().OfType<IGeoJSONBehavior>().ToList();
      if (!list.Any() && sel is IGeoJSONBehavior item)
      {
        list.Add(item);
      }

      string gprtxText = "";
      for (int i = 0; i < list.Count; i++)
      {
        IGeoJSONBehavior geoJSONBehavior = list[i];
        string itemText = geoJSONBehavior.ExportGPRTX(es.MinSegmentLength_m);
        gprtxText += itemText;
      }
      result += gprtxText;
      return result;
    }

    /// <summary>
    /// Features are separated by ",\n" and each trailing separator is trimmed. For example, routes
    /// "R1", "R2" and zone "Z1" give { "type": "FeatureCollection","features": [R1,\nR2,\nZ1]}.
    /// </summary>
    private static string ExportGeoJson(ENMSelectable sel, ExportSettings es, List<ExclusionZone> zones)
    {
      string json = "{ \"type\": \"FeatureCollection\",\"features\": [";
      List<IGeoJSONBehavior> list = sel?.GetChildren<MissionControlItem>().OfType<IGeoJSONBehavior>().ToList();
      if (!list.Any() && sel is IGeoJSONBehavior item)
      {
        list.Add(item);
      }

      string routeFeatures = "";
      for (int i = 0; i < list.Count; i++)
      {
        IGeoJSONBehavior geoJSONBehavior = list[i];
        string feature = geoJSONBehavior.ExportGeoJson(es.MinSegmentLength_m);
        if (!string.IsNullOrEmpty(feature) && i < list.Count - 1)
        {
          feature += ",\n";
        }

        routeFeatures += feature;
      }
      routeFeatures = routeFeatures.TrimEnd(',', '\n');
      json += routeFeatures;
      // A separator between the route features and the zone features is added only when both
      // groups are present.
      if (!string.IsNullOrEmpty(routeFeatures) && zones.Any())
      {
        json += ",\n";
      }

      for (int j = 0; j < zones.Count; j++)
      {
        string zoneFeature = GeoJson.GeoJsonGeoFenceZoneCoordinatesAsFeatures(zones[j], GeoJson.geoJsonPolygonType.exclusion);
        if (!string.IsNullOrEmpty(zoneFeature) && j < zones.Count - 1)
        {
          zoneFeature += ",\n";
        }

        json += zoneFeature;
      }
      json = json.TrimEnd(',', '\n');
      json += "]}";
      return json;
    }

    /// <summary>
    /// Newlines are removed, so multi-line text is sent as a single line. The stream is opened and
    /// disposed on each call. An exception is logged, and it leads to the save prompt, as does a
    /// null URI.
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
          return;
        }
        catch (Exception ex)
        {
          GlobalSingleton.LogError("ERR33912" + ex.Message);
          WriteToFile(s);
          return;
        }
      }

      WriteToFile(s);
    }

    /// <summary>
    /// Asks first. Any button other than index 0, "Save To File", cancels the save. The text is
    /// written with its original newlines.
    /// </summary>
    private void WriteToFile(string s)
    {
      if (EMessageBox.Show("Ip Address or port invalid, or connection not made", "Export Error", "Save To File|Cancel") != 0)
      {
        return;
      }

      string fileName = EFile.saveFileDialog(string.Join("|", GetFilters()), null, "missionFolder", "upload");
      if (!string.IsNullOrEmpty(fileName))
      {
        StreamWriter streamWriter = EFile.writeFile(fileName);
        if (streamWriter != null)
        {
          streamWriter.WriteLine(s);
          streamWriter.Close();
          if (!string.IsNullOrEmpty(fileName))
          {
            EUtil.showFileReadyMessage(fileName, "File successfully saved");
          }
        }
      }
    }

    /// <summary>
    /// Sends an empty string to the vehicle's stored endpoint; a failure leads to the usual save
    /// prompt.
    /// </summary>
    public void Abort()
    {
      ENMSelectable target = owner?.Target;
      if (target == null)
      {
        return;
      }

      if (target is IDrix drix)
      {
        SendViaTcp(new AlvetroIO.EUri("tcp", drix.IpAddress)
        {
          Port = drix.Port
        }, "");
      }
      else
      {
        // If the target has no IDrix parent, there is nothing to send.
        IDrix drix2 = target.getParent<IDrix>();
        if (drix2 == null)
        {
          return;
        }

        SendViaTcp(new AlvetroIO.EUri("tcp", drix2.IpAddress)
        {
          Port = drix2.Port
        }, "");
      }
    }
  }
}
