/*
 * Colours each terrain cell by how many transponders are in sight of a vehicle flying at a chosen
 * height, and draws sight lines from the transponders. The callback displayer calls getColor per
 * cell. getColor reads state that OnTimer refreshes: the palette converted to EVector3D colours,
 * and the transponder list updated for the current view and range. OnTimer bumps the displayer's
 * settingsCode when the palette, receiver height or transponders change. Legend labels, the cursor
 * info panel and the GL sight lines all read the same transponder list.
 */
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.ESerializer;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model.ColorModes;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.InfoWindow;
using CaltaTec;
using System.Collections.Generic;

namespace NaviModel
{
    class NMColorMode_Transponder : NMColorMode
    {
        private ColMode_CallbackDisplayer displayer;
        /// <summary>
        /// Holds the raw palette colours as last read in OnTimer. colorsV3 holds the same colours
        /// as vectors and stays null until the first OnTimer; until then getColor returns noColor.
        /// </summary>
        int[] colors;
        EVector3D[] colorsV3;

        public ColorModeTransponder EModel
        {
            get { return (ColorModeTransponder)base.EModel; }
            set { base.EModel = value; }
        }
        new public static string s_GetTypeName() { return "COLORMODE_TRANSPONTER"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        TransponderList transponders = new TransponderList();
        SightLines.LosSettings losSettings = new SightLines.LosSettings();
        SightLines sightlines = new SightLines();

        /// <summary>
        /// The transponder count that maps to palette entry 1. It stays 1 here, so a count of n
        /// maps to palette index n.
        /// </summary>
        private int from = 1;
        /// <summary>
        /// Grey is returned when there are no transponders, no converted palette, or a null palette
        /// slot.
        /// </summary>
        private EVector3D noColor = new EVector3D(200, 200, 200);
        private DirtyCheck paletteDC = new DirtyCheck();
        private DirtyCheck receiverDC = new DirtyCheck();

        public NMColorMode_Transponder()
        {
            EModel = new ColorModeTransponder();
            EModel.Id = base.EModel.Id;
            EModel.RevisionNumber = base.EModel.RevisionNumber;
            EModel.Name = "Transponder";
            EModel.transponderRange_m = 400;
            EModel.receiverHeight_m = 0.000000;
            displayer = new ColMode_CallbackDisplayer(new ColMode_CallbackDisplayer.colorMethod(getColor));
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => { return EModel.transponderRange_m; },
                                (n) => { EModel.transponderRange_m = n; },
                                "TransponderRange", 400);
            ser.SerializeDouble(() => { return EModel.receiverHeight_m; },
                                (n) => { EModel.receiverHeight_m = n; },
                                "ReceiverHeight", 3);
            ser.SerializeSerializable(losSettings, "LOS");
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            dgc.addDoubleWithXYUnit("Transponder range", EModel, "transponderRange_m", 1, "Range of transponders");

            dgc.addClass(losSettings);

            dgc.addSliderWithXYUnit("Vehicle altitude", EModel, "receiverHeight_m", 0, 100, "Flying at this altitude, colour shows how many transponders can be seen by the vehicle (Calculated per DTM cell).");
            GetDynamicGrid_Colors(dgc);
        }

