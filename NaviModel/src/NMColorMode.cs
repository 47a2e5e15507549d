/*
 * Base class for color modes. It owns a palette bridge and an EModel record, provides legend data
 * and property grid entries, and serializes the palette. Property changes and palette changes end
 * in notifyChange, which notifies the data model with the subclass's displayer and stores the
 * palette name as a recent value. fitToView samples the visible terrain on a coarse screen grid,
 * trims the extreme values and passes the rest to setPaletteRange, which subclasses override to
 * store the range. Most other members are empty or default hooks for subclasses.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.Maps;
using Alvetro.Common.DTM.Tools;
using SelroNor;
using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.DTM.Maps.ColorModes;
using Alvetro.Common.MGeometry;

namespace NaviModel
{
    /// <summary>
    /// Wraps a color mode.
    /// Provides labels, property page, serialization.
    /// </summary>
    public abstract class NMColorMode : dynamicGridContent.IPropertyHost, ESerializable
    {
        public abstract string GetTypeName();
        public static string s_GetTypeName() { return "bhndrgegre"; }
        public virtual Base EModel { get; set; }

        protected abstract string getDefaultPaletteName();


        public NMColorMode()
        {
            // Calls the abstract getDefaultPaletteName before the derived constructor body runs,
            // so implementations must not depend on derived fields. The palette itself already
            // exists from its field initializer.
            palette.EModel.Name = getDefaultPaletteName();

            // A plain Base with a fresh Guid. Derived constructors replace it with a typed model
            // that copies this Id and RevisionNumber.
            EModel = new Base()
            {
                Name = GetType().Name,
                Id = Guid.NewGuid(),
                RevisionNumber = 0,
            };
        }
        private string getPaletteRecentKey()
        {
            // Key for the recent-palette store, one per color mode type, for example
            // "Palette_COLORMODE_BACKSCATTER".
            return "Palette_" + GetTypeName();
        }

        protected PaletteBridge palette = new PaletteBridge();
        public override string ToString()
        {
            return GetLabel();
        }
        public virtual void OnPropertyChanged(ref int index)
        {
            notifyChange();
        }
        public abstract ColorMapDisplayer getDisplayer();

        /// <summary>
        /// Get range for color legend.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <param name="fade"></param>
        /// <returns>true if color legend should be displayed</returns>
        public virtual bool getRange(ref string title, ref double from, ref double to, ref bool fade)
        {
            return false;
        }
        /// <summary>
        /// Does nothing here, so fitToView only changes the range for subclasses that override it.
        /// </summary>
        protected virtual void setPaletteRange(double v1, double v2)
        {
        }

        /// <summary>
        /// Get label for color legend.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual List<string> getColorLabels(int[] a, ref string name)
        {
            return null;
        }

        public virtual IPalette getPalette()
        {
            return palette.getPalette();
        }
        public string getPaletteName()
        {
            return palette.EModel.Name;
        }
        public void setPalette(string name)
        {
            palette.EModel.Name = name;
            // Index -1 is passed because no grid row triggered the change. The call ends in
            // notifyChange unless a subclass overrides OnPropertyChanged.
            int index = -1;
            OnPropertyChanged(ref index);
        }


        public virtual void Serialize(ESerializer ser)
        {
            // loadv1 is handed to SerializeSerializable along with the "PaletteV2" entry. It reads
            // a bare palette name stored under "Palette", defaulting to "Shire".
            ser.SerializeSerializable(palette, "PaletteV2", loadv1);
        }
        void loadv1(ESerializer ser)
        {
            string mapName = null;
            ser.SerializeString(ref mapName, "Palette", "Shire");
            palette.EModel.Name = mapName;
        }

        public void notifyChange()
        {
            GetDataModel().Notify(ENMSelectable.NotificationType.OnColorModePropertyChanged, getDisplayer());
            //register recent used palettes
            Recent.setString(getPaletteRecentKey(), palette.EModel.Name);
        }

        /**
        Set palette range to minimum and maximum values of current visible view. Ignore outliners 
        by measuring mouse intersections not on pixel grid, but 64 px grid, and ignore dead pixels (<-2e9), and use 90% values inbetween.
        Requirements: current active view in #WindowSetupTSurv, display shows view, screen is up to date (camera position),
        any visible data part wants to have the groundchange fitted
        */
        public void fitToView(DBSurvey sur)
        {
            // Any exception during sampling or fitting is caught and ignored, so the method
            // returns without reporting it.
            try
            {
                if (sur == null)
                {
                    return;
                }
                List<EMouseIntersectionPoint3D> a = getScreenTerrainIntersectionGrid(sur);

                if (a.Count < 2)
                {
                    return;
                }
                List<double> values = new List<double>();
                foreach (EMouseIntersectionPoint3D p in a)
                {
                    int ptIndex;
                    double val;
                    p.getTouchInfo(out ptIndex, out val);
                    // For intensity color modes, the value from getTouchInfo is replaced by one
                    // read through the mode's intensity displayer.
                    if (sur.getColorMode() is NMColorMode_Intensity)
                    {
                        ColorMapDisplayer sm = sur.getColorMode().getDisplayer();
                        p.getTouchInfoIntensity(sm as ColMode_IntensityDisplayer, out val);
                    }

                    // Samples equal to int.MinValue or 1e300 are dropped before sorting.
                    if (val != -2147483648 && val != 1e300)
                    {
                        values.Add(val);
                    }
                }
                if (values.Count < 2)
                {
                    return;
                }
                values.Sort();
                // Example: 100 values give i1 = 5, so the range runs from values[5] to values[94].
                // Below 20 values, i1 is 0 and the full minimum to maximum is used.
                int i1 = values.Count / 20; //ignore biggest and smallest 5%
                int i = i1;
                int j = values.Count - i1 - 1;
                if (i >= j)
                {//no values left -> use all values
                    i = 0;
                    j = values.Count - 1;
                }
                setPaletteRange(values[i], values[j]);
                // Notifies even when setPaletteRange is the base version that does nothing.
                notifyChange();
            }
            catch (Exception) { }
        }

        protected static List<EMouseIntersectionPoint3D> getScreenTerrainIntersectionGrid(DBSurvey sur)
        {
            // One ray is cast every 64 pixels in each direction. For example, a 1920x1080 window
            // gives 30 columns by 17 rows, or 510 rays, and each ray may add zero or more
            // intersections to the shared list.
            int tr = 64;
            int w = GlobalSingleton.glp.Camera.m_nWindowSizeX_px;
            int h = GlobalSingleton.glp.Camera.m_nWindowSizeY_px;
            List<EMouseIntersectionPoint3D> screenTerrainIntersections = new List<EMouseIntersectionPoint3D>();
            for (int y = 0; y < h; y += tr)
            {
                for (int x = 0; x < w; x += tr)
                {
                    //terrain pixel
                    EVector3D p1 = null;
                    EVector3D p2 = null;
                    GlobalSingleton.glp.Camera.getMouseRay(x, y, ref p1, ref p2);
                    // Rays for which the camera returns no endpoints are skipped. A zero-size
                    // window yields an empty list, which fitToView treats as too few samples.
                    if (p1 != null && p2 != null)
                    {
                        sur.tree.root.CollectTerrainIntersections3D(p1, p2, screenTerrainIntersections);
                    }
                }
            }
            return screenTerrainIntersections;
        }

        public virtual string getTouchInfoForColorValue(double colorValue)
        {
            return null;
        }

        public virtual void fitPaletteToData(Alvetro.Common.DTM.NaviModelBaseDB db)
        {
        }

        public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        /// <summary>
        /// Sets name, inversion and color count directly without calling OnPropertyChanged, so no
        /// notification or recent-palette update follows.
        /// </summary>
        internal void setPalette(string name, bool invert, int numcolors)
        {
            palette.EModel.Name = name;
            palette.EModel.invert = invert;
            palette.EModel.numColors = numcolors;
        }

        public virtual string GetLabel()
        {
            return EModel.Name;
        }

        public virtual bool OnTimer(TimerArguments args)
        {
            return false;
        }

        /// <summary>
        /// Bundles the tick count, the view index and the view's survey that are passed to OnTimer.
        /// </summary>
        public class TimerArguments
        {
            public TimerArguments(int ticks, int viewIndex, DBSurvey dBSurvey)
            {
                this.ticks = ticks;
                this.viewIndex = viewIndex;
                this.view_survey = dBSurvey;
            }
            public int ticks, viewIndex;
            public DBSurvey view_survey; //project or comparison survey
        }
        //defined by any colormode: provide custom infos to info window
        public virtual void getInfo(InfoWindow.InfoWindowItems iw)
        {
        }

        protected void Refresh()
        {
        }
        protected DataModel GetDataModel()
        {
            return GlobalSingleton.DataModel;
        }

        public virtual void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addClass(palette);
        }

        public virtual void DrawGL(GLParameters glp)
        {
        }

        protected void GetDynamicGrid_Colors(dynamicGridContent dgc)
        {
        }

        public virtual void GetContextMenu(ActionEater ae)
        {
        }
    }
}
