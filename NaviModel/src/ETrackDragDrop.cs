/*
 * Offers track import when paths are dropped on the application. getDropOptions sorts the paths
 * into two groups: track files, chosen by a case-insensitive extension match, and folders that
 * hold at least one subfolder named DATA_*. It adds one AddTrackData option for each group that is
 * not empty. Running an option loads each path with ETrack.LoadTrack and passes the combined
 * records to the data model in a single addTrackData call.
 */
using static NaviModel.DropGeneration2_jek;
using Alvetro.Common.Utils;
using SelroNor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NaviModel {
    // Handling of drag and drop related to Track
    public class ETrackDragDrop {

        // Called from DropGeneration when user drags a file or folder onto the application
        public static void getDropOptions(String[] files, List<DropOption> options) {
            List<String> candidates = new List<string>();
            List<String> candidatesDATA_ = new List<string>();
            foreach (var fullFileName in files) {
                // Lowercasing lets .ETR and .etr match alike, while the list keeps the original
                // path.
                var f = fullFileName.ToLower();
                if (f.EndsWith(".etr") || f.EndsWith(".dat") 
                        || f.EndsWith(".ukooa") || f.EndsWith(".rep") 
                        || f.EndsWith(".mgtr") || f.EndsWith(".mngtr") ) {
                    candidates.Add(fullFileName);
                }
                if( Directory.Exists(fullFileName)) {
                    // GetDirectories with a pattern searches only the folder's direct subfolders.
                    if(Directory.GetDirectories(fullFileName, "DATA_*").Length != 0) {
                        candidatesDATA_.Add(fullFileName);
                    }
                }
            }
            if (candidates.Any() || candidatesDATA_.Any()) {
                if (candidates.Count > 0) {
                    options.Add(new AddTrackData(candidates, "Add track data from files"));
                }
                if (candidatesDATA_.Count > 0) {
                    options.Add(new AddTrackData(candidatesDATA_, "Import track data from DATA_* folders"));
                }
            }
        }


        public class AddTrackData : DropOption {
            private String description;

            private List<String> files;

            public AddTrackData(List<String> files, String description) {
                this.files = files;
                this.description = description;
            }

            public override String getDescription() {
                return description;
            }

            public override void executeOption() {
                // Nothing is loaded when the LoadTrack feature check fails.
                if (!DataModel.CheckProgramFeature(true, DataModel.programFeatures.LoadTrack, null)) {
                    return;
                }
                Temp.setInt("UserAnswerToRelativeRep", -1);
                List<TrackRecord> newrecords = new List<TrackRecord>();

                bool anyOk = false;
                for (int i = 0; i < files.Count; i++) {
                    bool feet;
                    var recs = ETrack.LoadTrack(files[i], out feet);

                    // A file adds records only when LoadTrack returns a list and sets its out flag
                    // to true; otherwise it is skipped silently, and if no file qualifies nothing
                    // is added.
                    if (recs != null) {
                        if (feet) {
                            anyOk = true;
                            newrecords.AddRange(recs);
                        }
                    }
                }

                if (anyOk) {
                    String desc = "Track";
                    // A single file names the track after its file name without extension, e.g.
                    // run7.mgtr gives run7; several files give Track.
                    if (files.Count == 1) {
                        desc = Path.GetFileNameWithoutExtension(files[0]);
                    }
                    GlobalSingleton.DataModel.addTrackData(newrecords, desc);
                }
            }
        }
    }
}
