/*
 * Stores pipetracker points as parallel lists of position, KP, quality, time, source and metadata,
 * where one index addresses one record across all six lists. Records are added one at a time or
 * merged from another container, can be removed by source path, and can be reordered by KP or by
 * time; sorting packs each index into a PtRecord and writes the records back in their new order.
 * The polyline is only rebuilt when PolyLine_Recalc is called. Quality values of 5 or more count
 * as accepted, and the per-point information rows are built from the lists and from the metadata
 * attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CaltaTec;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;
using static Alvetro.GeneralObject.GPipe;
using Alvetro.MGeodesy;
using NaviModel.Runline;

using static Alvetro.Utils.Extensions;


namespace NaviModel
{
    public class PipContainer
    {
        public int Count { get { return m_vPoints.Count; } }

        /// <summary>
        /// Returns the first KP rather than scanning, so it is the minimum only after Sort has
        /// ordered the lists; 1e300 marks an empty container.
        /// </summary>
        public double GetKpMin()
        {
            if (m_vKp == null)
                return 1e300;
            if (m_vKp.Count == 0)
                return 1e300;

            return m_vKp[0];
        }

        /// <summary>
        /// Takes the first and last KP as the bounds, which again holds only when the lists are
        /// sorted by KP.
        /// </summary>
        public bool kpinrange(double kp)
        {
            if (m_vKp == null)
                return false;
            if (m_vKp.Count == 0)
                return false;

            var min = m_vKp.First();
            var max = m_vKp.Last();

            return kp.isInRange(min, max);
        }

        public double GetKpMax()
        {
            if (m_vKp == null)
                return 1e300;
            if (m_vKp.Count == 0)
                return 1e300;

            return m_vKp[m_vKp.Count - 1];
        }

        /// <summary>
        /// Quality 1.0 is below the acceptance threshold of 5 used by getAcceptedAt and the status
        /// row.
        /// </summary>
        public bool InvalidatePoint(int i)
        {
            m_vQuality[i] = 1.0;
            {
                int temp11111 = Int32.MaxValue;
                int temp22222 = 0x8000;

                // Clears the sign bit of the rejection flag and then sets bit 0x8000.
                m_vMeta[i].nRejectionFlag &= temp11111;
                m_vMeta[i].nRejectionFlag |= temp22222; ;
            }
            return true;
        }

        /// <summary>
        /// Quality 16.0 puts the point above the acceptance threshold of 5.
        /// </summary>
        public bool ValidatePoint(int i)
        {
            m_vQuality[i] = 16.0;
            {
                int temp11111 = ~0x8000;
                int temp22222 = Int32.MinValue;

                // Reverses InvalidatePoint: clears bit 0x8000 and sets the sign bit.
                m_vMeta[i].nRejectionFlag &= temp11111;
                m_vMeta[i].nRejectionFlag |= temp22222; ;
            }

            return true;
        }

        /// <summary>
        /// Collects every index whose source path matches and removes all of them in one rebuild.
        /// </summary>
        internal void RemovePoints(string path)
        {
            List<int> lstOfIndex = new List<int>();
            for (int cntr = 0; cntr < m_vPoints.Count; cntr++)
            {
                if (m_vSource[cntr].path == path)
                {
                    lstOfIndex.Add(cntr);
                }
            }
            RemovePoints(lstOfIndex);
        }
        /// <summary>
        /// Walks the records once with the sorted index list as a cursor: for example indices {3,1}
        /// sort to {1,3}, so records 0, 2, 4 and onward are copied and 1 and 3 are skipped.
        /// </summary>
        private void RemovePoints(List<int> Indexer)
        {
            if (Indexer.Count() == 0) { return; };

            List<EVector3D> allocPoints = new List<EVector3D>(m_vPoints.Count);
            List<double> allocQual = new List<double>(m_vPoints.Count);
            List<double> allocKp = new List<double>(m_vPoints.Count);
            List<DateTime> allocTime = new List<DateTime>(m_vPoints.Count);
            List<PtSource> allocSource = new List<PtSource>(m_vPoints.Count);
            List<MetaRecord> allocMeta = new List<MetaRecord>(m_vPoints.Count);

            Indexer.Sort();
            int indCounter = 0;
            for (int cntr = 0; cntr < m_vPoints.Count; cntr++)
            {
                if (indCounter >= Indexer.Count || cntr != Indexer[indCounter])
                {
                    allocPoints.Add(m_vPoints[cntr]);
                    allocQual.Add(m_vQuality[cntr]);
                    allocKp.Add(m_vKp[cntr]);
                    allocTime.Add(m_vTime[cntr]);
                    allocSource.Add(m_vSource[cntr]);
                    allocMeta.Add(m_vMeta[cntr]);
                }
                else
                {
                    indCounter++;
                }
            }
            // New list instances replace the old ones, so any other holder of the previous lists,
            // such as a container that shared them through Renew, keeps the old contents.
            m_vPoints = allocPoints;
            m_vQuality = allocQual;
            m_vKp = allocKp;
            m_vTime = allocTime;
            m_vSource = allocSource;
            m_vMeta = allocMeta;
        }

        /// <summary>
        /// All six lists must stay the same length; AddRecord, Add and RemovePoints change them
        /// together.
        /// </summary>
        public List<EVector3D> m_vPoints = new List<EVector3D>();
        public List<double> m_vKp = new List<double>();
        public List<double> m_vQuality = new List<double>();
        public List<DateTime> m_vTime = new List<DateTime>();
        public List<PtSource> m_vSource = new List<PtSource>();
        public List<MetaRecord> m_vMeta = new List<MetaRecord>();
        public EPolyline3D m_PolyLine = new EPolyline3D();

        public void AddRecord(EVector3D xyz, double quality, double kp, DateTime time, PtSource source, MetaRecord meta)
        {
            m_vPoints.Add(xyz);
            m_vQuality.Add(quality);
            m_vKp.Add(kp);
            m_vTime.Add(time);
            m_vSource.Add(source);
            m_vMeta.Add(meta);
        }

        /// <summary>
        /// Appends the other container's records; the polyline is left as it was until
        /// PolyLine_Recalc is called.
        /// </summary>
        public void Add(PipContainer container)
        {
            m_vPoints.AddRange(container.m_vPoints);
            m_vQuality.AddRange(container.m_vQuality);
            m_vKp.AddRange(container.m_vKp);
            m_vTime.AddRange(container.m_vTime);
            m_vSource.AddRange(container.m_vSource);
            m_vMeta.AddRange(container.m_vMeta);
        }

        public void PolyLine_Recalc()
        {
            // Positions and KPs are handed to the polyline again, so it reflects the lists as they
            // are at this call.
            m_PolyLine.SetPoints(m_vPoints, 0.01);
            m_PolyLine.m_aAttributeArray = m_vKp;
        }

        /// <summary>
        /// Skips the work when there are fewer than two records or the KPs are already in order;
        /// otherwise the records are reordered by PtRecord's own comparison.
        /// </summary>
        public void Sort()
        {
            if (m_vKp == null)
                return;
            if (m_vKp.Count < 2)
                return;

            if (Alvetro.Common.MGeometry.Geometry.IsSorted(m_vKp, true))
                return;

            var l = buildRecordList();


            l.Sort();

            writeBackToArrays(l);

        }

        public void SortByTime()
        {
            var l = buildRecordList();
            l = l.OrderBy(k => k.time).ToList();
            writeBackToArrays(l);

        }

        /// <summary>
        /// Overwrites by index, so the record list must have the same length as the six lists.
        /// </summary>
        private void writeBackToArrays(List<PtRecord> l)
        {
            for (int i = 0; i < l.Count; i++)
            {
                m_vPoints[i] = l[i].point;
                m_vQuality[i] = l[i].quality;
                m_vKp[i] = l[i].kp;
                m_vTime[i] = l[i].time;
                m_vSource[i] = l[i].source;
                m_vMeta[i] = l[i].meta;
            }
        }

        /// <summary>
        /// Counts by the KP list, so every other list needs at least as many entries.
        /// </summary>
        private List<PtRecord> buildRecordList()
        {
            var l = new List<PtRecord>();
            for (int i = 0; i < m_vKp.Count; i++)
            {
                var p = new PtRecord();
                p.point = m_vPoints[i];
                p.quality = m_vQuality[i];
                p.kp = m_vKp[i];
                p.time = m_vTime[i];
                p.source = m_vSource[i];
                p.meta = m_vMeta[i];

                l.Add(p);
            }

            return l;
        }

        /// <summary>
        /// Takes over the other container's list and polyline references without copying, so both
        /// containers then share the same storage.
        /// </summary>
        internal void Renew(PipContainer con)
        {
            m_PolyLine = con.m_PolyLine;
            m_vPoints = con.m_vPoints;
            m_vQuality = con.m_vQuality;
            m_vKp = con.m_vKp;
            m_vTime = con.m_vTime;
            m_vSource = con.m_vSource;
            m_vMeta = con.m_vMeta;
        }

        internal AttributeList getKeyAndValuesAt(int index)
        {
            return m_vMeta[index].getAttributes();
        }

        /// <summary>
        /// Out-of-range indices count as not accepted instead of throwing.
        /// </summary>
        internal bool getAcceptedAt(int index)
        {
            if (0 <= index && index < m_vQuality.Count)
                return m_vQuality[index] >= 5;

            return false;
        }

        internal EVector3D getPointAt(int index)
        {
            return null;
        }

        /// <summary>
        /// NaN marks an index outside the quality list.
        /// </summary>
        public double getQualityAt(int index)
        {
            if (0 <= index && index < m_vQuality.Count)
            {
                return m_vQuality[index];
            }
            else
                return Double.NaN;
        }

        /// <summary>
        /// Builds display rows of label and value, with (null, null) rows as separators between the
        /// identity, position, time, status and remaining-attribute groups.
        /// </summary>
        public List<PipeTrackerValueData> getPipetrackerInformationAt(int index, ISomeUnitFormater f = null)
        {
            if (f == null)
                f = new GlobalFormater();

            var result = new List<PipeTrackerValueData>();

            result.Add(new PipeTrackerValueData("NE Block ID", m_vSource[index].name.ToString()));
            result.Add(new PipeTrackerValueData(null, null));


            var attrs = getKeyAndValuesAt(index);
            var done = new List<string>();


            var sStatus = MetaRecord.PipetrackerValues.Status.FriendlyName();
            var sFlags = MetaRecord.PipetrackerValues.Flags.FriendlyName();

            result.Add(new PipeTrackerValueData("$KP", f.FormatWithKPUnit(m_vKp[index], 3, false)));

            // The DCC row appears only when a data model supplies a KP provider; the stored point
            // is scaled by 0.01 before the lookup, as are the coordinate rows below.
            var rl = GlobalSingleton.DataModel?.GetKpProvider(null);
            if (rl != null)
            {
                var dol = rl.PositionToDol(new EVector2D(m_vPoints[index] * 0.01));
                result.Add(new PipeTrackerValueData("DCC", string.Format("{0:0.00}", dol.FormatWithXYUnit(true))));
            }

            result.Add(new PipeTrackerValueData("Easting", string.Format("{0:0.00}", (m_vPoints[index].x * 0.01).FormatWithXYUnit(true))));
            result.Add(new PipeTrackerValueData("Northing", string.Format("{0:0.00}", (m_vPoints[index].y * 0.01).FormatWithXYUnit(true))));
            result.Add(new PipeTrackerValueData("Depth", string.Format("{0:0.00}", (m_vPoints[index].z * 0.01).FormatWithXYUnit(true))));

            result.Add(new PipeTrackerValueData(null, null));

            result.Add(new PipeTrackerValueData("Date", m_vTime[index].ToStringVV()));
            result.Add(new PipeTrackerValueData("Time", m_vTime[index].ToStringZZ()));

            result.Add(new PipeTrackerValueData(null, null));


            if (attrs.Count > 0)
            {
                if (attrs.ContainsKey(sStatus))
                {
                    result.Add(new PipeTrackerValueData("Status", attrs.get(sStatus).asString()));
                    done.Add(sStatus);
                }

                if (attrs.ContainsKey(sFlags))
                {
                    result.Add(new PipeTrackerValueData("Flags", attrs.get(sFlags).asString()));
                    done.Add(sFlags);
                }
            }
            else
            {
                var prf = m_vQuality[index];
                result.Add(new PipeTrackerValueData("Status", (prf < 5) ? "REJECTED" : "ACCEPTED"));
                done.Add(sStatus);
            }


            result.Add(new PipeTrackerValueData(null, null));

            // Status and Flags are already listed above, so the done list keeps them from
            // appearing twice.
            if (attrs.Count > 0)
            {
                foreach (var ptAttribute in attrs.v)
                {
                    if (!done.Contains(ptAttribute.name))
                    {
                        result.Add(new PipeTrackerValueData(ptAttribute.name, ptAttribute.asString()));
                    }
                }
            }


            return result;
        }


    }
}
