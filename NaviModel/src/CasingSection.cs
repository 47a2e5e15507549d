/*
 * Models one casing section of a well as a selectable tree item that has a measured-depth
 * interval, diameters in metres, a display colour and a set of named casing properties. The
 * properties are held as two parallel arrays of header names and values, and the first value is
 * the casing identifier. They are filled either by choosing a row from the casing specification
 * file or by loading the serialized "name|value" list. The label, tree-node state, property grid,
 * 3D drawing and polyline export all read these fields, and the drawing and export also use the
 * optional polyline.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;

using Alvetro.Common.ESerializer;

using CaltaTec;

using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using SelroNor;

namespace NaviModel
{
  class CasingSection : ENMSelectable
  {
    public double md0, md1, tvd0, tvd1;
    public EPolyline3D polyline;
    public double outer_diameter_m;
    public double inner_diameter_m;
    private String[] casing_token_names;
    private String[] casing_tokens;
    /// <summary>
    /// Empty when the property arrays fail validCasing, which also makes GetTextColor show the item
    /// in red.
    /// </summary>
    private String casingID { get { if (!validCasing())return ""; return casing_tokens[0]; } }
    public static string s_GetTypeName() { return "CasingSection"; }
    public override string GetTypeName() { return s_GetTypeName(); }
    public Color color = Color.Lime;
    public CasingSection() : base()
    {
      EModel.Name = "Casing";
    }
    /// <summary>
    /// Numbers the section by its 1-based position among the parent's children, e.g. the third
    /// child gives "Casing 3", and falls back to the bare name when there is no parent or the
    /// section is not found.
    /// </summary>
    public override string GetLabel()
    {
      var parent = getParent<ENMSelectable>();
      if (parent == null)
      {
        return EModel.Name;
      }
      int i;
      for (i = 0; i < parent.m_Children.Count; i++)
      {
        if (parent.m_Children[i] == this)
        {
          return EModel.Name + " " + (i + 1);
        }
      }
      return EModel.Name;
    }

    public override void GetTreeNodeInfo(TreeNodeInfo tni)
    {
      base.GetTreeNodeInfo(tni);
      tni.sequenceMessage = casingID;
      CasingSection prev, next;
      ESelectable.getPrevNextSiblings<CasingSection>(this, out prev, out next);
      // The flags mark sections whose depth intervals join exactly, e.g. a previous sibling ending
      // at MD 1200 and this one starting at 1200 sets the previous flag; any gap or overlap leaves
      // it clear.
      tni.sequenceState = 0;
      if (prev != null && prev.md1 == md0)
      {
        tni.sequenceState |= TreeNodeInfo.eSequenceState.previous;
      }
      if (next != null && this.md1 == next.md0)
      {
        tni.sequenceState |= TreeNodeInfo.eSequenceState.next;
      }
    }

    public override Color GetTextColor()
    {
        if (!String.IsNullOrEmpty(casingID))
            return base.GetTextColor();
        return Color.Red;
    }
    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      dgc.addColor("Colour", "color", "");
      dgc.addCategory("Depth");
      {
        dgc.addDoubleWithZUnit("MD start", "md0", 1.0, "");
        dgc.addDoubleWithZUnit("MD end", "md1", 1.0, "");
        dgc.addDoubleWithZUnit("TVD start", "tvd0", 1.0, "");
        dgc.addDoubleWithZUnit("TVD end", "tvd1", 1.0, "");
      }
      dgc.addCategory("Casing");
      {
        dgc.addTextButton("Casing ID", new Func<String>(getCasingString), new Action(onSelectCasing), "");
        if (validCasing())
          for (int i = 0; i < casing_tokens.Length; i++)
          {
            // Index 0 is the casing identifier, which the Casing ID button above already shows.
            if (i == 0) continue;
            dgc.add<String>(casing_token_names[i], casing_tokens[i]).setReadOnly(true);
          }
      }
    }
    public override bool OnTimer(int ticks)
    {
      bool ret = base.OnTimer(ticks);


      // Refreshes only when the tracked TVD values are reported dirty and this section is
      // selected.
      if (Alvetro.Common.Utils.DirtyCheck.begin(this, "w")
        .add(tvd0)
        .add(tvd1)
        .isDirty()
        && IsSelected(this))
      {
        Refresh();
        ret = true;
      }
      return ret;

    }
    public override void Serialize(ESerializer ser)
    {
      base.Serialize(ser);
      ser.SerializeDouble(ref md0, "MD_beg|MD");
      ser.SerializeDouble(ref md1, "MD_end");
      ser.SerializeDouble(ref outer_diameter_m, "OuterDiameter_m");
      ser.SerializeDouble(ref inner_diameter_m, "InnerDiameter_m");
      ser.SerializeColor(ref color, "Color", Color.Green);
      // Properties are stored as "name|value" strings built from the parallel arrays.
      List<String> key_vals = new List<string>();
      if (ser.IsSaving())
        key_vals = getKeyVals();
      ser.SerializeStringList(ref key_vals, "Properties");
      if (ser.IsLoading())
      {
        List<String> casing_token_names = new List<string>();
        List<String> casing_tokens = new List<string>();

        for (int i = 0; i < key_vals.Count; i++)
        {
          String[] token_val = key_vals[i].Split('|');
          // Entries that do not split into exactly two parts are dropped, so a value containing
          // '|' is lost on reload.
          if (token_val.Length == 2)
          {
            casing_token_names.Add(token_val[0]);
            casing_tokens.Add(token_val[1]);
          }
        }
        this.casing_token_names = casing_token_names.ToArray();
        this.casing_tokens = casing_tokens.ToArray();
      }
    }

    /// <summary>
    /// Requires both arrays to be non-null, equal in length and non-empty, so index 0 and paired
    /// indexing are valid wherever this returns true.
    /// </summary>
    private bool validCasing()
    {
      if (casing_tokens == null) return false;
      if (casing_token_names == null) return false;
      if (casing_tokens.Length != casing_token_names.Length) return false;
      if (casing_tokens.Length == 0) return false;
      return true;
    }
    private List<String> getKeyVals()
    {
      List<String> key_vals = new List<string>();
      if (validCasing())
      {
        for (int i = 0; i < casing_tokens.Length; i++)
        {
          key_vals.Add(casing_token_names[i] + '|' + casing_tokens[i]);
        }
      }
      return key_vals;
    }
    private String getCasingString()
    {
      if (validCasing())
        return casingID;
      return "<NONE>";
    }
    /// <summary>
    /// Reads the specification file, uses its first line as column headers and each later line as a
    /// row, and lets the user pick one row; any exception, such as a missing file or a short row,
    /// is shown as an error.
    /// </summary>
    private void onSelectCasing()
    {

      bool first = true;
      try
      {
        String[] casingSpecLines = File.ReadAllLines(ProjectTree.WellManager.getCasingSpecificationsFile());

        List<String> headerTokens = new List<string>(EUtil.SplitString(casingSpecLines[0]));
        List<List<String>> specification_tokens = new List<List<string>>();
        for (int i = 1; i < casingSpecLines.Length; i++)
        {
          List<String> val = new List<string>(EUtil.SplitString(casingSpecLines[i]));
          specification_tokens.Add(val);
        }
        ListSelectWindow dlg = new ListSelectWindow(headerTokens, specification_tokens, false, "Select Casing", -1, ColumnHeaderAutoResizeStyle.ColumnContent, null, null, null, null, "", null);
        if (dlg.ShowDialog(GlobalSingleton.MF) == DialogResult.OK)
        {
          String[] tokens = specification_tokens[dlg.selectedIndex].ToArray();
          double outerDiameter_Inch = 0;
          double innerDiameter_Inch = 0;
          // Columns 1 and 2 are read as outer and inner diameters in inches, e.g. 9.625 /
          // 39.3700787 gives about 0.2445 m.
          if (first && EUtil.Parse(tokens[1], ref outerDiameter_Inch) && EUtil.Parse(tokens[2], ref innerDiameter_Inch))
          {
            // OK, conversion we can use.
            const double inchInMeter = 39.3700787;
            outer_diameter_m = outerDiameter_Inch / inchInMeter;
            inner_diameter_m = innerDiameter_Inch / inchInMeter;
            Refresh();
          }
          else
          {
            // Failed to get diameter.
            EMessageBox.ShowError("Invalid casing record, couldn't parse values", "Casing record");
          }
          // The chosen row is stored even when the diameters could not be parsed.
          this.casing_token_names = headerTokens.ToArray();
          this.casing_tokens = tokens;
        }
      }
      catch (Exception ex)
      {
        EMessageBox.ShowError(ex.Message, "Select Casing");
      }
    }
    public override void DrawGL(GLParameters Glp)
    {
      base.DrawGL(Glp);
      if (polyline == null) return;
      // Counts 0, 1 or 2 for selected and mouse-touched, and passes that count to boostColor as
      // the brightening level.
      int selected = 0;
      if (IsSelected(this))
        selected++;
      if(MouseTouchInfo.isMouseTouched(this))
        selected++;

      polyline.lineColor = EUtil.boostColor(color, selected);
      // The outer diameter is converted from metres to centimetres for the line width.
      polyline.m_dLineDiameter_cm=outer_diameter_m*EUnit.m_cm_per_m;
      polyline.DrawGL(Glp);
    }

    public override EBoundingBox GetBoundingBox()
    {
      // Without a polyline there is no extent to report, so null is returned.
      if (polyline == null) return null;
      return polyline.m_TouchTree.GetBoundingBox();
    }

    public override bool getPolylineCollection(PolylineCollectionParameters pcp)
    {
      switch (pcp.t)
      {
        case PolylineCollectionParameters.polylineTask.collectCapabilities:
          pcp.isSingleLine = true;
          return true;
        case PolylineCollectionParameters.polylineTask.getPolylines:
          // A section without a polyline adds no line.
          if (polyline != null)
            pcp.addLine(this, polyline.m_vPoints, EModel.Name);
          return true;
      }
      // Tasks other than the two above are not handled.
      return false;
    }
  }
}
