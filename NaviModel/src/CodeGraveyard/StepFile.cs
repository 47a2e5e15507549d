/*
 * Reads a STEP exchange file as text, skipping the header section and parsing each data-section
 * entity of the form #id=TYPE(params); into an Entity. It counts entities per type and writes
 * those counts, ordered by type name, to a listing beside the input with .txt appended. Entities
 * are sorted by id so that references can be resolved by binary search; each reference raises the
 * target's watcher count. Every entity that nothing refers to is added as a child node labelled
 * with its type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Alvetro.Utils;
using Models3D;

namespace NaviModel.CodeGraveyard
{
    class StepFile : ETopping
    {
        public static string s_GetTypeName()
        {
            return "STEPFILE";
        }

        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        SortedDictionary<string, int> entityCountMap = new SortedDictionary<string, int>();
        List<Entity> entities = new List<Entity>();

        /// <summary>
        /// Returns false only when the reader can't be opened. Sections are chosen by exact line
        /// matches, so a HEADER; or DATA; line with extra spaces isn't recognised.
        /// </summary>
        protected override bool Load()
        {
            StreamReader sr = EUtil.openStreamReader(selFileInfo.filepath, true, 0);
            if (sr == null)
            {
                return false;
            }

            while (true)
            {
                // HEADER;
                // FILE_DESCRIPTION
                // FILE_NAME
                // FILE_SCHEMA
                // ENDSEC;
                // DATA;
                // #ref=CLASS(params);
                // ENDSEC;
                // END-ISO-10303-21;
                string line = sr.ReadLine();
                if (line == null)
                {
                    break;
                }
                if (line == "HEADER;")
                {
                    readHeaderSection(sr);
                }
                else if (line == "DATA;")
                {
                    readDataSection(sr);
                }
            }
            sr.Close();

            // Each listing line is the count, three spaces, then the type, in the dictionary's
            // sorted key order.
            StreamWriter sw = EFile.writeFile(selFileInfo.filepath + ".txt");
            foreach (var v in entityCountMap)
            {
                sw.WriteLine(v.Value + "   " + v.Key);
            }
            sw.Close();

            EUtil.showFileReadyMessage(selFileInfo.filepath + ".txt", "STEP Listing ready");

            return true;
        }

        private void readHeaderSection(StreamReader sr)
        {
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null || line == "ENDSEC;")
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads entity lines until ENDSEC; or end of file, then resolves references and adds the
        /// unreferenced entities as children.
        /// </summary>
        private void readDataSection(StreamReader sr)
        {
            while (true)
            {
                string line = sr.ReadLine();
                if (line == null || line == "ENDSEC;")
                {
                    break;
                }

                //#106917=CLASS(params)
                if (line.StartsWith("#"))
                {
                    // An entity may span lines, so lines are joined until one ends with a
                    // semicolon. End of file inside an entity returns at once, skipping reference
                    // resolution for every entity.
                    while (!line.EndsWith(";"))
                    {
                        string l = sr.ReadLine();
                        if (l == null)
                        {
                            return;
                        }
                        line += l;
                    }
                    int eqpos = line.IndexOf('=');
                    int prpos = line.IndexOf('(');
                    // Requires at least one character between # and =, and a ( after the =;
                    // otherwise the line is ignored. Example: #12=LINE('',#10,#11); gives id 12,
                    // type LINE and data '',#10,#11, taken between the first ( and the last ).
                    if (eqpos >= 2)
                    {
                        if (prpos > eqpos)
                        {
                            int id;
                            if (int.TryParse(line.Substring(1, eqpos - 1), out id))
                            {
                                string type = line.Substring(eqpos + 1, prpos - (eqpos + 1));
                                int j = 0;
                                entityCountMap.TryGetValue(type, out j);
                                entityCountMap[type] = j + 1;

                                int ebpos = line.LastIndexOf(')');
                                string data = line.Substring(prpos + 1, ebpos - (prpos + 1));
                                Entity e = new Entity(id, type, data);
                                entities.Add(e);
                            }
                        }
                    }
                }
            }

            // Sorting by id makes ids ascending, as BinarySearch needs; a reference to an id that
            // isn't present yields a negative index and is skipped.
            entities.Sort();

            List<int> ids = new List<int>(entities.Count);
            foreach (Entity e in entities)
            {
                ids.Add(e.id);
            }

            // Each reference, including repeats within one entity, adds one to the target's
            // watcher count.
            foreach (Entity e in entities)
            {
                foreach (int v in e.getReferences())
                {
                    int i = ids.BinarySearch(v);
                    if (0 <= i && i < entities.Count)
                    {
                        entities[i].watchers++;
                    }
                }
            }

            int maxWatchers = 0;
            foreach (Entity e in entities)
            {
                maxWatchers = Math.Max(maxWatchers, e.watchers);
            }
            // intr[k] ends up holding how many entities have k watchers.
            int[] intr = new int[maxWatchers + 1];
            foreach (Entity e in entities)
            {
                // The index is a reference count and stays within the array sized from the largest count.
                intr[e.watchers]++;
            }

            foreach (Entity e in entities)
            {
                // Only entities that nothing references become children, so each shown node is a
                // root of the reference graph.
                if (e.watchers == 0)
                {
                    NMEntity ne = new NMEntity(e);
                    AddChildNoLog(ne);
                }
            }
            m_Children.Sort();
        }

        /// <summary>
        /// One parsed entity, ordered by id; watchers counts the references that point to it.
        /// </summary>
        class Entity : IComparable<Entity>
        {
            public int id;
            public string type;
            public string data;
            public int watchers = 0;

            private string[] tokens;
            private List<int> ids;

            public Entity(int id, string type, string data)
            {
                this.id = id;
                this.type = type;
                this.data = data;
                calcTokens();
            }

            public int CompareTo(Entity other)
            {
                return id.CompareTo(other.id);
            }

            public List<int> getReferences()
            {
                return ids;
            }

            /// <summary>
            /// Single quotes become double quotes before splitting on commas, then leading ( and
            /// trailing ) are trimmed from each token. A token starting with # contributes the
            /// integer formed by the digits after it, e.g. (#5 gives 5 and #7) gives 7.
            /// </summary>
            private void calcTokens()
            {
                string da = data.Replace('\'', '"');
                tokens = EUtil.SplitString(da, ",");
                for (int i = 0; i < tokens.Length; i++)
                {
                    tokens[i] = tokens[i].TrimStart('(');
                    tokens[i] = tokens[i].TrimEnd(')');
                }

                ids = new List<int>();
                foreach (string tok in tokens)
                {
                    if (tok.Length == 0)
                    {
                        continue;
                    }
                    int ipos = 0;
                    if (tok[ipos++] != '#')
                    {
                        continue;
                    }
                    int val = 0;
                    for (; ipos < tok.Length; ipos++)
                    {
                        char c = tok[ipos];
                        if (c < '0' || c > '9')
                        {
                            break;
                        }
                        val *= 10;
                        val += c - '0';
                    }
                    ids.Add(val);
                }
            }
        }

        /// <summary>
        /// Tree node that shows an entity by its type name.
        /// </summary>
        class NMEntity : ENMSelectable
        {
            Entity e;

            public NMEntity(Entity e)
            {
                this.e = e;
            }

            public override string GetLabel()
            {
                return e.type;
            }
        }
    }
}
