/*
 * Runs an export as a background command. For each selected column it builds a ColumnData request
 * and has the column's data provider fill that column's text container; for a general line export,
 * the global data model fills it instead. It checks that all non-empty columns agree on the row
 * count. Metadata from providers is gathered into a Hashtable keyed by type. When the chosen
 * formats need an external file, its rows are merged into the columns afterwards. The columns, the
 * line count and the metadata are then handed to OnCommandCompleted as one object array.
 */
using static NaviModel.ENMSelectable;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Alvetro.Utils;
using System.Collections;
using Alvetro.Common.MGeometry;
using NaviModel.DataExportFormats;

namespace NaviModel.Commands
{
  /// <summary>
  /// Line buffer written once and then read back. Lines stay in memory until the running character
  /// total passes 100,000,000, then spill to a temporary file. Callers must call Rewind between
  /// writing and reading: once spilled, ReadLine reads only from the file, and it needs Rewind to
  /// create the reader.
  /// </summary>
  public class tempStringContainer
  {
    public string Name;
    private List<string> lines = new List<string>(10000);
    private int nLines = 0;
    public int idx = 0;
    private int bytes = 0;

    private FileStream file;
    private StreamWriter writer;
    private StreamReader reader;

    public void WriteLine(string sText)
    {
      if (sText == null)
        sText = string.Empty;

      nLines++;
      bytes += sText.Length;
      // The limit counts string characters, not encoded bytes. The total only grows, so after the
      // first spill every later line goes to the file.
      if (bytes > 100000000)
      {
        if (file == null)
        {
          file = EFile.OpenTempFile();
          writer = new StreamWriter(file);
          // Buffered lines are written first so the file keeps the original line order; the list
          // is then cleared and stays empty, so GetLinesData returns nothing after a spill.
          foreach (string s in lines)
            writer.WriteLine(s);
          lines.Clear();
        }
        writer.WriteLine(sText);
      }
      else
        lines.Add(sText);
    }

    /// <summary>
    /// Counts every line written, spilled or not, unless overwritten through SetLinesAmount.
    /// </summary>
    public int Lines
    {
      get { return nLines; }
    }

    public int SetLinesAmount
    {
      set { nLines = value; }
    }
    
    public int SetBytes
    {
      set { bytes = value; }
    }
    
    public List<string> GetLinesData 
    { 
      get { return lines; }
    }
    public List<string> SetLinesData
    {
      set { lines = value; }
    }


    /// <summary>
    /// Returns null once the in-memory lines are exhausted. Reading advances idx, which Rewind
    /// resets to 0.
    /// </summary>
    public string ReadLine()
    {
      if (reader != null)
        return reader.ReadLine();

      if (idx >= lines.Count)
        return null;
      string sText = lines[idx];
      idx++;
      return sText;
    }

    public void Rewind()
    {
      if (writer != null)
      {
        // Flushing pushes the writer's buffered text into the file before seeking to the start;
        // without it, the last lines would be missing from the read.
        writer.Flush();
        file.Seek(0, SeekOrigin.Begin);
        reader = new StreamReader(file);
      }
      idx = 0;
    }

  }

  public class CmdExport : Command
  {
    /// <summary>
    /// Provides dynamically added columns for grid
    /// </summary>
    public List<string> GetDynamicProperties
    {
      get
      {
        return dynamicProperties;
      }
    }

    #region private members
    /// <summary>
    /// Passed into the metadata only when non-empty, and always handed to FormatsNeedExternalData
    /// before the external-data check.
    /// </summary>
    public List<string> dynamicProperties = new List<string>();
    private int m_nStepSize = 1;
    /// <summary>
    /// A step of 0 disables interpolation of the export polyline.
    /// </summary>
    private double m_dStep_cm = 100;
    private List<AsciiExportForm.EColumnItem> m_vExportData;
    public String m_sName;
    private double m_StartKP;
    private double m_EndKP;
    /// <summary>
    /// Index of the column being processed; OnProgress also reads it, so it must advance only after
    /// a column is finished.
    /// </summary>
    private int m_nCounter;
    private bool m_bGeneralLineExport;
    private UnitScheme us;
    #endregion

    /// <summary>
    /// Copies the options; m_sName is not set here and goes into the metadata as whatever the
    /// caller has assigned before Execute.
    /// </summary>
    public CmdExport(ExportOptions eo, UnitScheme us)
      : base("Exporting Data")
    {
      m_vExportData = eo.m_vExportData;
      m_StartKP = eo.m_StartKP;
      m_EndKP = eo.m_EndKP;
      m_nStepSize = eo.m_nStepSize;
      m_dStep_cm = eo.m_dStep_cm;
      m_bGeneralLineExport = eo.m_bGeneralLineExport;
      this.us = us;
    }


