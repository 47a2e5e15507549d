/*
 * Keeps a table of file names and a table of sorted, duplicate-free file-id lists, and stores both
 * as text files in a repository folder. Each distinct list is stored only once, and callers refer
 * to it by its index. MergeLists and AppendFile build a candidate array, SortSuperArray sorts it
 * and removes duplicates, and GetListIndex either finds an equal stored list or appends the
 * candidate. Arrays move through a pool keyed by length, so each array is either stored in
 * m_vFileLists or returned to the pool. WriteFileList and Save write both tables back to disk.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Alvetro;
using Alvetro.Utils;
using System.Diagnostics;

namespace CaltaTec
{
    public class EFileManager
    {
        /// <summary>
        /// Folder holding fileids.txt and filelists.txt; paths are built by appending a backslash
        /// and the file name.
        /// </summary>
        string m_sRepositoryPath;

        private string GetFileidsPath()
        {
            return m_sRepositoryPath + "\\fileids.txt";
        }
        /// <summary>
        /// Loads the name table from fileids.txt, or builds it from the folder's .box files if that
        /// file is absent. Then loads the list table from filelists.txt. If the folder does not
        /// exist, both tables stay at their initial contents.
        /// </summary>
        public EFileManager(string sRepositoryPath)
        {
            this.m_sRepositoryPath = sRepositoryPath;

            // Index 0 is always the empty list, so the saved line "0:" is never read back: its
            // index no longer matches the count, which is already 1.
            m_vFileLists.Add(new int[0]);

            if (Directory.Exists(sRepositoryPath))
            {
                string fileListPath = GetFileidsPath();

                if (File.Exists(fileListPath))
                {
                    StreamReader sr = new StreamReader(fileListPath);
                    while (true)
                    {
                        string sLine = sr.ReadLine();
                        if (sLine == null)
                            break;

                        string[] fil = sLine.Split(':');
                        if (fil.Length == 2)
                        {
                            int nIndex = -1;
                            if (int.TryParse(fil[0], out nIndex))
                            {
                                // Entries are taken only in order 0, 1, 2, and so on. A line with
                                // a wrong number, or one that does not split into exactly two
                                // parts, is skipped, and every line after it then mismatches as
                                // well.
                                if (nIndex == m_vFileids.Count)
                                {
                                    string tmpPath = fil[1].Trim();
                                    m_vFileids.Add(tmpPath);
                                }
                            }
                        }
                    }
                    sr.Close();
                }
                else
                {
                    DirectoryInfo di = new DirectoryInfo(sRepositoryPath);
                    foreach (FileInfo fi in di.GetFiles("*.box"))
                    {
                        // Ids from the folder scan are file names without the .box extension,
                        // unlike AddFile, which keeps the extension.
                        string fname = Path.GetFileNameWithoutExtension(fi.Name);
                        

                        m_vFileids.Add(fname);
                    }
                    // Writes fileids.txt, and also filelists.txt, so the next load takes the first
                    // branch.
                    WriteFileList();
                }

                if (File.Exists(sRepositoryPath + "\\filelists.txt"))
                {
                    StreamReader sr = new StreamReader(sRepositoryPath + "\\filelists.txt");
                    while (true)
                    {
                        string sLine = sr.ReadLine();
                        if (sLine == null)
                            break;

                        string[] fil = sLine.Split(':');
                        if (fil.Length == 2)
                        {
                            int nIndex = -1;
                            if (int.TryParse(fil[0], out nIndex))
                            {
                                if (nIndex == m_vFileLists.Count)
                                {
                                    // Save writes each id after a single space, so trimming and
                                    // splitting on ' ' restores the ids. For example, "2: 3 7"
                                    // gives {3, 7}.
                                    string[] filestr = fil[1].Trim().Split(' ');
                                    int[] files = new int[filestr.Length];
                                    
                                    for (int i = 0; i < files.Length; i++)
                                    {
                                        // A token that does not parse is stored as 0.
                                        int.TryParse(filestr[i], out files[i]);
                                    }
                                    m_vFileLists.Add(files);
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
        }
        /// <summary>
        /// Does nothing when there are no file ids, and in that case filelists.txt is not rewritten
        /// either.
        /// </summary>
        public void WriteFileList()
        {
            if (m_vFileids.Count > 0)
            {
                StreamWriter sw = new StreamWriter(GetFileidsPath());
                int id = 0;

                foreach (string f in m_vFileids)
                {
                    sw.WriteLine((id++) + ":" + f);
                }
                sw.Close();

                Save(m_sRepositoryPath);
            }
        }

        /// <summary>
        /// Writes one line per list in index order, such as "1: 3 7" or "0:" for the empty list;
        /// this is the format the constructor parses.
        /// </summary>
        public void Save(string sRepositoryPath)
        {
            StreamWriter sw = new StreamWriter(sRepositoryPath + "\\filelists.txt");
            int id = 0;

            foreach (int[] l in m_vFileLists)
            {
                sw.Write(id.ToString() + ":");
                foreach (int f in l)
                {
                    sw.Write(" " + f.ToString());
                }
                sw.WriteLine("");

                id++;
            }
            sw.Close();
        }

        /// <summary>
        /// Returns the index of the sorted union of four stored lists, adding that union as a new
        /// list if it is not present. For example, {1,5}, {2}, {5} and {} give {1,2,5}.
        /// </summary>
        public int MergeLists(int nList0, int nList1, int nList2, int nList3)
        {
            try
            {
                int[] l0 = m_vFileLists[nList0];
                int[] l1 = m_vFileLists[nList1];
                int[] l2 = m_vFileLists[nList2];
                int[] l3 = m_vFileLists[nList3];

                int i0 = 0;
                // Running offsets place each list one after another in a single pooled array of
                // the total length.
                int i1 = i0 + l0.Length;
                int i2 = i1 + l1.Length;
                int i3 = i2 + l2.Length;
                int i4 = i3 + l3.Length;

                int[] superarray = m_ArrayManager.GetArray(i4);

                Array.Copy(l0, 0, superarray, i0, l0.Length);
                Array.Copy(l1, 0, superarray, i1, l1.Length);
                Array.Copy(l2, 0, superarray, i2, l2.Length);
                Array.Copy(l3, 0, superarray, i3, l3.Length);

                int[] newsuperarray = SortSuperArray(superarray);

                return GetListIndex(newsuperarray);
            }
            catch (Exception err)
            {
                // Logs the table size and the requested indices before rethrowing; an out-of-range
                // index raises an exception from the list indexer.
                ECrashLog.sLogMessage("m_vFileLists.Count:" + m_vFileLists.Count.ToString());
                ECrashLog.sLogMessage("nList0:" + nList0.ToString());
                ECrashLog.sLogMessage("nList1:" + nList1.ToString());
                ECrashLog.sLogMessage("nList2:" + nList2.ToString());
                ECrashLog.sLogMessage("nList3:" + nList3.ToString());

                throw err;
            }
        }

        /// <summary>
        /// Sorts in place, then compacts unique values to the front. For example, {5,2,5,1} sorts
        /// to {1,2,5,5}, and the three unique values are copied into a new pooled array of length
        /// 3. The input array goes back to the pool, so callers must not use it afterwards.
        /// </summary>
        private int[] SortSuperArray(int[] superarray)
        {
            Array.Sort(superarray);
            int i1 = 0;
            int fileid = -1;
            for (int i0 = 0; i0 < superarray.Length; i0++)
            {
                if (superarray[i0] != fileid)
                {
                    fileid = superarray[i0];
                    superarray[i1++] = fileid;
                }
            }
            int[] newsuperarray = m_ArrayManager.GetArray(i1);
            Array.Copy(superarray, newsuperarray, i1);
            m_ArrayManager.FreeArray(superarray);
            return newsuperarray;
        }

        /// <summary>
        /// Returns iList unchanged if iFile is already in it. Otherwise it returns the index of the
        /// list with iFile added, kept sorted.
        /// </summary>
        public int AppendFile(int iList, int iFile)
        {
            int[] l = m_vFileLists[iList];

            foreach (int f in l)
            {
                if (f == iFile)
                    return iList;
            }

            int[] ll = m_ArrayManager.GetArray(l.Length + 1);

            Array.Copy(l, ll, l.Length);
            ll[l.Length] = iFile;
            int[] newsuperarray = SortSuperArray(ll);

            return GetListIndex(newsuperarray);
        }

        /// <summary>
        /// Searches the stored lists in order for one equal in length and content. On a match the
        /// argument is returned to the pool and the match's index is returned; otherwise the
        /// argument itself is stored and its new index is returned. Either way the caller gives up
        /// ownership of the array.
        /// </summary>
        public int GetListIndex(int[] aSortedList)
        {
            int c = 0;
            foreach (int[] l in m_vFileLists)
            {
                if (l.Length == aSortedList.Length)
                {
                    int d = 0;
                    foreach (int f in l)
                    {
                        if (f != aSortedList[d])
                            break;
                        d++;
                    }
                    // d reaches l.Length only when every element matched, so c stays at the
                    // matching index.
                    if (d == l.Length)
                        break;
                }
                c++;
            }

            if (c == m_vFileLists.Count)
            {
                m_vFileLists.Add(aSortedList);
            }
            else
            {
                m_ArrayManager.FreeArray(aSortedList);
            }
            return c;
        }

        /// <summary>
        /// Reuses int arrays by keeping one stack of freed arrays for each length. Handed-out
        /// arrays are not cleared, so callers overwrite them completely.
        /// </summary>
        class ArrayManager
        {
            List<List<int[]>> m_Arrays = new List<List<int[]>>();

            public int[] GetArray(int nLength)
            {
                // Grows the outer list so that the index nLength exists.
                while (m_Arrays.Count <= nLength)
                {
                    m_Arrays.Add(new List<int[]>());
                }
                List<int[]> array_by_length = m_Arrays[nLength];
                int[] array = null;
                if (array_by_length.Count == 0)
                {
                    array = new int[nLength];
                }
                else
                {
                    array = array_by_length[array_by_length.Count - 1];
                    array_by_length.RemoveAt(array_by_length.Count - 1);
                }
                return array;
            }
            /// <summary>
            /// a.Length must have been reached through GetArray earlier, otherwise the bucket does
            /// not exist.
            /// </summary>
            public void FreeArray(int[] a)
            {
                m_Arrays[a.Length].Add(a);
            }
        }
        private ArrayManager m_ArrayManager = new ArrayManager();

        /// <summary>
        /// Position in this list is the file id that the lists refer to.
        /// </summary>
        public List<string> m_vFileids = new List<string>();

        /// <summary>
        /// Lists of file ids, each sorted ascending without duplicates; the index is the list id
        /// returned to callers.
        /// </summary>
        public List<int[]> m_vFileLists = new List<int[]>();

        /// <summary>
        /// Appends the name with its extension but without its folder; the new id is the previous
        /// count.
        /// </summary>
        public void AddFile(string m_sCurrentFile)
        {
            string name = Path.GetFileName(m_sCurrentFile);

            m_vFileids.Add(name);
        }

        [Conditional("DEBUG")]
        void CheckSorted(int nList)
        {
            int[] sl = m_vFileLists[nList];
            if (sl.Length > 1)
            {
                for (int i = 1; i < sl.Length; i++)
                {
                }
            }
        }
    }
}
