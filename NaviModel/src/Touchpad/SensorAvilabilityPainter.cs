/*
 * Paints a timeline panel of sensor availability: a top row of navigation and zoom buttons around
 * a span label, a time axis, and one row per sensor with a name column and a data strip. onPaint_
 * lays out every rectangle first, then draws in layers: row backgrounds, time grid, state bars and
 * event dots, and last the optional current-time line. Times map linearly to x positions across
 * the data strip, from tRange.t0 to tRange.t1. Each sensor's data rectangle is written back onto
 * its sensorData object, and enabled buttons register their rectangle and id with PaintArgs.
 */
using Alvetro.Common.MGeometry;
using Alvetro.MGeodesy;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Utils;
namespace NaviModel.Touchpad
{
    internal class SensorAvilabilityPainter
    {
        public void onPaint_(GraphicsWrapper gw, ERectangle r, PaintArgs pa, List<sensorData> recordedSensorDataForDraw,DateTime now, TimeRange tRange, zoomlevel zoom, TouchWidget owner, bool isCurrentTimeVisible)
        {
            gw.FillRectangle(gw.CreateBrush(pa.skin.bg1), r);

            // Layout

            double caph = pa.caph / 2;
            // The name column is as wide as the widest name or category text plus ten caption
            // heights of padding. With no sensors it is only the padding.
            double nameWidth = calculateNameColumnWidth(gw, recordedSensorDataForDraw, pa);
            nameWidth += pa.caph * 10;

            // Vertical bands: four caption heights for buttons, two for the time axis, and the
            // rest (-1) for sensor rows.
            var rows = r.SplitVertical(new double[] { pa.caph * 4, pa.caph*2, -1 });
            var rt = rows[0];
            var rtax = rows[1];
            var rdata = rows[2];

            // The axis band is split with the same widths and gap as the data band, so its ticks
            // line up with the data strips and not with the name column.
            rtax = rtax.SplitHorizontal(new double[] { nameWidth, -1 }, caph)[1];

            var cols = rdata.SplitHorizontal(new double[] { nameWidth, -1 }, caph);
            var rdatanames = cols[0];
            var rdatadata = cols[1];

            // Names and data are cut into one slice per sensor with the same gap, so a[i] and b[i]
            // share a row.
            var a = rdatanames.SplitVertical(recordedSensorDataForDraw.Count, caph);
            var b = rdatadata.SplitVertical(recordedSensorDataForDraw.Count,caph);

            if (recordedSensorDataForDraw.Count == 0)
            {
                gw.FillRectangle(gw.CreateBrush(pa.skin.bg2), rdatanames);
                gw.FillRectangle(gw.CreateBrush(pa.skin.bg2), rdatadata);
            }
            else
                for (int i = 0; i < recordedSensorDataForDraw.Count; i++)
                {
                    var state = recordedSensorDataForDraw[i];

                    // Keeps the strip on the sensor object, so the rectangle used for this row
                    // stays with the sensor after painting.
                    state.dataRectangle = b[i];

                    DrawName(gw, a[i], state.getCurrentStateColor(), state.name, state.category, pa);
                    DrawData(gw, b[i], pa);
                }
            // The grid comes after the row backgrounds so its lines show, and before states and
            // events so bars and dots cover it.
            drawTimeAxisGrid(gw, pa, zoom, tRange, rtax, rdatadata);

            for (int i = 0; i < recordedSensorDataForDraw.Count; i++)
            {
                drawStates(gw, tRange, recordedSensorDataForDraw[i], b[i], pa);
                drawEvents(gw, tRange, recordedSensorDataForDraw[i], b[i], pa);
            }

            if (isCurrentTimeVisible == true)
            {
                DrawNowLine(gw, tRange, rdatadata, now);
            }

            // Draw buttons
            double butw = rt.Height;
            // Five slots: two square buttons, a flexible middle slot for the span label, then two
            // more square buttons. Slots are separated by 20% of the button width.
            var butrs = rt.SplitHorizontal(new double[] { butw, butw, -1, butw, butw }, butw * 0.2);

            // The ids are what PaintArgs records with each rectangle: 3 left, 4 right, 2 zoom out,
            // 1 zoom in.
            drawButton(gw, butrs[0], pa, owner, ThemeManager.current.GetThemeBitmap("TouchpadLeftArrow"), enabled: true, id: 3);
            drawButton(gw, butrs[1], pa, owner, ThemeManager.current.GetThemeBitmap("TouchpadRightArrow"), enabled: true, id: 4);
            drawButton(gw, butrs[3], pa, owner, ThemeManager.current.GetThemeBitmap("TouchpadZoomOut"), enabled: true, id: 2);
            drawButton(gw, butrs[4], pa, owner, ThemeManager.current.GetThemeBitmap("TouchpadZoomIn"), enabled: true, id: 1);
            gw.DrawStringCenteredClipped(getTimeString(tRange), pa.font, pa.textbrush, butrs[2], 0);
        }

