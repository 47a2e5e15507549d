/*
 * Deletes every DTM point that lies, in plan view, in a cell covered by a waypoint's 3D model. The
 * user picks a survey and a waypoint with an attached model. run stores the survey, cell size,
 * tile size, model handler, first mesh and model centre in fields, then starts execute on a
 * progress form. execute rasterises each mesh triangle into DTM cells and maps those cells to
 * tiles. It walks the points of those tiles, marks the ones in a covered cell as deleted, writes
 * them back in one call and resets the survey tree. The fields must be set by run before execute
 * or any helper runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Models3D;
using Alvetro.Common.DTM;
using Alvetro.Common.DTM.DTM;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using SelroNor;
using static SelroNor.AutoControl;
using Alvetro.Utils;
using Models3D;

namespace NaviModel
{
    internal class CutAway
    {
        private DBSurvey sur;
        private INode3D _mesh;
        private EVector3D _modelcenter;
        private E3DModelHandler _modelHandler;
        private int _cellsize;
        private int _tilesize;

        class Settings : AutoForm.Host
        {
            public NMReference<DBSurvey> sur = new NMReference<DBSurvey>();
            public NMReference<E3DLink> wp = new NMReference<E3DLink>();
            public void ExposeGui(Handler v)
            {
                AutoFormObjectSelecter.Selectable(v, "DTM", sur, "DTM");
                AutoFormObjectSelecter.Selectable(v, "Waypoint", wp, "waypoint");
            }
        };

        /// <summary>
        /// Both targets are preselected from the project; if either one is missing, an error is
        /// shown and nothing runs.
        /// </summary>
        private Settings getSettings()
        {
            var sTitle = "Cut away";
            var s = new Settings();
            s.sur.Target = GlobalSingleton.DataModel.getDbSurvey(null);
            if (s.sur.Target == null)
            {
                EMessageBox.ShowError("There are DTM models in the project", sTitle);
                return null;
            }
            s.wp.Target = getModel();
            if (s.wp.Target == null)
            {
                EMessageBox.ShowError("There are no waypoints in the project with a 3D model attached", sTitle);
                return null;
            }

            // The form reopens until both fields are valid; a message-box result of 1 leaves the
            // loop and returns null, while any other result shows the form again.
            while (true)
            {
                var af = new AutoForm(s, sTitle);
                if (!af.ShowDialog(GlobalSingleton.MF)) return null;

                if (s.sur.Target == null)
                {
                    if (EMessageBox.Show("Please provide a DTM model", sTitle, "Retry|Cancel") == 1) break;
                }
                else if (s.wp.Target == null || s.wp.Target.m_Object == null)
                {
                    if (EMessageBox.Show("Please provide a waypoint with a 3D model attached", sTitle, "Retry|Cancel") == 1) break;
                }
                else return s;
            }

            return null;
        }

        private void run()
        {
            var s = getSettings();
            if (s == null) return;
            sur = s.sur.Target;
            var E = s.wp.Target;
            _cellsize = sur.GetCellsize();
            _modelHandler = E.m_Object.modelHandler;
            // Only the first mesh of the model structure is used.
            _mesh = _modelHandler.Structure.GetAllMeshes()[0];
            _modelcenter = E.GetCenterPositionENZ_cm();
            _tilesize = (int)sur.tree.db.mapSize_cm(32);
            // The work runs through fff, which passes on the progress form's callback.
            ProgressForm.Start("Cut away", "Rejecting points in the model area", obj => fff(obj), true, null, GlobalSingleton.MF);
        }

        private void fff(ProgressForm.ThreadInfo obj)
        {
            execute(obj.onProgress);
        }

        private void execute(progressCallback cb)
        {
            var spl = new SplitProgress("", cb);
            spl.startStage(0.3);
            var cells = getCellsTouchingMesh(spl.cb);
            spl.startStage(0.4);
            var tiles = getTilesInvolved(cells);
            spl.startStage(0.5);
            var ll = new List<DatabaseRecord>();

            for (int i = 0; i < tiles.Count; i++)
            {
                Geometry.unpack(tiles[i], out int tx, out int ty);
                // Each packed tile key is unpacked to tile indices before that tile's points are
                // read.
                foreach (var t in sur.tree.db.iteratePointsInTile(tx, ty))
                {
                    Geometry.calculateMapCell(t.E_cm_asInteger, t.N_cm_asInteger, _cellsize, out int cx, out int cy);
                    var key = Geometry.pack(cx, cy);
                    // cells is sorted and free of duplicates, so BinarySearch can find a point's
                    // packed cell; points already deleted are skipped, so ll holds only the points
                    // changed here.
                    if (t.deleted == false && cells.BinarySearch(key) >= 0)
                    {
                        t.deleted = true;
                        ll.Add(t);
                    }
                }
                spl.cb(1.0 * i / tiles.Count, "Marking points");
            }
            spl.startStage(1);
            // All marked points are written in a single modifyPoints call, and the tree is then
            // reset so views show the removal.
            sur.tree.db.modifyPoints(ll, null, false, spl.cb, false);
            sur.tree.Reset(GlobalSingleton.glp, true);
        }

        /// <summary>
        /// returns unique tile indices
        /// </summary>
        /// <param name="cells"></param>
        /// <returns></returns>
        private List<long> getTilesInvolved(List<long> cells)
        {
            var cornersCM = new List<EVector3D>();
            foreach (var t in cells)
            {
                Geometry.unpack(t, out int cx, out int cy);
                // Cell indices are scaled by the cell size to get a corner position in cm.
                // Only the lower-left corner of each cell is mapped to a tile.
                cx *= _cellsize;
                cy *= _cellsize;
                cornersCM.Add(new EVector3D(cx, cy, 0));
            }

            var keep = new List<long>();
            // Each corner position becomes tile indices at the tile size, so cells in the same
            // tile give the same key and Distinct collapses them.
            foreach (var v in cornersCM)
            {
                Geometry.calculateMapCell(v.x, v.y, _tilesize, out int x, out int y);
                keep.Add(Geometry.pack(x, y));
            }

            return keep.Distinct().ToList();
        }

        /// <summary>
        /// Returns unique cell IDs wher each ID is packed with 
        /// the packing in EUtils.Geometry.pack
        /// </summary>
        /// <param name="cb"></param>
        /// <returns></returns>
        private List<long> getCellsTouchingMesh(progressCallback cb)
        {
            var all = new List<EVector3D>();
            var uniques = new List<int[]>();
            // Face data holds vertex indices, three per triangle; the raw request is used only for
            // these indices, while getVertex reads scaled positions in cm.
            var info = _modelHandler.GetNode3DInfo(_mesh.nodeInternalID, E3DModelHandler.VerticesRequest.Raw);
            var faces = info.Faces;
            for (int caculatedIndex = 0; caculatedIndex < faces.Length; caculatedIndex += 3)
            {
                int i = (int)faces[caculatedIndex];
                int j = (int)faces[caculatedIndex + 1];
                int k = (int)faces[caculatedIndex + 2];

                var v1 = getVertex(i);
                var v2 = getVertex(j);
                var v3 = getVertex(k);
                all.Add(v1);

                // Each triangle is treated as a 2D polygon, and the cells it covers at the cell
                // size are added to uniques, which is passed as both input and output.
                Geometry.getTilesInBoundary(new EPolygon2D(new List<EVector3D> { v1, v2, v3 }), _cellsize, uniques, uniques);
                cb(1.0 * caculatedIndex / faces.Length, "Finding cells");
            }

            var K = new List<long>();
            foreach (var v in uniques) K.Add(Geometry.pack(v[0], v[1]));
            // Sorting and then copying each value that differs from the last kept one gives a
            // sorted list without duplicates, which execute relies on for BinarySearch.
            K.Sort();
            var K2 = new List<long>();
            K2.Add(K[0]);

            foreach (var v in K)
            {
                if (v != K2.Last()) K2.Add(v);
            }

            return K2;
        }

        static List<long> getUniques(List<long> key)
        {
            key.Sort();
            List<long> keep = new List<long>();
            keep.Add(key[0]);
            for (int i = 1; i < key.Count; i++)
            {
                if (key[i] != keep.Last()) keep.Add(key[i]);
            }
            return keep;
        }

        /// <summary>
        /// Vertices are stored as flat x, y, z triples, so vertex i starts at index 3*i; the z
        /// component is negated and the model centre is added to give a position in cm.
        /// </summary>
        private EVector3D getVertex(int i)
        {
            var v = _modelHandler.GetNode3DInfo(_mesh.nodeInternalID, E3DModelHandler.VerticesRequest.Scaled_cm);
            var vv = v.Vertices;
            double vx = vv[i * 3];
            double vy = vv[i * 3 + 1];
            double vz = vv[i * 3 + 2];
            return new EVector3D(vx, vy, -vz) + _modelcenter;
        }

        /// <summary>
        /// Returns the first waypoint link with a loaded 3D object, or null when none has one.
        /// </summary>
        private static E3DLink getModel()
        {
            foreach (var v in GlobalSingleton.DataModel.getSelectables<E3DLink>())
            {
                if (v.m_Object != null) return v;
            }
            return null;
        }

        /// <summary>
        /// A new instance for each call keeps the fields of one run apart from the next; param is
        /// not read.
        /// </summary>
        public static void s_onCutAway(ENMSelectable.logWindowParams param)
        {
            var c = new CutAway();
            c.run();
        }
    }
}
