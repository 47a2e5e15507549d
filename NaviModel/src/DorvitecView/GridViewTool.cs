/*
 * Shows a docked drawing of an AUV and a scanfish with a funnel socket in three views, and lets
 * the user drag a position in them. The node creates one FreeDrawGraphicsForm on demand and acts
 * as its owner, so the form calls back into onPaint and the mouse and key handlers here. Each
 * paint copies the current dimensions, zoom and dX/dY/dZ values into a PainterArgs and hands it,
 * with the shared Skin, to the top, side and front painters, each drawing into its own part of the
 * client area. OnTimer redraws the form each time it runs and publishes x, y and z as live data.
 * Left-button drags inside a painter's rectangle overwrite those coordinates.
 */
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Utils.LiveData;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Alvetro.Common.MGeometry;

namespace NaviModel.DorvitecView
{
  public class DorvitecViewNode : ENMSelectable, FreeDrawGraphicsForm.IOwner
  {
    /// <summary>
    /// x, y and z are the position set by dragging and published in OnTimer; they are neither
    /// serialized nor shown in the grid.
    /// </summary>
    public double x;
    public double y;
    public double z;
    /// <summary>
    /// dx, dy and dz are the offsets edited in the grid, saved in Serialize and passed to the
    /// painters on every paint.
    /// </summary>
    LinkedDouble dx = new LinkedDouble();
    LinkedDouble dy = new LinkedDouble();
    LinkedDouble dz = new LinkedDouble();
    /// <summary>
    /// Zoom starts at 10, is changed only by the mouse wheel and is not saved.
    /// </summary>
    double zoom_m = 10;
    double fish_Length_m = 1.4;
    double auv_Length_m = 1.8;
    double auv_diameter_m = 0.15;
    double funnel_diameter_m = 0.45;
    // The socket of the funnel is relative to the scanfish position
    double funnel_location_y = 0.5;
    double funnel_location_z = 0.5;

    TopPainter top = new TopPainter();
    SidePainter side = new SidePainter();
    FrontPainter front = new FrontPainter();

    Skin skin = new Skin();

    /// <summary>
    /// Each call adds another independent view node to the data model's views.
    /// </summary>
    public static void s_onDorvitecView(ENMSelectable.logWindowParams parameters)
    {
      DorvitecViewNode dff = new DorvitecViewNode();
      GlobalSingleton.DataModel.GetViews().AddChild(dff);
    }

    FreeDrawGraphicsForm form;
    /// <summary>
    /// Creates the form on the first request, docked on the right, and returns that same instance
    /// afterwards, so every caller shares one window.
    /// </summary>
    public override EDockForm getForm()
    {
      if (form == null)
      {
        form = new FreeDrawGraphicsForm(this, WeifenLuo.WinFormsUI.Docking.DockState.DockRight);
      }
      return form;
    }

    public override void GetDynamicGrid(dynamicGridContent dgc)
    {
      base.GetDynamicGrid(dgc);
      dgc.addCategory("Location");
      dgc.addDoubleLiveDataLinkedWithXYUnit("dX", dx, 1);
      dgc.addDoubleLiveDataLinkedWithXYUnit("dY", dy, 1);
      dgc.addDoubleLiveDataLinkedWithXYUnit("dZ", dz, 1);
      dgc.addCategory("Socket point");
      // The second argument names the field as a string matching the declarations above, so the
      // two must be renamed together.
      dgc.addDoubleWithXYUnit("Y", "funnel_location_y", 1, "This much behind front of scanfish");
      dgc.addDoubleWithXYUnit("Z", "funnel_location_z", 1, "This much under scanfish");
      dgc.addCategory("Dimensions");
      dgc.addDoubleWithXYUnit("Auv length", "auv_Length_m", 1);
      dgc.addDoubleWithXYUnit("Auv diameter", "auv_diameter_m", 1);
      dgc.addDoubleWithXYUnit("Scanfish length (including funnel)", "fish_Length_m", 1);
      dgc.addDoubleWithXYUnit("Funnel diameter", "funnel_diameter_m", 1);
    }
    public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
    {
      base.Serialize(ser);
      // The string keys, not the field names, identify each value in the saved data, and several
      // keys differ from the field they hold.
      ser.LinkedDouble(dx, "dx");
      ser.LinkedDouble(dy, "dy");
      ser.LinkedDouble(dz, "dz");
      ser.SerializeDouble(ref funnel_location_y, "ReceiveDY");
      ser.SerializeDouble(ref funnel_location_z, "ReceiveDZ");
      ser.SerializeDouble(ref auv_Length_m, "AuvWidth");
      ser.SerializeDouble(ref fish_Length_m, "ScanfishLength");
      ser.SerializeDouble(ref auv_diameter_m, "AuvDiameter");
      ser.SerializeDouble(ref funnel_diameter_m, "FunnelDiameter");
    }

