/*
 * Static helpers for the NaviModel layer: a per-view visibility lookup, image and pixel loading
 * that fall back to the Alvetro.GDAL utilities, a readiness check over GlobalSingleton state, and
 * two MainInvokeAsync overloads. Each overload posts a delegate through
 * GlobalSingleton.MF_BeginInvoke and hands back a Task. The Task completes when that delegate
 * later runs, carrying its result or its exception.
 */
using SelroNor;
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;

namespace NaviModel
{
    public static class NMUtilities
    {
        /// <summary>
        /// Determines if an item is checked as visible in the given view
        /// </summary>
        public static bool IsTreeItemVisible(ENMSelectable item, int viewIndex)
        {
            // The first settings entry whose view index matches decides the result, and any later
            // entries for the same view are ignored.
            foreach (var settings in item.GetViewSettingsMap.Values)
                if (settings.EModel.viewIndex == viewIndex) return settings.EModel.visible;

            // An item with no settings for this view counts as hidden.
            return false;
        }
        public static Bitmap LoadImageAsBitmap(string imagePath, out string error)
        {
            error = string.Empty;
            Bitmap bmp = null;
            try
            {
                // Image.FromFile throws on a missing file or a format GDI+ cannot read, which
                // sends control to the fallback.
                bmp = System.Drawing.Image.FromFile(imagePath) as Bitmap;
            }
            catch (Exception)
            {
                // Any exception from the first attempt leads here, and the GDAL helper reports its
                // own problems through error. On the first path error stays empty.
                bmp = Alvetro.GDAL.Utilities.GetBitmapFromImage(imagePath, ref error);
            }

            return bmp;
        }
        public static int[] LoadPixels(string fn, out int resx, out int resy, Func<int, float[]> getFloatArray, Func<int, int[]> getIntArray)
        {
            return Alvetro.GDAL.Utilities.Load1BandAsGreyScale(fn, out resx, out resy, getFloatArray, getIntArray);
        }
        public static bool ApplicationHasInitialized()
        {
            // The && chain short-circuits, so each GetGeodesy call runs only after the earlier
            // checks passed. GetGeodesy may therefore be called up to four times.
            return GlobalSingleton.DataModel != null &&
                   GlobalSingleton.DataModel.GetGeodesy() != null &&
                   GlobalSingleton.DataModel.GetGeodesy().ToWKT() != null &&
                   GlobalSingleton.DataModel.GetGeodesy().GetAlvetroReferenceSystem() != null &&
                   GlobalSingleton.NaviModelOptions != null &&
                   GlobalSingleton.RenriNixApplication != null;
        }
        /// <summary>
        /// Async version of MainInvoke. Allows for code to wait for execution till in main thread, as well as returning data from the main thread
        /// </summary>
        public static Task<T> MainInvokeAsync<T>(Func<T> methodCallInMain)
        {
            // RunContinuationsAsynchronously stops an awaiting caller's continuation from running
            // inline inside SetResult on the invoking thread.
            var taskCompletion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // Only queues the delegate, so this method returns before methodCallInMain has run.
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                try
                {
                    var methodResult = methodCallInMain();
                    taskCompletion.SetResult(methodResult);
                }
                catch (Exception e)
                {
                    // The exception is stored on the Task, so it surfaces to whoever awaits it and
                    // not inside the invoke loop.
                    taskCompletion.SetException(e);
                }
            }));

            return taskCompletion.Task;
        }

        /// <summary>
        /// Async version of MainInvoke. Allows for code to wait for execution till in main thread
        /// </summary>
        public static Task MainInvokeAsync(Action methodCallInMain)
        {
            // The result type is object only so a TaskCompletionSource can be used; the null
            // result just marks completion.
            var tcs = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            GlobalSingleton.MF_BeginInvoke(new GlobalSingleton.voidDel(() =>
            {
                try
                {
                    methodCallInMain();
                    tcs.SetResult(null);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }

            }));

            return tcs.Task;
        }
    }
}
