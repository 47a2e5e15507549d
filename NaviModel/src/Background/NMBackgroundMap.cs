/*
 * Shows a tile-server background map as a project-tree node and keeps the list of available tile
 * servers. Server definitions are read from *.ms.txt and *.wms.txt files in the program-data
 * MapServers folder, deduplicated by URL, and one of them is current. reset builds a
 * BGTreeSettings from the current server and a fresh BGNode quad-tree root; tile lookups,
 * invalid-tile hashing and statistics work from that root. Serialization stores opacity, drawing
 * height and the server file path, and on load reattaches to a matching local server when one
 * exists. Context-menu commands manage the server folder, the tile cache and the opacity.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Alvetro;
using NaviModel.ProjectTree;
using OpenTK.Graphics.OpenGL;
using SelroNor;
using System.Collections.Generic;
using System.IO;

using CaltaTec;
using Alvetro.Utils;
using Alvetro.Common.MGeometry;
using Alvetro.Common.Utils;
using Alvetro.Common.ESerializer;
using Alvetro.MGeodesy;

using Alvetro.GDAL;

namespace NaviModel.Background
{
	public class NMBackgroundMap : ENMSelectable  
	{
		public static string s_GetTypeName()
		{
			return "BASEMAP";
		}


		public override string GetTypeName()
		{
			return s_GetTypeName();
		}
		
 
        /// <summary>
        /// Passed to BGTreeSettings on reset. It can be edited only in test versions and is part of
        /// the dirty check.
        /// </summary>
        private int griddiv = 16;
		
		
		private BGNode root;
		private BGTreeSettings settings;
		private bool quadStatistics;
        private bool burnGridToTiles;
		private bool polygonOutline;
        /// <summary>
        /// Percentage from 0 to 100, defaulting to 100. It is changed by the opacity slider and
        /// saved with the project.
        /// </summary>
        private double opacity_pct = 100;


		/// <summary>
		/// After init it is servers[0], the default server, unless the user or a loaded project
		/// picks another. A server without urlcode means nothing is drawn.
		/// </summary>
		private BGMapServer currentServer;
		/// <summary>
		/// Height of the drawing plane in metres. Picking converts it to centimetres by multiplying
		/// by 100.
		/// </summary>
		private double drawz_m;
        List<BGMapServer> servers;
		private int numStarted;
		/// <summary>
		/// Counts tile preparations still pending. The wprepare methods decrement it, and IsLoading
		/// is true while it is non-zero.
		/// </summary>
		private int numLoading;

        // Used for sorting the background map nodes, after level
        private class ViewSort : IComparer<BGNode>
        {
            #region IComparer<BGNode> Members

            public int Compare(BGNode x, BGNode y)
            {
                // Sorts ascending by level, so coarser nodes come before finer ones.
                int res = x.level.CompareTo(y.level);
                return res;
            }

            #endregion
        }

        #region background maps serialization and creation
		public NMBackgroundMap()
		{
			EModel.Name = "Background Map";
			// init reads the server folders, so constructing a map touches the file system.
			init();
		}

		public override string GetFileExtension()
		{
			return MapsManager.fileExtension;
		}

		public override string GetFileName()
		{
			// Returns the name without its extension, for example "osm" for "...\\osm.ms.txt".
			return Path.GetFileNameWithoutExtension(selFileInfo.filepath);
		}

		protected override string GetSaveFolderName()
		{
			return MapsManager.savefolder;
		}

		protected override bool DoFileSave(string absolutePath)
		{
			// Saving this node writes the current server definition, not the tile data.
			return currentServer.saveAs(absolutePath);
		}



		public string getSelectedServer()
		{
			return currentServer.name;
		}





		public bool IsLoading()
		{
			return numLoading != 0;
		}

		#endregion

		#region mouse and maps interaction


		public override TouchedObject GetMouseTouchPoint(GLParameters glp)
        {
            // Picking uses a horizontal plane through the camera target's x and y at the drawing
            // height in cm. The mouse ray is intersected with it, and a miss yields no touch
            // point.
            EVector3D pt = new EPlane(new EVector3D(glp.Camera.TargetENZ_cm) { z = drawz_m * 100 }, new EVector3D(0, 0, 1)).rayIntersection(
                glp.Camera.MouseRaySource,
                glp.Camera.MouseRayDirection, false);

    	    if (pt == null){ return null; }

    	        return new TouchedObject(pt, this, null);
        }
        #endregion

        #region gui settings
		//	gui settings
		//	----------------------------------------

		public override void ExposeGui(AutoControl.Handler v)
		{
			base.ExposeGui(v);
			v.Section("Tile Server");
			// Picking in the combo replaces currentServer directly through the ref.
			v.Combo("Server", ref currentServer, servers);
			v.String("URL", currentServer.urlcode);
			v.String("Comment", currentServer.comment);
			v.String("Cache", currentServer.getCacheFolder());
			v.String("Invalid tile hash", currentServer.invalidImageHash.ToString());		
			
			// Debug switches appear only in test versions.
			if (DataModel.IsTestVersion())
			{
				v.Section("DEBUGGING");
				v.Check("Burn Tile Grid", ref burnGridToTiles);
				v.Check("Polygon Outline", ref polygonOutline);
				v.Int("Node Grid Size", ref griddiv);
				v.Check("Quad Statistics", ref quadStatistics);
			}
		}

		#endregion

		#region tile server settings

		public static string getBackgroundMapsCacheRootFolder()
		{
			return EUtil.GetProgramDataFolder() + "\\TileCache";
		}
		public static string getBackgroundMapsServerFolder()
		{
			return EUtil.GetProgramDataFolder() + "\\MapServers";
		}
		
		private void init()
		{
            // Both folders are created before readServerList so that the file listing and the
            // caches have somewhere to live.
            System.IO.Directory.CreateDirectory(getBackgroundMapsServerFolder());
			System.IO.Directory.CreateDirectory(getBackgroundMapsCacheRootFolder());
			servers = readServerList();
			// removeDoublets keeps the first occurrence of each URL, so index 0 is always the
			// default server added first by readServerList.
			removeDoublets(servers);
			
			// Calling init again, from the refresh commands, also resets the selection to the
			// default server.
			currentServer = servers[0];
			reset();
		}

		private static void prepareCaches(List<BGMapServer> v)
		{
			for (int i = 0; i < v.Count; i++)
			{
				v[i].prepareCache();
			}
		}

        internal void RepaintBGmapFromRoot()
        {
            // Rebuilds only the root node with the existing settings, dropping every tile held by
            // the old tree without touching server or cache.
            root = new BGNode(0, 0, 0, settings);
            Refresh();
            GlobalSingleton.updateAllViews(this);
        }

		//	called when settings change, new quad tree is created
		internal void reset()
		{
			// A server with no URL clears settings and root. GetBGNode then returns null, and
			// nothing is drawn.
			if (currentServer.urlcode == null) { settings = null; root = null; return; /*nothing to show*/}
			(currentServer as BackgroundMap.WMSserver)?.Init();

			settings = new BGTreeSettings();
			settings.geo = GlobalSingleton.DataModel.GetGeodesy();			
			settings.currentServer = currentServer;
			settings.burnGridToTiles = burnGridToTiles;
			settings.griddiv = griddiv;

			// The cache is prepared before its folder is read into the settings.
			prepareCaches(new List<BGMapServer> { currentServer });

			settings.cacheFolder = currentServer.getCacheFolder();

			root = new BGNode(0, 0, 0, settings);

            // Child nodes are cleared only when the current server is not a multiple server.
            if (!BGMapServer.CheckIfItIsAMultipleServer(currentServer))
            {
                m_Children.Clear();
            }

            Refresh();
			GlobalSingleton.updateAllViews(this);
		}

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			base.Serialize(ser);
			
			// Older projects without "Opacity" load as fully opaque (100).
			ser.SerializeDouble(ref opacity_pct, "Opacity", 100);
			ser.SerializeDouble(ref drawz_m, "DrawingPlaneZ");

			string s;

			if(ser.IsSaving())
			{
				// Server settings are written when saving; when loading they are read further
				// down, into whichever server is chosen.
				BackgroundMap.WMSserver wmsserver = currentServer as BackgroundMap.WMSserver;
				currentServer.SerializeSettings(ser);
                if (wmsserver != null && wmsserver.extraSettings != null)
                {
					wmsserver.SerializeExtraSettings(ser);
				}

			}

			// When saving, this is the relative server file path; when loading, SerializeString
			// replaces it with the stored value.
			s = selFileInfo.GetRelativePath;
			ser.SerializeString(ref s, "File");

			if(ser.IsLoading())
			{
				BGMapServer projectServer;
				// A resolved path containing "wms", such as "...\\x.wms.txt", is treated as a WMS
				// server; any other path becomes a plain tile server.
				string f = PathTool.getAbsolutePath(DataModel.getProjectPath(), s);

				if (f.Contains("wms")) { 
						projectServer = new BackgroundMap.WMSserver(f);
				}else projectServer = new BGMapServer(f);

				// A local server equal to the project's is preferred, so the local cache folder
				// and settings are used.
				BGMapServer localServer = getSimilarLocalServer(projectServer);

				if (localServer == null)
				{
					// The project server is only added when no equal server exists, so the list
					// gains at most one entry per load.
					bool hasBeenLoaded = IfWMSserver_LoadSettings(ser, projectServer);

					//this server is unique! add it to the list
					servers.Add(projectServer);
					currentServer = projectServer;

					if (hasBeenLoaded == false)
						currentServer.SerializeSettings(ser);
				}
				else
				{ //the unique local server could be different than the project one
					bool hasBeenLoaded = IfWMSserver_LoadSettings(ser, localServer);

					currentServer = localServer;

					if (hasBeenLoaded == false)
						currentServer.SerializeSettings(ser);
                    // The project tree and views are told the node changed (queued for the timer).
                    Refresh();
				}

            }

        }

        /// <summary>
        /// Returns true only for WMS servers, after reading their settings and any extra settings.
        /// Callers then fall back to SerializeSettings for plain servers.
        /// </summary>
        private bool IfWMSserver_LoadSettings(Alvetro.Common.ESerializer.ESerializer ser, BGMapServer server)
        {
            BackgroundMap.WMSserver wmsserver = server as BackgroundMap.WMSserver;

            if (wmsserver != null)
            {

                if (wmsserver != null)
                {
                    wmsserver.SerializeSettings(ser);
                    if (wmsserver.extraSettings != null)
                        wmsserver.SerializeExtraSettings(ser);
                }

                return true;
            }

            return false;

        }
          
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			base.GetDynamicGrid(dgc);
			// The property names passed here, such as "opacity_pct" and "drawz_m", match the field
			// names of this class.
			dgc.addDouble("Opacity",  "opacity_pct", "%", 1, "Opacity of the map. If you want it transparent, select a value lower than 100. 0 is totally invisible, 100 is totally opaque.");
			dgc.addDoubleWithZUnit("Z", "drawz_m", 1, "");
			currentServer.LoadDynamicGrid(this, dgc);
            
			if (DataModel.IsTestVersion())
			{
				dgc.addCategory("DEBUGGING");
				dgc.addBool("Burn Tile Grid", "burnGridToTiles", "");
				dgc.addBool("Polygon Outline", "polygonOutline", "Gl.glPolygonMode( Gl.GL_FRONT_AND_BACK , Gl.GL_LINE ) / Gl.glPolygonMode( Gl.GL_FRONT_AND_BACK , Gl.GL_FILL )");
                dgc.addInt("Node Grid Size", "griddiv", "");
				dgc.addBool("Quad statistics", "quadStatistics", "");
			}
		}

		private bool isDirty()
		{
			// The geodesy string, the server description, the grid-burning flag and griddiv
			// together decide dirtiness. A change to any of them marks the node dirty.
			DirtyCheck dc = DirtyCheck.begin(this, "geodesy");
			string geodesyCheckString = "";
			SimpleGeodesy geodesy = GetDataModel().GetGeodesy();

			if (geodesy != null) { geodesyCheckString = geodesy.getDirtyCheckString(); }
			dc.add(geodesyCheckString);
			dc.add(currentServer != null ? currentServer.ToString() : "");
			dc.add(burnGridToTiles);
			dc.add(griddiv);	
			return dc.isDirty();
		}


        private List<bool> CheckExtraServersVisibility(List<BackgroundMap.ExtraTMSserver> extraServers)
        {
            // The result is parallel to extraServers: entry i holds the visibility of
            // extraServers[i].
            List<bool> extraServersVisibilities = new List<bool>(extraServers.Count);

            foreach (var extraServer in extraServers)
            {
                if (extraServer.IsVisible())
                    extraServersVisibilities.Add(true);
                else
                    extraServersVisibilities.Add(false);

            }

            return extraServersVisibilities;

        }
		#endregion

        #region statistics 

		private static void addStatisticsMessage(BGDrawParams dp)
		{
			// Finds the last level that drew any node, stopping at level 0. For example,
			// nodesDrawn [1,4,0,0] reports levels 0 and 1 and a total of 5.
			int lastLevel = dp.nodesDrawn.Length - 1;
			for (; lastLevel > 0; lastLevel--)
			{
				if (dp.nodesDrawn[lastLevel] > 0) break;
			}

			int count = 0;
			for (int i = 0; i <= lastLevel; i++)
			{
				count += dp.nodesDrawn[i];
				dp.glp.AddDebugMessage("nodesdrawn " + i + "=" + dp.nodesDrawn[i]);
			}
			dp.glp.AddDebugMessage("total =" + count);
		}
        #endregion 

		#region wPrepare
		private void wprepare(BGNode n, BGMapServer server)
		{
			n.wPrepare(server, true);
            // Interlocked keeps the counter consistent if several preparations finish at once.
            // Views are then refreshed to show the new tile.
            Interlocked.Decrement(ref numLoading);
            GlobalSingleton.updateAllViews(this);
		}

        private void wprepareForMultipleServers(BGNode n, BGMapServer server, List<BackgroundMap.ExtraTMSserver> extraServers, List<bool> extraServersVisibility)
        {
			n.wPrepareForMultipleServers(server, extraServers, extraServersVisibility);
            Interlocked.Decrement(ref numLoading);
            GlobalSingleton.updateAllViews(this);
        }

        #endregion

		#region WGS84 conversions

		/// <summary>
		/// Maps longitude linearly and latitude through the Mercator projection to [0,1]. For
		/// example, lon 90 gives 90/180 = 0.5, then 0.75; lat 0 gives ln(tan(pi/4)) = 0, then 0.5.
		/// </summary>
		public static double[] WGS84toRootUV(double lon, double lat) //return root normalized coordinates [0, 1]
		{

			double lon_deg = lon/180.0;
			double lat_deg = ((Math.Log(Math.Tan((90.0 + lat) * Math.PI / 360.0)) / (Math.PI / 180.0))) / 180.0;

			lat_deg = (lat_deg * 0.5 + 0.5);
			lon_deg = (lon_deg * 0.5 + 0.5);
			double[] coor = rootUV2WGS84(lon_deg, lat_deg);
			double testerrlon = Math.Abs(coor[0] - lon);
			double testerrlat = Math.Abs(coor[1] - lat);

			return new double[]{lon_deg, lat_deg};
		}

		/// <summary>
		/// Inverse of WGS84toRootUV. For example, y 0.5 gives 0, and 57.29...*(2*atan(e^0) - pi/2)
		/// = 0 degrees latitude.
		/// </summary>
		public static double[] rootUV2WGS84(double x, double y)//from root normalized coordinates [0, 1] to WGS84
		{
			y = y * 2 - 1;
			x = x * 2 - 1;

			double lon = x * 180;
			double lat = y * 180;

			lat =  57.29577951308232/*180/Math.PI*/ * (2 * Math.Atan(Math.Exp((lat)*Math.PI /180)) - Math.PI/2);
			return new double[] { lon, lat};
		}

		public static double[] quadKey2rootuv(int level, long tx, long ty)
		{
			// den is 2^level. For level 2, tx 1 and ty 3, den is 4, x is 0.25 and y is 1 - 0.75 =
			// 0.25. Tile rows count from the top, while y counts from the bottom.
			double den = 1;

			for(int i = 0; i < level; i++)
			{
				den *= 2;
			}	

			double x = tx/den;
			double y = 1 - ty/den;

			return new double[]{x, y};
		}
		#endregion 

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			base.GetContextMenuItems(items);
			items.Add(new ToolStripSeparator());
			items.Add("Opacity Slider");
			items.Add(new ToolStripSeparator());

			items.Add("Manage Maps...");
			items.Add("Refresh Server List...");
			items.Add("Clear Cache...");
			items.Add("Identify Invalid Tiles");
			items.Add("Synchronize Cache...");
			items.Add("Refresh Map");
		}

		public override int OnContextMenuCommand(int nIndex)
		{
			// Each check consumes one index in the order the items were added, so at most one
			// command runs. The index comes back reduced by the seven commands handled here.
			nIndex = base.OnContextMenuCommand(nIndex);
			if (nIndex-- == 0)
			{
				onOpacitySlider();
			}

			if (nIndex-- == 0)
			{
				onManageMaps_new();
			}

			if (nIndex-- == 0)
			{
				onRefreshServerList();
			}

			if (nIndex-- == 0)
			{
				onClearCache();
			}

			if (nIndex-- == 0)
			{
				onIdentifyInvalidTiles();
			}

			if (nIndex-- == 0)
			{
				onSynchronizeCache();
			}

			if (nIndex-- == 0)
			{
				onRefreshMap();
			}



			return nIndex;
		}

		private void onRefreshMap()
		{
			reset();
		}

		private void onOpacitySlider()
		{
			// The slider runs from 0 to 100 and updates opacity and all views on every change, not
			// only when the window closes.
			SliderWindow sw = new SliderWindow(GetLabel() + " Opacity", 0, 100, (int)opacity_pct, false, "%", 1.0);
			sw.onSliderValueChanged += new SliderWindow.OnSliderValueChanged((index, val) =>
			{
				opacity_pct = val;
				GlobalSingleton.updateAllViews(this);
			});
			sw.Show(GlobalSingleton.MF);
		}

		//	select specific server
		public void selectServer(BGMapServer ss)
		{
			currentServer = ss;
			List<BGMapServer> servs = new List<BGMapServer>();
			servs.Add(currentServer);
			GlobalSingleton.LogMessage("Added Map: " + currentServer.urlcode);
            prepareCaches(servs);
			EModel.Name = currentServer.name;
			Refresh();
			Select(this);
		}

		public override ENMSelectable.ENMSelectableViewSettings getNewViewSettingsInstance()
		{
			ENMSelectableViewSettings r = base.getNewViewSettingsInstance();
			r.EModel.visible = false;
			return r;
		}

		//	clear cache from file system, then create empty cache (so future operations succeed)
		private void onClearCache()
		{
			string dir = "";

			dir = currentServer.getCacheFolder();
			if(dir == null) { EMessageBox.ShowError("No map selected" , "Clear Cache"); return; }

			// Show returns the button index, so 1 means Cancel.
			if (EMessageBox.Show(dir, "Clear Cache?", "OK|Cancel", Alvetro.Utils.MessageIcon.Question) == 1) { return; }

			try
			{
				// The folder is deleted recursively and then recreated empty, so later tile writes
				// still find it. reset then rebuilds the tree from the emptied cache.
				System.IO.Directory.Delete(dir, true);
                System.IO.Directory.CreateDirectory(dir);
				reset();
			}
			catch(Exception e)
			{
				EMessageBox.ShowError(e.Message, "Couldn't clear cache!");
			}

		}

		private void onSynchronizeCache()
		{
			string caption = "Synchronize Cache";
			if (currentServer.urlcode == null) { EMessageBox.ShowError("No map selected", caption); return; }

			string remotecacheroot = EUtil.GetUserFolder("Choose remote TileCache folder", caption, "recentcacheroot");
			if (remotecacheroot == null) { return; }


			// Only a folder whose last name is "TileCache" is accepted as the remote root.
			if (Path.GetFileName(remotecacheroot) != "TileCache")
			{
				EMessageBox.ShowError("You must select a remote folder called TileCache", caption);
				return;
			}

			string localcacheroot = "";
			localcacheroot = currentServer.getCacheFolder();

			// The paths are compared case-insensitively to reject syncing the local cache onto
			// itself.
			if (remotecacheroot.ToLower() == localcacheroot.ToLower())
			{
				EMessageBox.ShowError("You cannot synchronize to your local cache. Please select a remote TileCache folder.", caption);
				return;
			}


			// The remote tiles live under a subfolder named by the server's cache ID, and the
			// server definition is saved next to them.
			string remoteCacheDir = remotecacheroot + "\\" + currentServer.getCacheID();
			if (!Directory.Exists(remoteCacheDir))
			{
				Directory.CreateDirectory(remoteCacheDir);
			}
			currentServer.saveInFolder(remoteCacheDir);

			// Only *.png tiles are compared, by file name alone.
			List<string> localTiles = new List<string>(Directory.GetFiles(localcacheroot, "*.png"));
			List<string> remoteTiles = new List<string>(Directory.GetFiles(remoteCacheDir, "*.png"));

			for (int i = 0; i < localTiles.Count; i++)
			{
				localTiles[i] = Path.GetFileName(localTiles[i]);
			}

			for (int i = 0; i < remoteTiles.Count; i++)
			{
				remoteTiles[i] = Path.GetFileName(remoteTiles[i]);
			}

			localTiles.Sort();
			remoteTiles.Sort();

			// Afterwards localTiles holds only names missing remotely and remoteTiles only names
			// missing locally. Both lists must already be sorted for the binary search.
			removeExisting(localTiles, remoteTiles);
			removeExisting(remoteTiles, localTiles);

			startCopy(localTiles, localcacheroot, remoteTiles, remoteCacheDir);
		}
		private void startCopy(List<string> localTiles, string localCacheDir, List<string> remoteTiles, string remoteCacheDir)
		{
			// Progress counts both directions together. For example, 3 local and 1 remote tile
			// give total 4, and the first copy reports 0.25 and "1/4".
			int total = localTiles.Count + remoteTiles.Count;
			EUtil.ProgressFormShow("Synchronize Cache", "Copying files", delegate(ProgressForm.ThreadInfo t)
			{
				int copyCount = 0;
				for (int i = 0; i < localTiles.Count; i++)
				{
					EUtil.copy(localCacheDir + "\\" + localTiles[i], remoteCacheDir);
					copyCount++;
					t.onProgress(1.0 * copyCount / total, copyCount + "/" + total);
				}

				for (int i = 0; i < remoteTiles.Count; i++)
				{
					EUtil.copy(remoteCacheDir + "\\" + remoteTiles[i], localCacheDir);
					copyCount++;
					t.onProgress(1.0 * copyCount / total, copyCount + "/" + total);
				}

			}, true, delegate
			{
				// Button 1, "Open Folders", opens both cache folders.
				if (EMessageBox.Show(total + " tiles copied", "Synchronize Cache", "OK|Open Folders{folder}") == 1)
				{
					EUtil.OpenFolder(localCacheDir);
					EUtil.OpenFolder(remoteCacheDir);
				}
			}, GlobalSingleton.MF);
		}
		private void removeExisting(List<string> from, List<string> to)
		{
			//equality of these 2 lists is found with binary search (lists must be sorted)
			//-remove elems present in both lists

			for (int i = from.Count - 1; i >= 0; i--)
			{
				// Iterating from the end keeps indexes still to visit valid after RemoveAt.
				// Removing from a sorted list keeps it sorted for the next search.
				int f = to.BinarySearch(from[i]);
				if (f >= 0)
				{
					from.RemoveAt(i);
					to.RemoveAt(f);
				}
			}
		}

		//	identify which map image is always used for invalid tiles
		private void onIdentifyInvalidTiles()
		{
			if (root == null) { return; }
			// With a hash already registered, this command instead offers to reset it to 0 and
			// save the server.
			if (currentServer.invalidImageHash != 0)
			{
				if (EMessageBox.Show("A hash-code for invalid tiles was already registered for this server", "Identify Invalid Tiles", "Reset|Cancel") == 1) { return; }
				currentServer.invalidImageHash = 0;
				currentServer.saveLocally();
				Refresh();
				return;
			}

			List<int> arr = new List<int>();
			root.collectImageHashes(arr);

			// At least two tile hashes are needed before any can repeat.
			if (arr.Count < 2) { return; }

			arr.Sort();

			// Finds the most frequent hash in the sorted list. For example, [3,3,7,7,7,9] gives
			// runs of 2, 3 and 1, so minId is 7 and maxVal 3. Ties keep the smaller hash because
			// the comparison is strict.
			int minId = 0, maxVal = 0, testNum = 1;
			for(int i = 1; i < arr.Count; i++)
			{
				if (arr[i] == arr[i-1]) { testNum ++; } 
				else 
				{
					if (testNum > maxVal) { maxVal = testNum; minId = arr[i-1]; }
					testNum = 1;
				}
			}
			if (testNum > maxVal) { maxVal = testNum; minId = arr[arr.Count - 1]; }

			if (maxVal < 2) { EMessageBox.ShowError("Didn't find any two identical tile images in the view", "Identify Invalid Tiles"); return; }
			
			if (EMessageBox.Show(maxVal.ToString() + " maps in the view had the same hash code " + minId.ToString() + ". NaviModel can save this hash value in the map server file to always identify this as an invalid map tile.", "Identify Invalid Tiles", "Save and apply|Cancel") == 1) { return; }
			currentServer.invalidImageHash = minId;
            currentServer.saveLocally();

            Refresh();
		}

		//	projects will have a server, but without a cache folder
		//	retry to see if we already have the current server name in any folder
		private BGMapServer getSimilarLocalServer(BGMapServer projectServer)
		{
			foreach(BGMapServer localServer in servers)
			{
                // Matching uses the server's equals method, and the first equal entry in the list
                // wins.
                if (localServer.equals(projectServer)) { return localServer; }
			}
			return null;
		}

		//	read server list from server folder again
		private void onRefreshServerList()
		{
			init();
			Refresh();
		}

		//	read server definitions from the server folder
		public static List<BGMapServer> readServerList()
		{
            List<BGMapServer> r = new List<BGMapServer>();
            // A default server always sits at index 0, ahead of any file-based servers.
            r.Add(new BGMapServer());
            string root = NMBackgroundMap.getBackgroundMapsServerFolder();
			if (!Directory.Exists(root)) { Directory.CreateDirectory(root); }

			string[] filenames = Directory.GetFiles(root, "*.ms.txt");
			foreach(string filename in filenames)
			{
				BGMapServer server = new BGMapServer(filename);
				r.Add(server);
			}

			filenames = Directory.GetFiles(root, "*.wms.txt");
			foreach (string filename in filenames)
			{
				BackgroundMap.WMSserver server = new BackgroundMap.WMSserver(filename);
				r.Add(server);
			}

			return r;
		}

		//	create new server definition for ETOPO1 if not already in file system
		private static void ensureETOPO1()
		{
			string testname = NMBackgroundMap.getBackgroundMapsServerFolder() + "\\ETOPO1.ms.txt";
			if (File.Exists(testname)) { return; }
			BGMapServer ss = new BGMapServer();
			ss.name = "ETOPO1";
			ss.urlcode = "http://maps.ngdc.noaa.gov/arcgis/rest/services/web_mercator/etopo1_hillshade/MapServer/tile/[z]/[y]/[x]";
			ss.comment = 
@"Amante, C. and B. W. Eakins, ETOPO1 1 Arc-Minute Global Relief Model: Procedures, Data Sources and Analysis. NOAA Technical Memorandum NESDIS NGDC-24, 19 pp, March 2009.";
			ss.saveAs(testname);
		}


		//	remove servers from the list when urlcode already exists
		private static void removeDoublets(List<BGMapServer> v)
		{
			// Keys are lower-cased URLs, so "A" and "a" are duplicates. i-- re-examines the index
			// after a removal, and only the first server with a null urlcode survives.
			List<string> work = new List<string>();
			for (int i = 0; i < v.Count; i++)
			{
				string s = null;
				if (v[i].urlcode != null) { s = v[i].urlcode.ToLower(); }
				if (work.Contains(s)) { v.RemoveAt(i--); continue; }
				work.Add(s);
			}
		}

		private void onManageMaps_new()
		{
			int choice = EMessageBox.Show("Background map servers are listed in the MapServers directory. To edit your list, manage the files in this directory.",
				"Manage Background Maps",
				"Open Maps Folder{folder}|Show Help{.chm}|Cancel"
			);
			// The buttons are 0 to open the folder, 1 for help and 2 to cancel.
			if (choice == 2) { return; }
			if (choice == 1) { GlobalSingleton.DataModel.ShowHelp("tile_map_servers.htm"); return; }

			if (EUtil.OpenFolder(getBackgroundMapsServerFolder()))
			{
				choice = EMessageBox.Show("When you are done editing the background maps folder, you can refresh the server list.",
					"Manage Background Maps",
					"Refresh server list|Cancel"
				);
    			if (choice == 1) { return; }
    			// Rereading the list also returns the selection to the default server.
    			init();
			}

		}

		//	for showing tile near mouse cursor
		public BGNode GetBGNode(int level, long tx, long ty)
		{
			// reset can leave settings null when the server has no URL, and then no node is
			// returned.
			if (settings == null) { reset(); }
			if (settings == null) { return null; }
			// A fresh node is built and prepared on the calling thread for each request; it is not
			// taken from the root tree.
			BGNode r = new BGNode(level, tx, ty, settings);
			r.wPrepare(settings.currentServer, true);
			return r;
		}

		public double GetZ()
		{
			return drawz_m;
		}

		public double GetOpacity()
		{
			return opacity_pct;
		}
	}
}
