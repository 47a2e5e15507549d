/*
 * Detects whether a sequence of values has changed since the previous round by keeping a snapshot
 * of each value at its position in the sequence. A caller starts a round with begin and then calls
 * add for each value, in the same order every round. add compares the value with the snapshot
 * stored at the current position, replaces the snapshot on any difference, and marks the round
 * dirty, which isDirty then reports. Arrays, lists and XML documents are copied into snapshots so
 * later in-place edits are still seen, while other values are compared through ToString. A static
 * registry keeps named checkers per owner object, holding owners only weakly and pruning collected
 * ones while looking them up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Alvetro.Common.MGeometry;
namespace Alvetro.Common.Utils
{
    public class DirtyCheck
    {
        /// <summary>
        /// Snapshots in the order of add calls; index i holds the copy taken for the i-th add of a
        /// round.
        /// </summary>
        private List<object> checklist = new List<object>();
        /// <summary>
        /// Position of the next add in checklist; begin and clear set it back to zero.
        /// </summary>
        private int curi = 0;
        /// <summary>
        /// Set by any add in the current round that found a change or a new position; cleared by
        /// begin and clear.
        /// </summary>
        private bool dirty = false;

        /// <summary>
        /// Returns true when o differs from the snapshot in reference, and then replaces reference
        /// with a fresh snapshot of o; otherwise returns false and leaves reference as is. Types
        /// are tested in a fixed order and the first match decides how the comparison is made.
        /// </summary>
        private bool visit(object o, ref object reference)
        {
            // null matches only a null snapshot; a change to null stores null as the new snapshot.
            if (o == null)
            {
                if (reference == null)
                    return false;
                else
                {
                    reference = null;
                    return true;
                }
            }
            // A list of vectors is stored as a flat double array of its coordinates, so it is
            // compared against a double[] snapshot; mutating a vector in place is therefore
            // detected.
            List<EVector3D> v = o as List<EVector3D>;
            if (v != null)
            {
                if (isSame(v, reference as double[]))
                    return false;
                else
                {
                    reference = createReference(v);
                    return true;
                }
            }
            int[] ri = o as int[];
            if (ri != null)
            {
                if (isSame(ri, reference as int[]))
                    return false;
                else
                {
                    reference = createReference(ri);
                    return true;
                }
            }
            double[] rd = o as double[];
            if (rd != null)
            {
                if (isSame(rd, reference as double[]))
                    return false;
                else
                {
                    reference = createReference(rd);
                    return true;
                }
            }
            List<double> rdl = o as List<double>;
            if (rdl != null)
            {
                if (isSame(rdl, reference as List<double>))
                    return false;
                else
                {
                    reference = createReference(rdl);
                    return true;
                }
            }
            List<string> rsl = o as List<string>;
            if (rsl != null)
            {
                if (isSame(rsl, reference as List<string>))
                    return false;
                else
                {
                    reference = createReference(rsl);
                    return true;
                }
            }

            XDocument doc = o as XDocument;
            if (doc != null)
            {
                if (XNode.DeepEquals(doc, reference as XDocument))
                    return false;
                else
                {
                    // The snapshot is a new document built from doc, so changes made later to doc
                    // are compared against the older content.
                    reference = new XDocument(doc);
                    return true;
                }
            }

            
            // Fallback for all other types, including numbers, bools, enums and single vectors:
            // the snapshot is the ToString text, so two values count as equal when their texts
            // match, e.g. 1.3 then 1.4 gives "1.3" against "1.4" and marks a change.
            String so = o.ToString();
            if (reference != null && reference.ToString() == so)
                return false;
            else
            {
                reference = so;
                return true;
            }
        }

        private object createReference(int[] newo)
        {
            int[] reference = new int[newo.Length];
            Array.Copy(newo, reference, newo.Length);
            return reference;
        }
        private object createReference(double[] newo)
        {
            double[] reference = new double[newo.Length];
            Array.Copy(newo, reference, newo.Length);
            return reference;
        }
        private object createReference(List<double> newo)
        {
            return new List<double>(newo);
        }
        private object createReference(List<string> newo)
        {
            return new List<string>(newo);
        }

        /// <summary>
        /// Element-wise comparisons used by visit; a missing snapshot or a different length counts
        /// as different, so a first non-null value is reported as a change.
        /// </summary>
        private bool isSame(int[] newo, int[] refe)
        {
            if (refe == null)
                return false;
            if (newo.Length != refe.Length)
                return false;
            for (int i = 0; i < newo.Length; i++)
                if (newo[i] != refe[i])
                    return false;
            return true;
        }
        private bool isSame(double[] newo, double[] refe)
        {
            if (refe == null)
                return false;
            if (newo.Length != refe.Length)
                return false;
            for (int i = 0; i < newo.Length; i++)
                if (newo[i] != refe[i])
                    return false;
            return true;
        }
        private bool isSame(List<double> newo, List<double> refe)
        {
            if (refe == null)
                return false;
            if (newo.Count != refe.Count)
                return false;
            for (int i = 0; i < newo.Count; i++)
                if (newo[i] != refe[i])
                    return false;
            return true;
        }
        private bool isSame(List<string> newo, List<string> refe)
        {
            if (refe == null)
                return false;
            if (newo.Count != refe.Count)
                return false;
            for (int i = 0; i < newo.Count; i++)
                if (newo[i] != refe[i])
                    return false;
            return true;
        }
        private bool isSame(List<EVector3D> v, double[] r)
        {
            if (r == null)
                return false;
            // Each vector takes three slots, so 3 vectors must meet a 9-element snapshot.
            if (v.Count * 3 != r.Length)
                return false;
            int j = 0;
            for (int i = 0; i < v.Count; i++)
            {                
                // A null entry was stored as three NaN values; since NaN never equals NaN, it is
                // matched with IsNaN rather than !=.
                if (v[i] == null)
                {
                    if (!double.IsNaN(r[j++]))
                        return false;
                    if (!double.IsNaN(r[j++]))
                        return false;
                    if (!double.IsNaN(r[j++]))
                        return false;
                }
                else
                { 
                    if (r[j++] != v[i].x) 
                        return false;
                    if (r[j++] != v[i].y) 
                        return false;
                    if (r[j++] != v[i].z)
                        return false;
                }
            }
            return true;
        }
        private double[] createReference(List<EVector3D> v)
        {
            // Layout is x, y, z per vector in list order; a null vector writes NaN, NaN, NaN so
            // its slot count stays three.
            double[] reference = new double[v.Count * 3];
            int j = 0;
            for (int i = 0; i < v.Count; i++)
            {                
                if (v[i] == null)
                {
                    reference[j++] = double.NaN;
                    reference[j++] = double.NaN;
                    reference[j++] = double.NaN;
                }
                else
                {
                    reference[j++] = v[i].x;
                    reference[j++] = v[i].y;
                    reference[j++] = v[i].z;
                }
            }
            return reference;
        }

        /// <summary>
        /// Compares o with the snapshot at the current position and advances; returns this so calls
        /// can be chained. Positions past the last add of a round are kept but don't affect the
        /// dirty flag.
        /// </summary>
        public DirtyCheck add(object o)
        {
            object reference = null;            
            // The position already has a snapshot from an earlier round: only a reported
            // difference overwrites it and sets dirty.
            if (curi < checklist.Count)
            {
                reference = checklist[curi];
                if (visit(o, ref reference))
                {
                    checklist[curi] = reference;
                    dirty = true;
                }
                ++curi;
            }
            else
            {
                // A new position is a change in any case, so visit's result is not needed here; it
                // only builds the snapshot, starting from a null reference.
                dirty = true;
                visit(o, ref reference);
                checklist.Add(reference);
                curi = checklist.Count;
            }
            return this;
        }
        /// <summary>
        /// Starts a round: the position goes back to the first snapshot and the dirty flag is
        /// cleared; stored snapshots are kept for comparison.
        /// </summary>
        public void begin()
        {
            dirty = false;
            curi = 0;            
        }
        public bool isDirty()
        { 
            return dirty; 
        }
        /// <summary>
        /// Drops all snapshots, so the next round reports dirty on its first add.
        /// </summary>
        public void clear()
        {
            curi = 0;
            checklist = new List<object>();
            dirty = false;
        }

        /// <summary>
        /// Shared by all callers of the static begin; each entry ties one owner, held weakly, to
        /// its named checkers.
        /// </summary>
        private static List<DirtyList> owners = new List<DirtyList>();
        /// <summary>
        /// Returns the owner's checker for name, already reset by begin, so the caller can go
        /// straight to add calls.
        /// </summary>
        public static DirtyCheck begin(object owner, string name)
        {
            return getList(owner).begin(name);
        }

        /// <summary>The owner's one unnamed check.</summary>
        public static DirtyCheck begin(object owner) => begin(owner, "");
        /// <summary>
        /// Linear search that removes entries whose owners were collected, stepping i back so the
        /// entry moved into the removed slot is not skipped; it stops at the first live match, so
        /// dead entries after it remain until a later call. Owners are matched by reference, and an
        /// unknown owner gets a new entry.
        /// </summary>
        public static DirtyList getList(object owner)
        {
            for (int i = 0; i < owners.Count; i++)
                if (owners[i].isdead())
                {
                    owners.RemoveAt(i);
                    --i;
                }
                else if (owners[i].represents(owner))
                    return owners[i];

            DirtyList k = new DirtyList(owner);
            owners.Add(k);
            return k;
        }
        public class DirtyList
        {
            private WeakReference owner;
            /// <summary>
            /// One checker per name, created on first use and kept for later rounds.
            /// </summary>
            private SortedDictionary<string, DirtyCheck> checkers = new SortedDictionary<string, DirtyCheck>();
            internal DirtyList(Object owner)
            {
                this.owner = new WeakReference(owner);
            }
            /// <summary>
            /// Each call resets the named checker, so one owner can track several independent value
            /// sequences.
            /// </summary>
            public DirtyCheck begin(string name)
            {
                DirtyCheck dc;
                if (!checkers.TryGetValue(name, out dc))
                {
                    dc = new DirtyCheck();
                    checkers.Add(name, dc);
                }
                dc.begin();
                return dc;
            }
            internal bool isdead()
            {
                // True once the owner has been garbage collected.
                return owner.Target == null;
            }
            internal bool represents(Object k)
            {
                return owner.Target == k;
            }
        };
    }
}