        /// <summary>
        /// Draws one vertical line per minor step across the data band and places labels in the
        /// axis band. Line weight and label choice depend on how each step's time of day divides
        /// the zoom level's intervals.
        /// </summary>
        private void drawTimeAxisGrid(GraphicsWrapper gw, PaintArgs pa, zoomlevel z, Alvetro.Utils.TimeRange range, ERectangle axisrect, ERectangle rdata)
        {
            // Choose minor grid
            int mins = z.minor_sec;
            int majs = z.major_sec;

            // Choose label grid
            int labs = z.label_sec;

            // Time formatting
            string format1 = z.majorformat;
            string format2 = z.minorformat;

            // Calculate grid
            var brush1 = gw.CreateBrush(pa.skin.textColor);
            Color c = pa.skin.bg3;
            var axispen1 = gw.CreatePen(c);
            var axispen2 = gw.CreatePen(c.WithAlpha(120));

            axispen1.Width = 2;
            axispen2.Width = 1;

            var grid_brush_1_ = brush1;
            var grid_brush_2_ = gw.CreateBrush(pa.skin.textColor.WithAlpha(100));

            // Calculate interval
            long ticks1 = range.t0.Ticks;
            long ticks2 = range.t1.Ticks;

            int dsecs = (int)range.ToTimeSpan().TotalSeconds;

            // Calculate
            int count = dsecs / mins;
            // Example: a 2-hour range with minor_sec 600 gives count 12, so steps are 10 minutes
            // apart and 1/12 of the width apart.
            for (int i = 0; i <= count; i++)
            {
                double x = i * axisrect.Width / count + axisrect.Left;

                long ticks = i * (ticks2 - ticks1) / count + ticks1;
                DateTime t = new DateTime(ticks);

                // Seconds since midnight for this step. With major_sec 3600, a step at 01:00 gives
                // 3600 and is major, while 01:10 gives 4200 and is minor. Steps are measured from
                // t0, so the marks fall on round times only when t0 does.
                int ss = t.Hour * 60 * 60 + t.Minute * 60 + t.Second;

                bool g = ss % labs == 0;
                bool g2 = ss % majs == 0;

                double majlinew = ((double)(majs));
                double minlinew = ((double)(mins));

                double dx = axisrect.Width;
                double dt = range.ToTimeSpan().TotalSeconds;
                // k is pixels per second, so lw and lw2 are the on-screen spacing of the major and
                // minor intervals.
                double k = dx / dt;
                double lw = majlinew * k;
                double lw2 = minlinew * k;

                // The first and last steps sit on the strip's edges, so they can get a label but
                // never a line.
                bool end = i == 0 || i == count;
                if (!end)
                    if (g2)
                    {
                        gw.DrawLine(axispen1, x, rdata.Top, x, rdata.Bottom);
                    }
                    else
                    {
                        gw.DrawLine(axispen2, x, rdata.Top, x, rdata.Bottom);
                    }

                // Steps on the label interval always get a format1 label in font1. Other steps get
                // a dimmer format2 label only when format2 is set and their interval's spacing is
                // more than four caption heights, which keeps labels apart.
                if (g)
                {
                    gw.DrawString(t.ToString(format1), pa.font1.font, grid_brush_1_, x, axisrect.CenterY, 1, 1);
                }
                else
                {
                    if (string.IsNullOrEmpty(format2))
                        continue;

                    if (g2)
                    {
                        if (lw > pa.caph * 4)
                        {
                            gw.DrawString(t.ToString(format2), pa.font2.font, grid_brush_2_, x, axisrect.CenterY, 1, 1);
                        }
                    }
                    else if (lw2 > pa.caph * 4)
                    {
                        gw.DrawString(t.ToString(format2), pa.font2.font, grid_brush_2_, x, axisrect.CenterY, 1, 1);
                    }
                }
            }
        }

