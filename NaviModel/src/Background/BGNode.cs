/*
 * Represents one tile of a quadtree of background map imagery, from loading its image to drawing
 * it. An empty node is queued into dp.prepareList. wPrepare or wPrepareForMultipleServers then
 * loads its bitmap from the cache file or the server, and turns it into pixels, a hash and a flat
 * mesh whose indices are split into four quadrant triangle sets. Each frame, draw culls the node
 * against the camera and decides from its projected size whether to descend. It asks the four
 * children to prepare and fills any quadrant whose child is not ready with this node's own
 * triangles. screenList records which views show the node, so clear frees pixels and the GL
 * texture only once no view uses them.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using CaltaTec;
using static CaltaTec.ECamera;
using NaviModel.BackgroundMap;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Drawing;
using System.IO;

namespace NaviModel.Background
{
    [DebuggerDisplay("tx={tx} ty={ty} level={level} emin={bb_cm.xmin} nmin={bb_cm.ymin}")]
    public class BGNode
    {
        /// <summary>
        /// myStatus starts as empty and becomes ready or invalid in wPrepare; clear returns it to
        /// empty so the tile is queued again. preparePixels can also report invalid for a tile
        /// whose hash equals the server's invalid-image hash without changing this field.
        /// </summary>
        public enum NodeStatus { empty, preparing, ready, invalid };
        public NodeStatus myStatus = NodeStatus.empty;

        public int level;
        /// <summary>
        /// Tile coordinates at this level; each child doubles them and adds 0 or 1.
        /// </summary>
        public long tx, ty;
        /// <summary>
        /// Null until the node is split, otherwise exactly four nodes in the order built by
        /// GetChildrenTileCoordinates.
        /// </summary>
        protected BGNode[] children = null;

        protected int w, h;
        public int[] pixels;
        protected BGTreeSettings settings;

        /// <summary>
        /// avertices_cm holds x,y,z triples (z always 0), by default relative to the bounding box
        /// centre; atexCoords holds u,v pairs in the same vertex order.
        /// </summary>
        public float[] avertices_cm, atexCoords;
        /// <summary>
        /// Four index arrays, one per quadrant; bit c of a coverCode selects atriangleSets[c].
        /// </summary>
        public ushort[][] atriangleSets;
        protected EBoundingBox bb_cm;

        /// <summary>
        /// Hash of the tile pixels as loaded, taken before any grid overlay is burned in.
        /// </summary>
        public int imagehash = 0;

        eGl.GlTextureMap textureid = new eGl.GlTextureMap();
        /// <summary>
        /// View ids that have drawn this node, kept sorted so onView can use BinarySearch.
        /// </summary>
        List<int> screenList = new List<int>();
        BGNode _parent;
        public System.Drawing.Bitmap Bitmap { get; private set; }


        public BGNode(int level, long tx, long ty, BGTreeSettings settings, BGNode parent = null)
        {
            this.settings = settings;
            this.level = level;
            this.tx = tx;
            this.ty = ty;
            this._parent = parent;
        }

        /// <summary>
        /// Each view id is added at most once; sorting after the add keeps BinarySearch valid.
        /// </summary>
        private void markOnScreen(BGDrawParams dp)
        {
            if (onView(dp.glp.id))
                return;

            screenList.Add(dp.glp.id);
            screenList.Sort();
        }

        private bool onView(int viewid)
        {
            return screenList.BinarySearch(viewid) >= 0;
        }

        /// <summary>
        /// Clears the subtree first, then drops this view. Pixels and texture are released and the
        /// status reset to empty only when no other view still shows the node; the return value
        /// tells clearChildren whether that happened.
        /// </summary>
        private bool clear(BGDrawParams dp)
        {
            clearChildren(dp);
            screenList.Remove(dp.glp.id);
            if (screenList.Count > 0)
                return false;

            pixels = null;
            myStatus = BGNode.NodeStatus.empty;
            textureid.delete();

            return true;
        }

        /// <summary>
        /// Child i has offsets (0,1), (1,1), (0,0), (1,0), so tile (3,5) yields (6,11), (7,11),
        /// (6,10), (7,10). This index is the bit set in draw's cc and the pass number in
        /// calculateChildTriangleSets.
        /// </summary>
        public BGNode[] GetChildrenTileCoordinates()
        {
            BGNode[] ch = new BGNode[4];
            long tx2 = tx * 2;
            long ty2 = ty * 2;
            ch[0] = new BGNode(level + 1, tx2 , ty2 + 1 , settings, this);
            ch[1] = new BGNode(level + 1, tx2 + 1, ty2 + 1, settings, this);
            ch[2] = new BGNode(level + 1, tx2, ty2, settings, this);
            ch[3] = new BGNode(level + 1, tx2 + 1, ty2, settings, this);
            return ch;
        }

        public virtual void draw(BGDrawParams dp, ClipCode parentClipCode)
        {
            EBoundingBox hbb = GetBoundingBox(dp.z); if (!hbb.IsValid) return;
            // Once a parent is wholly inside the view, its descendants are too, so the camera test
            // is skipped.
            ClipCode clipCode = parentClipCode == ClipCode.Inside ? ClipCode.Inside : dp.glp.Camera.CalculateClipCode(hbb);
            // Off-screen: the children are released for this view, but this node keeps its own
            // data.
            if (clipCode == ClipCode.Outside)
            {
                this.clearChildren(dp);
                return;
            }
            markOnScreen(dp);

            // Small enough on screen: all four quadrants are drawn (15 = bits 0 to 3) and any
            // children are released.
            if (!splitRequired(dp))
            {
                drawThis(dp, 15);
                this.clearChildren(dp);
                return;
            }

            if (children == null)
                children = GetChildrenTileCoordinates();

            int cc = 0;
            int okcount = 0;
            int invalid = 0;

            // Each child that is not ready sets bit i in cc so the parent covers that quadrant.
            // For example, if children 1 and 3 are still empty, cc = 2 + 8 = 10 and the parent
            // draws quadrants 1 and 3.
            for (int i = 0; i < children.Length; i++)
            {
                var res = children[i].preparePixels(dp);

                if (res == NodeStatus.ready)
                {
                    okcount++;
                    children[i].draw(dp, clipCode);
                }
                else
                {
                    if (res == NodeStatus.invalid)
                        invalid++;

                    cc |= 1 << i;
                }
            }

            // No child has imagery, so the parent is drawn whole.
            if (invalid == 4)
            {
                drawThis(dp, 15);
                return;
            }

            // Every child was either drawn or invalid, and this server does not want parents
            // covering missing tiles, so invalid quadrants stay blank.
            if (okcount + invalid == 4 && !this.settings.currentServer.parentsCoverForNonExistingTiles())
                return;

            // Otherwise the parent fills the quadrants of children that are still loading or
            // invalid.
            if (cc != 0)
                drawThis(dp, cc);
        }

        /// <summary>
        /// The children array is discarded only when all four children were freed; if any is still
        /// shown in another view, the array is kept.
        /// </summary>
        protected void clearChildren(BGDrawParams dp)
        {
            if (children == null)
                return;
            int numcleared = 0;
            foreach (var ch in this.children)
            {
                if (ch.clear(dp)) ++numcleared;
            }
            if (numcleared == 4)
                children = null;
        }

        /// <summary>
        /// Reports whether this node can be drawn now. A ready node uploads its pixels to a GL
        /// texture the first time it is used after loading or after clear deleted the texture. An
        /// empty node is added to dp.prepareList on every call while it stays empty. Exceptions are
        /// swallowed and the current status is returned.
        /// </summary>
        public NodeStatus preparePixels(BGDrawParams dp)
        {
            try
            {
                // An invalidImageHash of 0 turns this check off.
                if(this.settings.currentServer.invalidImageHash != 0 && imagehash == this.settings.currentServer.invalidImageHash)
                    return NodeStatus.invalid;
                if (myStatus == NodeStatus.ready)
                {
                    if (!textureid.isValid())
                    {
                        textureid.genTexture();
                        CaltaTec.eGl.BindTexture2D(textureid.ID);
                        CaltaTec.eGl.Texture2DWrap((CaltaTec.eGl.eTextureWrapMode)OpenTK.Graphics.OpenGL.TextureWrapMode.ClampToEdge);
                        CaltaTec.eGl.Texture2DMinMagFilter((CaltaTec.eGl.eTextureMinFilter)OpenTK.Graphics.OpenGL.TextureMinFilter.Linear);
                        CaltaTec.eGl.TexImage2DAlpha(w, h, pixels);
                    }
                    return myStatus;
                }
                else if (myStatus == BGNode.NodeStatus.empty)
                {
                    dp.prepareList.Add(this);
                    return myStatus;
                }
            }
            catch (Exception)
            {

            }
            return myStatus;
        }

        protected void drawThis(BGDrawParams dp, int coverCode)
        {
            if (dp == null) return;
            // Nodes whose level is past the end of the per-level counters in nodesDrawn are not
            // drawn.
            if (level >= dp.nodesDrawn.Length || atriangleSets.Length < 4) return;

            GLParameters glp = dp.glp;
            dp.nodesDrawn[level]++;
            EVector3D eyeenz = glp.Camera.TargetENZ_cm;
            List<ushort[]> tlist = getTriangleSetsToDraw(coverCode);

            CaltaTec.eGl.BindTexture2D(textureid.ID);
            CaltaTec.eGl.PushMatrix();
            // Vertices are stored relative to the box centre, so translating by the centre minus
            // the camera target keeps the float coordinates small near the eye.
            CaltaTec.eGl.glTranslate(bb_cm.Center - eyeenz);
            CaltaTec.eGl.DrawTriangleSets(avertices_cm, atexCoords, tlist);
            CaltaTec.eGl.PopMatrix();
        }

        /// <summary>
        /// For example, coverCode 15 returns all four sets and 5 returns sets 0 and 2.
        /// </summary>
        List<ushort[]> getTriangleSetsToDraw(int coverCode)
        {
            List<ushort[]> tlist = new List<ushort[]>(4);
            for (int c = 0; c < 4; c++)
            {
                if ((coverCode & (1 << c)) != 0)
                    tlist.Add(atriangleSets[c]);
            }
            return tlist;
        }

        /// <summary>
        /// Splits when the tile's longest edge projects to more than twice the server tile size.
        /// With 256 px tiles, a box spanning more than 512 px on screen is split.
        /// </summary>
        protected virtual bool splitRequired(BGDrawParams dp)
        {
            EBoundingBox bb_cm = GetBoundingBox(dp.z);
            EVector3D c = bb_cm.Center;
            double side_cm = bb_cm.LongestEdge();
            if(dp.glp.Camera.Display2D && _parent!=null)
            {
                //If you use a 2d camera for a 2d tileset, the parents size is twice as large so we need to subtract a level for some meaningful calculations.
                side_cm = _parent.GetBoundingBox(dp.z).LongestEdge() / 2;
            }
            double screenSize_px = dp.glp.Camera.ScreenSize_px(side_cm, c);

            return screenSize_px > settings.currentServer.getTileSize_px() * 2;
        }

        /// <summary>
        /// Returns null unless the node is ready. Otherwise it writes z into the node's own bb_cm
        /// and returns that same instance, so every caller sees the last z set.
        /// </summary>
        public EBoundingBox GetBoundingBox(double z)
        {
            if (myStatus != NodeStatus.ready)
                return null;

            //update Z for the bounding box with the provide Z value.
            bb_cm.zmin = z;
            bb_cm.zmax = z;

            return bb_cm;
        }

        protected string getLabel()
        {
            return level.ToString() + "," + tx.ToString() + "," + ty.ToString();
        }

        /// <summary>
        /// Cache files are named cacheFolder\level,tx,ty.png, or take the WMS server's own name
        /// plus .png. The file is read when the current server uses the cache and the file exists;
        /// otherwise the tile comes from the server and may be saved there. Any exception is logged
        /// and marks the node invalid.
        /// </summary>
        public virtual void wPrepare(BGMapServer server, bool subtractBoundingBoxCenterFromVertices = true)
        {
            try
            {
                string fullFilename = settings.cacheFolder + "\\" + level.ToString() + "," + tx.ToString() + "," + ty.ToString();
                if (server is WMSserver wmsserver)
                {
                    fullFilename = wmsserver.GetFilenameForWMSmap(level, tx, ty);
                }
                fullFilename += ".png";
                System.Drawing.Bitmap bmap = null;

                if (this.settings.currentServer.useCache() && File.Exists(fullFilename))
                {
                    bmap = Alvetro.Utils.EUtil.ImageFromFile(fullFilename);
                }
                else
                {
                    bmap = this.settings.currentServer.loadTile(level, tx, ty);

                    // A null tile from the server means there is no imagery; the node becomes
                    // invalid and no mesh is built.
                    if (bmap == null)
                    {
                        myStatus = NodeStatus.invalid;
                        return;
                    }
                    if (this.settings.currentServer.cacheImages)
                    {
                        bmap.Save(fullFilename, ImageFormat.Png);
                    }
                }
                Bitmap = bmap;
                this.pixels = Alvetro.Utils.EUtil.getPixelsFromBitmap(bmap, out this.w, out this.h);
                // The hash is computed on the raw image so it can be compared with the server's
                // invalid-image hash.
                this.imagehash = Alvetro.Utils.EUtil.getArrayHash(this.pixels);

                if (settings.burnGridToTiles)
                {
                    this.pixels = burnGridToTiles(this.pixels, this.w, this.h);
                }

                int griddiv = settings.griddiv;
                // iMap gives the vertex index of each point of the (griddiv+1) by (griddiv+1)
                // grid, with -1 for grid points that have no vertex. griddiv 16 gives 289 entries.
                List<Int32> iMap = new List<int>((griddiv + 1) * (griddiv + 1));
                List<EVector2D> points = new List<EVector2D>();
                List<EVector2D> texcoords = new List<EVector2D>();
                settings.currentServer.buildTriangles(tx, ty, level, griddiv, settings.geo, points, texcoords, iMap);
                // The box is built before converPointsToArray3D, which reads its centre.
                bb_cm = new EBoundingBox();
                bb_cm.Add(points);
                // The mesh is flat; draw later replaces z through GetBoundingBox.
                bb_cm.zmin = 0;
                bb_cm.zmax = 0;

                List<ushort[]> triangulation = calculateChildTriangleSets(iMap, griddiv);
                avertices_cm = converPointsToArray3D(points, subtractBoundingBoxCenterFromVertices);
                atexCoords = converPointsToArray2D(texcoords);
                atriangleSets = triangulation.ToArray();

                // Ready is set last, so a failure partway through never leaves a half-built node
                // marked ready.
                myStatus = NodeStatus.ready;
            }
            catch (Exception e)
            {
                // Logging is posted through MF_BeginInvoke rather than done directly in this
                // method.
                GlobalSingleton.MF_BeginInvoke(delegate
                {
                    GlobalSingleton.LogError("Failed to prepare BGNode with this message: " + e?.ToString());
                });
                myStatus = NodeStatus.invalid;
            }
        }

        /// <summary>
        /// Works like wPrepare, but the image comes from the given server combined with the extra
        /// servers and their visibility flags, and the cache name depends on them too. The cache
        /// check still consults settings.currentServer. Vertices are always centred, and failures
        /// set invalid without logging.
        /// </summary>
        public virtual void wPrepareForMultipleServers(BGMapServer server, List<ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
            try
            {
                string fullFilename = server.GetFilenameForMultipleServers(level, tx, ty, extraServers, extraServersVisibility);
                fullFilename += ".png";
                System.Drawing.Bitmap bmap = null;

                if (this.settings.currentServer.useCache() && File.Exists(fullFilename))
                {
                    bmap = Alvetro.Utils.EUtil.ImageFromFile(fullFilename);
                }
                else
                {
                    bmap = server.loadTileFromMultipleServers(level, tx, ty, extraServers, extraServersVisibility);

                    if (bmap == null)
                    {
                        myStatus = NodeStatus.invalid;
                        return;
                    }
                    if (this.settings.currentServer.cacheImages)
                    {
                        bmap.Save(fullFilename, System.Drawing.Imaging.ImageFormat.Png);
                    }
                }
                Bitmap = bmap;
                this.pixels = Alvetro.Utils.EUtil.getPixelsFromBitmap(bmap, out this.w, out this.h);
                this.imagehash = Alvetro.Utils.EUtil.getArrayHash(this.pixels);

                if (settings.burnGridToTiles)
                {
                    this.pixels = burnGridToTiles(this.pixels, this.w, this.h);
                }

                int griddiv = settings.griddiv;
                List<Int32> iMap = new List<int>((griddiv + 1) * (griddiv + 1));
                List<EVector2D> points = new List<EVector2D>();
                List<EVector2D> texcoords = new List<EVector2D>();
                settings.currentServer.buildTriangles(tx, ty, level, griddiv, settings.geo, points, texcoords, iMap);
                bb_cm = new EBoundingBox();
                bb_cm.Add(points);
                bb_cm.zmin = 0;
                bb_cm.zmax = 0;

                List<ushort[]> triangulation = calculateChildTriangleSets(iMap, griddiv);
                avertices_cm = converPointsToArray3D(points, true);
                atexCoords = converPointsToArray2D(texcoords);
                atriangleSets = triangulation.ToArray();

                myStatus = NodeStatus.ready;
            }
            catch (Exception)
            {
                myStatus = NodeStatus.invalid;
            }
        }

        /// <summary>
        /// Split the indexMap, griddiv+1 x griddiv+1 grid of indices that define a triangulation of the terrain with the same resolution as the tile,
        /// into four child triangulations.
        /// </summary>
        /// <param name="indexMap">Map from points to integer indices</param>
        /// <param name="griddiv">The griddiv is the number of grid squares per side in the tile.</param>
        /// <returns>Four lists of unsigned 16-bit integers that define the triangulations.</returns>
        static List<ushort[]> calculateChildTriangleSets(List<int> indexMap, int griddiv)
        {
            List<ushort[]> setlist = new List<ushort[]>();
            // With griddiv 16, each pass covers 8 by 8 cells, giving up to 64 cells and 384
            // indices.
            int griddiv2 = griddiv / 2;
            for (int pass = 0; pass < 4; pass++)
            {
                List<ushort> triangleSet = new List<ushort>();
                int s, e, w, n;
                // Bit 1 of pass selects the lower y half and bit 0 the upper x half: pass 0 is low
                // x and high y, 1 high x and high y, 2 low x and low y, 3 high x and low y. This
                // matches the child offsets in GetChildrenTileCoordinates.
                s = ((pass & 2) != 0 ? 0 : griddiv2);
                e = ((pass & 1) != 0 ? griddiv2 : 0);
                n = s + griddiv2;
                w = e + griddiv2;
                for (int y = s; y < n; y++)
                {
                    for (int x = e; x < w; x++)
                    {
                        int ind00 = indexMap[x + y * (griddiv + 1)];
                        // A cell touching any missing grid point (-1) is skipped entirely.
                        if (ind00 == -1) continue;
                        int ind10 = indexMap[(x + 1) + (y) * (griddiv + 1)];
                        if (ind10 == -1) continue;
                        int ind11 = indexMap[(x + 1) + (y + 1) * (griddiv + 1)];
                        if (ind11 == -1) continue;
                        int ind01 = indexMap[(x) + (y + 1) * (griddiv + 1)];
                        if (ind01 == -1) continue;

                        // Two triangles per cell, (00,11,01) and (00,10,11), share the 00 to 11
                        // diagonal.
                        triangleSet.Add((ushort)ind00);
                        triangleSet.Add((ushort)ind11);
                        triangleSet.Add((ushort)ind01);
                        triangleSet.Add((ushort)ind00);
                        triangleSet.Add((ushort)ind10);
                        triangleSet.Add((ushort)ind11);
                    }
                }
                setlist.Add(triangleSet.ToArray());
            }
            return setlist;
        }

        /// <summary>
        /// Debug overlay: a yellow border, a yellow ellipse inset 10 px, and the level,tx,ty label
        /// in white on black at the top left. Returns a new pixel array of the resulting image.
        /// </summary>
        int[] burnGridToTiles(int[] pixels, int w, int h)
        {
            Bitmap bmap = Alvetro.Utils.EUtil.getBitmapFromPixels(pixels, w, h);
            Graphics gfx = null;
            try
            {
                // If Graphics.FromImage throws for this bitmap, it is copied onto a new bitmap and
                // that copy is drawn on instead.
                gfx = Graphics.FromImage(bmap);
            }
            catch (Exception)
            {
                Bitmap bm = new Bitmap(bmap.Width, bmap.Height);
                gfx = Graphics.FromImage(bm);
                gfx.DrawImage(bmap, 0, 0);
                bmap = bm;
            }
            int cw = bmap.Width;
            int ch = bmap.Height;

            // The font grows 12 points per 256 px of width, with a floor of 7: 512 px gives 24,
            // 128 px gives 6, raised to 7.
            int fsize = cw * 12 / 256;
            if (fsize < 7) fsize = 7;
            Font font = new Font("Arial", fsize);
            string s = getLabel();
            gfx.DrawRectangle(Pens.Yellow, new Rectangle(0, 0, cw - 1, ch - 1));
            Rectangle r = new Rectangle(0, 0, cw - 1, ch - 1);
            r.Inflate(-10, -10);
            Pen p = new Pen(Brushes.Yellow, 3);
            gfx.DrawEllipse(p, r);
            SizeF ssize = gfx.MeasureString(s, font);
            gfx.FillRectangle(Brushes.Black, 1, 1, ssize.Width, ssize.Height);
            gfx.DrawString(s, font, Brushes.White, 1, 1);
            pixels = Alvetro.Utils.EUtil.getPixelsFromBitmap(bmap, out w, out h);
            return pixels;
        }

        /// <summary>
        /// bb_cm must already be set, because its centre is read even when the flag turns the
        /// subtraction off.
        /// </summary>
        protected float[] converPointsToArray3D(List<EVector2D> list, bool subtractBoundingBoxCenter = true)
        {
            float[] v = new float[list.Count * 3];
            double centerx = this.bb_cm.Center.x;
            double centery = this.bb_cm.Center.y;

            if (!subtractBoundingBoxCenter)
            {
                centerx = 0;
                centery = 0;
            }
            int j = 0;
            for (int i = 0; i < list.Count; i++)
            {
                v[j++] = (float)(list[i].x - centerx); v[j++] = (float)(list[i].y - centery); v[j++] = 0;
            }
            return v;
        }

        protected float[] converPointsToArray2D(List<EVector2D> list)
        {
            float[] v = new float[list.Count * 2];
            int j = 0;
            for (int i = 0; i < list.Count; i++)
            {
                v[j++] = (float)(list[i].x);
                v[j++] = (float)(list[i].y);
            }
            return v;
        }

        /// <summary>
        /// Collects hashes in preorder; a node that is not ready stops the descent, so its children
        /// are never visited.
        /// </summary>
        internal void collectImageHashes(List<int> hashes)
        {
            if (this.myStatus != NodeStatus.ready)
                return;

            hashes.Add(this.imagehash);

            if (this.children != null)
            {
                for (int i = 0; i < 4; i++)
                {
                    this.children[i].collectImageHashes(hashes);
                }
            }
        }
    }
}