    public override void Execute()
    {
      try
      {
        m_nCounter = 0;
        int nLines = 0;
        tempStringContainer[] vColumns = new tempStringContainer[m_vExportData.Count];
        #region Gather MetaData and export columns

        MetaData MetaData = new MetaData();

        // The "General" extra info comes only from the first column's provider and is stored
        // before any column's own info.
        if (m_vExportData.Count > 0)
        {
          ColumnData cd2 = new ColumnData(us) { DataType = "General"};
          ExtraInfo ei =
            m_vExportData[0].m_DataProvider.GetExtraInfoForType(
              cd2);

          if (ei != null && !MetaData.ContainsKey(ei.m_sType))
            MetaData.Add(ei.m_sType, ei.m_vInfo);
        }

        MetaData.m_sExportName = m_sName;

        if (dynamicProperties != null && dynamicProperties.Count > 0)
        {
          MetaData.dynamicGridProperties = dynamicProperties;
        }

        // Columns are processed in the order of m_vExportData, and vColumns[i] holds the container
        // for column i.
        foreach (AsciiExportForm.EColumnItem ec in m_vExportData)
        {
          MetaData.m_vFormatFields.Add(ec.m_DataType);
          int nCountLinesFromDataProvider = 0;

          ColumnData cd = new ColumnData(us)
          {
            Progress = OnProgress,
            dStartKP = m_StartKP,
            dEndKP = m_EndKP,
            nStepSize = m_nStepSize,
            DataType = ec.m_DataType,
            FlipIfAscending = ec.m_sFormat.ToLower().Contains("flipifascending"),
            FlipIfDescending = ec.m_sFormat.ToLower().Contains("flipifdescending")
          };


          vColumns[m_nCounter] = cd.m_DataContent;
          vColumns[m_nCounter].Name = ec.m_DataType;
          
          if (cd.FlipIfAscending)
          {
            int i = ec.m_sFormat.ToLower().IndexOf("flipifascending");
            int iLength = ("flipifascending".Length);
            // The keyword is cut from the column item's own format, so the item keeps the
            // shortened format after the export; for example, "F2 FlipIfAscending" becomes "F2 "
            // and then "F2" after TrimEnd.
            ec.m_sFormat = ec.m_sFormat.Remove(i, iLength);
          }
          if (cd.FlipIfDescending)
          {
            int i = ec.m_sFormat.ToLower().IndexOf("flipifdescending");
            int iLength = ("flipifdescending".Length);
            ec.m_sFormat = ec.m_sFormat.Remove(i, iLength);
          }

          ec.m_sFormat= ec.m_sFormat.TrimEnd();
          // Quoting slashes turns them into literals in .NET custom format strings, so
          // "dd/MM/yyyy" becomes "dd'/'MM'/'yyyy" and does not take the culture's date separator.
          cd.sFormat = ec.m_sFormat.Replace("/", "'/'");
          
          string exportLinesName;
          ExtraInfo ei = null;
          bool walkDown = false;
          var polyline = ec.m_DataProvider.GetExportPointListNoGui(
            out exportLinesName, out walkDown, m_dStep_cm);
          List<EVector3D> interpolateList = null;
          // A zero step forces the provider's polyline to be used as is, whatever the provider
          // asked for.
          if (m_dStep_cm == 0)
            walkDown = false;

          if (polyline != null && walkDown)
          {
            interpolateList = Geometry.interpolatePolyline(polyline, m_dStep_cm, false, true);
          }
          else
          {
            interpolateList = polyline;
          }

          // The check is on the raw polyline, but the points handed on are the interpolated ones
          // when interpolation ran; an empty or null polyline leaves cd.vPoints untouched.
          if (polyline != null && polyline.Count > 0)
          {
            ECrashLog.sLogMessage( exportLinesName + " export (" + cd.DataType + ")" );
            
            cd.vPoints = interpolateList;
          }

          #region When CmdExport command runs the create and assign the data to its correct spot

          if (!m_bGeneralLineExport)
          {
            ec.m_DataProvider.GetDataOfType_Safely(cd,
                -1);
            ei = ec.m_DataProvider.GetExtraInfoForType(cd);
          }
          // For a general line export, the data model fills the column first, synchronously on the
          // main form thread. The column's provider is tried only if the model added no data, and
          // extra info is always read from the model.
          if (m_bGeneralLineExport)
          {
            GlobalSingleton.MF_Invoke(() =>
            {
              GlobalSingleton.DataModel.GetDataOfType_Safely(cd,
                -1);
              if (!cd.DataAdded)
                ec.m_DataProvider.GetDataOfType_Safely(cd,
                  -1);
            });
            ei = GlobalSingleton.DataModel.GetExtraInfoForType(cd);
          }

          // When two columns report the same info type, only the first one's info is kept.
          if (ei != null && !MetaData.ContainsKey(ei.m_sType))
            MetaData.Add(ei.m_sType, ei.m_vInfo);
          
          nCountLinesFromDataProvider = cd.GetLineCount();

          // The first column with any lines sets the expected count. Later columns with a
          // different non-zero count are logged and asserted; empty columns are exempt. For
          // example, counts 120, 0 and 118 give nLines 120, and the third column triggers the log.
          if (nLines == 0 && nCountLinesFromDataProvider > 0)
            nLines = nCountLinesFromDataProvider;

          if (nLines != nCountLinesFromDataProvider &&
              nCountLinesFromDataProvider != 0)
          {
            ECrashLog.sLogMessage("Export error");
            ECrashLog.sLogMessage(cd.DataType + " length: " + nCountLinesFromDataProvider.ToString() +
                " should have been " + nLines.ToString());
            ECrashLog.sLogMessage("Step size: " + m_nStepSize.ToString());
            ECrashLog.sLogAssert(nLines == nCountLinesFromDataProvider || nCountLinesFromDataProvider == 0, 85763463);
          }
          m_nCounter++;
          
          #endregion
        }

        #endregion

        // After all the columns are created it is time to assign the rows from the ExternalData to the columns
        FormatsNeedExternalData.dynamicProperties = GetDynamicProperties;
        if (FormatsNeedExternalData.DataExportNeedsExternalFileData(m_vExportData))
        {
          try
          {
            // A wrong external file shows an error and returns without calling OnCommandCompleted,
            // so no result is delivered.
            if (!FormatsNeedExternalData.CheckIfExternalFileHasCorrectStructure())
            {
              GlobalSingleton.MF_Invoke(() =>
              {
                EMessageBox.ShowError("The provided file has wrong format.\n Try again and provide the correct file", "Wrong file format");
              });
              return;
            }

            FormatsNeedExternalData.RetrieveExternalData();

            // nLines is passed by ref, so the external rows can change the line count that is
            // reported.
            FormatsNeedExternalData.AssignDataIntoColumns(vColumns, ref nLines);

          }
          catch(Exception e)
          {
            GlobalSingleton.MF_Invoke(() =>
            {
              EMessageBox.ShowWarning("Something went wrong on retrieving external data from the file. \n Resulted file might not have correct info.",e.ToString());
            });

            ECrashLog.sLogMessage("While trying to use the external file and retrieve the required data for the export format something went wrong with this message: " + e.ToString());
          }
        }
        object[] vRes = new object[] { vColumns, nLines, MetaData };
        OnCommandCompleted(vRes);
      }
      catch(OutOfMemoryException )
      {
        GC.Collect();
        EMessageBox.ShowError("Out of Memory!","Export Error");
      }
    }

    /// <summary>
    /// Overall progress is finished columns over total columns, and the text shows the 1-based
    /// column and the provider's percentage, truncated. For example, index 2 of 4 at 37.6 gives 0.5
    /// and "( Column 3: 37% )"; the provider's msg is not shown.
    /// </summary>
    private void OnProgress(double dProgress,string msg)
    {
      OnProgressChanged(((double)m_nCounter) / m_vExportData.Count, "( Column " + (m_nCounter + 1).ToString() +
          ": " + ((int)dProgress).ToString() + "% )");
    }

    /// <summary>
    /// Keys are extra-info types and values their info; the extra fields carry the export name, the
    /// column data types in order, and the grid properties.
    /// </summary>
    public class MetaData : Hashtable
    {
      public string m_sExportName;
      public List<string> m_vFormatFields = new List<string>();
      public List<string> dynamicGridProperties;
    }
  }

  public class ExportOptions
  {
    public ExportOptions()
    {
    }

    public List<AsciiExportForm.EColumnItem> m_vExportData;
    public int m_nStepSize = 1;
    public double m_dStep_cm = 1;
    public double m_StartKP;
    public double m_EndKP;
    public bool m_bGeneralLineExport;
  }
}
