/*
 * Imports a georeferenced image into a tiled model database. Start queues run with the global
 * command manager. run gets an importer from the subclass, opens or replaces the DB file, and
 * builds a quadtree whose nodes produce tiles bottom-up. Level 32 nodes ask the importer for leaf
 * tiles, and each parent combines its four children's tiles. Before importing, a first pass counts
 * the nodes that touch the image so progress can be reported as a fraction. Finally the importer
 * is told it has finished and onFinished is raised.
 */
using System;
using System.IO;
using Alvetro.Common.DTM.Maps.Tiles;
using Alvetro.Common.MGeometry;
using Alvetro.Common.DTM;
using Alvetro.Utils;
using System.Drawing;

namespace Alvetro.DBIO {
  public abstract class GridImageImporter {
    protected string DBFile;
    protected string importFile;

    public GridImageImporter(string DBFile, string file) {
      this.importFile = file;
      this.DBFile = DBFile;
    }
    public void Start() {
      // run is registered here and executed later by the command manager, not called directly.
      ECmdManager.GlobalManager.Add("Geo Image Import", run);
    }
    public event voidDelegate onFinished;

    public class GeoImportNode : DBBaseNode {
      readonly double _scaleFactor = 1;
      int[] resMapTile;
      public new GeoImportTree tree {
        get { return m_BaseTreeQ as GeoImportTree; }
      }
      public GeoImportNode(DBBaseTree tree, int tx, int ty, int level)
        : base(tree, tx, ty, level) {
        int cs_cm = (tree as GeoImportTree).cellSize_cm;
        int imageCs = ((tree as GeoImportTree).imageImporter as fileImporter.sideScanImporter).cellSize;
        // Multiplying by 1.0 avoids integer division. For example, cs_cm 50 and imageCs 25 give a
        // factor of 2.0.
        _scaleFactor = (cs_cm * 1.0) / imageCs;
      }
      public override DBBaseNode createNode(DBBaseTree tree, int tx, int ty, int level) {
        return new GeoImportNode(tree, tx, ty, level);
      }

      protected override long mapSize_cm(int level) {
        return tree.mapSize_cm(level);
      }
      /// <summary>
      /// Children are created only to be counted and are dropped at once, so this pass keeps no
      /// subtree in memory. Level 32 is the finest level, so recursion stops there.
      /// </summary>
      public virtual void doCountChildren(ref int N) {
        if (tree.Touch2D(m_DataBox)) {
          N++;
          if (tz == 32) return;
          createChilds();
          for (int i = 0; i < 4; i++)
            if (m_Children[i] != null) {
              ((GeoImportNode)m_Children[i]).doCountChildren(ref N);
              m_Children[i] = null;
            }
        }
      }
      public virtual void doImport(progressCallback cb, int N, ref int cnt) {
        if (tree.Touch2D(m_DataBox)) {
          int mapsize = (int)(tree.db.m_mapInfo.mapsize * _scaleFactor);
          // The scaled tile size is rounded up to an even number. With mapsize 255 and a factor of
          // 1, this gives 256.
          if (mapsize % 2 != 0) mapsize++;

          if (tz == 32) {
            // The cell size at this level is converted to image units by dividing by the scale
            // factor.
            resMapTile = tree.imageImporter.createTile(m_nE0_cm, m_nN0_cm,
              (int)Math.Round(tree.getCellSize_cm(tz) / _scaleFactor),
              mapsize);
          }
          else {
            createChilds();
            int[][] child_tiles = new int[4][];
            for (int i = 0; i < 4; i++) {
              ((GeoImportNode)m_Children[i]).doImport(cb, N, ref cnt);
              child_tiles[i] = ((GeoImportNode)m_Children[i]).resMapTile;
            }
            // Children outside the image leave resMapTile null, so child_tiles may hold null
            // entries.
            resMapTile = tree.imageImporter.createChildTile(m_nE0_cm, m_nN0_cm,
              (int)Math.Round(tree.getCellSize_cm(tz) / _scaleFactor),
              mapsize,
              child_tiles);
          }
          // A tile is saved only if at least one cell differs from int.MinValue, which marks a
          // cell with no data.
          if (resMapTile != null) {
            bool empty = true;
            for (int i = 0; i < resMapTile.Length; i++)
              if (resMapTile[i] != int.MinValue) {
                empty = false;
                break;
              }
            if (!empty) {
              var tileinfo = new DTMTileInfo() { tX = tx, tY = ty, level = tz, mapID = tree.fileID };
              tree.db.saveMap(tileinfo, resMapTile);
            }
          }
          cnt++;
          // The N > 0 guard avoids dividing by zero when the counting pass found nothing.
          if (N > 0) cb.Invoke((double)cnt / N, null);
        }
        // Children are released once their tiles have been merged into this node's tile.
        m_Children = null;
      }
      //do nothing
      protected override void initNeighbors() {
      }
    }
    public class GeoImportTree : DBBaseTree {
      public GeoImportNode root;
      //unique number id for the particular imported file
      public int fileID;
      public int cellSize_cm;
      public GeoImporter imageImporter;
      public new NaviModelBaseDB db {
        get { return (dbQ as NaviModelBaseDB); }
      }
      public GeoImportTree(NaviModelBaseDB db, GeoImporter importer,
        int fileID)
        : base(db) {

        this.fileID = fileID;
        imageImporter = importer;
        int dbCs;
        // The cell size stored for this file is used if present, otherwise the database default.
        cellSize_cm = db.getCellSize(fileID, out dbCs) ? dbCs : db.cellSize;
        root = new GeoImportNode(this, 0, 0, 0);
      }

