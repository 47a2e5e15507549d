/*
 * Expands a list of dropped paths into concrete files and tracks whether each one has been loaded.
 * The constructor expands wildcard entries once. Callers then set flags in vLoadedFiles by index
 * and ask for the count of loaded files or the paths still unloaded.
 */
using System.Collections.Generic;
using Alvetro.Utils;

namespace CaltaTec {
    public class EDropInfo {

        /// <summary>
        /// Parallel to vLoadedFiles: flag i belongs to path i, and both arrays are sized once in
        /// the constructor.
        /// </summary>
        public string[] vFiles;
        public bool[] vLoadedFiles;

        public EDropInfo(string[] files) {
            // explode *
            List<string> vFiles_ = new List<string>();
            foreach (string file in files) {
                if (EFile.Exists(file, false) == null && file.Contains("*")) {
                    // The text after the last backslash is the pattern and the text before it is
                    // the folder, e.g. "logs\*.csv" searches "logs" for "*.csv"; a wildcard entry
                    // with no backslash adds nothing.
                    int index = file.LastIndexOf('\\');
                    if (index >= 0) { 
                        foreach (string filei in EFile.GetFiles(file.Substring(0, index), file.Substring(index + 1))) {
                            if (EFile.Exists(filei, false) != null) {
                                vFiles_.Add(filei);
                            }
                        }
                    }
                } else {
                    // Entries without '*', or for which EFile.Exists returns non-null, are kept as
                    // given without a further check.
                    vFiles_.Add(file);
                }
            }
            vFiles = vFiles_.ToArray();
            vLoadedFiles = new bool[vFiles.Length];
            for (int i = 0; i < vLoadedFiles.Length; i++) {
                vLoadedFiles[i] = false;
            }
        }
        public int GetNumberOfLoadedFiles() {
            int controlSum = 0;
            foreach (bool b in vLoadedFiles) {
                if (b) {
                    controlSum++;
                }
            }
            return controlSum;
        }
        public string[] GetUnloadedFiles() {
            List<string> unloadedFiles = new List<string>();
            for (int i = 0; i < vLoadedFiles.Length; i++) {
                if (!vLoadedFiles[i]) {
                    unloadedFiles.Add(vFiles[i]);
                }
            }
            return unloadedFiles.ToArray();
        }

    }


}