        private void DrawName(GraphicsWrapper gw, ERectangle namerect, Color sensorStateColor, string name, string category, PaintArgs pa)
        {
            bool enabled = true;
            gw.FillRectangle(gw.CreateBrush(pa.skin.bg2), namerect);  //empty line bg

            double indiw = Math.Round(0.4 * pa.caph);

            // Row layout: one caption height of left margin, then an indicator bar 0.4 caption
            // heights wide (rounded), then the text area.
            var tobars = namerect.SplitHorizontal(new double[] { 1.0 * pa.caph, indiw, -1 });

            new indicatorcell(indiw, 2, sensorStateColor).paint(gw, pa, tobars[1], enabled);

            textcell tc = new textcell(0);

            // The category sits above the name in the smaller font2. An empty category leaves just
            // the name line.
            if (category != "")
            {
                tc.addline(category, pa.font2);
            }
            tc.addline(name, pa.font1);

            // The text is inset by the indicator width to leave a gap after the bar.
            tc.paint(gw, pa, tobars[2].deflateLeft(indiw), enabled);
        }
        
        private void DrawData(GraphicsWrapper gw, ERectangle r, PaintArgs pa)
        {
            gw.FillRectangle(gw.CreateBrush(pa.skin.bg2), r);  //empty line bg
        }

        private void DrawNowLine(GraphicsWrapper gw, TimeRange range, ERectangle rr, DateTime t)
        {
            long tt1 = t.Ticks;
            long tt2 = range.t0.Ticks;
            long tt3 = range.t1.Ticks;

            // Linear interpolation on ticks: with t0 at 10:00, t1 at 12:00 and now at 11:30, x
            // lands three quarters of the way across the strip.
            double x = rr.Width * (tt1 - tt2) / (tt3 - tt2) + rr.Left;

            GraphicsWrapper.GraphicsPen p = gw.CreatePen(Color.FromArgb(73, 185, 233));

            p.Width = 1;

            gw.DrawLine(p, x, rr.Top, x, rr.Bottom);
        }

        /// <summary>
        /// Fills a bar for each state record, from its own time up to the next record's time,
        /// coloured by its value through the sensor's state palette. The last record has no end
        /// time, so it draws nothing.
        /// </summary>
        private void drawStates(GraphicsWrapper gw, TimeRange range, sensorData sensor, ERectangle rdata, PaintArgs pa)
        {
            double recordDataX = rdata.Left;
            // k2 is pixels per hour of the range.
            double k2 = rdata.Width / range.ToTimeSpan().TotalHours;
            var drawStatesList = sensor.states;
            ERectangle margined_rect = rdata.inflateToHeight_(pa.caph);

            for (int j = 0; j < drawStatesList.Count - 1; j++)
            {
                sensorData.Record current_state = drawStatesList[j];

                DateTime t = current_state.t;

                sensorData.Record next_state = drawStatesList[j+1];
                DateTime t2 = next_state.t;

                double x1 = recordDataX + t.Subtract(range.t0).TotalHours * k2;
                double x2 =  recordDataX + t2.Subtract(range.t0).TotalHours * k2 ;

                // Segments wholly outside the strip are skipped. Segments that cross an edge are
                // clamped, so the bar stops at the border.
                if (x2 < rdata.Left || x1 > rdata.Right)  //skip
                    continue;

                x1 = Geometry.limit(x1, rdata.Left, rdata.Right);
                x2 = Geometry.limit(x2, rdata.Left, rdata.Right);

                Color c = colorlist.getColor(current_state.value, sensor.paletteStates);

               gw.FillRectangle(gw.CreateBrush(c), x1, margined_rect.Top, x2 - x1, margined_rect.Height);
            }
        }

