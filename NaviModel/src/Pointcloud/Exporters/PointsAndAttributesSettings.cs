/*
 * Holds the settings for exporting points with their attributes: which points to export (accepted,
 * rejected or both), a format string of "{...}" attribute tokens joined by a chosen separator, and
 * the output file name. The constructor restores the last-used values, builds a three-attribute
 * default format when none is stored, and sets up a context menu that appends attribute tokens to
 * the shared static format. ExposeGui draws the controls and, when the separator changes, rebuilds
 * the format with the new separator. GetSelectedExportWriter copies the file name, format and
 * point-type flags into the selected writer, and PersistSettings stores the values for the next
 * instance.
 */
using static SelroNor.AutoControl;
using static SelroNor.AutoForm;
using NaviModel.Pointcloud.Exporters;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace NaviModel.pointcloud.Exporters
{
  internal class PointsAndAttributesSettings : Host, IPointExportUI
  {
    private readonly string _exportLabel;
    private AddTagMenu m_AddTagMenu;

    private IPointProvider _pointProvider;
    private List<IPointWriter> _pointWriterList;
    /// <summary>
    /// Index into _pointWriterList of the writer that receives the format and file name; it must be
    /// within the list's range.
    /// </summary>
    private int _pointWriterSelectIdx = 0;


    ExportFileName _exportFileName = new ExportFileName();


    int _selectedExportType;

    /// <summary>
    /// Filled from the provider only when it has at least three attributes; otherwise it stays
    /// empty and OnUpdateExportFormat matches nothing.
    /// </summary>
    private List<string> _attributeList = new List<string>();

    /// <summary>
    /// Holds a key of SeparatorSelectionDictionary, and that key text itself is inserted between
    /// tokens; the constructor overwrites this initial value from the stored settings.
    /// </summary>
    string _separatorSelectionString = SeparatorSelectionDictionary.First().Key;

    /// <summary>
    /// Order matters: Accepted and Rejected test the selected index against 0, 1 and 2.
    /// </summary>
    private static List<string> ExportChoices = new List<string>(new[] { "Accepted", "Rejected", "All" });

    private static Dictionary<string, string> SeparatorSelectionDictionary = FormatterFactory.SeparatorSelectionDictionary;

    /// <summary>
    /// Static, so every instance and the nested menu share one format; a value kept from an earlier
    /// instance or from stored settings stops the constructor from building the default.
    /// </summary>
    static string _exportFormat = string.Empty;

    /// <summary>
    /// Saved settings are restored first, so a stored format is kept and no default is built over
    /// it.
    /// </summary>
    public PointsAndAttributesSettings(string label, IPointProvider provider, List<IPointWriter> writerList)
    {
      // initiate the "last-used-settings" from recent
      InitializeSettingsFromRecent();

      this._exportLabel = label;
      this._pointProvider = provider;
      this._pointWriterList = writerList;

      // With fewer than three attributes no default format is built; only the menu is made.
      if (provider.AttributeCount < 3)
      {
        m_AddTagMenu = new AddTagMenu(provider.AttributeNameList, _separatorSelectionString);
        return;
      }

      this._attributeList = provider.AttributeNameList;

      if (string.IsNullOrEmpty(_exportFormat))
      {
        //make default format string on the form: "{E:2} , {N:2}, {Z:2}"
        for (int i = 0; i < 3; ++i)
        {
          // The first attribute gets no leading separator, so attributes A, B, C with separator S
          // give token(A), S, token(B), S, token(C).
          if (i == 0)
          {
            _exportFormat += PointExportHelper.Attribute2ElementString(_attributeList[i], "2");
          }
          else
          {
            _exportFormat += _separatorSelectionString;
            _exportFormat += PointExportHelper.Attribute2ElementString(_attributeList[i], "2");
          }
        }
      }

      // build menu
      m_AddTagMenu = new AddTagMenu(_attributeList, _separatorSelectionString);


    }


    /// <summary>
    /// Turns the format into parallel lists: for each token whose attribute name matches an entry
    /// of _attributeList ignoring case, that entry's index and the token's format text. Tokens that
    /// fail to parse or name no known attribute are dropped, so both lists can be shorter than the
    /// token count. It then pushes the current _exportFormat, not the exportString argument, into
    /// the selected writer.
    /// </summary>
    private void OnUpdateExportFormat(string exportString, out List<int> attributeIdxList, out List<string> attributeFormatList)
    {

      //Split export string into items.
      string[] itemsFromExportString = CreateExportElementList(exportString).ToArray();

      //Parse items into list of attributes and formats
      List<string> lowerCaseAttributeNames = _attributeList.Select(x => x.ToLowerInvariant()).ToList();

      List<int> tmpAttributeIdxList = new List<int>();
      List<string> tmpAttributeFormatList = new List<string>();
      foreach (var item in itemsFromExportString)
      {
        string attributeString;
        string formatString;
        if (PointExportHelper.TryElementString2AttributeItems(item, out attributeString, out formatString))
        {
          int foundIdx = lowerCaseAttributeNames.IndexOf(attributeString.ToLowerInvariant());
          if (foundIdx >= 0)
          {
            tmpAttributeIdxList.Add(foundIdx);
            tmpAttributeFormatList.Add(formatString);
          }
        }
      }

      attributeIdxList = tmpAttributeIdxList;
      attributeFormatList = tmpAttributeFormatList;

      _pointWriterList[_pointWriterSelectIdx].FormatString = _exportFormat;

    }

    /// <summary>
    /// Type 2 ("All") makes both Accepted and Rejected true.
    /// </summary>
    private bool Accepted => _selectedExportType == 0 || _selectedExportType == 2;
    private bool Rejected => _selectedExportType == 1 || _selectedExportType == 2;


    public void ExposeGui(Handler v)
    {
      v.Radio("Type", ref _selectedExportType, (IList<string>)ExportChoices);

      // Put on a special "Add Tag" button for programming
      v.StringButton("Format", ref _exportFormat, "Add Tag", this.m_AddTagMenu.OnClick);

      v.Combo<string>("Separator", ref _separatorSelectionString, SeparatorSelectionDictionary.Select(x => x.Key).ToList());


      // Update output on separator change
      var separatorCheck = Alvetro.Common.Utils.DirtyCheck.begin(this, "SeparatorSelection").add(_separatorSelectionString);
      // On a separator change the menu's separator is updated so new tags use it, and the format
      // is rebuilt from its tokens alone, dropping the old separator and any other text outside
      // braces. Example: "{E:2}, {N:2}" with new separator S becomes "{E:2}S{N:2}", with nothing
      // after the last token.
      if (separatorCheck.isDirty())
      {

        m_AddTagMenu.SeparatorString = _separatorSelectionString;

        List<string> elementStrings = CreateExportElementList(_exportFormat);

        var sb = new StringBuilder();
        int i = 0;
        int last = elementStrings.Count - 1;
        foreach (var item in elementStrings)
        {
          sb.Append(item);
          if (i != last) sb.Append(_separatorSelectionString);
          ++i;
        }
        _exportFormat = sb.ToString();
        // Passing true also refreshes the writer's file name and point-type flags, not only the
        // format.
        this.GetSelectedExportWriter(true).FormatString = _exportFormat;
      }

      v.Separator("ExportGuiSeparator");
      _exportFileName.ExposeGui(v);
    }

    /// <summary>
    /// Extracts each "{...}" token with its spaces removed. The last '{' before a '}' starts a
    /// token, so "{a{b}" yields "{b}". A '}' with no '{' before it is ignored, so "}x{" gives an
    /// empty result. Text outside braces is discarded.
    /// </summary>
    private static List<string> CreateExportElementList(string exportFormat)
    {
      //Split filename into elements.
      var i = 0;
      int firstCurlyBraketIdx = -1;
      int secondCurlyBraketIdx = -1;

      List<string> elementsStrings = new List<string>();

      foreach (char c in exportFormat)
      {
        if (c == '{') firstCurlyBraketIdx = i;

        if (c == '}' && firstCurlyBraketIdx >= 0) secondCurlyBraketIdx = i;

        if (firstCurlyBraketIdx >= 0 && secondCurlyBraketIdx >= 0)
        {
          // The length spans both braces: '{' at 3 and '}' at 7 give a 5-character token.
          var item = exportFormat.Substring(firstCurlyBraketIdx, secondCurlyBraketIdx - firstCurlyBraketIdx + 1).Replace(" ", "");
          elementsStrings.Add(item);

          // Both indices are reset so the next token needs a fresh '{'.
          firstCurlyBraketIdx = -1;
          secondCurlyBraketIdx = -1;
        }
        ++i;
      }

      return elementsStrings;
    }





    /// <summary>
    /// Context menu with one item per attribute name; clicking an item appends that attribute's
    /// token to the static _exportFormat.
    /// </summary>
    private class AddTagMenu
    {

      private string _separatorString;
      public AddTagMenu(List<string> attList, string separatorString)
      {
        this._separatorString = separatorString;

        foreach (string str in attList)
        {
          var toolStripMenuItem1 = new ToolStripMenuItem(str, (Image)null, TagItemClick, str);
          attributeMenu.Items.Add((ToolStripItem)toolStripMenuItem1);
        }

      }


      ContextMenuStrip attributeMenu = new ContextMenuStrip();

      /// <summary>
      /// Set from ExposeGui when the separator changes, so later tags use the new one.
      /// </summary>
      public string SeparatorString
      {
        get => _separatorString;
        set => _separatorString = value;
      }

      private void TagItemClick(object sender, EventArgs e)
      {
        if (!(sender is ToolStripMenuItem toolStripMenuItem))
        {
          return;
        }
        // Trimming first keeps trailing spaces from hiding a separator already at the end; a
        // separator is added only when the format is non-empty and does not already end with it,
        // so the first tag gets no leading separator.
        _exportFormat = _exportFormat.Trim();
        if (!_exportFormat.EndsWith(_separatorString) && !string.IsNullOrEmpty(_exportFormat))
        {
          _exportFormat += _separatorString;
        }

        _exportFormat += PointExportHelper.Attribute2ElementString(toolStripMenuItem.Text, "2");
      }

      public void OnClick()
      {
        attributeMenu.Show(Cursor.Position);
      }



    }

    /// <summary>
    /// The writer's file name is always set from the label and the writer's extension; only when
    /// updateWriterWithAttributeSelections is true are the format string and the Accepted/Rejected
    /// flags copied as well.
    /// </summary>
    public IPointWriter GetSelectedExportWriter(bool updateWriterWithAttributeSelections)
    {
      IPointWriter pointWriter = _pointWriterList[_pointWriterSelectIdx];

      string fileName = _exportFileName.getFn(this._exportLabel, pointWriter.WriterFileExtension, true);
      _exportFileName.getFolder();

      pointWriter.FileName = fileName;


      if (updateWriterWithAttributeSelections == false)
        return pointWriter;

      //update last setting
      pointWriter.FormatString = _exportFormat;
      pointWriter.ProvideAccepted = Accepted;
      pointWriter.ProvideRejected = Rejected;

      return pointWriter;
    }

    public string GetFormatString()
    {
      // Example: "{E:2} , {N:2}" becomes "{e:2},{n:2}"; _exportFormat itself is left unchanged.
      var sb = new String(_exportFormat.Where(c => !Char.IsWhiteSpace(c)).ToArray());
      return sb.ToLowerInvariant();
    }

    #region Store settings 

    /// <summary>
    /// Store settings
    /// </summary>
    public void PersistSettings()
    {
      // These keys must match the ones read in InitializeSettingsFromRecent.
      Alvetro.Utils.Recent.setInt("AutoFormPointAndAttributeExportType", _selectedExportType);
      Alvetro.Utils.Recent.setString("AutoFormPointAndAttributeExportFormatString", _exportFormat);
      Alvetro.Utils.Recent.setString("AutoFormPointAndAttributeExportSeparatorSelectionString", _separatorSelectionString);
    }

    // Open last settings store
    private void InitializeSettingsFromRecent()
    {
      // When nothing is stored the defaults apply: type 0 (Accepted), an empty format that lets
      // the constructor build its default, and the "<Comma>" separator key.
      _selectedExportType = Alvetro.Utils.Recent.getInt("AutoFormPointAndAttributeExportType", 0);
      _exportFormat = Alvetro.Utils.Recent.getString("AutoFormPointAndAttributeExportFormatString", string.Empty);
      _separatorSelectionString = Alvetro.Utils.Recent.getString("AutoFormPointAndAttributeExportSeparatorSelectionString", "<Comma>");

    }
    #endregion
  }
}
