/*
 * Shows the image from an imaging series that is nearest to a synchronised time, loading bitmaps
 * on a background task and swapping them into currentImage when each load finishes. LoadImage and
 * PlayImaging start a load only while the loading flag is clear; a request that arrives during a
 * load only updates s_NearestImage. Play state, speed and the speed slider are static, so every
 * view shares them, and closing the slider stops playback. PlayImaging steps through the series
 * from the image nearest the current video position, while OnTimer loads indices pushed onto
 * fileindexToLoad.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using Alvetro.Utils;
using Alvetro.Common.ESerializer;
using SelroNor;
using Alvetro.Common.MGeometry;
using static SelroNor.InfoWindow;
using NaviModel.VideoImaging;
using NaviModel.ProjectTree;
using System.Linq;
using System.Collections.Generic;

namespace NaviModel
{
    class NMNearestImageView : ENMSelectable
    {
        #region Data members

        public NearestImageForm form = null;
        /// <summary>
        /// Serialized reference to the series; a loaded view whose series cannot be resolved
        /// disposes itself.
        /// </summary>
        NMReference<ImagingSeries> series_wr = new NMReference<ImagingSeries>();

        public CurrentImage currentImage = new CurrentImage();
        public VideoImaging.ImagingSeries series
        {
            get { return series_wr.Target; }
            set { series_wr.Target = value; }
        }

        public string s_NearestImage = null;// Filename of the image we need to show
        /// <summary>
        /// OnTimer pops one index per tick, so the most recently pushed index loads first.
        /// </summary>
        public Stack<int> fileindexToLoad = new Stack<int>();

        public enum ImagingState
        {
            Stopped,
            Playing,
            Paused,
            Ended,
            Mixed,
            Unknown,
        }
        /// <summary>
        /// Static, so one play state covers every view; the PlayImaging loop stops when it leaves
        /// Playing.
        /// </summary>
        public static ImagingState PlayState { get; set; } = ImagingState.Stopped;

        /// <summary>
        /// Images per second during playback; the loop sleeps 1000/currentSpeed milliseconds
        /// between steps.
        /// </summary>
        public static int currentSpeed = 2;
        public static void Play()
        {
            PlayState = ImagingState.Playing;
        }
        public static void Stop()
        {
            PlayState = ImagingState.Stopped;
        }
        public static bool isPlaying()
        {
            return PlayState == ImagingState.Playing;
        }
        public static bool isStopped()
        {
            return PlayState == ImagingState.Stopped;
        }

        public static SliderWindow slider;
        /// <summary>
        /// Creates the slider once and reuses it afterwards, showing it again through the main
        /// form's invoke when it is hidden.
        /// </summary>
        public static void ShowPlaySlider()
        {
            if (slider == null)
            {
                // The range 1 to 500 means the slider never sets a speed of zero.
                slider = new SliderWindow("Fly Mode Speed", 1, 500, currentSpeed, true);
                slider.onSliderValueChanged += (index, value) =>
                {
                    currentSpeed = value;
                };
                slider.onOkClicked += (index, value) =>
                {
                    slider.Close();
                };
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    slider.Show(GlobalSingleton.MF);
                }));
                // Closing the slider stops playback and clears the field, so the next call builds
                // a new slider.
                slider.onClose += () =>
                {
                    Stop();
                    slider = null;
                };
            }
            if (!slider.Visible)
            {
                GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() =>
                {
                    slider.Show(GlobalSingleton.MF);
                }));
            }
        }

        #endregion

        public static string s_GetTypeName()
        {
            return "ImagingSeriesNearestImageView";
        }
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }
       
        public override string getSyncName()
        {
            return "NMNearestImageView";
        }

        /// <summary>
        /// The time is derived from the nearest image's path; with no image it is
        /// DateTime.MinValue.
        /// </summary>
        public override System.DateTime GetMySyncDateTime()
        {
            if (string.IsNullOrEmpty(s_NearestImage))
                return DateTime.MinValue;
            return ImagingSeriesManager.GetDateTimeFromPath(s_NearestImage);
        }

        public override void SetMySyncDateTime(System.DateTime dt)
        {
            // Nothing is done when the displayed image already belongs to the requested time;
            // otherwise loading is marshalled to the main form thread.
            if (!string.IsNullOrEmpty(currentImage.fn)) if (dt.Equals(ImagingSeriesManager.GetDateTimeFromPath(currentImage.fn))) return;
            GlobalSingleton.MF_Invoke(new GlobalSingleton.voidDel(() => {
                LoadImage(dt);
            }));
        }

        /// <summary>
        /// Finds the series image nearest to dt and starts a background load unless one is already
        /// running, in which case only s_NearestImage changes.
        /// </summary>
        public void LoadImage(DateTime dt)
        {
            try
            {
                if(currentImage?.fn!=null)
                {
                    if (dt.Equals(ImagingSeriesManager.GetDateTimeFromPath(currentImage?.fn))) return;
                }
                var fn = series?.getNearestImageFn(dt);
                s_NearestImage = fn;

                // No matching image, or no series, clears the displayed image and bitmap.
                if (fn == null)
                {
                    currentImage.fn = null;
                    currentImage.bm = null;
                    return;
                }

                if (!loading)
                {
                    loading = true;
                    Task.Factory.StartNew(() => { loadImage(fn); });
                }
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        /// <summary>
        /// Returns -1 when nothing is shown; otherwise the position of the current file in the
        /// series paths, which is also -1 when the path is not in the list.
        /// </summary>
        public int getCurrentImageIndex()
        {
            return currentImage?.fn != null ? getImageIndex(currentImage.fn) : -1;
        }

        public int getImageIndex(string fn)
        {
            return series.ImagePaths.IndexOf(fn);
        }

        public bool loading = false;

        /// <summary>
        /// The load is tried at most twice, pausing 100 ms after a failure; if both tries fail, the
        /// new image has no bitmap.
        /// </summary>
        public void loadImage(string filename)
        {
            CurrentImage newCurrentImage = new CurrentImage();
            newCurrentImage.fn = filename;
            
            // Prøver at loade bitmappen 2 gange, hvis den fejler første gang
            for(int i=0; i<2; i++)
            {
                try
                {
                    using(var image = EUtil.ImageFromFile(filename))
                    using (var bitmap = new Bitmap(image, image.Width, image.Height))
                    {
                        // The clone keeps the pixels after both the source image and the temporary
                        // bitmap are disposed by the using blocks.
                        newCurrentImage.bm = (Bitmap)bitmap.Clone();
                        newCurrentImage.Width = newCurrentImage.bm.Width;
                        newCurrentImage.Height = newCurrentImage.bm.Height;
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Prøver at smide en lille pause ind her for at se om det hjælper billedet til at loade.
                    System.Threading.Thread.Sleep(100);
                    ECrashLog.sLogMessage(ex.ToString());
                }
            }
            
            // The old bitmap is disposed only once the replacement is ready, and the loading flag
            // is cleared last so another load can start.
            if (currentImage?.bm != null)
                currentImage.bm.Dispose();
            currentImage = newCurrentImage;
            loading = false;
        }

        public override EDockForm getForm()
        {
            if (form == null)
            {
                form = new NearestImageForm(this);
            }
            return form;
        }

        protected override void getPropertyFlags(PropertyFlags pf)
        {
            pf.hasVisible = false;
        }

        /// <summary>
        /// Loads synchronously on the timer call; any exception is ignored and the method always
        /// returns false.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            try
            {
                if (fileindexToLoad.Any())
                {
                    loadImage(series.ImagePaths[fileindexToLoad.Pop()]);
                }
            }
            catch (Exception) { }
            return false;
        }

        public string getNearestImageFn()
        {
            var s = series;
            if (s == null)
                return null;
            var dt = GetMySyncDateTime();
            return s.getNearestImageFn(dt);
        }

        public override void OnRemoved(RemoveEvents mode)
        {
            if (mode == RemoveEvents.Deleted)
                form?.Close();
            base.OnRemoved(mode);
        }

        /// <summary>
        /// Returns at once while a load is running; otherwise shows the speed slider and, if the
        /// view is visible, plays forward from the image nearest the current video position.
        /// </summary>
        public void PlayImaging()
        {
            try
            {
                if (loading)
                    return;
                var pos = GlobalSingleton.DataModel.GetCurrentVideoPosition_cm();
                var dt = GlobalSingleton.DataModel.getTimeForPosition(pos,false);
                ShowPlaySlider();
                if (m_bVisible)
                {
                    int start = -1;
                    var neareastImage = series.getNearestImageFn(dt);
                    start = series.ImagePaths.IndexOf(neareastImage);
                    // A nearest image that is missing from the path list means there is nothing to
                    // play.
                    if (start < 0)
                        return;
                    var ii = series;
                    var task = new TaskFactory().StartNew(() =>
                    {
                        // Stops at the end of the list, on an empty path or when the shared play
                        // state leaves Playing.
                        while (start < ii.ImagePaths.Count & isPlaying())
                        {
                            var pathfordatetime = ii.ImagePaths[start];
                            if (pathfordatetime != currentImage?.fn)
                            {
                                if (string.IsNullOrEmpty(pathfordatetime))
                                    break;
                                // While a load is still running the step is not loaded, so slow
                                // loads skip frames instead of queuing them.
                                if (!loading)
                                {
                                    s_NearestImage = pathfordatetime;
                                    loading = true;
                                    Task.Factory.StartNew(() => { loadImage(pathfordatetime); });
                                }
                            }
                            start++;
                            // At speed 2 each step waits 500 ms; at 500 it waits 2 ms.
                            Thread.Sleep(1000 / currentSpeed);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                ECrashLog.writeLogLine(ex.ToString());
            }
        }

        #region Serialize

        public override void Serialize(ESerializer ser)
        {
            base.Serialize(ser);
            ser.SerializeReference(series_wr, "Series");
            if (ser.IsLoading())
            {
                if (series == null)
                    Dispose();
            }
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            base.GetDynamicGrid(dgc);
            dgc.addReference("Series", series_wr, "");
        }

        #endregion
        /// <summary>
        /// Bitmap, file name and size of one loaded image; loadImage always builds a new instance
        /// and swaps it in whole.
        /// </summary>
        public class CurrentImage
        {
            public Bitmap bm;
            public string fn;
            public int Width;
            public int Height;
        }

    }
}