        private void drawEvents(GraphicsWrapper gw, TimeRange range, sensorData sensor, ERectangle rdata, PaintArgs pa)
        {
            double ss = pa.caph;
            double ss2 = ss * 0.5;
            // Dots are one caption height in diameter and sit 1.5 caption heights above the row
            // centre.
            double yy = rdata.CenterY - ss * 1.5;

            double k2 = rdata.Width / range.ToTimeSpan().TotalHours;

            var drawEventsList = sensor.events;

            for (int j = 0; j < drawEventsList.Count; j++)
            {
                double xe = rdata.Left + drawEventsList[j].t.Subtract(range.t0).TotalHours * k2;

                // Events outside the strip are skipped rather than clamped, so no dot is drawn at
                // the edge.
                if (xe < rdata.Left || xe > rdata.Right)
                    continue;

                Color c = colorlist.getColor(drawEventsList[j].value, sensor.paletteEvents);

                // A background-coloured disc one unit larger on each side goes down first. It
                // gives each dot a ring that keeps overlapping dots apart.
                gw.FillEllipse(gw.CreateBrush(pa.skin.bg1), xe - ss2 - 1.0, yy - ss2 - 1.0, ss + 2.0, ss + 2.0);
                gw.FillEllipse(gw.CreateBrush(c), xe - ss2, yy - ss2, ss, ss);
            }
        }

        private void drawButton(GraphicsWrapper gw, ERectangle r, PaintArgs pa, TouchWidget owner, Bitmap bm, bool enabled, int id)
        {
            Color bg = pa.skin.buttonColor;
            Color bor = pa.skin.buttonBorderColor;
            // Only enabled buttons register their rectangle and id with PaintArgs. Disabled
            // buttons are drawn at alpha 100.
            if (enabled)
            {
                pa.addRect(owner, r, id);
            }
            else
            {
                bg = bg.WithAlpha(100);
                bor = bor.WithAlpha(100);
            }

            pa.drawPanel(gw, r, bg, bor);

            if (bm != null)
            {
                double lw = Math.Round(pa.caph * 2);

                // The icon gets a slot two caption heights wide near the right edge, with one
                // caption height of padding after it. The width to its left stays empty.
                var im = r.SplitHorizontal(new double[] { -1, lw, 1.0 * pa.caph })[1];

                new bmcell(bm, lw).paint(gw, pa, im, enabled);
            }
        }

        /// <summary>
        /// Returns the widest measured name (in font1) or category (in font2) across all sensors,
        /// or 0 for an empty list.
        /// </summary>
        private double calculateNameColumnWidth(GraphicsWrapper gw, List<sensorData> recordedSensorDataForDraw, PaintArgs pa)
        {
            if (recordedSensorDataForDraw.Any() == false)
                return 0;

            double totalWidth = 0;
          
            for(int i =0; i< recordedSensorDataForDraw.Count;i++) 
            {
                double w = gw.MeasureString(recordedSensorDataForDraw[i].name, pa.font1.font).x;
                double ww = gw.MeasureString(recordedSensorDataForDraw[i].category, pa.font2.font).x;

                if (w > totalWidth)
                    totalWidth = w;

                if (ww > totalWidth)
                    totalWidth = ww;
            }

            return totalWidth;
        }

        private string getTimeString(TimeRange tRange)
        {
            // Picks the unit by size: minutes under 60 minutes, hours up to 48 hours, days beyond
            // that. For example, 90 minutes gives "1.5 hours" and 72 hours gives "3 days", with
            // fractions printed as they are.
            double twmins = tRange.ToTimeSpan().TotalMinutes;
            if (twmins < 60)
            {
                return $"{twmins} min";
            }
            double twh = twmins / 60.0;
            if (twh <= 48)
            {
                return $"{twh} hours";
            }
            double twd = twh / 24.0;
            return $"{twd} days";
        }

    }
}
