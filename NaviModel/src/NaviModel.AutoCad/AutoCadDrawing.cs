/*
 * Holds a list of point and polyline entities and writes them out as DXF group-code and value
 * pairs, with the code on one line and the value on the next. save wraps all entities in a single
 * ENTITIES section followed by EOF, and reports progress after each entity. scale multiplies the
 * coordinates in memory, and must be called before save to affect the file. Numbers are written
 * with invariant culture and the round-trip "R" format, so a reader gets back the exact doubles.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Alvetro.Common.MGeometry;
using Alvetro.Utils;

namespace NaviModel.AutoCad
{
    /// <summary>
    /// A drawing of points and polylines saved as an ASCII DXF file (ENTITIES section only, which
    /// CAD programs read as a minimal drawing). Coordinates are written as given.
    /// </summary>
    public class AutoCadDrawing
    {
        public abstract class Entity
        {
            /// <summary>
            /// Group code 8 writes this layer name. Entities default to layer "0".
            /// </summary>
            public string layer = "0";
            internal abstract void write(TextWriter w);
            internal abstract void scale(double s);
        }

        public class Point : Entity
        {
            public EVector3D p0 = new EVector3D();

            internal override void write(TextWriter w)
            {
                pair(w, 0, "POINT");
                pair(w, 8, layer);
                xyz(w, p0);
            }

            internal override void scale(double s) { p0 = p0 * s; }
        }

        public class Polyline : Entity
        {
            public List<EVector3D> m_vPoints = new List<EVector3D>();

            internal override void write(TextWriter w)
            {
                pair(w, 0, "POLYLINE");
                pair(w, 8, layer);
                // Group code 66 with value 1 tells the reader that VERTEX entities follow.
                pair(w, 66, "1");
                pair(w, 70, "8"); // 3D polyline
                // The polyline's own point is written as the origin. The real coordinates are
                // carried by its vertices.
                xyz(w, new EVector3D(0, 0, 0));
                foreach (EVector3D p in m_vPoints)
                {
                    pair(w, 0, "VERTEX");
                    pair(w, 8, layer);
                    xyz(w, p);
                    pair(w, 70, "32"); // 3D polyline vertex
                }
                // SEQEND closes the vertex list that the code 66 flag opened.
                pair(w, 0, "SEQEND");
                pair(w, 8, layer);
            }

            internal override void scale(double s)
            {
                for (int i = 0; i < m_vPoints.Count; i++)
                    m_vPoints[i] = m_vPoints[i] * s;
            }
        }

        public List<Entity> m_vEntities = new List<Entity>();

        /// <summary>Multiplies every coordinate by s.</summary>
        public void scale(double s)
        {
            foreach (Entity e in m_vEntities)
                e.scale(s);
        }

        public bool save(string fn)
        {
            // The short form saves silently and without progress reporting.
            return save(fn, null, true);
        }

        /// <summary>Writes the file; a failure is logged, and also shown unless silent.</summary>
        public bool save(string fn, progressCallback cb, bool silent)
        {
            try
            {
                // StreamWriter creates the file or overwrites an existing one.
                using (var w = new StreamWriter(fn))
                {
                    pair(w, 0, "SECTION");
                    pair(w, 2, "ENTITIES");
                    for (int i = 0; i < m_vEntities.Count; i++)
                    {
                        m_vEntities[i].write(w);
                        // Progress counts entities written; with 4 entities it reports 0.25, 0.5,
                        // 0.75 and 1.
                        cb?.Invoke((i + 1) / (double)m_vEntities.Count, "Saving " + Path.GetFileName(fn));
                    }
                    pair(w, 0, "ENDSEC");
                    pair(w, 0, "EOF");
                }
                return true;
            }
            catch (Exception ex)
            {
                // Any exception while opening or writing the file is logged here, and the method
                // returns false instead of throwing.
                GlobalSingleton.LogError("Could not save " + fn + ": " + ex.Message);
                if (!silent)
                    EMessageBox.Show("Could not save " + fn + ": " + ex.Message, "Save as DXF");
                return false;
            }
        }

        private static void pair(TextWriter w, int code, string value)
        {
            // The group code is written as a plain integer on its own line, with the value on the
            // next line.
            w.WriteLine(code.ToString(CultureInfo.InvariantCulture));
            w.WriteLine(value);
        }

        private static void xyz(TextWriter w, EVector3D p)
        {
            // Group codes 10, 20 and 30 carry x, y and z.
            pair(w, 10, p.x.ToString("R", CultureInfo.InvariantCulture));
            pair(w, 20, p.y.ToString("R", CultureInfo.InvariantCulture));
            pair(w, 30, p.z.ToString("R", CultureInfo.InvariantCulture));
        }
    }
}
