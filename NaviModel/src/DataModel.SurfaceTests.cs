/*
 * Test routines of the data model that build synthetic seabed surfaces, fit polynomials to them
 * and show the fit statistics, plus handlers that open graph, checkbox, settings, message-box,
 * range and light windows or exercise histogram, file, grid, control-walk, SBD packet-copy, DXF
 * and LOD-mesh code. onCreateXYZSurface calls create2Dsurface for every sample point, writes XYZ
 * text files, groups points by the region code it returns and feeds them to Polynom.
 * onTestEGraphWindow ends by calling graph_with_datetime, and printControl recurses over child
 * controls with a shared ControlWalker. Most windows are shown with GlobalSingleton.MF as owner.
 */
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using System;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using static Alvetro.Utils.GraphPainter;
using NaviModel.AutoCad;
using System.Drawing;
using CaltaTec;
using Newtonsoft.Json;
using Alvetro.Common.ESerializer;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using System.Globalization;

namespace NaviModel
{
  public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory,
                           CaltaTec.GLParameters.IGraphicsErrorListener,
                           CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, Alvetro.Utils.ECrashLog.Method.ObjectFormater
  {
    /// <summary>
    /// Writes a 1000×1000 surface grid, then a jittered 100×100 grid in clean and noisy versions.
    /// It groups the jittered points by region code and scan column, fits each group with Polynom,
    /// and lists R², adjusted R², BIC and AIC per group in a window.
    /// </summary>
    private void onCreateXYZSurface()
    {
      // Unseeded, so every run draws new coefficients and jitter.
      System.Random r = new System.Random();

      // r.Next(0, n) returns 0..n−1, so alim lies in 0..0.0009, blim in 0..0.0108 and clim in
      // 0..0.058. These are the cubic, square and linear terms along the rotated axis.
      double alim = r.Next(0, 10) * 0.0001;
      double blim = r.Next(0, 10) * 0.0012;
      double clim = r.Next(0, 30) * 0.0020;
      double dlim = 0.0000;

      // Same ranges, applied to the cross axis section2 inside create2Dsurface.
      double alim1 = r.Next(0, 10) * 0.0001;
      double blim1 = r.Next(0, 10) * 0.0012;
      double clim1 = r.Next(0, 30) * 0.0020;
      double dlim1 = 0.0000;

      // elim is 0.05..0.07 and flim is 0.005..0.015, the sine ripple amplitudes.
      double elim = r.Next(5, 8) * 0.0100;
      double flim = r.Next(1, 4) * 0.0050;

      // gInput is 1 or 2 and hInput is 5..7, the ripple frequencies; theta of π/4 turns the
      // polynomial axes by 45°.
      double gInput = r.Next(1, 3);
      double hInput = r.Next(5, 8);
      double theta = Math.PI/4;

      double xStartPoint = -10;
      double yStartPoint = -10;
      double intDistance = 0.02;
      // Passed as create2Dsurface's piperadius, so with 1 the region bands fall at (y−1)² = 1, 2
      // and 3.
      double noise = 1;

      // 1000 steps of 0.02 cover −10..9.98 on both axes. Only the depth (.y) is written, not the
      // region code.
      StreamWriter high = new StreamWriter(@"C:\testdata\SeaBedSurfaceHighResolution.xyz");
      for (int i = 0; i < 1000; i++)
      {
        double x = xStartPoint;

        for (int j = 0; j < 1000; j++)
        {
          // The "F" format with the invariant culture prints two decimals with a period separator,
          // so 0.02 steps stay distinct.
          high.WriteLine(x.ToString("F", CultureInfo.InvariantCulture) + " " +
                            yStartPoint.ToString("F", CultureInfo.InvariantCulture) + " " +
                            create2Dsurface(x, yStartPoint,
                                            alim, blim, clim, dlim,
                                            alim1, blim1, clim1, dlim1,
                                            elim, flim,
                                            gInput, hInput,
                                            theta, noise).y.ToString("F", CultureInfo.InvariantCulture));

          x = x + intDistance;
        }

        // y moves on once a full row of 1000 x values is written.
        yStartPoint = yStartPoint + intDistance;
      }

      high.Close();

      // Low-resolution pass: 0.2 spacing from −10, so 100 steps reach 9.8.
      intDistance *= 10;
      yStartPoint = -10;
      xStartPoint = yStartPoint;

      StreamWriter noised = new StreamWriter(@"C:\testdata\SeaBedSurfaceLowResultionWithNoise.xyz");

      // Indexed [section][scan]: six sections, each with 100 scan lists, one per column j.
      List<List<List<EVector3D>>> noisyPoints = new List<List<List<EVector3D>>>() ;
      noisyPoints.Add(new List<List<EVector3D>>());
      noisyPoints.Add(new List<List<EVector3D>>());
      noisyPoints.Add(new List<List<EVector3D>>());
      noisyPoints.Add(new List<List<EVector3D>>());
      noisyPoints.Add(new List<List<EVector3D>>());
      noisyPoints.Add(new List<List<EVector3D>>());
      for (int i = 0; i < noisyPoints.Count; i++) {
        for (int j = 0; j < 100; j++) {
          noisyPoints[i].Add(new List<EVector3D>());
        }
      }

      StreamWriter low = new StreamWriter(@"C:\testdata\SeaBedSurfaceLowResultion.xyz");
      for (int i = 0; i < 100; i++)
      {        
        double x = xStartPoint;

        for (int j = 0; j < 100; j++)
        {
          // r.Next(0, 10) − 5 gives −5..4; scaled by 0.03 the offset is −0.15..0.12.
          double xCoordinate = r.Next(0, 10) - 5;
          double yCoordinate = r.Next(0, 10) - 5;

          xCoordinate *= 3.0 / 100;
          yCoordinate *= 3.0 / 100;

          // .x carries the region code and .y the depth.
          EVector2D regionDepth = create2Dsurface(x + xCoordinate, yStartPoint + yCoordinate,
                                               alim, blim, clim, dlim,
                                               alim1, blim1, clim1, dlim1,
                                               elim, flim,
                                               gInput, hInput,
                                               theta, noise);
          
          // Codes 1, 21, 22, 31 and 32 go to sections 0..4. Example: y = −10 gives (y−1)² = 121,
          // code 32, section 4.
          switch ((int) regionDepth.x) {
            case 1:
              // Scan j gathers column j from every row i, so its points are added in increasing-y
              // order. They hold the depth without the noise offset.
              noisyPoints[0][j].Add(new EVector3D(x + xCoordinate, yStartPoint + yCoordinate, regionDepth.y));
              break;
            case 21:
              noisyPoints[1][j].Add(new EVector3D(x + xCoordinate, yStartPoint + yCoordinate, regionDepth.y));
              break;
            case 22:
              noisyPoints[2][j].Add(new EVector3D(x + xCoordinate, yStartPoint + yCoordinate, regionDepth.y));
              break;
            case 31:
              noisyPoints[3][j].Add(new EVector3D(x + xCoordinate, yStartPoint + yCoordinate, regionDepth.y));
              break;
            case 32:
              noisyPoints[4][j].Add(new EVector3D(x + xCoordinate, yStartPoint + yCoordinate, regionDepth.y));
              break;
          }

          // Clean file; the noisy file below has the same x and y.
          low.WriteLine((x + xCoordinate).ToString("F", CultureInfo.InvariantCulture) + " " +
                        (yStartPoint + yCoordinate).ToString("F", CultureInfo.InvariantCulture) + " " +
                        regionDepth.y.ToString("F", CultureInfo.InvariantCulture));

          // (0..9 − 5) × 0.09 gives an offset of −0.45..0.36, used only in the noisy file.
          double noiseRange = (r.Next(0, 10) - 5.0) * 0.09;
          noised.WriteLine((x + xCoordinate).ToString("F", CultureInfo.InvariantCulture) + " " +
                        (yStartPoint + yCoordinate).ToString("F", CultureInfo.InvariantCulture) + " " +
                        (regionDepth.y + noiseRange).ToString("F", CultureInfo.InvariantCulture));

          x = x + intDistance;
        }

        yStartPoint = yStartPoint + intDistance;

      }

      low.Close();
      noised.Close();

      // Five lists, one per filled section, gathering the sampled fit points.
      List<List<EVector3D>> polyFitList = new List <List<EVector3D>>();
      polyFitList.Add(new List<EVector3D>());
      polyFitList.Add(new List<EVector3D>());
      polyFitList.Add(new List<EVector3D>());
      polyFitList.Add(new List<EVector3D>());
      polyFitList.Add(new List<EVector3D>());

      // One row per non-empty scan, in the colname order below.
      List<List<string>> resultList = new List<List<string>>();


      // The loop runs over all six section lists, including the sixth that is never filled, and
      // skips empty scans. polyFitList has only five entries, so the sixth section never reaches
      // it.
      for (int i = 0; i < noisyPoints.Count; i++)
      {
        // One output file per section index, 0 to 5.
        StreamWriter polyfit = new StreamWriter(@"C:\testdata\SeaBedSurfacePolyFit" + i + ".xyz");
        // Number of samples taken along each scan.
        int sec = 100;
        for (int j = 0; j < noisyPoints[i].Count; j++)
        {
          // A region code may not occur in column j at all.
          if (noisyPoints[i][j].Count == 0)
          {
            continue;
          }
          var row = new List<string>();
          resultList.Add(row);

          // Empty scan lists are skipped above, so index 0 exists here. The fit spans
          // first to last point of the scan, with no sorting, so the span follows insertion order.
          double intervDist = (noisyPoints[i][j][0] - noisyPoints[i][j][noisyPoints[i][j].Count - 1]).lenXY() / sec;
          double process = 0;
          for (int k = 0; k < sec; k++)
          {
            // k/(sec−1) runs from 0 to 1, so k = 0 gives the first point and k = 99 gives the
            // last; x and y are interpolated linearly between them.
            double x = noisyPoints[i][j][0].x + k * 1.0 / (sec - 1) * (noisyPoints[i][j][noisyPoints[i][j].Count - 1].x - noisyPoints[i][j][0].x);
            double y = noisyPoints[i][j][0].y + k * 1.0 / (sec - 1) * (noisyPoints[i][j][noisyPoints[i][j].Count - 1].y - noisyPoints[i][j][0].y);

            // The full scan list and degree 4 are passed on every call, and the fit is evaluated
            // at (x, y).
            double value = Polynom.FitPolynomialAndGetValueAt(noisyPoints[i][j], new EVector3D(x, y, 0), 4);

            polyfit.WriteLine(x.ToString("F", CultureInfo.InvariantCulture) + " " +
                             y.ToString("F", CultureInfo.InvariantCulture) + " " +
                             value.ToString("F", CultureInfo.InvariantCulture));
            polyFitList[i].Add(new EVector3D(x, y, value));
            process = process + intervDist;
          }

          List<EVector3D> ans = new List<EVector3D>();

          // Predicts at each measured point so the statistics compare like with like.
          for (int k = 0; k < noisyPoints[i][j].Count; k++)
          {
            double value = Polynom.FitPolynomialAndGetValueAt(noisyPoints[i][j], new EVector3D(noisyPoints[i][j][k].x, noisyPoints[i][j][k].y, 0), 4);

            ans.Add(new EVector3D(noisyPoints[i][j][k].x, noisyPoints[i][j][k].y, value));
          }

          List<double> realValue = new List<double>();
          List<double> predValue = new List<double>();

          // realValue and predValue stay aligned by k, as the statistics below need.
          for(int k = 0; k < noisyPoints[i][j].Count; k++)
          {
            realValue.Add(noisyPoints[i][j][k].z);
            predValue.Add(ans[k].z);
          }

          double rsquare = Polynom.CalculateRsquare(realValue, predValue);

          // resultList gets one new row per scan in each section, and values are written to that
          // newest row.
          row.Add(i.ToString());
          row.Add(j.ToString());
          row.Add(rsquare.ToString());

          // The same 4 as the fit's degree.
          double adjustedRsquare = Polynom.CalculateAdjustedRsquare(realValue, predValue, 4);
          double bic = Polynom.CalculateBIC(realValue, predValue, 4);
          double aic = Polynom.CalculateAIC(realValue, predValue, 4);

          row.Add(adjustedRsquare.ToString());
          row.Add(bic.ToString());
          row.Add(aic.ToString());
        }

        // Closed only after every scan of the section is written.
        polyfit.Close();
      }

      // Column names match the order of the values added to each row.
      List<string> colname = new List<string>();
      colname.Add("Section");
      colname.Add("Scan");
      colname.Add("Rsqr");
      colname.Add("AdjRsq");
      colname.Add("BIC");
      colname.Add("AIC");

      String headingText = "Polynomial Statistics";
      
        ListSelectWindow form = new ListSelectWindow(colname, resultList, true, headingText);

        form.Show(GlobalSingleton.MF);

    }

    /// <summary>
    /// Returns (region code, depth) for a point. The depth is two cubics along axes turned by
    /// theta, plus sine ripples, with extra terms chosen by the band that (y − piperadius)² falls
    /// in.
    /// </summary>
    private EVector2D create2Dsurface(double x, double y, double a, double b, double c, double d, double a1, double b1, double c1, double d1,
                                                          double e, double f, double g, double h, double theta, double piperadius)
    {
      // Rotates (x, y) by theta: section runs along the turned axis and section2 across it.
      double section = Math.Cos(theta) * x + Math.Sin(theta) * y;
      double section2 = Math.Cos(theta) * y - Math.Sin(theta) * x;

      // Square root of a square, so |y − piperadius|; only y, not the rotated coordinates, picks
      // the band.
      double sectionStart = Math.Sqrt(Math.Pow(y - piperadius, 2));

      // Band 1: with piperadius 1, (y−1)² < 1 means y in (0, 2).
      if (sectionStart * sectionStart < Math.Sqrt(piperadius))
      {
        // With piperadius 1, the constant part −(−1 + 1) − 2 is −2, and f·sin(h) is fixed for the
        // whole call. There is no section-based ripple here.
        return new EVector2D(1, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                                a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                                sectionStart * sectionStart - (-piperadius + Math.Sqrt(piperadius)) - 2.0 * piperadius + f * Math.Sin(piperadius * h));
      }
      else if (sectionStart * sectionStart >= Math.Sqrt(piperadius) && sectionStart * sectionStart < 2.0 * Math.Sqrt(piperadius))
      {
        if (y - piperadius > 0)
        {
          return new EVector2D(21, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                                a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                                e * Math.Sin(section * g) + f * Math.Sin(section2 * h) + 0.1 * Math.Pow(sectionStart * sectionStart - 2 * Math.Sqrt(piperadius), 2) +
                                0.1 * Math.Abs(sectionStart * sectionStart - 2 * Math.Sqrt(piperadius))
                    );
        }
        else
        {
          return new EVector2D(22, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                                a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                                e * Math.Sin(section * g) + f * Math.Sin(section2 * h) + 0.1 * Math.Pow(sectionStart * sectionStart - 2 * Math.Sqrt(piperadius), 2) +
                                0.1 * Math.Abs(sectionStart * sectionStart - 2 * Math.Sqrt(piperadius))
                );
        }
      }
      else if (sectionStart * sectionStart < 3.0 * Math.Sqrt(piperadius))
      {
        if (y - piperadius > 0)
        {
          return new EVector2D(21, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                                a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                                e * Math.Sin(section * g) + f * Math.Sin(section2 * h)
                    );
        }
        else
        {
          return new EVector2D(22, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                                a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                                e * Math.Sin(section * g) + f * Math.Sin(section2 * h)
                    );
        }
      }
      else
      {
        if (y - piperadius > 0)
        {
          return new EVector2D(31, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                      a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                      e * Math.Sin(section * g) + f * Math.Sin(section2 * h)
          );
        }
        else
        {
          return new EVector2D(32, a * Math.Pow(section, 3) + b * Math.Pow(section, 2) + c * Math.Pow(section, 1) + d +
                      a1 * Math.Pow(section2, 3) + b1 * Math.Pow(section2, 2) + c1 * Math.Pow(section2, 1) + d1 +
                      e * Math.Sin(section * g) + f * Math.Sin(section2 * h)
          );
        }
      }
    }
    /// <summary>
    /// Plots a noisy cosine over 0..360 degrees with two smoothings of it, then opens the date-time
    /// graph.
    /// </summary>
    private void onTestEGraphWindow() {
      List<EVector2D> originalPoints = new List<EVector2D>();
      Random r = new Random();
      for(int i = 0; i <= 360; i++) {
        double x = i;
        // r.Next(−100, 100) gives −100..99, so the noise is about ±0.05.
        double y = Math.Cos(i * Math.PI / 180) + r.Next(-100,100)*0.0005;
        originalPoints.Add(new EVector2D(x, y));
      }
      var y_list = originalPoints.Select(a => a.y).ToList<double>();
      // Both results are read at every index of originalPoints, so each must be at least 361 long.
      var smoothedA = Geometry.smooth(y_list, 5);
      var smoothedB = Geometry.Smooth(y_list, 5);

      var pointsA = new List<EVector2D>();
      var pointsB = new List<EVector2D>();
      for(int i = 0; i < originalPoints.Count; i++) {
        pointsA.Add(new EVector2D(originalPoints[i].x, smoothedA[i]));
        pointsB.Add(new EVector2D(originalPoints[i].x, smoothedB[i]));
      }

      var l1 = new GraphLine(originalPoints, Color.Red, "original");
      var l2 = new GraphLine(pointsA, Color.Blue, "a");
      var l3 = new GraphLine(pointsB, Color.LightBlue, "b");
      var form = new EGraphForm("Caption");
      form.painter.addLine(l1);
      form.painter.addLine(l2);
      form.painter.addLine(l3);
      form.painter.xNumberFormat = new defaultNumberFormatter();
      form.Show(GlobalSingleton.MF);
      // Opens a second window after the first is shown.
      graph_with_datetime();
    }
    /// <summary>
    /// Plots one cosine period against seconds counted from BaseDatetime.
    /// </summary>
    private void graph_with_datetime() {
      DateTime BaseDatetime = new DateTime(2020, 1, 1);
      
      List<EVector2D> list = new List<EVector2D>();
      // Holds seconds, not days.
      var days = (new DateTime(2021, 1, 1) - BaseDatetime).TotalSeconds;
      for(int i = 0; i <= 366; i++) {
        // part runs 0..1 across 367 points. x spans 0 to that second count, and y completes one
        // cosine cycle.
        var part = 1.0 * i / 366;
        var x = days * part;
        var y = Math.Cos(part * 360 * Math.PI / 180);
        list.Add(new EVector2D(x, y));
      }

      var l1 = new GraphLine(list, Color.Red, "original");
      l1.drawType = GraphLine.DrawType.Dots;
      var form = new EGraphForm("Date time");
      form.painter.addLine(l1);
      // The formatter gets the same base the x offsets are measured from.
      form.painter.xNumberFormat = new dateTimeNumberFormatter(BaseDatetime);
      form.Show(GlobalSingleton.MF);

    }
    /// <summary>
    /// Repeats the checkbox dialog with 50 unchecked labels until the first button of the result
    /// box is chosen.
    /// </summary>
    private void onTestCheckboxWindow() {
      while(true) {
        var items = new List<string>();
        var selected = new List<bool>();
        for(int i = 1; i <= 50; i++) {
          items.Add("Label " + i);
          selected.Add(false);
        }
        var res = EUtil.openCheckBoxWindow(items, selected, "CheckBoxWindowTest");
        // A null result is handled as cancel.
        if(res == null) {
          // A nonzero index (Retry) repeats; 0 (OK) leaves.
          if(EMessageBox.Show("Cancelled", "CheckBoxWindow", "OK|Retry", MessageIcon.Information) != 0) {
            continue;
          } else {
            break;
          }
        }
        var sb = new StringBuilder();
        sb.Append("Selected Items:");
        // res is read at each index of items, so the two lists are parallel.
        for(int i = 0; i < res.Count; i++) {
          if(res[i] == true) {
            sb.Append(" ");
            sb.Append(items[i]);
          }
        }
        if(EMessageBox.Show(sb.ToString(), "Selected Items", "OK|Retry", MessageIcon.Information) != 0) {
          continue;
        } else {
          break;
        }

      }
    }
    private void onTestJSettingsForm() {
      JSettingsForm form = new JSettingsForm();
      form.setHost(new SomeObject());
      form.Show(GlobalSingleton.MF);
    }
    /// <summary>
    /// Shows custom button layouts, then compares MessageBox and EMessageBox results for the same
    /// arguments, repeating until STOP.
    /// </summary>
    private void onTestMessageBox() {
      while (true) {
        
        int res1 = EMessageBox.Show("This is a messagebox with some text, and some buttons to select some action.", "Action Header", "browser{browser}|find{find}|some long button|.txt{.txt}|folder{folder}|Retry|Cancel");
        // Buttons are numbered from 0 in the given string, so 5 is Retry, which toggles font
        // fixing and restarts, and 6 is Cancel.
        if (res1 == 5) {
          EUtil.enableFontFixing = !EUtil.enableFontFixing;
          continue;
        } else if (res1 == 6) {
          break;
        }
        string op1 = @"\\fileserver.example\Data\Software\TestGuides\NaviModel 3\TestRobot\4 chart export\chartexport\Toppings\10_058_DATASET2_CanalAlbert.db";
        EMessageBox.Show("The dtm model " + Path.GetFileName(op1) + " is located outside the project data folder, but is not marked external.\n\n" +
                          "Current location: " + op1 + "\n\n"+
                          "You can choose to make a copy in the project, move the model to the project, or leave it at it's location and mark it as an external reference in the project.",
                          "External DTM model",
                          "Copy to project|Move to project|Mark it external",
                          MessageIcon.Question
                          );

        EMessageBox.Show("A", "B", MessageIcon.Error);
        // Each pair is printed as "MessageBox-EMessageBox" results for comparison.
        DialogResult o1, o2;
        o1 = MessageBox.Show("text");
        o2 = EMessageBox.Show("text");
        MessageBox.Show(o1.ToString() + "-" + o2.ToString());
        EMessageBox.Show("File successfully saved to c:\\temp\\meta.txt", "Export done", "OK|Open containing folder", MessageIcon.Success);
        o1 = MessageBox.Show("text", "caption");
        o2 = EMessageBox.Show("text", "caption");
        MessageBox.Show(o1.ToString() + "-" + o2.ToString());
        o1 = MessageBox.Show("text", "caption", MessageBoxButtons.YesNo);
        o2 = EMessageBox.Show("text", "caption", MessageBoxButtons.YesNo);
        MessageBox.Show(o1.ToString() + "-" + o2.ToString());
        o1 = MessageBox.Show("text", "caption", MessageBoxButtons.YesNoCancel);
        o2 = EMessageBox.Show("text", "caption", MessageBoxButtons.YesNoCancel);
        MessageBox.Show(o1.ToString() + "-" + o2.ToString());
        o1 = MessageBox.Show("text", "caption", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
        o2 = EMessageBox.Show("text", "caption", MessageBoxButtons.YesNo, MessageBoxIcon.Hand);
        MessageBox.Show(o1.ToString() + "-" + o2.ToString());
      
        // Index 1 is STOP.
        if (EMessageBox.Show("TEST ENDED", "MessageBox Test", "Retry|STOP") == 1)
        {
          break;
        }
      }
    }

    /// <summary>
    /// Ranges start at 255 or 256 and end at 511, 512 or 513.
    /// </summary>
    private void onTestHistogram()
    {
      testHistogram(255, 511);
      testHistogram(255, 512);
      testHistogram(255, 513);
      testHistogram(256, 511);
      testHistogram(256, 512);
      testHistogram(256, 513);
    }
    /// <summary>
    /// Adds every integer from..to inclusive (255..511 is 257 values), then reads getMedian at 0.5,
    /// 0 and 1.
    /// </summary>
    private void testHistogram(int from, int to)
    {
      Histogram h = new Histogram();
      for (int i = from; i <= to; i++) {
        h.add(i);
      }
      double median2 = h.getMedian(0.5);
      double median0 = h.getMedian(0);
      double median1 = h.getMedian(1);
    }

    //This function tests alvetro efile write
    private void onTestEFile()
    {
      StreamWriter sw = EFile.writeFile("c:\\tt\\t.txt");
      sw.WriteLine("!");
      sw.Close();

      // Asked after the writer is closed.
      EFile.isAborted(sw);
    }

    //This function tests alvetro create grid
    private void onTestCreateGridXyz()
    {
      String file = "c:\\temp\\grid.xyz";
      var vars=EUtil.GetUserDoubles("result in " + file, "create grid", "E0|E1|resx|resy|Cellsize", "creategrid");

      // Null means the input dialog was dismissed.
      if (vars == null)
      {
        return;
      }

      int i = 0;

      // Values follow the label order E0|E1|resx|resy|Cellsize.
      double E0 = vars[i++];
      double N0 = vars[i++];
      double cnt_e = vars[i++];
      double cnt_n = vars[i++];
      double res = vars[i++];

      

      // The decimal count comes from the cell size, so printed steps keep its precision.
      string format = "F" + Geometry.calcNumDecimals(res).ToString();

      

      // E holds the second-column value (from N0), and N below holds the first (from E0). Example:
      // E0=100, N0=200, 2×2, res 0.5 gives (100,200), (100.5,200), (100,200.5), (100.5,200.5).
      double E = N0;
      StreamWriter sw = new StreamWriter(file);

      // The counts are doubles, so a count of 2.5 gives three rows.
      for (int y = 0; y < cnt_n; y++)
      {
 
        double N = E0;
        for (int x = 0; x < cnt_e; x++)
        {
          sw.WriteLine(N.ToString(format, CultureInfo.InvariantCulture) + " " + E.ToString(format, CultureInfo.InvariantCulture) + " 0");
          N += res;
        }
        
        E = E + res;
      }
      sw.Close();
      EUtil.showFileReadyMessage(file, "export grid", true, false);
    }


    private void onTestControlHierarchy()
    {
      var main = GlobalSingleton.MF;

      ControlWalker cw = new ControlWalker();
      printControl(main, cw);
    }

    /// <summary>
    /// Depth-first over child controls. Three spaces are added to the indent on entry and removed
    /// on exit, so siblings start at the same indent.
    /// </summary>
    private void printControl(Control c, ControlWalker cw)
    {
      cw.indent = cw.indent + "   ";
      foreach (Control cc in c.Controls)
      {
        printControl(cc, cw);
      }
      cw.indent = cw.indent.Substring(0, cw.indent.Length - 3);

    }


    /// <summary>
    /// Copies the header and selected packets of an SBD file into a new file, keeping packets
    /// time-stamped inside the from..to window and packets of kinds 83, 69 and 80.
    /// </summary>
    private void onTestSbdSplit()
    {
      Alvetro.Utils.SBDFile sbd = new Alvetro.Utils.SBDFile();
      long old_pos = 0;
      if (sbd.open(@"C:\data\sample\121212N028.SBD") == false)
      {
        Alvetro.Utils.EMessageBox.ShowError("!", "!");
        return;
      }

      Alvetro.Utils.SBDFile.NavibatLogHeader8_2 lh = null;
      Alvetro.Utils.SBDFile.PacketHead8_0 head;
      List < Alvetro.Utils.SBDFile.SubPacket6_0> subps;

      DateTime from = new DateTime(2012, 12, 12, 13, 1, 30);
      DateTime to = new DateTime(2012, 12, 12, 13, 2, 0);
      DateTime minTime = DateTime.MaxValue;
      DateTime maxTime = DateTime.MinValue;

      int outCount = 0;
      int skipCount = 0;

      // Bytes from 0 to the position after open are copied first.
      long new_pos = sbd.br.BaseStream.Position;
      BinaryWriter sw = new BinaryWriter(new FileStream(@"c:\temp\out.sbd", FileMode.Create));
      sbd.br.BaseStream.Seek(old_pos, SeekOrigin.Begin);
      byte[] bytes = sbd.br.ReadBytes((int)(new_pos - old_pos));
      sw.Write(bytes);


      while (true)
      {
        // Each packet's start is saved so its bytes can be re-read after parsing.
        old_pos = sbd.br.BaseStream.Position;
        bool cont = sbd.readNextPacket(out head, out subps);
        if (cont == false)
        {
          break;
        }
        // Kind 83 packets are parsed as a log header; others are skipped.
        if (head.spec[0] == 83)
        {
          lh = sbd.readStart();

          

        }
        else
        {
          sbd.skipPacket();
        }
        new_pos = sbd.br.BaseStream.Position;

        // The time comes from the latest kind-83 header plus rel_time in ms, so such a packet must
        // come before any other.
        DateTime now = lh.time.AddMilliseconds(head.rel_time);
        if (now < minTime)
        {
          minTime = now;
        }
        if (now > maxTime)
        {
          maxTime = now;
        }

        // The bounds are strict: a packet exactly at from or to is skipped unless its kind is
        // listed.
        if ((from < now && now < to) || head.spec[0] == 83 || head.spec[0] == 69 || head.spec[0] == 80)
        {
          // Seeking back and reading new_pos − old_pos bytes leaves the stream at new_pos again,
          // so the next read continues in order.
          sbd.br.BaseStream.Seek(old_pos, SeekOrigin.Begin);
          bytes = sbd.br.ReadBytes((int)(new_pos - old_pos));
          sw.Write(bytes);
          outCount++;
        } else
        {
          skipCount++;
        }
      }

      sw.Close();
      sbd.close();
    }

    private void onTest3dsLight()
    {

      // Opens the light sliders of the shared GL parameters.
      GlobalSingleton.glp.openLightSliders(GlobalSingleton.MF);
    }

    private void onTestRangeControl()
    {
      var form = new SelroNor.RangeForm();
      form.Show(GlobalSingleton.MF);

      var rctf = new SelroNor.RangeControlTestForm();
      rctf.Show(GlobalSingleton.MF);
    }

    

    /// <summary>
    /// Writes a closed-shape test: a 90×90 square from (5,5) to (95,95) as one polyline on layer
    /// "0".
    /// </summary>
    private void onTestAutoCadPolygonSave()
    {
      AutoCadDrawing cad = new AutoCadDrawing();
      List<EVector3D> l = new List<EVector3D>();
      l.Add(new EVector3D(5, 5, 0));
      l.Add(new EVector3D(95, 5, 0));
      l.Add(new EVector3D(95, 95, 0));
      l.Add(new EVector3D(5, 95, 0));

      AutoCadDrawing.Polyline e1 = new AutoCadDrawing.Polyline();
      e1.m_vPoints = l;
      e1.layer = "0";

      cad.m_vEntities.Add(e1);
      cad.save("c:\\temp\\square.dxf", null, true);
    }

    /// <summary>
    /// Adds a test LOD mesh as a child, then refreshes so it is drawn.
    /// </summary>
    private void onTestLodMesh()
    {
      var lodmesh = new NMTestLodMesh();
      this.AddChild(lodmesh);
      Refresh(this);
    }

  }
}
