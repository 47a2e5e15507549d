/*
 * Supplies the surface color modes of the navigation model, each pairing a settings object with a
 * displayer that paints map tiles. Most modes swap in a typed EModel in their constructor, keeping
 * the base Id and revision, and then build their displayer on it. The same settings flow through
 * Serialize, the dynamic property grid, getRange for the legend and setPaletteRange for palette
 * edits. The RGB and RockColor modes hand themselves to a relay displayer and compute each tile's
 * pixels in CreateTextureMap, passing every color through a caller-supplied lighting function.
 * Static s_on helpers look up a survey and attach a new mode to it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using Alvetro.Common.ESerializer;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.PointCloud;
using SelroNor;
using Alvetro.Utils;
using Alvetro.DBIO;
using Alvetro.Common.Model.ColorModes;

namespace NaviModel
{
    public abstract partial class NMColorMode_LayerBased : NMColorMode
    {
        /// <summary>
        /// Builds the touch text as the mode name, "=", and the value formatted by EUtil.Format
        /// with the mode's unit string, e.g. "Quality=" followed by the formatted number.
        /// </summary>
        public override string getTouchInfoForColorValue(double colorValue)
        {
            // A value of exactly 1e300 produces no touch text, and the caller gets null instead of
            // a string.
            if (colorValue == 1e300)
            {
                return null;
            }

            string s = EModel.Name + "=";
            s += EUtil.Format(colorValue, unit, 1);
            return s;
        }
    }

    /// <summary>
    /// Layer-based mode reading the "Quality.map" layer, with a free from/to palette range and a
    /// fade flag.
    /// </summary>
    class NMColorMode_Quality : NMColorMode_LayerBased
    {
        private ColMode_Quality displayer;

        public ColorModeQuality EModel
        {
            get { return (ColorModeQuality)base.EModel; }
            set { base.EModel = value; }
        }

        public NMColorMode_Quality()
        {
            // The typed EModel replaces the base one, so Id and RevisionNumber are copied across
            // to keep the mode's identity; the displayer is built afterwards because it is handed
            // this new EModel.
            EModel = new ColorModeQuality()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Quality",
                mapName = "Quality.map",
                mapScale = 1000,
                Unit = ""
            };
            displayer = new ColMode_Quality(EModel);
            // Quality's unit is empty, so getRange adds no unit suffix to the title.
            unit = EModel.Unit;
        }

        /// <summary>
        /// Hides the base static so the type name can be fetched without an instance; GetTypeName
        /// returns the same string so both routes agree.
        /// </summary>
        public static new string s_GetTypeName()
        {
            return "COLORMODE_QUALITY";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        /// <summary>
        /// Both palette bounds are stored unchanged, and the legend range then comes straight from
        /// getRange.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }


        /// <summary>
        /// Base settings are handled first, then the range and fade through getter/setter lambda
        /// pairs, so one call serves both reading and writing EModel.
        /// </summary>
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => { return EModel.palette_from; }, n => { EModel.palette_from = n; }, "from", 0);
            ser.SerializeDouble(() => { return EModel.palette_to; }, n => { EModel.palette_to = n; }, "to", 10);
            ser.SerializeBool(() => { return EModel.fade; }, n => { EModel.fade = n; }, "fade");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade");

            // The range editor binds palette_from and palette_to on EModel, and its preview host
            // reads fade through a lambda, so a later fade toggle shows up without rebuilding the
            // grid.
            dgc.addRange("Range", "palette_from", "palette_to", unit, 1, new PaletteBridgeColorHost(palette, () => { return EModel.fade; }), "", EModel);
            GetDynamicGrid_Colors(dgc);
        }

        /// <summary>
        /// Always reports a range; for example, a name of "Std" with unit "m" gives the title "Std
        /// (m)".
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            title = EModel.Name;
            if (!string.IsNullOrEmpty(unit))
            {
                title = title + " (" + unit + ")";
            }

            return true;
        }
        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }

    }

    /// <summary>
    /// Colors cells by rejected point count, with the palette split into equal integer steps of
    /// points per color.
    /// </summary>
    class NMColorMode_RejectedCount : NMColorMode
    {
        private ColMode_RejectedCount displayer;

        public ColorModeRejectedCount EModel
        {
            get { return (ColorModeRejectedCount)base.EModel; }
            set { base.EModel = value; }
        }

        public static new string s_GetTypeName()
        {
            return "COLORMODE_REJECTED_COUNT";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NMColorMode_RejectedCount()
        {
            // Defaults span 0 to 6 points with no fade, so a 6-color palette starts at one point
            // per color.
            EModel = new ColorModeRejectedCount()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Rejected count",
                mapName = Alvetro.Common.DTM.Maps.Indexers.RejectedCountIndexer.s_MapFileName(),

                // physical layer units - points
                palette_from = 0,
                palette_to = 6,
                fade = false,
                mapScale = 1
            };
            displayer = new ColMode_RejectedCount(EModel);
        }

        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        /// <summary>
        /// Points per palette color. The getter rounds the range, casts it to int, then divides by
        /// the color count as integers: 0..6 with 6 colors gives 1, and 0..20 with 6 colors gives
        /// 3. The setter changes only palette_to: value 2 with 6 colors sets it to 12.
        /// </summary>
        private int QQQ
        {
            // physical layer units - points 
            get
            {
                return (int)Math.Round(EModel.palette_to - EModel.palette_from) / getPalette().getNumColors();
            }
            set
            {
                // physical layer units - points 
                EModel.palette_to = getPalette().getNumColors() * value;
            }
        }


        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // The step is bound by the name string "QQQ", so that string has to match the property
            // name.
            dgc.addInt("Step", "QQQ", "pts");
            GetDynamicGrid_Colors(dgc);

        }


        /// <summary>
        /// Reports no continuous range; this mode's legend comes from getColorLabels instead.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            return false;
        }

        /// <summary>
        /// Makes one label per color, each covering QQQ counts from 0 upward, with the last one
        /// left open. With 4 colors and step 2 the labels are "0-1", "2-3", "4-5", "6 (or more)";
        /// with step 1 they are "0", "1", "2", "3 (or more)". The name is also returned through the
        /// ref parameter.
        /// </summary>
        public override List<string> getColorLabels(int[] colors, ref string name)
        {
            List<string> ll = new List<string>(colors.Length);

            int from = 0;
            int or = QQQ;
            for (int i = 0; i < colors.Length; i++)
            {
                string s = null;
                if (i == (colors.Length - 1))
                {
                    s = from.ToString() + " (or more)";
                }
                else if (or == 1)
                {
                    s = from.ToString();
                }
                else
                {
                    s = from.ToString() + "-" + (from + or - 1).ToString();
                }
                ll.Add(s);
                from += or;
            }
            name = EModel.Name;
            return ll;
        }

        /// <summary>
        /// Ignores v1 and pins the start at 0. The step is v2 divided by the color count, truncated
        /// and kept at least 1: v2 = 20 with 6 colors gives step 3, so palette_to becomes 18; v2 =
        /// 3 truncates to 0, is raised to 1 and gives palette_to 6.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            // physical layer units - points
            EModel.palette_from = 0;
            int val = (int)(v2 / getPalette().getNumColors());
            if(val < 1)
                val = 1;
            QQQ = val;

        }
    }


    /// <summary>
    /// Slope mode whose palette runs from 0 up to a stored maximum angle in degrees.
    /// </summary>
    class NMColorMode_relativeSlope : NMColorMode
    {
        private ColMode_RelativeSlopeDisplayer displayer;

        public ColorModeRelativeSlope EModel
        {
            get { return (ColorModeRelativeSlope)base.EModel; }
            set { base.EModel = value; }
        }

        public static new string s_GetTypeName()
        {
            return "COLORMODE_RELATIVESLOPE";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NMColorMode_relativeSlope()
        {
            // The base Id and revision are kept while the typed model is installed, and the
            // maximum starts at 45 degrees.
            EModel = new ColorModeRelativeSlope()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Relative Slope",
                dMax_deg = 45,
            };
            displayer = new ColMode_RelativeSlopeDisplayer(EModel);
        }


        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The maximum angle is stored under the key "MAX_DEG".
            ser.SerializeDouble(() => { return EModel.dMax_deg; }, n => { EModel.dMax_deg = n; }, "MAX_DEG", 0);
        }


        /// <summary>
        /// The range always starts at 0, and only the upper bound comes from the settings.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = 0;
            to = EModel.dMax_deg;
            title = "Relative Slope (degrees)";

            return true;
        }

        /// <summary>
        /// Only the upper bound is kept, so a lower bound set from outside is discarded.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.dMax_deg = v2;
        }

        /// <summary>
        /// Shows one decimal place, e.g. 12.34 becomes "Slope=12.3 deg"; a value of exactly 1e300
        /// gives null.
        /// </summary>
        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (colorValue == 1e300)
            {
                return null;
            }

            return "Slope=" + colorValue.ToString("F1") + " deg";
        }
        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addDouble("Max", EModel, "dMax_deg", "degrees", 1, 0, " ");
            GetDynamicGrid_Colors(dgc);
        }
    };

    /// <summary>
    /// Colors a mesh tile from a stored color layer chosen by surfaceid, and falls back to a height
    /// palette between from_cm and to_cm where that layer has no color.
    /// </summary>
    class NMColorMode_RGB : NMColorMode, ColMode_RelayDisplayer.IHost 
    {
        private ColorMapDisplayer displayer;

        public double from_cm;

        public static new string s_GetTypeName()
        {
            return "COLORMODE_RGB";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        /// <summary>
        /// File id of the color layer; s_onRgbColor replaces it with the id of the layer the user
        /// picks.
        /// </summary>
        public int surfaceid = 16;
        public double to_cm = 1000;

        public NMColorMode_RGB()
        {
            displayer = new ColMode_RelayDisplayer(this);

            EModel.Name = "RGBColor";
        }


        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeInt(ref surfaceid, "Surface", 0);
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);

            // From and To are edited through the named fields from_cm and to_cm and are shown in
            // the Z unit.
            dgc.addDoubleWithZUnit("From", "from_cm", 0.01);
            dgc.addDoubleWithZUnit("To", "to_cm", 0.01);
        }

        /// <summary>
        /// Fills a square ARGB texture for one mesh tile. The texture edge follows the loaded color
        /// layer, and each texture pixel is mapped back to a geometry cell for its height and
        /// lighting angle.
        /// </summary>
        public void CreateTextureMap(NaviModelBaseDB db,
            DBMeshInfo mesh,
            out int[] textureData, out int textureSize,
            int[] colors,
            int[] angleMap,
            Func<EVector3D, double, EVector3D> applyLightFunc
            )
        {
            // The tile key uses the mesh's tile position and level with surfaceid as the map, so
            // the color layer is read at that same tile.
            DTMTileInfo k = new DTMTileInfo();

            k.tX = mesh.pX;
            k.tY = mesh.pY;
            k.level = mesh.pZ;
            k.mapID = surfaceid;

            int[] a = db.loadMap(k);

            int ts = db.m_mapInfo.mapsize;

            // The loaded layer is taken as square, so 65536 entries give a 256-pixel edge; with no
            // layer the geometry map size is used.
            if (a != null)
            {
                ts = (int)Math.Sqrt(a.Length);
            }
            textureSize = ts;
            // New arrays are zero-filled, so pixels over cells with no geometry keep 0, with no
            // alpha, and come out transparent.
            textureData = new int[textureSize * textureSize];

            int mapp = 0;

            int alpha = unchecked((int)0xFF000000);
            // A scratch vector that every drawn pixel overwrites, either by replacement or by set,
            // before it is lit.
            EVector3D black = new EVector3D(255, 255, 0);
            for (int j = 0; j < ts; j++)
            {
                for (int i = 0; i < ts; i++)
                {
                    // Scales texture coordinates to geometry coordinates: with mapsize 256 and ts
                    // 512, i = 3 gives 768 / 512 = 1, so two texture pixels share one geometry
                    // cell.
                    int gx = (i * db.m_mapInfo.mapsize / (ts));
                    int gy = (j * db.m_mapInfo.mapsize / (ts));
                    int k2 = gx + gy * db.m_mapInfo.mapsize;
                    int value = mesh.geometryMap[k2];
                    if (value != int.MinValue)
                    {
                        // Uses the palette when there is no color layer or the layer pixel's alpha
                        // byte is zero; otherwise the stored RGB is used.
                        if (a == null || (a[mapp] & alpha) == 0)
                        {
                            black = ColorMapDisplayer.getPaletteColor(value, colors, this.from_cm, this.to_cm, true);
                        }
                        else
                        {
                            // Turning byte-8-8andup book values to a dot net color style value
                            double r = ((a[mapp] >> 16) & (0xFF));
                            double g = ((a[mapp] >> 8) & (0xFF));
                            double b = ((a[mapp]) & (0xFF));
                            black.set(r, g, b);
                        }

                        // Lighting uses the angle of the geometry cell k2, not of the texture
                        // pixel, to match the height sample.
                        black = applyLightFunc(black, angleMap[k2]);
                        // The alpha bits are OR'd in so every drawn pixel is fully opaque.
                        textureData[mapp] = (int)(black.GetColor() | alpha);
                    }
                    mapp++;
                }
            }
        }

        /// <summary>
        /// This mode keeps no per-tick state.
        /// </summary>
        public override bool OnTimer(TimerArguments args)
        {
            return false;// false meaning there are no extra requests.
        }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
        /// <summary>
        /// Lets the user turn a ".rgb" file in the "Rgb color" survey's database into a new RGB
        /// mode. Nothing happens if there is no survey, no database, no such file (an error is
        /// shown), Cancel is chosen, or the file id lookup fails.
        /// </summary>
        public static void s_onRgbColor()
        {
            DBSurvey s = GlobalSingleton.DataModel.getDbSurvey("Rgb color");
            NaviModelBaseDB db = s?.tree?.db;
            if (db == null) return;

            // Only names ending in ".rgb" are kept, and the match is case-sensitive.
            var fileNames = db.getFileNames().Where(q => q.EndsWith(".rgb")).ToList();
            if (!fileNames.Any())
            {
                EMessageBox.ShowError("No rgb layers in this db", "RgbColor");
                return;
            }

            var ss = fileNames.Select(g => Path.GetFileNameWithoutExtension(g)).ToList();

            // The buttons are the layer names and then Cancel. With layers "a" and "b" the text is
            // "a|b|Cancel", so Cancel returns index 2, which equals ss.Count.
            string t = string.Join("|", ss);
            t += "|Cancel";

            int k = EMessageBox.Show("Select color layer", "Rgb color", t);
            if (k == ss.Count) return;

            string layer = ss[k];
            // The same index k picks the full file name, since ss was built from fileNames in
            // order.
            int index = db.getFileID(fileNames[k], false);
            if (index == -1) return;
            var a = new NMColorMode_RGB();
            a.EModel.Name = layer;
            a.surfaceid = index;
            s.AddColor(a);
        }
    }

    /// <summary>
    /// Marks rock in a tile: cells where a coarser depth surface lies more than dif_m above the
    /// mesh height are red, and all others are gray.
    /// </summary>
    class NMColorMode_RockColor : NMColorMode, ColMode_RelayDisplayer.IHost
    {

        /// <summary>
        /// Height threshold in meters, turned into centimeters when the texture is built.
        /// </summary>
        double dif_m = 0.1;
        private ColorMapDisplayer displayer;

        public static new string s_GetTypeName()
        {
            return "COLORMODE_ROCKCOLOR";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);

            ser.SerializeDouble(ref dif_m, "dif", 0);
        }
        public NMColorMode_RockColor()
        {
            displayer = new ColMode_RelayDisplayer(this);

            EModel.Name = "RockColor";
        }

        /// <summary>
        /// Number of levels to go up when reading the coarser depth tiles; QQ passes set values
        /// through Geometry.limit with bounds 1 and 5.
        /// </summary>
        int leveldif = 3;
        private int QQ
        {
            get
            {
                return leveldif;
            }
            set
            {
                leveldif = Geometry.limit(value, 1, 5);
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addSliderWithXYUnit("Minimum rock height", "dif_m", 0, 1);

            // The grid edits the field leveldif by name.
            dgc.addInt("Smooth strength", "leveldif", "");



            GetDynamicGrid_Colors(dgc);

        }
        /// <summary>
        /// One texture pixel per geometry cell, so the texture edge is the geometry map size and a
        /// single running index serves both arrays.
        /// </summary>
        public void CreateTextureMap(NaviModelBaseDB db,
         DBMeshInfo mesh,
         out int[] textureData, out int textureSize,
         int[] colors,
         int[] angleMap,
            Func<EVector3D, double, EVector3D> applyLightFunc
         )
        {
            textureSize = db.m_mapInfo.mapsize;
            textureData = new int[textureSize * textureSize];

            int mapp = 0;

            int alpha = unchecked((int)0xFF000000);
            EVector3D black = new EVector3D(255, 255, 0);
            // Goes leveldif levels below the mesh level but not below 0: level 7 with leveldif 3
            // reads level 4, and level 2 reads level 0.
            int actualT = Math.Max(0, mesh.pZ - leveldif);

            TileCache tc = new TileCache(db, actualT, "depth.map");

            long curY;
            long curX;
            long cs = (long)mesh.cellSize_cm;

            // 0.1 m gives 10 cm, matching the centimeter heights in the geometry map.
            double skraa = dif_m * 100.0; // meter to cm

            long absoluteCellSize = (long)mesh.cellSize_cm;
            // Samples start at the center of the first cell and step one cell size in centimeters,
            // east per column and north per row.
            curY = mesh.m_nN0_cm + absoluteCellSize / 2;
            for (int j = 0; j < db.m_mapInfo.mapsize; j++)
            {
                curX = mesh.m_nE0_cm + absoluteCellSize / 2;
                for (int i = 0; i < db.m_mapInfo.mapsize; i++)
                {

                    int value = mesh.geometryMap[mapp];
                    if (value != int.MinValue)
                    {
                        // The coarse surface is interpolated at the cell center and compared with
                        // the cell's own height; a difference above the threshold, e.g. 12 cm
                        // against 10 cm, colors the cell red.
                        double v38 = tc.getInterpolatedz(curX, curY);
                        double difff = (v38 - value);
                        if (difff > skraa)
                        {
                            black.set(255, 0, 0);
                        }
                        else
                        {
                            black.set(120, 120, 120);
                        }

                        black = applyLightFunc(black, angleMap[mapp]);
                        textureData[mapp] = (int)(black.GetColor() | alpha);
                    }

                    curX += cs;
                    mapp++;
                }
                curY += cs;
            }
        }

        public override bool OnTimer(TimerArguments args)
        {

            int cc = 123;
            // Folds dif_m and leveldif into one hash code on the displayer, so the code changes
            // whenever either setting changes, barring hash collisions.
            cc = cc * 397 ^ dif_m.GetHashCode();
            cc = cc * 397 ^ leveldif.GetHashCode();

            displayer.settingsCode = cc;

            return false;// false meaning there are no extra requests.
        }
        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }
        public override void OnPropertyChanged(ref int index)
        {
        }
        /// <summary>
        /// The legend runs from 0 to the threshold, titled with the XY unit's short name.
        /// </summary>
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = 0;
            to = dif_m;
            title = "Dz (" + GlobalUnitScheme.GetXYUnitShortName() + ")";
            return true;
        }

        /// <summary>
        /// Only the upper bound is kept, and it becomes the rock height threshold in meters.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            dif_m = v2;
        }
        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
        /// <summary>
        /// Adds a rock color mode to the "Rock Color" survey, if that survey exists.
        /// </summary>
        public static void s_onRockColor()
        {
            DBSurvey s = GlobalSingleton.DataModel.getDbSurvey("Rock Color");
            if (s == null) return;

            NMColorMode_RockColor a = new NMColorMode_RockColor();
            s.AddColor(a);
        }
    }

    /// <summary>
    /// Slope mode with a maximum angle in degrees and a fade option passed on to the legend.
    /// </summary>
    class NMColorMode_slope : NMColorMode
    {
        private ColMode_SlopeDisplayer displayer;

        public ColorModeSlope EModel
        {
            get { return (ColorModeSlope)base.EModel; }
            set { base.EModel = value; }
        }

        public static new string s_GetTypeName()
        {
            return "COLORMODE_SLOPE";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public NMColorMode_slope()
        {
            // The base Id and revision are kept; defaults are a 45 degree maximum with fade off.
            EModel = new ColorModeSlope()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Slope",
                dMax_deg = 45,
                Fade = false
            };
            displayer = new ColMode_SlopeDisplayer(EModel);
        }


        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            // The maximum angle is stored under "MAX_DEG" and the fade flag under "Fade".
            ser.SerializeDouble(() => { return EModel.dMax_deg; }, n => { EModel.dMax_deg = n; }, "MAX_DEG", 0);
            ser.SerializeBool(() => { return EModel.Fade; }, n => { EModel.Fade = n; }, "Fade");
        }


        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = 0;
            to = EModel.dMax_deg;
            title = "Slope (degrees)";
            fade = EModel.Fade;
            return true;
        }

        /// <summary>
        /// Only the upper bound is kept, as in the relative slope mode.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.dMax_deg = v2;
        }

        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (colorValue == 1e300)
            {
                return null;
            }

            return "Slope=" + colorValue.ToString("F1") + " deg";
        }
        protected override string getDefaultPaletteName()
        {
            return "Shire";
        }
        /// <summary>
        /// Grid proxy for dMax_deg, so the slider named "kk" edits the model value directly.
        /// </summary>
        private double kk
        {
            get { return EModel.dMax_deg; }
            set { EModel.dMax_deg = value; }
        }
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            // The slider limits the maximum to 0 to 90 degrees.
            dgc.addSlider("Max", "kk", "deg", 1, 0, 90);
            dgc.addBool("Fade", EModel, "Fade");
            GetDynamicGrid_Colors(dgc);
        }
    };

    /// <summary>
    /// Layer-based mode over "std.map", whose unit is the XY unit short name in effect when the
    /// mode is built.
    /// </summary>
    class NMColorMode_Std : NMColorMode_LayerBased
    {
        private ColMode_Std displayer;

        public ColorModeStd EModel
        {
            get { return (ColorModeStd)base.EModel; }
            set { base.EModel = value; }
        }
        public NMColorMode_Std()
        {
            EModel = new ColorModeStd()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "Std",
                mapName = "std.map",
                mapScale = 1000,
                Unit = GlobalUnitScheme.GetXYUnitShortName()
            };
            displayer = new ColMode_Std(EModel);

            // The unit is copied once, so getRange and the range editor keep the unit that applied
            // at construction.
            unit = EModel.Unit;
        }
        public static new string s_GetTypeName()
        {
            return "COLORMODE_STD";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        /// <summary>
        /// Both palette bounds are stored unchanged.
        /// </summary>
        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => { return EModel.palette_from; }, n => { EModel.palette_from = n; }, "from", 0);
            ser.SerializeDouble(() => { return EModel.palette_to; }, n => { EModel.palette_to = n; }, "to", 10);
            ser.SerializeBool(() => { return EModel.fade; }, n => { EModel.fade = n; }, "fade");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade");
            dgc.addRange("Range", "palette_from", "palette_to", unit, 1, new PaletteBridgeColorHost(palette, () => { return EModel.fade; }), "", EModel);

            GetDynamicGrid_Colors(dgc);
        }
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            title = EModel.Name;
            if (!string.IsNullOrEmpty(unit))
            {
                title = title + " (" + unit + ")";
            }

            return true;
        }
        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }
    }

    /// <summary>
    /// Layer-based mode over "THU.map", scaled by TPUReader.TPUScale and shown in the XY unit.
    /// </summary>
    class NMColorMode_THU : NMColorMode_LayerBased
    {
        private ColMode_Thu displayer;

        public ColorModeThu EModel
        {
            get { return (ColorModeThu)base.EModel; }
            set { base.EModel = value; }
        }
        public NMColorMode_THU()
        {
            EModel = new ColorModeThu()
            {
                Id = base.EModel.Id,
                RevisionNumber = base.EModel.RevisionNumber,

                Name = "THU",
                mapName = "THU.map",
                mapScale = TPUReader.TPUScale,
                Unit = GlobalUnitScheme.GetXYUnitShortName()
            };
            displayer = new ColMode_Thu(EModel);

            unit = EModel.Unit;
        }
        public static new string s_GetTypeName()
        {
            return "COLORMODE_THU";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public override ColorMapDisplayer getDisplayer()
        {
            return displayer;
        }

        protected override void setPaletteRange(double v1, double v2)
        {
            EModel.palette_from = v1;
            EModel.palette_to = v2;
        }

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeDouble(() => { return EModel.palette_from; }, n => { EModel.palette_from = n; }, "from", 0);
            ser.SerializeDouble(() => { return EModel.palette_to; }, n => { EModel.palette_to = n; }, "to", 10);
            ser.SerializeBool(() => { return EModel.fade; }, n => { EModel.fade = n; }, "fade");
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addBool("Fade", EModel, "fade");

            dgc.addRange("Range", "palette_from", "palette_to", unit, 1, new PaletteBridgeColorHost(palette, () => { return EModel.fade; }), "", EModel);

            GetDynamicGrid_Colors(dgc);
        }
        public override bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            from = EModel.palette_from;
            to = EModel.palette_to;
            fade = EModel.fade;
            title = EModel.Name;
            if (!string.IsNullOrEmpty(unit))
            {
                title = title + " (" + unit + ")";
            }

            return true;
        }

        /// <summary>
        /// Replaces the shared layer-based text: the value is formatted with the current XY unit
        /// through FormatWithXYUnit rather than the stored unit string. A value of exactly 1e300
        /// still gives null.
        /// </summary>
        public override string getTouchInfoForColorValue(double colorValue)
        {
            if (colorValue == 1e300)
            {
                return null;
            }

            string s = EModel.Name + "=";
            s += EUtil.FormatWithXYUnit(colorValue, true);
            return s;
        }


        protected override string getDefaultPaletteName()
        {
            return "Spectra";
        }
    }

}