        /// <summary>
        /// Example: 3 transponders in sight with a 5-colour palette gives i = 3 - 1 + 1 = 3, while
        /// 7 in sight is clamped to index 4. The count itself is also returned in colorvalue for
        /// touch info.
        /// </summary>
        private EVector3D getColor(long e, long n, int z, ref double colorvalue)
        {
            if (transponders.Count == 0)
            {
                return noColor;
            }

            // The receiver height in metres is scaled by 100 and cast to int, e.g. 2.5 becomes
            // 250, and is passed with the cell's e, n and z.
            int num = transponders.getNumInSight(e, n, z, (int)(EModel.receiverHeight_m * 100));
            colorvalue = num;
            int i = (int)(num - from + 1);

            if (colorsV3 == null)
            {
                return noColor;
            }
            if (i < 0)
            {
                i = 0;
            }
            if (i >= colorsV3.Length)
            {
                i = colorsV3.Length - 1;
            }
            EVector3D v = colorsV3[i];
            if (v == null)
            {
                return noColor;
            }
            return v;
        }
        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (colorValue == 1e+300)//Not visible from any transponder
                return null;
            string retval = "Transponders=" + colorValue;
            return retval;
        }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        public override bool OnTimer(TimerArguments args)
        {
            colors = this.getPalette().getColors();
            bool bDirty = false;
            // The palette is converted to vectors only when paletteDC reports the colour array
            // changed; otherwise the existing colorsV3 is reused.
            paletteDC.begin();
            paletteDC.add(colors);
            if (paletteDC.isDirty())
            {
                EVector3D[] c = new EVector3D[colors.Length];
                for (int i = 0; i < c.Length; i++)
                {
                    c[i] = new EVector3D(colors[i]);
                }
                colorsV3 = c;
                bDirty = true;
            }


            receiverDC.begin();
            receiverDC.add(EModel.receiverHeight_m);
            bDirty |= receiverDC.isDirty();

            // Refreshes the transponder list for this view and the current range, and folds its
            // result into the dirty flag.
            bDirty |= transponders.onTimer(args.view_survey, args.viewIndex, EModel.transponderRange_m);

            // The displayer's settingsCode is incremented so it can tell that the colouring inputs
            // changed; the method returns false in every case.
            if (bDirty)
            {
                ((ColorMapDisplayer)displayer).settingsCode++;
            }
            return false;
        }
        public override void OnPropertyChanged(ref int index)
        {
        }
        /// <summary>
        /// Builds one label per palette entry: entry 0 is 0 (or from-1 or less), middle entries are
        /// from+i-1, and the last entry adds (or more) when the transponder count exceeds i+1.
        /// Example with 5 entries, from 1 and 8 transponders: 0, 1, 2, 3, 4 (or more).
        /// </summary>
        public override List<string> getColorLabels(int[] a, ref string name)
        {
            List<string> retval = new List<string>(a.Length);
            for (int i = 0; i < a.Length; i++)
            {
                if (i == 0)
                {
                    if (from == 1)
                    {
                        retval.Add("0");
                    }
                    else
                    {
                        retval.Add((from - 1).ToString() + " (or less)");
                    }
                }
                else if (i == a.Length - 1)
                {
                    string s = (from + i - 1).ToString();
                    if (transponders.Count > i + 1)
                    {
                        s += " (or more)";
                    }
                    retval.Add(s);

                }
                else
                {
                    retval.Add((from + i - 1).ToString());
                }
            }
            name = "Transponders";

            return retval;
        }
        /// <summary>
        /// Shows nothing when there is no terrain point under the cursor. Otherwise, for that cell,
        /// each transponder is listed as Visible when the point's z minus the receiver height times
        /// 100 is below that transponder's shade Z, and as N/A otherwise.
        /// </summary>
        public override void getInfo(InfoWindowItems iw)
        {
            EVector3D v = GlobalSingleton.glp.m_TerrainIntersectionPoint;
            if (v == null)
            {
                return;
            }
            long e = (long)v.x;
            long n = (long)v.y;
            iw.addCategory("Visibility at Mouse Cursor");
            foreach (Transponder t in transponders.transponders)
            {
                double z = t.getShadeZ(e, n);
                bool visible = v.z - EModel.receiverHeight_m * 100 < z;
                iw.addString(t.wp.GetLabel(), visible ? "Visible" : "N/A");
            }
        }
        public override void DrawGL(GLParameters glp)
        {
            sightlines.DrawGL(glp, new SightLinesAdapter(transponders.transponders, losSettings));
        }
        override protected string getDefaultPaletteName()
        {
            return "Transponders";
        }

        /// <summary>
        /// Exposes the transponder waypoints and the LOS style settings to SightLines, reading them
        /// from the list and settings object it was given.
        /// </summary>
        class SightLinesAdapter : SightLines.Host
        {
            List<Transponder> transponders;
            SightLines.LosSettings s;
            public SightLinesAdapter(List<Transponder> transponders, SightLines.LosSettings s)
            {
                this.transponders = transponders;
                this.s = s;

            }


            public int getTransponderCount()
            {
                return transponders.Count;
            }

            public EVector3D getTransponderPosition(int index)
            {
                var transponder = transponders[index].wp;
                return transponder.GetCenterPositionENZ_cm();
            }

            public SightLines.StandStyle getStandStyle()
            {
                return s.standstyle;
            }

            public bool shouldDrawLOS()
            {
                return s.drawLos;
            }
        }

    }




}
