/*
 * Dialogs used before photogrammetry starts: choosing a provider, confirming cameras that lack a
 * track reference, and choosing a crop boundary, which is turned into the time span of the track
 * records inside it.
 */
using SelroNor;
using Alvetro.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;

namespace NaviModel.Photogrammetry
{
    public static class PhotogrammetryUIUtils
    {
        /// <summary>
        /// Returns the chosen name, or null when the list is empty or the dialog is not confirmed.
        /// A single entry is returned without asking.
        /// </summary>
        static public string AskUserToSelectProvider(List<string> provider_list)
        {
            string caption="Choose photogrammetry provider";
            if (provider_list.Count == 0)
            {
                EMessageBox.ShowWarning("No Photogrammetry providers to choose from", caption);
                return null;
            }

            if (provider_list.Count == 1)
            {//auto select only one provider
                return provider_list[0];
            }


            // One single-column row per provider, in list order, so the window's selectedIndex
            // indexes provider_list directly; the first row starts selected.
            List<List<string>> rows = new List<List<string>>();            
            foreach (var provider in provider_list)            
                rows.Add(new List<string>() { provider });

            var gui = new ListSelectWindow(
                new List<string>() { "Name" },
                rows, false,
                caption,
                selectedRows: new List<int> { 0 });

            gui.Name = "PhotogrammetryProviderList";
            if (gui.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
                return null;
            return provider_list[gui.selectedIndex];
        }

        /// <summary>
        /// Every camera is checked, and the user is asked at most once. An empty list, or cameras
        /// that all have a reference, return true without a prompt. A result of 1 from the Yes|No
        /// box returns false; any other result proceeds.
        /// </summary>
        public static bool AskUserIfWantsToProceedIfNoTrack(List<CameraParameters> camParams)
        {
            bool allCamsHasTrackRef = true;
            foreach (var camParam in camParams)
            {
                if (!CheckIfCameraHasTrackRef(camParam))
                {
                    allCamsHasTrackRef = false;
                }
            }

            if (allCamsHasTrackRef == false)
            {
                if (EMessageBox.Show("One or more cameras have no track reference. Would you like to proceed without setting track reference?", "Missing track reference", "Yes|No", MessageIcon.Question) == 1)
                    return false;
            }
            return true;
        }

        static bool CheckIfCameraHasTrackRef(CameraParameters camParam)
        {
            return camParam.trackRef.Target != null;
        }
        /// <summary>
        /// asks user to define boundaries and times
        /// </summary>
        public static bool GetStartEndTime(out DateTime startTime, out DateTime endTime, ETrack track)
        {
            // These defaults remain in the out values whenever false is returned, whether from a
            // cancelled form or from a boundary that contains no records.
            startTime = DateTime.MinValue;
            endTime = DateTime.MaxValue;
            PhotogrammetryHandler.CropBoundarySettings opts = new PhotogrammetryHandler.CropBoundarySettings();
            var autoForm = new AutoForm(opts, "Make point Cloud inside", 300, false);
            autoForm.StartPosition = FormStartPosition.CenterScreen;
            if (!autoForm.ShowDialog(EMessageBox.MF as System.Windows.Forms.Form)) return false;
            
            var track_rec = GetTrackRecords(opts, track);
            if (track_rec == null) return false;
            // The list is sorted with TrackRecord.TimeSorter, so its first and last entries give
            // the span.
            startTime = track_rec[0].time;
            endTime = track_rec.Last().time;
            return true;
        }

        static List<TrackRecord> GetTrackRecords(PhotogrammetryHandler.CropBoundarySettings cbSettings, ETrack track)
        {
            // Keeps only the records the boundary's polyline collection contains. An empty result
            // shows an error and returns null, which GetStartEndTime turns into false.
            var boundaryCheck = cbSettings.boundary.getPolylineCollectionBoundary(0.01);

            var all_rec = track.getRecords();
            var res = new List<TrackRecord>(all_rec.Count);
            for (int i = 0; i < all_rec.Count; ++i)
                if (boundaryCheck.Contains(all_rec[i]))
                    res.Add(all_rec[i]);
             
            if (res.Count == 0)
            {
                GlobalSingleton.MF_BeginInvoke(() => EMessageBox.ShowError("Something went wrong with the chosen boundary. Please try again", "Photogrammetry error"));               
                return null;
            }
            // The capacity was reserved for all records of the track, which may be far more than
            // the ones kept.
            res.TrimExcess();
            res.Sort(new TrackRecord.TimeSorter());
           
            return res;
        }
    }
}