    public void onPaint(GraphicsWrapper gw)
    {
      // A fresh snapshot is built for each paint, so the painters never read this node's fields
      // directly.
      PainterArgs args = new PainterArgs();
      args.zoom_m = zoom_m;
      args.fish_Length_m = fish_Length_m;
      args.auv_Length_m = auv_Length_m;
      args.auv_diameter_m = auv_diameter_m;
      args.funnel_diameter_m = funnel_diameter_m;
      args.funnel_location_y = funnel_location_y;
      args.funnel_location_z = funnel_location_z;
      args.dx = dx.val;
      args.dy = dy.val;
      args.dz = dz.val;


      ERectangle r = new ERectangle (0,0,gw.Width,gw.Height);

      // h is a quarter of the client width and is passed as a size to both splits; for example, an
      // 800 px wide form gives h = 200.
      double h = r.Width / 4;
      r.SplitInTwoHorizontal(-1, h, 2, out ERectangle upper, out ERectangle y_z);
      var splitted = upper.SplitVertical(new double[] { -1, h }, 2);
      var xz = splitted[0];
      var xy = splitted[1];




      // The side painter draws into xy, the top painter into y_z and the front painter into xz.
      side.paint(gw, xy, args, skin);
      top.paint(gw, y_z, args, skin);
      front.paint(gw, xz, args, skin);
    }

    public override bool OnTimer(int ticks)
    {
      bool has_changed_state = base.OnTimer(ticks);
      var f = getForm();
      if (f!=null)
        f.Invalidate();
      // The values are published under the names dx, dy and dz, but they are the dragged x, y and
      // z, not the grid offsets.
      GlobalSingleton.LiveDataHandler.AddData(this, x, "dx", "Auv position");
      GlobalSingleton.LiveDataHandler.AddData(this, y, "dy", "Auv position");
      GlobalSingleton.LiveDataHandler.AddData(this, z, "dz", "Auv position");
      return has_changed_state;
    }
    public void mousedown(MouseEventArgs e)
    {
    }
    public void mouseup(MouseEventArgs e)
    {
    }
    public void mousemove(MouseEventArgs e)
    {
      // Only left-button drags update the position; plain movement is ignored.
      if (Mouse.leftIsCurrentlyDown())
      {
        // A painter whose rectangle is still null is skipped. Top sets x and y, side sets y and z,
        // and front sets x and z. Where rectangles overlap, the later check wins for the shared
        // axis.
        if (top!=null && top.r!=null && top.r.Contains(e.X, e.Y))
        {
          var v = top.px2m(e.X, e.Y);
          x = v.x; 
          y = v.y;
        }
        if (side!=null && side.r!=null && side.r.Contains(e.X, e.Y))
        {
          EVector2D v = side.px2m(e.X, e.Y);
          y = v.x;
          z = v.y;
        }
        if (front!=null && front.r!=null && front.r.Contains(e.X, e.Y))
        {
          EVector2D v = front.px2m(e.X, e.Y);
          x = v.x;
          z = v.y;
        }
      }
    }
    public void mouseleave()
    {
    }
    public void keydown(KeyEventArgs e)
    {
    }
    public void mousewheel(MouseEventArgs e)
    {
      double importance = 1;
      // zoom_m is multiplied by the wheel factor, so repeated wheel steps compound rather than
      // add.
      double d = EUtil.getMouseWheelScale(e, importance);
      zoom_m *= d;
      this.form.Invalidate();
    }
    public void keydown(PreviewKeyDownEventArgs e)
    {
    }
  }
  /// <summary>
  /// A plain value holder for the painters; onPaint overwrites every field, including the two that
  /// have defaults.
  /// </summary>
  class PainterArgs
  {
    public double dx, dy, dz;
    public double zoom_m;
    public double fish_Length_m;
    public double auv_Length_m;
    public double auv_diameter_m = 0.15;
    public double funnel_diameter_m = 0.45;
    public double funnel_location_z;
    public double funnel_location_y;
  }
  class Skin
  {
    /// <summary>
    /// An opaque background colour (alpha 255), handed to all three painters through onPaint.
    /// </summary>
    public Color bgcolor = Color.FromArgb(255, 28, 101, 112);
  }
}
