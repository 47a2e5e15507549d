/*
 * Nested helper types of DataModel. Most are small Host classes that expose editable fields to a
 * property GUI through ExposeGui and a Handler that binds fields by ref. SelectableList keeps a
 * GUID-keyed index of a selectable tree, rebuilt from the root on each update. MouseSorter orders
 * the objects found under the mouse so the preferred pick comes first, and it reads the global
 * data model for the current selection. TextFinder matches character templates against intensity
 * maps of bitmaps to pull digit strings out of images. MEM_TEST runs a background timer that
 * creates and releases GL textures on the main form's thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroNor;
using Alvetro.Utils;
using CaltaTec;
using static CaltaTec.ECamera;
using static CaltaTec.GLParameters;
using Histogram = Alvetro.Common.MGeometry.Histogram;
using static SelroNor.AutoForm;
using Alvetro.Common.Utils;
using static SelroNor.AutoControl;
using System.Linq;
using NaviModel.Background;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using System.Windows.Forms;
using Alvetro.Common.Model;
using System.Drawing;
using static SelroNor.dynamicGridContent;
using System.IO;

using Newtonsoft.Json;

using System.Threading;
using System.Runtime.InteropServices;
using static CaltaTec.eGl;
using static Alvetro.Utils.ECrashLog.Method;
using Alvetro.Common.DTM.Maps;
using IxbeLia;
using Alvetro.Common.ESerializer;

namespace NaviModel
{
    /// <summary>
    /// Root object for content
    /// Inherit from this class for deeper hierarchies
    /// </summary>
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, IGraphicsErrorListener, IListener, AsciiExportForm.ErrorListener, ObjectFormater
    {
        #region Load
        /// <summary>
        /// Holds the autosave interval in minutes, which is 10 unless the constructor receives a
        /// value. ExposeGui binds the field by ref, so edits in the GUI change Time directly.
        /// </summary>
        private class AutoSaveSettings : Host
        {
            private int time = 10;
            public AutoSaveSettings(int? saveTime)
            {
                if (saveTime != null)
                    time = saveTime.Value;
            }

            public int Time
            {
                get { return time; }
            }
            
            public void ExposeGui(Handler v)
            {
                v.Int("Save Every:", ref time, "Minutes");
                
            }
        }

        /// <summary>
        /// A flat lookup from GUID to selectable for one object tree. It is a snapshot: objects
        /// added after the last update are not found until update runs again.
        /// </summary>
        private class SelectableList
        {
            private SortedDictionary<Guid, ENMSelectable> m = new SortedDictionary<Guid, ENMSelectable>();

            /// <summary>
            /// Clears before re-adding, so objects removed from the tree since the previous update
            /// drop out of the index.
            /// </summary>
            public void update(ENMSelectable s)
            {
                m.Clear();
                add(s);
            }

            /// <summary>
            /// Walks m_Children depth-first. A null node ends that branch, and a GUID seen twice
            /// keeps the object visited last.
            /// </summary>
            private void add(ENMSelectable s)
            {
                if (s == null)
                    return;
                m[s.GUID] = s;

                foreach (ENMSelectable child in s.m_Children)
                {
                    add(child);
                }
            }

            /// <summary>
            /// Accepts any string that Guid.TryParse understands. Unparsable text or an unknown
            /// GUID returns null rather than throwing.
            /// </summary>
            public ENMSelectable get(string guid)
            {
                if (Guid.TryParse(guid, out var g))
                {
                    m.TryGetValue(g, out var res);
                    return res;
                }
                return null;
            }
        }
        #endregion
        #region Misc
        /// <summary>
        /// Parameters for automatic placement along a line between two KP values; the defaults hold
        /// until the user confirms Reset.
        /// </summary>
        public class AutoPlacementStuff
        {
            public int m_nPointNr = 500;
            public double dStartKP = 15.3;
            public double dEndKP = 15.5;
            public double dDeltaDist_cm = .001;
            public double dWidthOfProfile_cm = 1000;
            public string sLine = "";
            public List<EVector2D> m_vNormals = new List<EVector2D>();
            public List<EVector3D> m_vFixPoints = new List<EVector3D>();
            public List<double> m_vKps = new List<double>();
            /// <summary>
            /// Shows the dialog modally. Only m_nResult 1 copies the entered values and returns
            /// true; any other result returns false and leaves the fields unchanged.
            /// </summary>
            public bool Reset(List<string> vLines)
            {
                var dl = new NewAutoDigiLineForm(vLines);
                dl.ShowDialog();
                if (dl.m_nResult == 1)
                {

                    // Min and Max order the two entered KPs, so entering 15.5 and then 15.3 still
                    // gives start 15.3 and end 15.5.
                    dStartKP = Math.Min(dl.m_aValues[0], dl.m_aValues[1]);
                    dEndKP = Math.Max(dl.m_aValues[0], dl.m_aValues[1]);
                    // The third dialog value is scaled by 200, so an entry of 5 gives 1000, the
                    // default width.
                    dWidthOfProfile_cm = dl.m_aValues[2] * 200;
                    dDeltaDist_cm = dl.m_aValues[3];
                    sLine = dl.m_sLine;
                    return true;
                }
                return false;
            }
        };
        #endregion
        #region Listeners
        /// <summary>
        /// Comparer for an ascending sort of touched objects. A negative result puts x ahead of y,
        /// so the preferred pick ends up first. The rules are checked in a fixed order, and the
        /// first rule that separates the pair decides.
        /// </summary>
        private class MouseSorter : IComparer<TouchedObject>
        {
            public int Compare(TouchedObject x, TouchedObject y)
            {
                //note that one or both may be null
                if (x == null) return -1;
                if (y == null) return 1;

                bool xline = x.m_Object is EDigitizedLine;
                bool yline = y.m_Object is EDigitizedLine;

                // A digitized line that is currently selected beats every other object; x is
                // checked before y.
                if (xline && GlobalSingleton.DataModel.IsSelected(x.m_Object as EDigitizedLine))
                    return -1;
                if (yline && GlobalSingleton.DataModel.IsSelected(y.m_Object as EDigitizedLine))
                    return 1;

                // Digitized lines come before ROV routes.
                if (xline && y.m_Object is RovRoute)
                    return -1;
                if (x.m_Object is RovRoute && yline)
                    return 1;

                // Background maps go behind every object that is not a map; two maps go on to the
                // later rules.
                if (x.m_Object is NMBackgroundMap && !(y.m_Object is NMBackgroundMap))
                    return 1;
                if (y.m_Object is NMBackgroundMap && !(x.m_Object is NMBackgroundMap))
                    return -1;

                // Manipulators come before all other objects; between two manipulators, the
                // smaller squared distance wins.
                bool xm = x.m_Object is Manipulator;
                bool ym = y.m_Object is Manipulator;
                if (xm || ym)
                {
                    if (xm && ym)
                        return x.m_dSquaredDistance_cm2.CompareTo(y.m_dSquaredDistance_cm2);
                    if (xm)
                        return -1;
                    else
                        return 1;
                }

                var xt = x.m_TouchPosition as EMouseIntersectionPoint3D;
                var yt = y.m_TouchPosition as EMouseIntersectionPoint3D;
                // When both hits carry a 3D intersection point, the larger positive treeLevel
                // wins. With x at level 3 and y at level 1, yt.treeLevel.CompareTo(xt.treeLevel)
                // is -1, so x sorts first. If either level is 0 or less, or the levels tie, the
                // nearer hit wins.
                if (xt != null && yt != null)
                {
                    if (xt.treeLevel > 0 && yt.treeLevel > 0)
                    {
                        int c = yt.treeLevel.CompareTo(xt.treeLevel);
                        if (c != 0)
                            return c;
                    }
                    return (x.m_dSquaredDistance_cm2.CompareTo(y.m_dSquaredDistance_cm2));
                }

                // A DB survey against a GeoTIFF is settled by compare_dbsurvey_to_geotiff. When
                // the survey is y, the arguments are swapped and the result is negated, so the
                // answer stays from x's side.
                int cc = 0;
                if(x.m_Object is DBSurvey && y.m_Object is NMGeoTif)
                {
                    cc = compare_dbsurvey_to_geotiff(x, y);
                    if (cc != 0)
                        return cc;
                }

                if(y.m_Object is DBSurvey && x.m_Object is NMGeoTif)
                {
                    cc = compare_dbsurvey_to_geotiff(y, x);
                    if (cc != 0)
                        return -cc;
                }

                // With no 3D intersection on either side, real hits come before pseudo points, and
                // then distance decides.
                if (xt == null && yt == null)
                {
                    if (!x.isPseudoPoint && y.isPseudoPoint)
                        return -1;
                    if (x.isPseudoPoint && !y.isPseudoPoint)
                        return 1;
                    return (x.m_dSquaredDistance_cm2.CompareTo(y.m_dSquaredDistance_cm2));
                }

                // This is the mixed case where only one side has a 3D intersection. DB and TIN
                // surveys are pushed back. Otherwise the nearer hit wins.
                bool xIsDB = x.m_Object is DBSurvey || x.m_Object is TinSurvey;
                bool yIsDB = y.m_Object is DBSurvey || y.m_Object is TinSurvey;
                if (xIsDB && !yIsDB)
                    return 1;
                if (yIsDB && !xIsDB)
                    return -1;
                return x.m_dSquaredDistance_cm2.CompareTo(y.m_dSquaredDistance_cm2);
            }

            /// <summary>
            /// Returns 0 (no decision) when the survey hit has no 3D point. Returns 1, putting the
            /// survey behind the GeoTIFF, when getTouchInfo reports int.MinValue as the point id.
            /// Otherwise returns the squared-distance comparison.
            /// </summary>
            private int compare_dbsurvey_to_geotiff(TouchedObject x, TouchedObject y)
            {
                var xt = x.m_TouchPosition as EMouseIntersectionPoint3D;
                if (xt == null)
                    return 0;
                xt.getTouchInfo(out int pid, out double z);
                if (pid == int.MinValue)
                    return 1;

                return (x.m_dSquaredDistance_cm2.CompareTo(y.m_dSquaredDistance_cm2));
            }
        }
        #endregion
        #region Class AutoPlacementStuff

        /// <summary>
        /// A Host that shows itself in a property grid with one read-only "TEST" double row.
        /// </summary>
        private class testPropertyForm : Host, IPropertyHost
        {
            public void ExposeGui(Handler v)
            {
                v.PropertyGrid(this);
            }

            public void GetDynamicGrid(dynamicGridContent dgc)
            {
                dgc.addDoubleWithXYUnitReadOnly("TEST", 2, 1, "Desc");
            }
        }




        /// <summary>
        /// Starts a background thread that runs mfrun every 100 ms through Invoke on the main form,
        /// so all GL texture work happens on the form's thread. The loop stops once the main form
        /// is disposed.
        /// </summary>
        private class MEM_TEST
        {
            /// <summary>
            /// Shared by the outer class and every data instance for random contents and removal
            /// indexes.
            /// </summary>
            public static Random r = new Random();
            Thread t;
            class data
            {
                private int[] dat;
                int gladdr;

                GlTextureMap textureId;
                /// <summary>
                /// The texture is deleted by release() on the UI thread when the entry is removed.
                /// The finalizer runs on the GC finalizer thread, not the UI thread.
                /// </summary>
                ~data()
                {
                    test();
                }
                public void release()
                {
                    textureId.delete();
                }
                public data()
                {
                    // The 4096 values fill exactly the 64 by 64 texture uploaded below.
                    dat = new int[4096];
                    for (int i = 0; i < dat.Length; i++)
                    {
                        dat[i] = r.Next();
                    }

                    textureId = glGenTextures();

                    BindTexture2D(textureId.ID);
                    TextureEnvMode_Replace();
                    TexImage2DAlpha(64, 64, dat);

                    // Records the array's address while it is pinned, cut to an int by the
                    // unchecked cast. The handle is freed right away, so test can later see
                    // whether the array has moved.
                    GCHandle dh = GCHandle.Alloc(dat, GCHandleType.Pinned);
                    gladdr = unchecked((int)dh.AddrOfPinnedObject().ToInt64());
                    dh.Free();
                }

                /// <summary>
                /// Pins the array again and stores the new address when it differs from the
                /// recorded one.
                /// </summary>
                public void test()
                {
                    GCHandle dh = GCHandle.Alloc(dat, GCHandleType.Pinned);
                    if (unchecked((int)dh.AddrOfPinnedObject().ToInt64()) != gladdr)
                    {
                        gladdr = unchecked((int)dh.AddrOfPinnedObject().ToInt64());
                    }
                    dh.Free();
                }
            }

            List<data> lst = new List<data>();
            public MEM_TEST()
            {
                t = new Thread(run);
                t.IsBackground = true;
                t.Start();
            }
            private void run()
            {
                // Loops until the main form is disposed.
                while (true)
                {
                    Thread.Sleep(100);
                    if (GlobalSingleton.MF.IsDisposed)
                        return;
                    GlobalSingleton.MF.Invoke(new ThreadStart(mfrun));
                }
            }

            /// <summary>
            /// Once the list holds more than 400 entries, one random entry has its texture released
            /// and is removed. A new entry is always added, and every entry is then tested.
            /// r.Next(lst.Count - 1) returns 0 to Count-2, so the last entry is never the one
            /// removed.
            /// </summary>
            private void mfrun()
            {
                if (lst.Count > 400)
                {
                    int k = r.Next(lst.Count - 1);
                    lst[k].release();
                    lst.RemoveAt(k);
                }
                lst.Add(new data());
                foreach (var d in lst)
                {
                    d.test();
                }

            }
        }
        #endregion
        class CalculateAreaSettings : Host
        {
            public ENMSelectable host;
            private string ggg = "";
            public void ExposeGui(Handler v)
            {
                // ggg shows the chosen boundary's label; the "..." button runs onClick so the user
                // can pick one.
                v.StringButton("Boundary", ref ggg, new string[] { "..." }, onClick, true);

            }

            private void onClick(int obj)
            {
                // Offers only selectables that report isBoundary as choices.
                var all = GlobalSingleton.DataModel.getSelectables<ENMSelectable>(true);
                var blist = new List<ENMSelectable>();
                foreach (var item in all)
                {
                    if (item.isBoundary())
                        blist.Add(item);
                }

                // An empty choice leaves host null and sets the label to a placeholder prompt.
                host = GlobalSingleton.DataModel.getSelectableFromUser("Select boundary", null, blist);

                if (host == null)
                {
                    ggg = "<SELECT BOUNDARY>";
                    return;
                }
                ggg = host.GetLabel();
            }
        }
        /// <summary>
        /// Groups two DB geometries, their displayers, the cell size, the output file name and the
        /// calculation mode so they can be passed as one object.
        /// </summary>
        class DBcontainer
        {
            public DBSurvey.DBGeo db1;
            public DBSurvey.DBGeo db2;
            public GeometryMapDisplayer geo1;
            public GeometryMapDisplayer geo2;
            public int nCellsize;
            public string sFile;

            public DataModel.DTMCalculationMode calculationMode;

            public DBcontainer(DBSurvey.DBGeo db1, DBSurvey.DBGeo db2, GeometryMapDisplayer geo1, GeometryMapDisplayer geo2, int nCellsize, string sFile,
                DataModel.DTMCalculationMode calculationMode)
            {
                this.db1 = db1;
                this.db2 = db2;
                this.geo1 = geo1;
                this.geo2 = geo2;
                this.nCellsize = nCellsize;
                this.sFile = sFile;
                this.calculationMode = calculationMode;
            }
        }
        class TextFileComparerSettings : Host
        {
            public string f1;
            public string f2;
            public void ExposeGui(Handler v)
            {
                v.Label("Enter paths of two files. The two files will be compared, and three files " +
                    "will result. 1) lines only in file 1, 2) lines only in file 2, 3) lines in both files.");
                v.File("File 1", ref f1);
                v.File("File 2", ref f2);
            }
        }

        class SbdSplitterSettings : Host
        {
            public string sbdfile;
            public ENMSelectable boundary;
            public void ExposeGui(Handler v)
            {
                // The boundary row is read-only text produced by a callback each time the GUI is
                // built. It therefore shows the current boundary after selectBoundary updates it
                // by ref.
                v.StringButtonsReadOnly("Boundary",
                    new string[] { "..." },
                    () => ObjectSelector.getLabel(boundary),
                    delegate (int i) { ObjectSelector.selectBoundary(ref boundary); });
                v.String("SBD File or Folder", ref sbdfile);
            }
        }
        #region Command Handling
        /// <summary>
        /// ires and iapplyto are indexes into vres and vapplyto, which the caller fills before
        /// showing the dialog.
        /// </summary>
        class ScreenResolution : Host
        {
            public List<string> vres;
            public List<string> vapplyto;
            public int ires;
            public int iapplyto;
            public bool fixBackgroundColor;

            public void ExposeGui(Handler v)
            {

                v.Radio("Resolution", ref ires, vres);
                v.Radio("Apply to", ref iapplyto, vapplyto);

                v.Check("Black Background", ref fixBackgroundColor);
            }
        }
        public class CommandList
        {

        }
        class SelectTemplate : Host
        {
            private int iSelected;
            private List<string> availableTemplates;

            /// <summary>
            /// Makes sure the template folder and Default.xml exist, then lists every .xml file in
            /// the folder. It preselects the file whose name matches the recently used template;
            /// without a match, iSelected stays 0, the first file.
            /// </summary>
            public SelectTemplate()
            {
                string templateDir = EUtil.GetProgramDataFolder() + @"\ProjectTemplates";
                ensureDefaultExists(templateDir);

                var current = Recent.getString("RecentProjectTemplate", "DefaultSettings.xml");

                var files = Directory.GetFiles(templateDir,"*.xml");
                availableTemplates = new List<string>(files.Length);
                for (int i=0; i<files.Length; i++)
                {
                    string fn = Path.GetFileName(files[i]);
                    if (fn == current)
                        iSelected = i;
                    availableTemplates.Add(fn);
                }
            }

            /// <summary>
            /// Creates the folder when it is missing. Writes Default.xml from a new
            /// ProjectSettings(false) only if that file does not exist, so an edited default is not
            /// overwritten.
            /// </summary>
            private void ensureDefaultExists(string templateDir)
            {
                if (!Directory.Exists(templateDir))
                {
                    EFile.CreateDirectory(templateDir);
                }

                string DefaultSettingsTemplate = templateDir + @"\Default.xml";
                if (!File.Exists(DefaultSettingsTemplate))
                {
                    ProjectSettings mDefaultSettings = new ProjectSettings(false);
                    mDefaultSettings.SaveXMLSettings(DefaultSettingsTemplate);
                }
            }

            public void ExposeGui(Handler v)
            {
                v.LabelHeader("Select Project Settings");
                v.Label("Select the initial setup (Project Settings) for your project. Available templates are found in " + EUtil.GetProgramDataFolder() + @"\ProjectTemplates");
                v.Combo("Template", ref iSelected, availableTemplates);
            }
            /// <summary>
            /// Returns path to template file, selected by the user earlier.
            /// </summary>
            /// <returns></returns>
            public string getPath()
            {
                // iSelected indexes availableTemplates, which the constructor filled from the
                // folder it just made sure holds Default.xml.
                var current = availableTemplates[iSelected];
                return EUtil.GetProgramDataFolder() + @"\ProjectTemplates" + @"\" + current;
            }

            internal void saveRecentlySelected()
            {
                // Stores only the file name, which the constructor compares against file names on
                // the next run.
                Recent.setString("RecentProjectTemplate", availableTemplates[iSelected]);
            }
        }
        class DataTypeInfo
        {
            public string sType;
            public int i0, i1;
            public int ss;
            public string[] vType;
            public System.Globalization.CultureInfo ci;
            public BaseSurvey sur;
            public List<EVector3D> vPoints = new List<EVector3D>();
        }
        #endregion
        class WPSettings : Host
        {
            public string name = "Waypoint Profile";
            public List<string> waypoints;
            public int i0, i1;
            /// <summary>
            /// i0 and i1 index into waypoints for the reference and direction waypoints.
            /// </summary>
            public void ExposeGui(Handler v)
            {
                v.String("Name", ref name);
                v.Combo("Reference waypoint", ref i0, waypoints);
                v.Combo("Direction waypoint", ref i1, waypoints);
               
            }
        }

        public class TextFinder
        {
            internal static void findKey(string key_image_fn, Bitmap bm, out int x0, out int y0)
            {
                x0 = 0;
                y0 = 0;
                // Scans positions from the top-left where the key can sit inside bm, testing the
                // key's intensity map against the image's; x0 and y0 start at 0.
                using (Bitmap kim = new Bitmap(key_image_fn))
                {
                    var key = EdgeDetector.getIntensityMap(kim, 0, 0, 0);
                    // get pixels of bm
                    var image = EdgeDetector.getIntensityMap(bm, 0, 0, 0);
                    for (int R = 0; R < image.h-key.h; R++)
                    {
                        for (int x = 0; x < image.w-key.w; x++)
                        {
                            testFit(x, R, image, key);
                        }
                    }
                }
            }
            public List<string> findTextStrings(string imagefn)
            {

                using (var bm = new Bitmap(imagefn))
                {
                    return findTextStrings(bm);
                }
            }
            /// <summary>
            /// For each template set, tries every pixel row on which the first template's height
            /// fits and collects each row's string; a histogram window is shown for each set.
            /// </summary>
            public List<string> findTextStrings(Bitmap bm)
            {
                // get pixels of bm
                var image = EdgeDetector.getIntensityMap(bm, 0, 0, 0);

                List<string> strs = new List<string>();
                foreach (var fitFont in getFonts())
                {
                    int ymax = image.h - fitFont.chars[0].h;

                    Histogram hist = new Histogram();
                    for (int y = 0; y <= ymax; y++)
                    {
                        string res = findTextStringOnPixelLine(image, fitFont.chars, y, hist);

                        if (res != null)
                            strs.Add(res);
                    }
                    HistogramForm f = new HistogramForm();
                    f.setup(hist, fitFont.name + " " + fitFont.size.ToString(), false);
                    f.Show(GlobalSingleton.MF);
                }
                // make a list of strings that fit the image
                return strs;
            }

            string findTextStringOnPixelLine(Alvetro.Utils.EdgeDetector.Pixels image, List<Alvetro.Utils.EdgeDetector.Pixels> charTemplates, int y, Histogram fithistogram)
            {

                var bl = new StringBuilder();
                int x0 = -1;

                // The scan runs x from 0 to image.w - 16 and tries every template at each x.
                for (int x = 0; x <= image.w - 16; x++)
                {
                    for (int n = 0; n < charTemplates.Count; n++)
                    {
                        // The template index decides the character: 0 to 9 give the digits, 10 a
                        // dot and 11 a minus. A gap of more than 3 pixels after the end of the
                        // previous match inserts a space. For example, a 5-wide template matching
                        // at x=0 sets x0 to 5, and a next match at x=10 is 5 pixels on, so a space
                        // comes first.
                        if (testFit(x, y, image, charTemplates[n]))
                        {
                            if (x0 >= 0 && x - x0 > 3)
                                bl.Append(' ');
                            if (0 <= n && n <= 9)
                            {
                                int An = '0';
                                bl.Append((char)(An + n));
                            }
                            if (n == 10)
                                bl.Append('.');
                            if (n == 11)
                                bl.Append('-');
                            x0 = x + charTemplates[n].w;
                        }
                    }
                }
                // Only digits are counted, so a row that yields only spaces, dots or minuses
                // returns null.
                int numchar = 0;
                for (int z = 0; z < bl.Length; z++)
                {
                    if (bl[z] != ' ' && bl[z] != '.' && bl[z] != '-')
                        numchar++;
                }
                if (numchar > 0)
                    return bl.ToString();
                return null;
            }
            class FitFont
            {
                public string name;
                public int size;
                public List<Alvetro.Utils.EdgeDetector.Pixels> chars;
            }
            private List<FitFont> getFonts()
            {
                List<FitFont> vff = new List<FitFont>();
                getFontFromCharactersImage(vff);
                return vff;
            }
            /// <summary>
            /// Renders characters 33 to 125 in three fonts at sizes 8 to 11 into a 16 by 22 bitmap
            /// and crops each one horizontally to its dark pixels. All glyphs of one font size are
            /// then trimmed to their shared vertical extent, each is written as a PNG, and the set
            /// is added as a FitFont.
            /// </summary>
            private void createCharacters(List<FitFont> vff)
            {
                string[] fonts = { "MS Sans Serif", "Tahoma", "Segoe UI" };
                int size0 = 8;
                int size1 = 11;

                using (var tempbm = new Bitmap(16, 22, System.Drawing.Imaging.PixelFormat.Format32bppRgb))
                {
                    Graphics gg = Graphics.FromImage(tempbm);
                    int first = 33;
                    int last = 125;

                    for (int f = 0; f < fonts.Length; f++)
                    {
                        for (int fs = size0; fs <= size1; fs++)
                        {
                            Font font = new Font(fonts[f], fs);
                            List<Alvetro.Utils.EdgeDetector.Pixels> vp = new List<Alvetro.Utils.EdgeDetector.Pixels>();
                            minmax yrange_vp = new minmax();
                            for (int i = first; i <= last; i++)
                            {
                                string txt = ((char)i).ToString();
                                // make image
                                gg.FillRectangle(Brushes.White, 0, 0, tempbm.Width, tempbm.Height);
                                gg.DrawString(txt, font, Brushes.Black, 0, 0);

                                var bm = EdgeDetector.getIntensityMap(tempbm, 0, 0, 0);

                                minmax xrange = new minmax();
                                minmax yrange = new minmax();
                                getContentsBounds(bm, xrange, yrange);

                                var cc = bm.getRect(xrange.min, 0, xrange.w + 1, tempbm.Height);
                                vp.Add(cc);
                                yrange_vp.add(yrange);
                            }

                            for (int i = 0; i < vp.Count; i++)
                            {
                                // yrange_vp spans the rows of all glyphs together; each crop
                                // starts one row above it and takes its w plus 3 rows, leaving
                                // margin on both sides.
                                vp[i] = vp[i].getRect(0, yrange_vp.min - 1, vp[i].w, yrange_vp.w + 3);
                            }
                            for (int i = 0; i < vp.Count; i++)
                            {

                                vp[i].getBitmap_linear().Save(@"c:\temp\" + fonts[f] + "_" + fs + "_" + i + ".png", System.Drawing.Imaging.ImageFormat.Png);
                            }
                            FitFont ff = new FitFont();
                            ff.chars = vp;
                            ff.name = font.Name;
                            ff.size = fs;
                            vff.Add(ff);
                        }
                    }
                }
            }

            /// <summary>
            /// Adds every pixel with intensity 20000 or less to both ranges, so the ranges bound
            /// the dark glyph drawn on the white background.
            /// </summary>
            private void getContentsBounds(EdgeDetector.Pixels cc, minmax xrange, minmax yrange)
            {
                for (int y = 0; y < cc.h; y++)
                {
                    for (int x = 0; x < cc.w; x++)
                    {
                        if (cc.getPixel(x, y) <= 20000)
                        {
                            xrange.add(x);
                            yrange.add(y);
                        }
                    }
                }
            }

            /// <summary>
            /// Reads a fixed strip image of sample characters. Columns whose top pixel is below 10
            /// mark boundaries, and each character is the span between two consecutive markers,
            /// without the marker column and the top row. Markers at x 0, 8 and 17 give characters
            /// 7 and 8 pixels wide, and n markers give n-1 characters. Their order sets the indexes
            /// that findTextStringOnPixelLine maps to digits, dot and minus.
            /// </summary>
            private static void getFontFromCharactersImage(List<FitFont> vff)
            {
                var bm = new Bitmap(@"C:\Temp\findnumbers\ne\numbers.png");
                var image = EdgeDetector.getIntensityMap(bm, 0, 0, 0);
                var charStarts = findCharStarts(image);
                List<Alvetro.Utils.EdgeDetector.Pixels> vp = new List<Alvetro.Utils.EdgeDetector.Pixels>();
                for (int i = 0; i < charStarts.Count - 1; i++)
                {
                    int x0 = charStarts[i] + 1;
                    int x1 = charStarts[i + 1];
                    var cc = image.getRect(x0, 1, x1 - x0, image.h - 1);
                    vp.Add(cc);
                }
                FitFont ff = new FitFont();
                ff.chars = vp;
                ff.name = "numbers.png";
                ff.size = -1;
                vff.Add(ff);
            }

            private static List<int> findCharStarts(Alvetro.Utils.EdgeDetector.Pixels charsImage)
            {
                // find empty or filled areas
                List<int> edges = new List<int>();
                for (int x = 0; x < charsImage.w; x++)
                {
                    if (charsImage.getPixel(x, 0) < 10)
                        edges.Add(x);
                }
                return edges;
            }

            /// <summary>
            /// Rejects at the first pixel whose intensity differs from the template by more than
            /// 1000. Pixels reported as int.MinValue on either side are skipped, so they never
            /// cause a mismatch.
            /// </summary>
            private static bool testFit(int posx, int posy, Alvetro.Utils.EdgeDetector.Pixels image, Alvetro.Utils.EdgeDetector.Pixels character)
            {
                for (int y = 0; y < character.h; y++)
                {
                    for (int x = 0; x < character.w; x++)
                    {
                        int test = character.getPixel(x, y);
                        int at = image.getPixel(x + posx, y + posy);
                        if (test != int.MinValue && at != int.MinValue)
                        {
                            if (Math.Abs(at - test) > 1000)
                                return false;
                        }
                    }
                }
                return true;
            }
        }
        class PropertyFormSkinWrapper : Host
        {
            private int skinIndex;

            public void ExposeGui(Handler v)
            {
                v.Label("This dialog enables AutoControl as the property view, and exposes variables for skinning.");
                v.Check("Replace dynamic grid where possible", ref PropertyForm.autoControlEnabled);
                // The radio choice decides whether the property-form skin or the default dialog
                // skin shows its settings.
                v.Radio("Skin", ref skinIndex, new List<string>() { "Properties", "Dialogs" }, true);
                if (skinIndex == 0)
                    GlobalSingleton.MF._PropForm.propertyFormSkin.ExposeGui(v);
                if (skinIndex == 1)
                    AutoControl.defaultSkin.ExposeGui(v);

                // On the run command, a change to autoControlEnabled sets the ForceRefresh flag
                // and refreshes the selected item, so the property view is rebuilt.
                if (v.action == exposeaction.runcommand)
                {
                    if (DirtyCheck.begin(this, "r").add(PropertyForm.autoControlEnabled).isDirty())
                    {
                        Temp.setBool("ForceRefresh", true);
                        GlobalSingleton.DataModel.Refresh(GlobalSingleton.DataModel.GetSelectedItem());
                    }
                }
            }
        }
    }
}
