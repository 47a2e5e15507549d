/*
 * Developer test and utility actions for the document model live here. They include a quadratic
 * fit drawn in a graph window, a waterfall image built from extracted video frames, a pair of xyz
 * files for the compare routine, window layout load, save and reset, and a set of dialog and
 * control tests. Menu entries come from the get...Items methods as string lists, and the matching
 * handle...Click methods map a clicked index back to an action purely by position, so each list
 * and its handler must stay in the same order. Layout files live in a Layout folder under the
 * program data folder, which is created when first needed.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Sockets;

using System.Threading;
using System.Windows.Forms;


using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Common.ESerializer;


using CaltaTec;
using static CaltaTec.ECamera;
using static CaltaTec.GLParameters;


using Alvetro.MGeodesy;

using NaviModel.WPF;
using Alvetro.Utils;

using static NaviModel.AsciiExportForm;
using Alvetro.Utils.TestRobotTasks;
using System.Timers;
using static Alvetro.Utils.ECrashLog.Method;
using static Alvetro.Utils.GraphPainter;
using Alvetro.Common.MGeometry;


namespace NaviModel
{
    public partial class DataModel : ENMSelectable, IDocument, IDrawRoot, IObjectFactory, CaltaTec.GLParameters.IGraphicsErrorListener, CaltaTec.ECamera.IListener, AsciiExportForm.ErrorListener, ECrashLog.Method.ObjectFormater
    {
        /// <summary>
        /// Fits a second-degree polynomial to five fixed samples and samples the fit at 101 x
        /// positions to draw a smooth curve. It also evaluates the fit at each sample to get R²,
        /// adjusted R², BIC and AIC, and shows the raw points and the fitted curve together in one
        /// graph window.
        /// </summary>
        private void onTestPolynomialFitting1()
        {
            List<EVector2D> locations = new List<EVector2D>(); // x is time, y is value

            // fit 2nd order polynomial
            List<EVector3D> inputdots = new List<EVector3D>();
            // Holds the same five samples as the 3D list, as (x, value) pairs for drawing the
            // input polyline; the 3D list carries the value in z with y fixed at 0.
            List<EVector2D> line = new List<EVector2D>();
            List<EVector3D> aproxdots3d = new List<EVector3D>();
            List<EVector2D> aproxdots = new List<EVector2D>();

            // The graph window is shown, owned by the main form, before any lines are added; the
            // Update call at the end refreshes it once both lines are in place.
            var ggf1 = new EGraphForm("Polynomial Fitting");
            ggf1.Show(GlobalSingleton.MF);
            // The degree drives the fit and is also passed to the adjusted R², BIC and AIC
            // calculations, so all four statistics match the same model.
            int lineTestFitDegree = 2;

            var rand = new Random();
            var yValues = new List<double>();

            // https://www.wolframalpha.com/input/?i=quadratic+fit+%7B10.1%2C1.2%7D%2C%7B12.6%2C+2.8%7D%2C%7B14.8%2C7.6%7D%2C%7B16.0%2C12.8%7D%2C%7B17.5%2C15.1%7D&lk=3
            inputdots.Add(new EVector3D(10.1, 0, 1.2));
            // Each sample puts the measured value in z and leaves y at 0; the query points passed
            // to the fit below carry only an x, with y and z zero.
            inputdots.Add(new EVector3D(12.6, 0, 2.8));
            inputdots.Add(new EVector3D(14.8, 0, 7.6));
            inputdots.Add(new EVector3D(16.0, 0, 12.8));
            inputdots.Add(new EVector3D(17.5, 0, 15.1));

            line.Add(new EVector2D(10.1, 1.2));
            line.Add(new EVector2D(12.6, 2.8));
            line.Add(new EVector2D(14.8, 7.6));
            line.Add(new EVector2D(16.0, 12.8));
            line.Add(new EVector2D(17.5, 15.1));

            // Curve sampling starts at the first sample's x and steps a hundredth of the x span
            // each time: |10.1 - 17.5| / 100 = 0.074, so i = 0..100 gives 101 points from 10.1 up
            // to about 17.5. This assumes the samples are ordered by increasing x.
            double x = inputdots[0].x;
            double xscale = Math.Abs(inputdots[0].x - inputdots[inputdots.Count - 1].x) / 100;
            for (int i = 0; i <= 100; i++)
            {
                // Each call is handed the full sample list together with the query point, so the
                // fit is computed afresh for every one of the 101 points.
                var qv = Polynom.FitPolynomialAndGetValueAt(inputdots, new EVector3D(x, 0, 0), lineTestFitDegree);
                aproxdots.Add(new EVector2D(x, qv));
                x += xscale;
            }
         
            for (int i = 0; i < inputdots.Count; i++)
            {
                // Evaluating the fit at each input's own x gives predicted values that line up
                // index by index with the measurements for the statistics below.
                var qv = Polynom.FitPolynomialAndGetValueAt(inputdots, inputdots[i], lineTestFitDegree);
                aproxdots3d.Add(new EVector3D(inputdots[i].x, 0, qv));
            }
          

            // values1 holds the measured z values and values2 the fitted ones, in the same order;
            // the four statistics calls rely on both lists having equal length and matching
            // indices.
            List<double> values1 = new List<double>();
            List<double> values2 = new List<double>();
            for (int i = 0; i < inputdots.Count; i++)
            {
             
                values1.Add(inputdots[i].z);
                values2.Add(aproxdots3d[i].z);
            }
            
            var rsq = Polynom.CalculateRsquare(values1, values2);
            var radj = Polynom.CalculateAdjustedRsquare(values1, values2, lineTestFitDegree);
            var BIC = Polynom.CalculateBIC(values1, values2, lineTestFitDegree);
            var AIC = Polynom.CalculateAIC(values1, values2, lineTestFitDegree);

            var graphline = new GraphLine(line);
            var graphFitted = new GraphLine(aproxdots);
            // The input line is drawn thick with dots at the samples and the fitted curve thin, so
            // the samples stay visible on top of the curve.
            graphFitted.penSize = 1;
            graphline.drawType = GraphLine.DrawType.LINES_W_DOT;
            graphline.penSize = 7;
            graphline.Name = "f(x) = https://www.wolframalpha.com/input/?i=quadratic+fit+{10.1%2C1.2}%2C{12.6%2C+2.8}%2C{14.8%2C7.6}%2C{16.0%2C12.8}%2C{17.5%2C15.1}&lk=3";
            // The statistics go into the legend text through default double-to-string conversion,
            // with no rounding.
            graphFitted.Name = "fitted curve f_fit(x) R^2 = " + rsq + " Adj_R^2 = " + radj + " BIC = " + BIC + " AIC = " + AIC;
            ggf1.painter.addLine(graphline);
            ggf1.painter.addLine(graphFitted);
            ggf1.painter.xNumberFormat = new defaultNumberFormatter();
            ggf1.Update();
        }




        /// <summary>
        /// Returns a fixed subfolder of the install folder; unlike the layout folder, it is not
        /// created if missing.
        /// </summary>
        public static string get3DModelsDir()
        {
            return EUtil.GetInstallFolder() + "\\3D Models";
        }

        public static string get2DShapesDir()
        {
            return EUtil.GetInstallFolder() + "\\2D Shapes";
        }



        /// <summary>
        /// Returns the Layout folder under the program data folder, creating it first if absent, so
        /// the load, save and reset methods can use it without checking. Directory.CreateDirectory
        /// also creates any missing parent folders.
        /// </summary>
        public static string getWindowLayoutFolder()
        {
            string wf = EUtil.GetProgramDataFolder() + "\\Layout";
            if (!Directory.Exists(wf))
            {
                Directory.CreateDirectory(wf);
            }

            return wf;
        }

        /// <summary>
        /// Opens the camera position and setup illustration form.
        /// </summary>
        private void setupImageDrapingTest()
        {
            var cfrom = new CameraPositionAndSetupIllustration();
            cfrom.showForm();
        }

        /// <summary>
        /// Builds a waterfall image from frames already extracted into a "&lt;video&gt;.images"
        /// folder. It copies a 2-pixel strip through the centre of each frame and lays the strips
        /// side by side or stacks them bottom-up, then saves the result as "&lt;video&gt;.png". The
        /// user picks the video file and the direction.
        /// </summary>
        private void createWaterfall()
        {
            // A null path means the dialog was cancelled, and nothing is done.
            string videofile = EUtil.showOpenFileDialog(null, "waterfallvideofile");
            if (videofile == null)
            {
                return;
            }
            string imagedir = videofile + ".images";
            if (!Directory.Exists(imagedir))
            {
                EMessageBox.ShowError("no images", "waterfall");
                return;
            }

            string dir = Path.GetDirectoryName(videofile); // get folder of videofile
            // get image files

            List<string> imagefiles = new List<string>(Directory.GetFiles(imagedir));
            // Frames are placed in sorted file-name order, so names must sort in time order; with
            // unpadded numbers "frame10" would come before "frame2".
            imagefiles.Sort();

            // Button 0 lays strips side by side (image grows in width), button 1 stacks them
            // (image grows in height), and button 2 cancels.
            int orientation = EMessageBox.Show("retning", "waterfall", "vandret|lodret|cancel", MessageIcon.Warning);
            if (orientation == 2)
            {
                return;
            }
            // 15000 / 2 = 7500 frames at most, so the long side of the output is always 15000
            // pixels; if there are fewer frames, the rest of the bitmap is left unfilled.
            int imagestripwidth = 2;
            int framestouse = 15000 / imagestripwidth;

            // The first frame sets the short side of the output, so this assumes the folder holds
            // at least one image and that all frames share its size.
            var im1 = Image.FromFile(imagefiles[0]) as Bitmap; // get size from first image to use in waterfall image

            Bitmap newimage;
            if (orientation == 0)
            {
                int width = framestouse * imagestripwidth;
                int height = im1.Height;
                newimage = new Bitmap(width, height);
                var g = Graphics.FromImage(newimage);
                for (int i = 0; i < framestouse; i++)
                {
                    // Stops early once the folder runs out of frames, before the 7500-frame limit.
                    if (i >= imagefiles.Count)
                    {
                        break;
                    }
                    var im = Image.FromFile(imagefiles[i]) as Bitmap;
                    // The source strip is centred on the frame: for a 640-pixel-wide frame it
                    // starts at 320 - 1 = 319 and covers columns 319 and 320. Frame i lands at x =
                    // i * 2.
                    var s1 = new Rectangle((im.Width / 2) - (imagestripwidth / 2), 0, imagestripwidth, height);
                    var d1 = new Rectangle(i * imagestripwidth, 0, imagestripwidth, height);
                    g.DrawImage(im, d1, s1, GraphicsUnit.Pixel);
                    // Each frame is disposed right after drawing, so up to 7500 loaded bitmaps do
                    // not pile up in memory.
                    im.Dispose();
                }
            }
            else
            {
                int width = im1.Width;
                int height = framestouse * imagestripwidth;
                newimage = new Bitmap(width, height);
                var g = Graphics.FromImage(newimage);
                for (int i = 0; i < framestouse; i++)
                {
                    if (i >= imagefiles.Count)
                    {
                        break;
                    }
                    var im = Image.FromFile(imagefiles[i]) as Bitmap;
                    var s1 = new Rectangle(0, (im.Height / 2) - (imagestripwidth / 2), im.Width, imagestripwidth);
                    // Frame i is drawn at y = 15000 - 2 - 2i, so frame 0 fills the bottom rows (y
                    // = 14998) and later frames stack upward to y = 0 for frame 7499.
                    var d1 = new Rectangle(0, height - imagestripwidth - (imagestripwidth * i), width, imagestripwidth);
                    g.DrawImage(im, d1, s1, GraphicsUnit.Pixel);
                    im.Dispose();
                }
            }

            // The extension is appended to the full video name, so "clip.mp4" yields
            // "clip.mp4.png" next to the video.
            newimage.Save(videofile + ".png", ImageFormat.Png);
        }

        /// <summary>
        /// Writes two small comma-separated xyz files that share the points 0, 1, 3, 4 and 5. Point
        /// 2 is only in the first file and points 6 and 7 only in the second. Both are then passed
        /// to the compare-and-separate routine.
        /// </summary>
        private void onTestCompareXyzFiles()
        {
            string f1 = "c:\\temp\\1.xyz";
            string f2 = "c:\\temp\\2.xyz";

            var s1 = EFile.writeFile(f1);
            var s2 = EFile.writeFile(f2);

            s1.WriteLine("0,0,0");
            s2.WriteLine("0,0,0");
            s1.WriteLine("1,0,0");
            s2.WriteLine("1,0,0");
            s1.WriteLine("2,0,0");
            s1.WriteLine("3,0,0");
            s2.WriteLine("3,0,0");
            s1.WriteLine("4,0,0");
            s2.WriteLine("4,0,0");
            s1.WriteLine("5,0,0");
            s2.WriteLine("5,0,0");
            s2.WriteLine("6,0,0");
            s2.WriteLine("7,0,0");
            // Both writers are closed before the compare call so the contents are flushed and the
            // files are not held open.
            s1.Close();
            s2.Close();
            EUtil.compareAndSeperateXyzFiles(f1, f2);
        }

        /// <summary>
        /// Logs the same short message 50,000 times in a tight loop, putting sustained load on the
        /// logging path.
        /// </summary>
        private void onTestHandleLeak()
        {
            for (int i = 0; i < 50000; i++)
            {
                GlobalSingleton.LogMessage("Hest");
            }
        }

        /// <summary>
        /// Runs wjob under a progress form; OnJobFinished is passed as the callback for when the
        /// job ends.
        /// </summary>
        private void onTestProgressForm()
        {
            EUtil.ProgressFormShow("Caption", "Description", wjob, true, OnJobFinished);

        }

        /// <summary>
        /// Reports i / 100.0, from 0.00 up to 0.99, about every 20 ms, so the run takes roughly two
        /// seconds. Dividing by 100.0 rather than 100 avoids integer division, which would report 0
        /// every time.
        /// </summary>
        private void wjob(Alvetro.Utils.ProgressForm.ThreadInfo t)
        {
            for (int i = 0; i < 100; i++)
            {
                t.onProgress((double)(i / 100.0), "Doing something");
                Thread.Sleep(20);
            }

        }

        /// <summary>
        /// Opens a save dialog as the completion callback and ignores its result.
        /// </summary>
        private void OnJobFinished()
        {
            SaveFileDialog w = new SaveFileDialog();
            w.ShowDialog();

        }

        /// <summary>
        /// Runs the PDF comparison on two fixed pairs of files.
        /// </summary>
        private void onTestComparePdf()
        {
            CompareFile.compareAlvetroPDF("C:\\shared\\EM3020_.pdf", "C:\\shared\\EM3020.pdf");
            CompareFile.compareAlvetroPDF("C:\\shared\\volreport_.pdf", "C:\\shared\\volreport.pdf");
        }

        /// <summary>
        /// The position of each string is the index that handleFormTestItemClick receives. There
        /// are 18 entries, indices 0 to 17, so a new entry needs a matching block at the same
        /// position in the handler.
        /// </summary>
        private void getFormTestItems(List<string> v)
        {
            v.Add("Test AutoForm as Property Grid");
            v.Add("Test JSettingsForm");
            v.Add("Test CustomMessageBox");
            v.Add("Test CheckboxWindow");
            v.Add("Test EGraphWindow");
            v.Add("Test AutoForm");
            v.Add("Test ListSelectWindow");
            v.Add("Test ListSelectWindow 2");
            v.Add("Test ListSelectWindow 3 null test");
            v.Add("Test ListSelectWindow Application");
            v.Add("Test GetUserDoubles()");
            v.Add("Test SelectFolderDialog");
            v.Add("Test Range Control");
            v.Add("Test Slider");
            v.Add("Test Form Visibility Mekanik");
            v.Add("Test String Select");
            v.Add("Test Uca Setup");
            v.Add("New Excavator Root");

        }

        /// <summary>
        /// Each check compares i with 0 and then decrements it, so exactly one branch runs for an
        /// index from 0 to 17. For i = 2, the first two checks see 2 and 1 and fail, and the third
        /// sees 0 and runs onTestMessageBox. A negative or larger index runs nothing.
        /// </summary>
        private void handleFormTestItemClick(int i)
        {
            if (i-- == 0)
            {
                onAutoFormAsPropertyGrid();
            }
            if (i-- == 0)
            {
                onTestJSettingsForm();
            }
            if (i-- == 0)
            {
                onTestMessageBox();
            }
            if (i-- == 0)
            {
                onTestCheckboxWindow();
            }
            if (i-- == 0)
            {
                onTestEGraphWindow();
            }
            if (i-- == 0)
            {
                AutoFormTests.s_onTestAutoForm();
            }
            if (i-- == 0)
            {
                onTestListSelectWindow();
            }
            if (i-- == 0)
            {
                onTestListSelectWindow2();
            }
            if (i-- == 0)
            {
                onTestListSelectWindow3();
            }
            if (i-- == 0)
            {
                onTestListSelectWindowApplication();
            }
            if (i-- == 0)
            {
                onTestGetUserDoubles();
            }
            if (i-- == 0)
            {
                onTestSelectFolderDialog();
            }
            if (i-- == 0)
            {
                onTestRangeControl();
            }
            if (i-- == 0)
            {
                onTestSlider();
            }
            if (i-- == 0)
            {
                this.onTestFormVisibility();
            }
            if (i-- == 0)
            {
                this.onTestStringSelect();
            }
            if (i-- == 0)
            {
                onUcaSetupWizard();
            }
            if (i-- == 0)
            {
                onNewExcavatorRoot();
            }

        }
        /// <summary>
        /// Shows an AutoForm that wraps the settings skin as a property view, owned by the main
        /// form.
        /// </summary>
        private void onAutoFormAsPropertyGrid()
        {
            var form = new AutoForm(new PropertyFormSkinWrapper(), "Property View Skin", 300, false, new ACSkin("Settings skin"), null, 600);
            form.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Opens the dongle designer window; the parameter is not used.
        /// </summary>
        public static void s_onDongleDesigner(ENMSelectable.logWindowParams p)
        {
            DongleDesigner w = new DongleDesigner();
            w.Show();
        }
        /// <summary>
        /// Repeatedly shows the two-list string picker, with A, B and C on one side and D, E and F
        /// already selected, then reports the result. A null result is shown as cancelled. The loop
        /// ends only when the user presses OK (Button0).
        /// </summary>
        private void onTestStringSelect()
        {
            while (true)
            {
                List<string> colItems = new List<string>();
                colItems.Add("A");
                colItems.Add("B");
                colItems.Add("C");
                List<string> selectedItems = new List<string>();
                selectedItems.Add("D");
                selectedItems.Add("E");
                selectedItems.Add("F");
                List<string> s2 = Alvetro.Utils.EUtil.getUserStrings(colItems,selectedItems, "Left Caption", "Right Caption", "Select Something");
                string xs = "Selected strings:";
                if (s2 == null)
                {
                    xs += "\ncancelled (null)";
                }
                else
                {
                    for (int i = 0; i < s2.Count; i++)
                    {
                        xs += "\n" + s2[i];
                    }
                }
                if (EMessageBox.Show(xs, "EUtil.getUserStrings()", "OK|Try Again", MessageIcon.Information) == (int)MessageBoxResponse.Button0)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Adds a new SomeFormOwner child to the project found by getSelectable and refreshes the
        /// project; a project must be present.
        /// </summary>
        private void onTestFormVisibility()
        {
            var FormOwner = new SomeFormOwner();
            var proj = getSelectable<EProject>();
            proj.AddChild(FormOwner);
            proj.Refresh();
        }
        /// <summary>
        /// Opens one of each slider type, owned by the main form, and wires each to a handler that
        /// logs every value change.
        /// </summary>
        private void onTestSlider()
        {
            var f1 = new Alvetro.Utils.SliderWindow("SliderWindow", 10, 100, 5, false, "k", 1);
            f1.onSliderValueChanged = onSliderValueChanged;
            f1.Show(GlobalSingleton.MF);
            var f2 = new Alvetro.Utils.SliderForm("SliderForm", "someid");
            f2.SliderChanged = SliderChanged;
            f2.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Logs the slider index and integer value from SliderWindow.
        /// </summary>
        private void onSliderValueChanged(int index, int val)
        {
            GlobalSingleton.LogMessage("SliderWindow index=" + index + ", val=" + val);
        }

        /// <summary>
        /// Logs the id and double value from SliderForm.
        /// </summary>
        private void SliderChanged(string id, double val)
        {
            GlobalSingleton.LogMessage("SliderForm id=" + id + ", val=" + val);
        }

        /// <summary>
        /// The "-" entry becomes a separator and takes no index in the click handler.
        /// </summary>
        private void getSaveWindowLayoutItems(List<string> v)
        {
            v.Add("Load window layout...");
            v.Add("Save window layout...");
            v.Add("-");
            v.Add("Save as startup layout...");
            v.Add("Factory reset...");
        }

        /// <summary>
        /// Indices follow getSaveWindowLayoutItems with the "-" separator skipped (addSubMenu gives
        /// it no index), so index 2 runs the startup-layout save and index 3 the factory reset.
        /// </summary>
        private void handleSaveWindowLayoutClick(int i)
        {
            if (i-- == 0)
            {
                onLoadWindowLayout();
            }
            if (i-- == 0)
            {
                onSaveWindowLayout();
            }
            if (i-- == 0)
            {
                onSaveAsStartupLayout();
            }
            if (i-- == 0)
            {
                onWindowLayoutFactoryReset();
            }
        }

        /// <summary>
        /// Reloads the window configuration with a null path, then deletes the saved startup layout
        /// file. File.Delete does not throw for a missing file, and any other exception, such as a
        /// locked file, is swallowed so the reset still completes.
        /// </summary>
        public void onWindowLayoutFactoryReset()
        {
            GlobalSingleton.MF.loadWindowConfig(null);
            try
            {
                File.Delete(getWindowLayoutFolder() + "\\layout.config");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes the current dock layout to layout.config in the Layout folder, the same file the
        /// factory reset deletes.
        /// </summary>
        public void onSaveAsStartupLayout()
        {
            GlobalSingleton.MF.DockPanel.SaveAsXml(getWindowLayoutFolder() + "\\layout.config");
        }

        /// <summary>
        /// The open dialog starts in the Layout folder, filtered to .wlt files; a null path means
        /// cancelled.
        /// </summary>
        public void onLoadWindowLayout()
        {
            string path = EUtil.showOpenFileDialog(getWindowLayoutFolder(), null, "Window Layout (*.wlt)|*.wlt|All Files|*.*");
            if (path == null)
            {
                return;
            }
            GlobalSingleton.MF.loadWindowConfig(path);
        }

        /// <summary>
        /// Saves the current dock layout as XML to a user-chosen .wlt file; cancelling the dialog
        /// returns without writing.
        /// </summary>
        public void onSaveWindowLayout()
        {
            string initDir = getWindowLayoutFolder();
            // show save dialog
            string filename = EFile.saveFileDialog("Window Layout (*.wlt)|*.wlt|All Files|*.*", initDir);
            if (filename == null)
            {
                return;
            }
            GlobalSingleton.MF.DockPanel.SaveAsXml(filename);
        }

        /// <summary>
        /// Forces a full garbage collection.
        /// </summary>
        private static void onTestGarbageCollect()
        {
            GC.Collect();
        }

        /// <summary>
        /// Opens the texture font settings.
        /// </summary>
        private void onCreateTextureFont()
        {
            GLFontSettings.s_onGlfont();
        }

        /// <summary>
        /// Sends a false condition with a fixed code through the model's assert logging.
        /// </summary>
        private void onTestAssert()
        {
            GetDataModel().LogAssert(false, 54895334u);
        }

        /// <summary>
        /// Constructs a TestRobot2 and discards the reference, so whatever its constructor starts
        /// is the only effect.
        /// </summary>
        private static void onTestRobot2()
        {
            var robot = new TestRobot2();
        }

        /// <summary>
        /// Toggles the timing histogram flag, then repaints every view so the change shows at once.
        /// </summary>
        private void onShowTimingHistograms()
        {
            this.timingHistograms = !this.timingHistograms;
            GlobalSingleton.updateAllViews();
        }

        /// <summary>
        /// Clears the draw histograms collected by the global graphics parameters.
        /// </summary>
        private void onClearTimingHistograms()
        {
            GlobalSingleton.glp.clearDrawHistograms();
        }


        /// <summary>
        /// Shows the color test form, owned by the main form.
        /// </summary>
        private static void onTestColors()
        {
            var tcolors = new ColorTest();
            tcolors.Show(GlobalSingleton.MF);
        }

        /// <summary>
        /// Asks for a folder and shows the result. "Try again" asks again, while Cancel (Button1)
        /// or a cancelled folder dialog ends the loop.
        /// </summary>
        private void onTestSelectFolderDialog()
        {
            while (true)
            {
                string f = EUtil.GetUserFolder("Select target directory for your files", "Export Something", "SomethingDir");
                if (f == null)
                {
                    return;
                }
                string message = f == null ? "Folder was null!" : f;
                if (EMessageBox.Show(message, "Folder Selected", "Try again|Cancel") == (int)MessageBoxResponse.Button1)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Asks for four labelled numbers; the labels are separated by '|', and the last argument
        /// is the key passed with the request.
        /// </summary>
        private void onTestGetUserDoubles()
        {
            var list = EUtil.GetUserDoubles("Please enter values", "Get Values", "Hours|Minutes|Seconds|Milliseconds", "getvals");
        }

        /// <summary>
        /// Writes a random input file and runs the external ListSelect program with that file's
        /// path as its argument. WaitForExit blocks the calling thread until the program ends, and
        /// the exit code is then shown.
        /// </summary>
        private void onTestListSelectWindowApplication()
        {
            var args = "c:\\temp\\args.txt";
            ListSelectControl.createRandomInputFile(args, 5, 100);
            var Process = new EProcess();
            Process.StartInfo.FileName = "C:\\source\\Util\\ListSelect\\ListSelect\\bin\\Release\\ListSelect.exe";
            Process.StartInfo.Arguments = args;
            Process.Start();
            Process.WaitForExit();
            EMessageBox.Show(Process.ExitCode.ToString());
        }

        /// <summary>
        /// Loops until the user picks Cancel (button 2). Button 0 opens a single-selection list and
        /// button 1 a multi-selection list with check boxes, both filled with six fixed rows. After
        /// OK, the number of selected indices, the indices themselves and selectedIndex are shown.
        /// </summary>
        private void onTestListSelectWindow()
        {
            while (true)
            {
                int multisel = EMessageBox.Show("Choose mode", "Test ListSelectWindow", "Single, like combo box|Multi, with check boxes|Cancel", MessageIcon.Warning);

                if (multisel == 2)
                {
                    return;
                }

                var colItems = new List<string>();
                colItems.Add("Name");
                colItems.Add("Index");
                var allRows = new List<List<string>>();
                allRows.Add(new List<string> { "a1", "0" });
                allRows.Add(new List<string> { "a2", "1" });
                allRows.Add(new List<string> { "b1", "2" });
                allRows.Add(new List<string> { "b2", "3" });
                allRows.Add(new List<string> { "c1", "4" });
                allRows.Add(new List<string> { "c2", "5" });

                bool multiselect = multisel == 1;
                string caption = multisel == 0 ? "Select Item" : "Select Items";
                var ws = new ListSelectWindow(colItems, allRows, multiselect, caption);
               
                if (ws.ShowDialog() == DialogResult.OK)
                {
                    var results = ws.selectedIndices;

                    EMessageBox.Show(results.Count.ToString() + " items selected:\n" + string.Join("\n", results.Select(k => k.ToString())) + "\n" + "selectedIndex:\n" + ws.selectedIndex.ToString() + "\n");
                }
            }
        }

        /// <summary>
        /// Fills a selection list with generated test columns and rows; a result of -1 is treated
        /// as nothing chosen, and any other index is shown.
        /// </summary>
        private void onTestListSelectWindow2()
        {
            List<string> colItems = Alvetro.Utils.ListSelectControl.createTestColumns(5);
            var allRows = Alvetro.Utils.ListSelectControl.createTestRows(5, 100);            
            int result = Alvetro.Utils.EUtil.listSelect(colItems, allRows, "Select an Item");
            if (result == -1)
            {
                return;
            }

            Alvetro.Utils.EMessageBox.Show("Selected index = " + result, "Great!");
        }

        /// <summary>
        /// Passes rows that include an entirely null row and a row with a null cell, exercising how
        /// listSelect handles such input; the returned index is not used.
        /// </summary>
        private void onTestListSelectWindow3()
        {
            List<string> colItems = new List<string>();
            colItems.Add("A");
            colItems.Add("B");
            colItems.Add("C");
            List<List<string>> allRows = new List<List<string>>();
            List<string> row1 = new List<string>();
            row1.Add("0A");
            row1.Add("0B");
            row1.Add("0C");
            List<string> row2 = new List<string>();
            row2.Add("1A");
            row2.Add("1B");
            row2.Add("1C");
            List<string> row3 = new List<string>();
            row3.Add("3A");
            row3.Add("3B");
            row3.Add(null);
            allRows.Add(row1);
            allRows.Add(row2);
            allRows.Add(null);
            allRows.Add(row3);
            var int1 = EUtil.listSelect(colItems, allRows, "Caption");
            
        }
      
    }
}