      public virtual long getCellSize_cm(int level) {
        // Each level up doubles the cell size. Level 32 gives cellSize_cm, level 31 gives twice
        // that, and level 0 gives cellSize_cm shifted left by 32.
        return ((long)cellSize_cm) << (32 - level);
      }
      public virtual long mapSize_cm(int level) {
        // The tile extent is the level's cell size times the number of cells per tile side.
        return (((long)cellSize_cm) << (32 - level)) *
               (long)(db.m_mapInfo.mapsize);
      }
      /// <summary>
      /// This methods does the actual import, tile by tile in a recursive way
      /// </summary>
      public virtual void doImport(progressCallback cb) {
        if (db == null) return;
        // The lock covers counting, import and the bounding-box writes, and finally releases it
        // even if one of them throws.
        db.MonitorLockDB();
        try {
          int N = 0;
          int cnt = 0;
          cb(0, "Creating DB file");
          root.doCountChildren(ref N);
          root.doImport(cb, N, ref cnt);
          var bdr = imageImporter.getBoundingBox_m();
          // The bounding box is in metres and the stored extents are in centimetres.
          db.pointDB.setEMin(fileID, bdr.xmin*100);
          db.pointDB.setEMax(fileID, bdr.xmax*100);
          db.pointDB.setNMin(fileID, bdr.ymin*100);
          db.pointDB.setNMax(fileID, bdr.ymax*100);
        }
        finally {
          db.MonitorUnLockDB();
        }
      }
      public bool Touch2D(EBoundingBox bb) {
        return imageImporter.Touch2D(bb);
      }
    }

    protected abstract GeoImporter createImporter(string fileName, progressCallback cb);

    protected virtual GeoImportTree createTree(NaviModelBaseDB db,
      GeoImporter importer, int fileID) {
      return new GeoImportTree(db, importer, fileID);
    }
    protected virtual NaviModelBaseDB openModelDB(GeoImporter imp,
      string fn, ref int fileID) {
      // An existing file is replaced only after OK. Cancel or a failed delete returns null, and
      // run then skips the import.
      if (File.Exists(DBFile)) {
        var res = EMessageBox.Show(DBFile + "\n\nReplace (delete) DB?",
          "DB file already exists!?", System.Windows.Forms.MessageBoxButtons.OKCancel);
        if (res == System.Windows.Forms.DialogResult.OK) {
          try {
            File.Delete(DBFile);
          }
          catch (Exception) {
            return null;
          }
        }
        else {
          return null;
        }
      }

      int cs_cm = (int)(imp.bestCellSize_m() * 100.0);
      // Very small cell sizes are clamped. For example, 0.004 m gives 0 cm, which becomes 1.
      if (cs_cm <= 0) cs_cm = 1;

      int mapTileSize = imp.bestRasterTileSize();
      var db = new CaltaTec.NaviModelDB(new Alvetro.Common.DTM.DTM.Points.Serialization.BlobPackerFactory(),
        DBFile, cs_cm, mapTileSize, -1);
      fileID = db.getFileID(importFile, true);
      // The cell size is set for file 0 as well as for this file's ID.
      db.trySetCellSize(cs_cm, 0);
      db.trySetCellSize(cs_cm, fileID);
      return db;

    }
    void run(object obj, progressCallback cb) {
      GeoImporter importer = createImporter(importFile, cb);
      // Without an importer nothing is opened, but onFinished is still raised.
      if (importer == null) {
        if (onFinished != null) onFinished();
        return;
      }
      int fileID = 0;
      NaviModelBaseDB db = openModelDB(importer, DBFile, ref fileID);
      if (db != null) {
        var tree = createTree(db, importer, fileID);
        tree.doImport(cb);
        
      }
      // finished is called whether or not the database could be opened.
      importer.finished();
      if (onFinished != null) onFinished();

    }

  }
}
