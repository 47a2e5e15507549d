/*
 * Displays a scrolling bar meter of the default render device's output peak level, with the widget
 * name drawn above it. Each prepare call appends one peak sample to audioPeaks, drops the oldest
 * so at most pens samples remain, and sizes the widget. paint then draws one vertical line per
 * sample, mirrored about a horizontal axis below the text. OnTimer asks for a repaint when the
 * peak changes. GetValue also appends a sample, then returns every sample followed by a semicolon.
 */
using System;
using System.Collections.Generic;
using SelroNor;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using System.Drawing;
using NAudio.CoreAudioApi;
using System.Linq;
using NaviModel;
using DataIO;
using Alvetro.Common.MGeometry;


namespace NaviModel
{
    class AudioWidget : BaseWidget
    {
        /// <summary>
        /// History of peak levels, oldest first. UpdateAudioList appends at the end and removes
        /// from the front.
        /// </summary>
        protected List<float> audioPeaks = new List<float>();
        protected int pens = 100;
        protected double widgetWidth = 250.0;
        protected double penHPro = 1.0;
        protected string s1 = "";

       
        double minPenHeight = 0.1;
        int edgeMargin_px = 3;

        public AudioWidget()
            : this(null, null)
        {

        }

        MMDevice defaultDevice;
        MMDeviceCollection audioDevices;

        public AudioWidget(DrawInfo.WidgetHOptions? alignH, DrawInfo.WidgetVOptions? alignV)
            : base(alignH, alignV, new GlobalSingletonWrapper())
        {
            this.WidgetName = "Audio";

            // defaultDevice is the endpoint whose peak is sampled. Only the device collection is
            // enumerated again, in prepare.
            audioDevices = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
            defaultDevice = new MMDeviceEnumerator().GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

            // Pre-fills the history with zeros so paint has bars to draw before real samples build
            // up.
            FillEmptySpacesInAudioList();
        }

        public AudioWidget(AudioWidget aw)
            : base(aw, new GlobalSingletonWrapper())
        {
            this.defaultDevice = aw.defaultDevice;
            this.audioDevices = aw.audioDevices;
            // Assigns the list reference, so the copy and the source append to and trim the same
            // history.
            this.audioPeaks = aw.audioPeaks;
            this.pens = aw.pens;
            this.widgetWidth = aw.widgetWidth;
            this.penHPro = aw.penHPro;
            this.s1 = aw.s1;
            this.minPenHeight = aw.minPenHeight;
            this.edgeMargin_px = aw.edgeMargin_px;
        }

        public override void prepare(GraphicsWrapper g, DrawInfo di)
        {
            this.audioPeaks = UpdateAudioList(this.audioPeaks, this.defaultDevice);

            this.w_px = this.widgetWidth;
            s1 = this.WidgetName;

            EVector2D textsize = g.MeasureString(s1, di.f1);
            this.w_px = Math.Max(this.w_px, textsize.x);

            MMDeviceCollection devices_now = new MMDeviceEnumerator().EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);

            if (devices_now != this.audioDevices)
            {
                this.audioDevices = devices_now;
            }
        }

        public override void paint(GraphicsWrapper g, double x, double y, DrawInfo di)
        {
            base.paint(g, x, y, di);
            var textbrush = g.CreateBrush(Color.FromArgb(255, 255, 255));
            g.DrawString(s1, di.f1, textbrush, x, y);


            var texttop = (di.widgeth_px - di.f1h) / 2.0;
            double vcenter = y + texttop + di.f1h;
            

            GraphicsWrapper.GraphicsPen pen1 = g.CreatePen(Color.White);
            // Splits the width inside both edge margins evenly among the samples. With w_px 250,
            // margin 3 and 100 samples, each line is 2.44 px wide.
            pen1.Width = ((this.w_px - (edgeMargin_px * 2)) / this.audioPeaks.Count);

            double xPos = x + (edgeMargin_px);
            for(int i = 0; i < this.audioPeaks.Count; i++)
            {
                // Bars are half-heights mirrored about vcenter and scaled from texttop. Example:
                // widgeth_px 60 and f1h 20 give texttop 20 and vcenter y+40. A peak of 0.5 with
                // penHPro 1 gives 10, drawn from y+30 to y+50. The result is clamped between
                // minPenHeight and texttop.
                double penHeight = texttop * this.penHPro * this.audioPeaks[i];
                if(penHeight < minPenHeight)
                {
                    penHeight = minPenHeight;
                } 
                else if(penHeight > texttop)
                {
                    penHeight = texttop;
                }

                xPos += pen1.Width / 2;

                g.DrawLine(pen1, xPos, vcenter + penHeight, xPos, vcenter - penHeight);

                xPos += pen1.Width / 2;

            }
        }

        public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addList("Audio Devices", "defaultDevice", audioDevices, "");
            dgc.addCategory(Label + " Widget Layout");
            var dynamicEntry = dgc.addInt("Number of pens", "pens", "", 1, "");
            dynamicEntry.onChanged += delegate
            {
                FillEmptySpacesInAudioList();
            };
            dgc.addSlider("Pen size", "penHPro", "%", 100.0, 0.0, 1.0, "", false);
            
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeInt(ref pens, "pens", 100);
            ser.SerializeDouble(ref penHPro, "penHPro", 1.0);
           
        }

        void FillEmptySpacesInAudioList()
        {
            // Pads with zeros up to pens - 1 entries. It only adds, so lowering pens leaves the
            // list long until UpdateAudioList trims it.
            while (this.audioPeaks.Count < pens - 1)
            {
                this.audioPeaks.Add(0.0f);
            }
        }

        List<float> UpdateAudioList(List<float> audioPeaks, MMDevice defaultDevice)
        {
            var newAudioPeak = 0.0f;
            // If reading the meter throws, the last sample is repeated, or 0 when the history is
            // empty, so the graph keeps scrolling.
            try
            {
                newAudioPeak = defaultDevice.AudioMeterInformation.MasterPeakValue;
            }
            catch
            {
                if (audioPeaks.Count >= 1)
                {
                    newAudioPeak = audioPeaks.LastOrDefault();
                }
            }

            audioPeaks.Add(newAudioPeak);


            // Keeps only the newest pens samples. The list is changed in place and the same object
            // is returned.
            while (audioPeaks.Count > pens)
            {
                audioPeaks.RemoveAt(0);
            }

            return audioPeaks;
        }


        public override string GetValue()
        {
            List<float> fa = UpdateAudioList(this.audioPeaks, this.defaultDevice);

            string s = "";

            foreach(var v in fa)
            {
                s += v.ToString() + ";";
            }

            return s;
        }

        float oldAP = float.NaN;
        public override bool OnTimer(int ticks)
        {
            bool b = base.OnTimer(ticks);


            try
            {
                float ap = defaultDevice.AudioMeterInformation.MasterPeakValue;
                // A repaint is requested when the peak differs from the previous tick, and also
                // whenever it is at or below the small constant. If the read throws, only the base
                // result is returned.
                b |= (oldAP != ap);
                oldAP = ap;

                b |= (oldAP <= 2.32830644e-10f);
            }
            catch
            {
               
            }
            

            return b;
        }
    }
}
