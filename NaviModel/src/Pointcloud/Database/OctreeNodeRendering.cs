/*
 * Keeps one octree node's GPU buffers, point selection and camera-coverage map, and recursively
 * walks its children for drawing, selection, picking, export and flag updates. Each frame, DrawGL
 * calls DrawOrNot to set needToDraw, draws the existing buffers, and releases them after a run of
 * hidden frames. RefreshNodes then re-uploads nodes that are still visible and have needRefresh
 * set. Selection methods edit selectedIndices, which hold indices into the node's own point
 * arrays, and set needRefresh so colors are rebuilt on the next refresh. UpdateBBoxes must run
 * first, because culling, picking and selection all read transformedCubicBBox_cm.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.BasicStructure;
using Alvetro.Common.MGeometry;
using Alvetro.Common.PointCloud;
using static Alvetro.Common.PointCloud.OctreeLoader;
using Alvetro.Utils;
using NaviModel.Pointcloud.Database.ColorModes;
using CaltaTec;
using static CaltaTec.ECamera;
using OpenTK.Graphics.OpenGL;
using static NaviModel.GlobalSingleton;

namespace NaviModel.Pointcloud.Database
{
	/// <summary>
	///     octree node subclass which has all the necessary data for rendering. Decoupling this from the base octree class
	///     aids in understanding the project and data structures.
	/// </summary>
	public class OctreeNodeRendering : OctreeNodeBasic
	{
		/// <summary>
		/// Set by DrawOrNot on every DrawGL call; RefreshNodes and CollectTouchedNodes skip the
		/// whole subtree while it is false.
		/// </summary>
		private bool needToDraw;
		/// <summary>
		/// Counts consecutive frames in which the node was hidden but still held buffers; reset to
		/// 0 when the node is drawn or its buffers are released.
		/// </summary>
		private int framesLimit;
		/// <summary>
		/// Built from cubicBBox by UpdateTransformedCubicBBox; frustum culling, screen-size tests,
		/// ray picking, polygon selection and profile tests all read this box rather than
		/// cubicBBox.
		/// </summary>
		private EBoundingBox transformedCubicBBox_cm;
		/// <summary>
		/// Taken from tightBBox at upload time, so the translation in DrawGL matches the center the
		/// vertices were built around, even if tightBBox changes later.
		/// </summary>
		private EVector3D tightBBoxCenterAtomic;
		/// <summary>
		/// Point count captured at upload, so DrawPoints uses the count that was actually stored in
		/// the buffers.
		/// </summary>
		private int pointsToDrawAtomic;

		/// <summary>
		/// Buffer IDs of 0 mean nothing is allocated; ValidBuffers checks only the vertex ID.
		/// </summary>
		VBOs vboSet = new VBOs();
		/// <summary>
		/// Indices into this node's point arrays; the sorted set keeps them ascending without
		/// duplicates, an order GetGlobalSelectedPoints_m depends on.
		/// </summary>
		private SortedSet<int> selectedIndices = new SortedSet<int>();
		/// <summary>
		/// Handed to CameraCoverageColorMode on each upload so that mode can color this node's
		/// points.
		/// </summary>
		public SortedDictionary<int, short> cameraColorization = new SortedDictionary<int, short>();

		public OctreeNodeRendering(string name) : base(name)
		{
		}

		#region Communication with Rendering system

		/// <summary>
		///     Bonds with the Rendering System in order to update point information.
		/// </summary>
		/// <param name="nodeInfo">Host container with point data.</param>
		public void StoreInfoInGPU(OcNodeInfo nodeInfo, ColorModes.PointcloudColorMode ColorMode)
		{
			// The upload is wrapped in a delegate for MF_BeginInvoke. A thrown exception is only
			// logged, not rethrown, and updateAllViews then runs only when the store succeeded.
			MF_BeginInvoke(new voidDel(() =>
			{
				try
				{
					StoreInfoInVBOs(vboSet, nodeInfo, ColorMode);
					updateAllViews();
				}
				catch (System.Exception e)
				{
					LogError(
						"Failed to store node info in GPU with this message: " + e.Message);
				}
			}));
		}

		#endregion

		#region Octree performance and culling

		/// <summary>
		/// Builds position and color arrays for this node and writes them into vboSet, creating the
		/// buffers on the first call and overwriting them on later calls.
		/// </summary>
		private void StoreInfoInVBOs(VBOs vboSet, OcNodeInfo nodeInfo, PointcloudColorMode colorMode)
		{
			tightBBoxCenterAtomic = tightBBox.Center;
			pointsToDrawAtomic = amountOfPoints;

			var bboxCenter = tightBBoxCenterAtomic * 0.01;
			// The coverage map has to be attached before GetPointsRGBA runs, so the color mode
			// reads this node's map and not one left by another node.
			HandlePotentialCameraCoverage(colorMode);
			// The tight-box center, scaled by 0.01, is passed so the GPU positions are produced
			// relative to it; DrawGL later translates by the unscaled center.
			var inGpuPoints = DatabaseUtil.GetGPUPoints(bboxCenter, nodeInfo);

			var colorInPoints = colorMode.GetPointsRGBA(nodeInfo, selectedIndices);

			// A vertex ID of 0 means no buffers exist yet, so new ones are created; otherwise the
			// existing IDs are refilled in place.
			if (vboSet.vertexBufferID == 0)
			{
				eGl.StoreVertexDataInGPU(ref vboSet.vertexBufferID, inGpuPoints, eGl.staticDraw);
				eGl.StoreVertexDataInGPU(ref vboSet.colorBufferID, colorInPoints, eGl.staticDraw);

			}
			else
			{
				eGl.UpdateVertexDataInGPU(vboSet.vertexBufferID, inGpuPoints, BufferUsageHint.StaticDraw);
				eGl.UpdateVertexDataInGPU(vboSet.colorBufferID, colorInPoints, BufferUsageHint.StaticDraw);

			}
			// Drops the attribute arrays from nodeInfo once colors have been built from them.
			nodeInfo.nodeAttInfo = null;
		}

		private void HandlePotentialCameraCoverage(PointcloudColorMode colorMode)
		{
			if (colorMode is CameraCoverageColorMode cameraCoverageColorMode)
				cameraCoverageColorMode.camerasVisit = cameraColorization;
		}

		/// <summary>
		///     releases the buffers from the gpu.
		/// </summary>
		public void DeleteBuffers()
		{
			// Deletes both buffers and zeroes their IDs so ValidBuffers turns false. It sets
			// needRefresh so the node uploads again when it becomes visible, then recurses into
			// every child whether or not this node had buffers.
			if (ValidBuffers())
			{
				int[] buffers =
				{
					vboSet.vertexBufferID,
					vboSet.colorBufferID
				};
				eGl.DeleteBuffers(2, buffers);
				vboSet.vertexBufferID = 0;
				vboSet.colorBufferID = 0;

				needRefresh = true;
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.DeleteBuffers();
			}
		}

		#endregion

		/// <summary>
		/// Returns false and leaves the selection untouched when the list has more entries than the
		/// node has points; only the count is compared. Duplicate entries collapse in the set.
		/// </summary>
		public bool SetSelectedIndices(List<int> source)
		{
			if (source.Count > amountOfPoints) return false;
			selectedIndices.Clear();
			foreach (var item in source)
			{
				selectedIndices.Add(item);
			}
			return true;
		}

		/// <summary>
		/// Gathers nodes whose box is hit by the ray, skipping a node and its whole subtree when it
		/// was not drawn or has no buffers. The box is inflated by camerDistance_cm / 1000, so a
		/// 5000 cm distance grows it by 5. An invalid box is not added, but its children are still
		/// tested.
		/// </summary>
		public override void CollectTouchedNodes(EVector3D source, EVector3D direction,
			List<OctreeNodeBasic> touchedNodes, double camerDistance_cm, IPCTransformation pcTransformation)
		{
			if (!needToDraw || !ValidBuffers()) return;

			var inflatedBbox = new EBoundingBox(transformedCubicBBox_cm);
			if (inflatedBbox.IsValid)
			{
				inflatedBbox.Inflate(camerDistance_cm / 1000d);
				if (!inflatedBbox.Intersects(source, direction)) return;
				touchedNodes.Add(this);
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.CollectTouchedNodes(source, direction, touchedNodes, camerDistance_cm, pcTransformation);
			}
		}

		public void GetAllSelectedIndices(Dictionary<string, List<int>> allSelectedIndices)
		{
			// Dictionary.Add throws if a node name is already a key, so the dictionary passed in
			// must not yet hold this subtree's names.
			allSelectedIndices.Add(name, selectedIndices.ToList());

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.GetAllSelectedIndices(allSelectedIndices);
			}
		}

		/// <summary>
		/// Lazily yields one record per visible point of this node, then the records of every
		/// descendant, since children are called with the default childrenIncluded. All of the
		/// node's records share one AttributesBuffer sized to its point count, and each record uses
		/// its point index as its slot.
		/// </summary>
		public IEnumerable<DatabaseRecord> GetAllGlobalPoints_m(IPCTransformation transformation,
			DatabasePipeline pcDatabase, OctreeLoader octreeLoader, bool childrenIncluded = true)
		{
			OcNodeInfo nodeInfo = octreeLoader.GetNodeInfoAppliedTransformation_m(this, transformation);

			double[] easting_m = nodeInfo.easting;
			double[] northing_m = nodeInfo.northing;
			double[] depth_m = nodeInfo.depth;
			byte[] visibilityFlags = nodeInfo.visibilityFlags;
			if (easting_m is null || northing_m is null || depth_m is null) yield break;

			var nodeAttInfo = nodeInfo.nodeAttInfo;
			var attInfo = pcDatabase.attributesInfo;

			int loop = easting_m.Length;
			int bufferLimit = 0;
			int rowStep = 0;
			// rowInfo is an ordered list of blocks whose Key is the blob ID and whose amount is
			// the block's point count; a point's blob and its offset within that blob are found by
			// walking these blocks.
			var elm = nodeInfo.rowInfo.ElementAt(rowStep++);

			AttributesBuffer attBuffer = new AttributesBuffer(loop, attInfo);
			for (int i = 0; i < loop; i++)
			{
				// Holds the current block's size and shadows the field of the same name. The
				// second condition in the loop below stops moving on once the next block would
				// reach past the last point, so the final block takes any remaining indices.
				int amountOfPoints = elm.Value.amount;
				// Moves to the next row block once the index reaches the current block's end. For
				// example, with a first block of 100 points, i = 100 gives bufferLimit 100 and
				// blobIndex 0.
				while (i >= bufferLimit + amountOfPoints && bufferLimit + amountOfPoints < loop)
				{
					bufferLimit += amountOfPoints;
					elm = nodeInfo.rowInfo.ElementAt(rowStep++);
					amountOfPoints = elm.Value.amount;
				}

				// Points flagged 1, which WriteInfo labels "rejected", are skipped but still keep
				// their buffer slot i.
				if (visibilityFlags[i] == 1) continue;

				var dbRecord = new DatabaseRecord(easting_m[i], northing_m[i], depth_m[i], attBuffer, i);
				dbRecord.nodeInternalID = internalID;
				dbRecord.nodeIndex = i;
				dbRecord.blobID = elm.Key;
				dbRecord.blobIndex = i - bufferLimit;
				foreach (var item in attInfo.Attributes_Excl_XYZ)
				{
					// Copies every attribute other than X, Y and Z from the node's per-name arrays
					// into the record at the same point index.
					item.SetValueAsDouble(dbRecord, nodeAttInfo[item.name][i]);
				}

				yield return dbRecord;
			}

			if (childrenIncluded)
			{
				foreach (OctreeNodeRendering node in children)
				{
					if (node == null) continue;
					var records = node.GetAllGlobalPoints_m(transformation, pcDatabase, octreeLoader);
					foreach (DatabaseRecord record in records)
					{
						yield return record;
					}
				}
			}
		}

		/// <summary>
		///     Collects global info of selected points within nodes. Can be used in children nodes as well.
		/// </summary>
		/// <param name="pcDatabase">Metadata and information of the point cloud model</param>
		/// <param name="allSelectedIndices">Container with all the selected points from each node.</param>
		/// <param name="childrenIncluded">If points from children are considered in this function.</param>
		/// <returns>IEnumerable with all global values of the points.</returns>
		public IEnumerable<DatabaseRecord> GetGlobalSelectedPoints_m(IPCTransformation transformation,
			DatabasePipeline pcDatabase, OctreeLoader octreeLoader, Dictionary<string, List<int>> allSelectedIndices,
			bool childrenIncluded = true)
		{
			OcNodeInfo nodeInfo = octreeLoader.GetNodeInfoAppliedTransformation_m(this, transformation);

			double[] easting_m = nodeInfo.easting;
			double[] northing_m = nodeInfo.northing;
			double[] depth_m = nodeInfo.depth;
			byte[] visibilityFlags = nodeInfo.visibilityFlags;

			if (easting_m is null || northing_m is null || depth_m is null) yield break;

			var nodeAttInfo = nodeInfo.nodeAttInfo;
			var attInfo = pcDatabase.attributesInfo;

			int bufferLimit = 0;
			int rowStep = 0;
			var elm = nodeInfo.rowInfo.ElementAt(rowStep++);
			int maxPoints = easting_m.Length;
			// Reads the node's indices from the dictionary passed in, not from selectedIndices,
			// and throws when the node's name is missing, so GetAllSelectedIndices is normally
			// called first. The block walk only moves forward, so idxs must be ascending, which
			// holds for lists built from the sorted set.
			var idxs = allSelectedIndices[name];

			AttributesBuffer attBuffer = new AttributesBuffer(idxs.Count, attInfo);
			// Counts only the records actually yielded, so the shared buffer slots stay dense; a
			// hidden selected point takes no slot.
			int ptIdx = 0;
			foreach (var idx in idxs)
			{
				int amountOfPoints = elm.Value.amount;
				while (idx >= bufferLimit + amountOfPoints && bufferLimit + amountOfPoints < maxPoints)
				{
					bufferLimit += amountOfPoints;
					elm = nodeInfo.rowInfo.ElementAt(rowStep++);
					amountOfPoints = elm.Value.amount;
				}
				if (visibilityFlags[idx] == 1) continue;

				var dbRecord = new DatabaseRecord(easting_m[idx], northing_m[idx], depth_m[idx], attBuffer, ptIdx);
				dbRecord.nodeInternalID = internalID;
				dbRecord.nodeIndex = idx;
				dbRecord.blobID = elm.Key;
				dbRecord.blobIndex = idx - bufferLimit;
				foreach (var item in attInfo.Attributes_Excl_XYZ)
				{
					item.SetValueAsDouble(dbRecord, nodeAttInfo[item.name][idx]);
				}

				ptIdx++;
				yield return dbRecord;
			}

			if (childrenIncluded)
			{
				foreach (OctreeNodeRendering node in children)
				{
					if (node == null) continue;
					var records = node.GetGlobalSelectedPoints_m(transformation, pcDatabase, octreeLoader,
						allSelectedIndices);
					foreach (DatabaseRecord record in records)
					{
						yield return record;
					}
				}
			}
		}

		#region Generic selection functions

		/// <summary>
		/// Clears the selection on this node and every descendant, and marks each for recoloring.
		/// </summary>
		public void DeselectPoints()
		{
			selectedIndices.Clear();
			needRefresh = true;
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.DeselectPoints();
			}
		}

		/// <summary>
		/// Empties the camera-coverage map through the whole subtree; the colors change on the next
		/// refresh.
		/// </summary>
		public void ResetCameraCoverage()
		{
			cameraColorization.Clear();
			needRefresh = true;
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.ResetCameraCoverage();
			}
		}
		/// <summary>
		/// Replaces the selection with its complement over 0 to amountOfPoints - 1. For example,
		/// with 5 points and {1, 3} selected the result is {0, 2, 4}. Hidden points are included,
		/// and stored indices at or above the count are dropped. It recurses into every child.
		/// </summary>
		public void InvertSelection()
		{
			var selectedAsSortedSet = new SortedSet<int>();
			for (var i = 0; i < amountOfPoints; i++)
			{
				if (selectedIndices.Contains(i)) continue;
				selectedAsSortedSet.Add(i);
			}
			selectedIndices = selectedAsSortedSet;

			needRefresh = true;
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.InvertSelection();
			}
		}
		/// <summary>
		/// Classifies the node's transformed box first: against rotatedPlanes when there is no
		/// polygon, otherwise against the polygon on screen. A box fully inside selects the whole
		/// subtree, or with Subtract clears the subtree's whole selection; a box fully outside
		/// skips the subtree. Only a partial overlap tests single points and recurses here.
		/// </summary>
		public void SelectPoints(DatabasePointcloud.DrawInfoNodes drawInfo, OctreeLoader octreeLoader,
			DatabasePipeline pcDatabase, ScreenProjector projector, EPlane[] rotatedPlanes,
			SelectionModes action, EPolygon2D polygon = null)
		{
			// calculate if bbox intersects polygon AND the mapped frustumPlanes' clip code
			// use polygonClipCode and frustumPlanesClipCode
			if (polygon == null)
			{
				var frustPlanesClipCode =
					GlobalSingleton.glp.Camera.getFrustumPlanesClipCode(transformedCubicBBox_cm.GetCorners(), rotatedPlanes);
				if (frustPlanesClipCode == ClipCode.Inside)
				{
					if (action == SelectionModes.Subtract)
					{
						DeselectPoints();
						return;
					}

					// SelectAllPoints recurses by itself, so this return also stops the child loop
					// below from running twice.
					SelectAllPoints(octreeLoader, pcDatabase);
					return;
				}
				else if (frustPlanesClipCode == ClipCode.Outside)
				{
					return;
				}
			}
			else
			{
				var polygonClipCode = GetPolygonClipCode(projector, polygon);
				if (polygonClipCode == EPolygon2D.ClipCodes.BoxInsidePolygon)
				{
					if (action == SelectionModes.Subtract)
					{
						DeselectPoints();
						return;
					}

					SelectAllPoints(octreeLoader, pcDatabase);
					return;
				}
				else if (polygonClipCode == EPolygon2D.ClipCodes.BoxOusidePolygon)
				{
					return;
				}
			}

			// drawInfo serves as the transformation, so the points are tested in the same
			// centimetre frame as transformedCubicBBox_cm.
			StoreAllPointIdxs_cm(drawInfo, octreeLoader, pcDatabase,
				point =>
				{
					// A point counts as inside when it lies on the negative side of every plane
					// and, if a polygon was given, projects inside it.
					return rotatedPlanes.All(plane => plane.DistanceToPoint(point) < 0) &&
					       IsPointWithinPolygon(projector, polygon, point);
				}, action);

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.SelectPoints(drawInfo, octreeLoader, pcDatabase, projector, rotatedPlanes, action, polygon);
			}
		}

		/// <summary>
		/// A null polygon accepts every point; a point that cannot be projected to the screen
		/// counts as outside.
		/// </summary>
		private static bool IsPointWithinPolygon(ScreenProjector projector, EPolygon2D polygon, EVector3D point)
		{
			if (polygon == null) return true;
			var pt_2D = projector.projectToScreen(point);
			return pt_2D != null && polygon.pointInside(pt_2D);
		}

		/// <summary>
		/// Subtract removes the matching points and any other mode adds them; points that fail the
		/// condition keep their state. One EVector3D is reused for every point, so the condition
		/// must not hold on to it.
		/// </summary>
		private void StoreAllPointIdxs_cm(IPCTransformation transformation, OctreeLoader octreeLoader,
			DatabasePipeline pcDatabase, Func<EVector3D, bool> condition, SelectionModes action)
		{
			var nodeInfo = octreeLoader.GetNodeInfoAppliedTransformation_cm(this, transformation);

			double[] easting_cm = nodeInfo.easting;
			double[] northing_cm = nodeInfo.northing;
			double[] depth_cm = nodeInfo.depth;
			if (easting_cm is null || northing_cm is null || depth_cm is null) return;

			byte[] visibilityFlags = nodeInfo.visibilityFlags;
			int loop = easting_cm.Length;
			EVector3D point = new EVector3D();
			for (int i = 0; i < loop; i++)
			{
				if (visibilityFlags[i] == 1) continue;

				point.x = easting_cm[i];
				point.y = northing_cm[i];
				point.z = depth_cm[i];
				if (condition(point))
				{
					if (action == SelectionModes.Subtract)
					{
						selectedIndices.Remove(i);
					}
					else
					{
						selectedIndices.Add(i);
					}
				}
			}

			needRefresh = true;
		}

		/// <summary>
		/// Marks the node and all descendants so RefreshNodes re-uploads their colors.
		/// </summary>
		public void NeedColorRefresh()
		{
			needRefresh = true;
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.NeedColorRefresh();
			}
		}

		/// <summary>
		/// Replaces the selection of this node and every descendant with all of its point indices.
		/// </summary>
		public void SelectAllPoints(OctreeLoader octreeLoader, DatabasePipeline pcDatabase)
		{
			MakeAllSelected(octreeLoader, pcDatabase);
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.SelectAllPoints(octreeLoader, pcDatabase);
			}
		}

		/// <summary>
		/// Selects every index from 0 to amountOfPoints - 1, hidden points included.
		/// </summary>
		private void MakeAllSelected(OctreeLoader octreeLoader, DatabasePipeline pcDatabase)
		{
			selectedIndices.Clear();
			for (int i = 0; i < amountOfPoints; ++i)
			{
				selectedIndices.Add(i);
			}

			needRefresh = true;
		}

		/// <summary>
		/// Projects the eight corners of the transformed box to the screen and compares the box
		/// around them with the polygon.
		/// </summary>
		private EPolygon2D.ClipCodes GetPolygonClipCode(ScreenProjector projector, EPolygon2D polygon)
		{
			EVector3D[] bboxVertices = transformedCubicBBox_cm.GetCorners();

			EBoundingBox pjBBox = new EBoundingBox();
			int pass = 0;
			foreach (EVector3D bboxVertice in bboxVertices)
			{
				var pt_2D = projector.projectToScreen(bboxVertice);
				if (pt_2D != null) pass++;
				pjBBox.Add(pt_2D);
			}

			// If any of the 8 corners fails to project, the screen box is unreliable. BoxIntersecting
			// makes the caller fall back to per-point tests.
			if (pass < 8) return EPolygon2D.ClipCodes.BoxIntersecting;
			return polygon.calculateClipCode(pjBBox);
		}

		#endregion

		#region Point operations

		/// <summary>
		/// Flags the points listed for each node in allSelectedIndices as rejected; the running
		/// total builds up through the ref parameter across the whole subtree. A node name missing
		/// from the dictionary throws.
		/// </summary>
		public void RejectSelectedPoints(DatabasePipeline database, Dictionary<string, List<int>> allSelectedIndices,
			ref long totalRejectedPoints)
		{
			var selectedIndices = allSelectedIndices[name];
			database.UpdateFlagsInNode(name, selectedIndices, DatabasePipelineUtil.Flag.Rejected, ref totalRejectedPoints);
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.RejectSelectedPoints(database, allSelectedIndices, ref totalRejectedPoints);
			}
		}

		/// <summary>
		/// Same walk as RejectSelectedPoints, but with the Accepted flag.
		/// </summary>
		public void AcceptSelectedPoints(DatabasePipeline database, Dictionary<string, List<int>> allSelectedIndices,
			ref long totalAcceptedPoints)
		{
			var selectedIndices = allSelectedIndices[name];
			database.UpdateFlagsInNode(name, selectedIndices, DatabasePipelineUtil.Flag.Accepted, ref totalAcceptedPoints);

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.AcceptSelectedPoints(database, allSelectedIndices, ref totalAcceptedPoints);
			}
		}

		/// <summary>
		/// Writes a fresh byte array of each block's size for every visibility block, setting all
		/// of the node's flags to 0, which WriteInfo labels "accepted"; it then recurses.
		/// </summary>
		public void ResetDeletion(DatabasePipeline database)
		{
			foreach (var item in database.GetVisibilities(name))
			{
				var idx = item.Key;
				var visibilityFlag = item.Value;
				var amount = visibilityFlag.amount;
				var newVisibilityFlag = new byte[amount];
				database.UpdateVisibilities(idx, newVisibilityFlag, name);
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.ResetDeletion(database);
			}
		}


		#endregion

		#region Save selection

		/// <summary>
		/// With both accepted and rejected set, every point is written with a visibility column;
		/// with only one set, the other state is skipped; with neither, every point is written
		/// without that column. In selected-only mode, hidden points are skipped and no visibility
		/// column is written. A failure on one point is logged and the loop moves on.
		/// </summary>
		public void WriteNodeInfoToStream(EFileWriter fileWriter, List<string> orderInfo, bool accepted, bool rejected,
			int dPlaces, OctreeLoader octreeLoader, DatabasePipeline pcDatabase, IPCTransformation transformation, bool onlySelectedPoints)
		{
			var nodeInfo = octreeLoader.GetNodeInfoAppliedTransformation_m(this, transformation);
			if (nodeInfo.easting is null || nodeInfo.northing is null || nodeInfo.depth is null) return;

			var attInfo = nodeInfo.nodeAttInfo;
			var visibilityFlags = nodeInfo.visibilityFlags;

			if (!onlySelectedPoints)
			{
				// The point count comes from the first attribute array, so the node needs at least
				// one attribute or ElementAt throws.
				int bufferLimit = attInfo.Values.ElementAt(0).Length;
				for (int i = 0; i < bufferLimit; i++)
				{
					if (accepted && !rejected && visibilityFlags[i] == 1) continue;
					if (rejected && !accepted && visibilityFlags[i] == 0) continue;
					try
					{
						WriteInfo(fileWriter, orderInfo, dPlaces, nodeInfo, i, accepted && rejected);
					}
					catch (System.Exception e)
					{
						LogError(
							$"Failed to write {i}-th point info of {name} node with this error message {e.Message}");
					}
				}
			}
			else
			{
				foreach (int i in selectedIndices)
				{
					if (visibilityFlags[i] == 1) continue;
					try
					{
						WriteInfo(fileWriter, orderInfo, dPlaces, nodeInfo, i);
					}
					catch (System.Exception e)
					{
						LogError(
							$"Failed to write {i}-th point info of {name} node with this error message {e.Message}");
					}
				}
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.WriteNodeInfoToStream(fileWriter, orderInfo, accepted, rejected, dPlaces, octreeLoader, pcDatabase, transformation, onlySelectedPoints);
			}
		}

		/// <summary>
		/// Writes one line whose columns follow orderInfo. Coordinates use fixed decimals, so with
		/// dPlaces 3 the value 12.3456 becomes "12.346". Attribute values are added as raw doubles,
		/// and names the node lacks are skipped. The "visibility" column is left out entirely
		/// unless visibilityFlag is set.
		/// </summary>
		private void WriteInfo(EFileWriter fileWriter, List<string> orderInfo, int dPlaces, OcNodeInfo nodeInfo, int idx, bool visibilityFlag = false)
		{
			List<object> elementList = new List<object>();

			double[] easting = nodeInfo.easting;
			double[] northing = nodeInfo.northing;
			double[] depth = nodeInfo.depth;
			byte[] visibilityFlags = nodeInfo.visibilityFlags;

			if (easting is null || northing is null || depth is null) return;

			var nodeAttInfo = nodeInfo.nodeAttInfo;
			foreach (var item in orderInfo)
			{
				if (item == AttributesInfo.x)
				{
					elementList.Add(easting[idx].ToString($"F{dPlaces}"));
					continue;
				}

				if (item == AttributesInfo.y)
				{
					elementList.Add(northing[idx].ToString($"F{dPlaces}"));
					continue;
				}

				if (item == AttributesInfo.z)
				{
					elementList.Add(depth[idx].ToString($"F{dPlaces}"));
					continue;
				}

				if (item == "visibility")
				{
					if (visibilityFlag)
					{
						elementList.Add(visibilityFlags[idx] == 0 ? "accepted" : "rejected");
					}
					continue;
				}

				if (nodeAttInfo.ContainsKey(item))
				{
					double[] atts = nodeAttInfo[item];
					elementList.Add(atts[idx]);
				}
			}

			fileWriter.WriteOneLineWithTheseElements(elementList.ToArray());
		}

		#endregion

		#region Draw stuff

		/// <summary>
		/// A node found hidden counts frames while it still has buffers and releases them when the
		/// count passes memoryReleaseInFrames; with a limit of 100, that happens on the 101st
		/// hidden frame in a row. The early return also skips the children, so a hidden parent
		/// hides its whole subtree.
		/// </summary>
		public void DrawGL(GLParameters glp, DatabasePointcloud.DrawInfoNodes drawInfo)
		{
			DrawOrNot(glp, drawInfo);
			if (needToDraw == false)
			{
				if (ValidBuffers())
				{
					framesLimit++;
					if (framesLimit > drawInfo.memoryReleaseInFrames) ReleaseVBO();
				}

				return;
			}

			if (ValidBuffers())
			{
				framesLimit = 0;
				eGl.PushMatrix();
				eGl.PushAttributes
				(
					eGl.AttributeMask.CurrentBit,
					eGl.AttributeMask.EnableBit
				);

				// Places the buffers at the stored node center, shifted by drawInfo's translation,
				// and expresses that position relative to the camera target.
				eGl.glTranslate(new EVector3D(tightBBoxCenterAtomic.X + drawInfo.TranslationX_cm,
					                            tightBBoxCenterAtomic.Y + drawInfo.TranslationY_cm,
					                            tightBBoxCenterAtomic.Z + drawInfo.TranslationZ_cm) - glp.Camera.TargetENZ_cm);

				// The matrices are read after the translate, so the shader receives this node's
				// own transform.
				ShadersManager.pointCloudShader.SetUniformMat4x4("modelViewMatrix", eGl.GetModelViewMatrixF(), false);
				ShadersManager.pointCloudShader.SetUniformMat4x4("projectionMatrix", eGl.GetModelProjectionMatrixF(),
					false);
				ShadersManager.pointCloudShader.SetUniform("pointSize", (float)drawInfo.pointSize);

				BindBuffers(vboSet);
				eGl.DisableAttributes(ShadersManager.pointCloudShader, drawInfo.ShaderAttributes);

				eGl.PopAttributes();
				eGl.PopMatrix();
			}

			if (drawInfo.drawOctree)
			{
				// The box is drawn with the point shader stopped, and the shader is restarted so
				// later nodes draw with it.
				ShadersManager.pointCloudShader.Stop();
				DrawOcTreeBBox(glp);
				ShadersManager.pointCloudShader.Start();
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.DrawGL(glp, drawInfo);
			}
		}

		/// <summary>
		/// Only nodes that were visible at the last DrawOrNot are refreshed; a hidden node stops
		/// the walk for its subtree.
		/// </summary>
		public void RefreshNodes(OctreeLoader octreeLoader, PointcloudColorMode colorMode)
		{
			if (!needToDraw) return;

			UpdateNodeData(octreeLoader, colorMode);

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.RefreshNodes(octreeLoader, colorMode);
			}
		}

		public void UpdateNodeData(OctreeLoader octreeLoader, PointcloudColorMode colorMode)
		{
			// The flag is cleared before the upload is queued, so an upload that fails and is only
			// logged is not tried again until something sets needRefresh.
			if (!needRefresh) return;
			needRefresh = false;

			OcNodeInfo information = octreeLoader.GetNodeInfoRaw_m(this);
			StoreInfoInGPU(information, colorMode);
		}

		/// <summary>
		/// Binds positions as 3 floats and colors as 4 floats per point, then draws the point count
		/// captured at upload.
		/// </summary>
		private void BindBuffers(VBOs vboSet)
		{
			eGl.BindVBO_Float(ShadersManager.pointCloudShader, "positionAtt", vboSet.vertexBufferID, 3);
			eGl.BindVBO_Float(ShadersManager.pointCloudShader, "colorAtt", vboSet.colorBufferID, 4);
			eGl.DrawPoints(pointsToDrawAtomic);
		}

		private bool ValidBuffers()
		{
			if (vboSet is null) return false;
			if (vboSet.vertexBufferID != 0) return true;

			return false;
		}

		/// <summary>
		/// A box outside the frustum is hidden. Otherwise the node is drawn only when the screen
		/// size of the box's longest edge, measured at its center, is strictly greater than the
		/// required pixel size; an equal size leaves it hidden.
		/// </summary>
		public void DrawOrNot(GLParameters Glp, DatabasePointcloud.DrawInfoNodes drawInfo)
		{
			// It is out of the frustum
			if (Glp.Camera.CalculateClipCode(transformedCubicBBox_cm) == ClipCode.Outside)
			{
				needToDraw = false;
				return;
			}

			// User don't need to see (too small that it doesn't makes sense to draw them)
			if (Glp.Camera.ScreenSize_px(transformedCubicBBox_cm.LongestEdge(), transformedCubicBBox_cm.Center) > drawInfo
				    .requiredPixelSizeInOrderToDraw)
			{
				needToDraw = true;
				return;
			}

			needToDraw = false;
		}

		/// <summary>
		/// DeleteBuffers also recurses, so releasing one node frees the buffers of its whole
		/// subtree.
		/// </summary>
		private void ReleaseVBO()
		{
			if (ValidBuffers())
			{
				DeleteBuffers();
				framesLimit = 0;
			}
		}

		/// <summary>
		/// Draws the untransformed cubicBBox in a color chosen by the node's level.
		/// </summary>
		public void DrawOcTreeBBox(GLParameters Glp)
		{
			var color = GetColorAccordingToLevel();

			eGl.PushAttributes(eGl.AttributeMask.CurrentBit);
			eGl.glColor(color);
			Glp.DrawLineBoxAbs(cubicBBox);
			eGl.PopAttributes();
		}

		/// <summary>
		/// Any level not listed, including negative values and values above 42, gets the same color
		/// as level 0; several colors also repeat across levels.
		/// </summary>
		private Color GetColorAccordingToLevel()
		{
			switch (level)
			{
				case 0:
					return Color.AliceBlue;
				case 1:
					return Color.AntiqueWhite;
				case 2:
					return Color.Azure;
				case 3:
					return Color.Beige;
				case 4:
					return Color.Black;
				case 5:
					return Color.Brown;
				case 6:
					return Color.Coral;
				case 7:
					return Color.Cyan;
				case 8:
					return Color.DarkGray;
				case 9:
					return Color.DarkMagenta;
				case 10:
					return Color.DarkOrange;
				case 11:
					return Color.DarkGreen;
				case 12:
					return Color.DarkViolet;
				case 13:
					return Color.DeepPink;
				case 14:
					return Color.Silver;
				case 15:
					return Color.Aquamarine;
				case 16:
					return Color.Azure;
				case 17:
					return Color.Beige;
				case 18:
					return Color.Black;
				case 19:
					return Color.Chartreuse;
				case 20:
					return Color.Crimson;
				case 21:
					return Color.DarkKhaki;
				case 22:
					return Color.DarkTurquoise;
				case 23:
					return Color.HotPink;
				case 24:
					return Color.Maroon;
				case 25:
					return Color.DeepSkyBlue;
				case 26:
					return Color.Red;
				case 27:
					return Color.Yellow;
				case 28:
					return Color.Blue;
				case 29:
					return Color.BurlyWood;
				case 30:
					return Color.Lavender;
				case 31:
					return Color.Lime;
				case 32:
					return Color.Moccasin;
				case 33:
					return Color.PeachPuff;
				case 34:
					return Color.SeaShell;
				case 35:
					return Color.MediumVioletRed;
				case 36:
					return Color.LemonChiffon;
				case 37:
					return Color.PaleGreen;
				case 38:
					return Color.DarkSeaGreen;
				case 39:
					return Color.DarkGoldenrod;
				case 40:
					return Color.Gainsboro;
				case 41:
					return Color.Navy;
				case 42:
					return Color.Linen;
				default:
					return Color.AliceBlue;
			}
		}

		#endregion

		#region Utilities

		/// <summary>
		///     Updates world aligned bounding box of each node
		/// </summary>
		internal void UpdateBBoxes(DatabasePointcloud.DrawInfoNodes drawInfo)
		{
			// Rebuilds the transformed box for this node and every descendant from the current
			// drawInfo.
			UpdateTransformedCubicBBox(drawInfo);
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.UpdateBBoxes(drawInfo);
			}
		}

		/// <summary>
		/// Starts from cubicBBox each time, so repeated calls do not stack transformations.
		/// </summary>
		public void UpdateTransformedCubicBBox(DatabasePointcloud.DrawInfoNodes drawInfo)
		{
			transformedCubicBBox_cm = new EBoundingBox(cubicBBox);
			DatabaseUtil.TransformBBox(ref transformedCubicBBox_cm, drawInfo);
		}

		/// <summary>
		///     If any point from the whole octree has been selected will return true.
		/// </summary>
		/// <param name="somethingSelected">
		///     reference variable. if true is the first time it changes. After changing, recursion can
		///     be stopped.
		/// </param>
		public void PointsHaveBeenSelected(ref bool somethingSelected)
		{
			// Returning here only skips this node's children; siblings are still visited by the
			// parent's loop. The flag is never set back to false, so the caller must start it as
			// false.
			if (selectedIndices.Count > 0)
			{
				somethingSelected = true;
				return;
			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.PointsHaveBeenSelected(ref somethingSelected);
			}
		}

		#endregion

		#region Profiler

		/// <summary>
		///     Renders points within profile.
		/// </summary>
		/// <param name="graphicsWrapper">Object for handling the graphical user interface.</param>
		/// <param name="profileDef">Handler of one profile only. Includes offsets for cross-profiles.</param>
		/// <param name="drawInfo">Additional parameters for drawing the profiles n pointcloud.</param>
		public void DrawProfile(GraphicsWrapper graphicsWrapper, EProfile.profileDefinition profileDef, EProfile.profileSegment segment, EPolygon2D polygon2D, DatabasePointcloud.DrawInfoNodes drawInfo, DatabasePipeline databaseViewer, List<double> points)
		{
			// Skips the node and its subtree when the polygon does not touch the transformed box.
			// Accepted points are appended to points as x, y pairs, and a result of (-1, -1) is
			// treated as off the profile and left out.
			if (!polygon2D.Touch(transformedCubicBBox_cm)) return;

			var dbPoints = base.GetNodeData_m_FastWithoutAttributesValues(databaseViewer, databaseViewer.attributesInfo);
			foreach (var pt in dbPoints)
			{
				var current_pt = pt.ToEVector3D_m();
				profileDef.GetPixelPositionInProfiler(current_pt, out double x, out double y, segment, 1d);
				if (x == -1 && y == -1) continue;
				points.Add(x);
				points.Add(y);
			}

			foreach (var item in children.Where(x => x != null))
			{
				((OctreeNodeRendering)item).DrawProfile(graphicsWrapper, profileDef, segment, polygon2D, drawInfo, databaseViewer, points);
			}
		}

		#endregion

		#region ArmadaSelectionClean

		/// <summary>
		/// Replaces the selection with the visible points whose value lies in the inclusive range,
		/// so min 10 and max 20 select both 10 and 20. X, Y and Z are compared in transformed
		/// metres. An unknown attribute name, or a minimum above the maximum, selects nothing. It
		/// recurses with the same bounds.
		/// </summary>
		public void Select_All_Points_Within_A_Given_Threshold_Of_An_Attribute(
			string attributeName,
			double minThreshold,
			double maxThreshold,
			OctreeLoader octreeLoader,
			DatabasePipeline pcDatabase,
			IPCTransformation transformation
			)
		{
			selectedIndices.Clear();

			#region Raw values select

			var nodeInfo = octreeLoader.GetNodeInfoAppliedTransformation_m(this, transformation);
			var easting_m = nodeInfo.easting;
			var northing_m = nodeInfo.northing;
			var depth_m = nodeInfo.depth;
			if (easting_m is null || northing_m is null || depth_m is null) return;

			var nodeAttInfo = nodeInfo.nodeAttInfo;
			var visibilityFlags = nodeInfo.visibilityFlags;

			int loop = easting_m.Length;
			for (int i = 0; i < loop; i++)
			{
				if (visibilityFlags[i] == 1) continue;
				if (attributeName == AttributesInfo.x)
				{
					var eastValue = easting_m[i];
					if (eastValue >= minThreshold && eastValue <= maxThreshold)
					{
						selectedIndices.Add(i);
					}
					continue;
				}

				if (attributeName == AttributesInfo.y)
				{
					var northValue = northing_m[i];
					if (northValue >= minThreshold && northValue <= maxThreshold)
					{
						selectedIndices.Add(i);
					}
					continue;
				}

				if (attributeName == AttributesInfo.z)
				{
					var depthValue = depth_m[i];
					if (depthValue >= minThreshold && depthValue <= maxThreshold)
					{
						selectedIndices.Add(i);
					}

					continue;
				}

				foreach (var item in nodeAttInfo)
				{
					if (item.Key != attributeName) continue;
					var aux = item.Value[i];
					if (aux >= minThreshold && aux <= maxThreshold)
					{
						selectedIndices.Add(i);
						break;
					}
				}
			}

			#endregion

			needRefresh = true;
			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;
				node.Select_All_Points_Within_A_Given_Threshold_Of_An_Attribute(attributeName, minThreshold, maxThreshold, octreeLoader, pcDatabase, transformation);

			}
		}

		/// <summary>
		/// Maps indices that count points across the pre-order walk (this node, then its children)
		/// back onto single nodes. pointsCounter holds the points counted in earlier nodes, and
		/// loopIndex is a shared cursor, so cleanedPoints must be sorted ascending by index. For
		/// example, with 100 points here and indices 5, 99 and 150, this node selects 5 and 99; 150
		/// moves pointsCounter to 100, and the next node selects 50.
		/// </summary>
		public void HandleCleanedPoints(Dictionary<string, List<int>> allSelectedIndices,
			List<rgbiPoint> cleanedPoints,
			bool onlySelected,
			ref int pointsCounter,
			ref int loopIndex,
			ref int counter)
		{
			if (!onlySelected)
			{
				selectedIndices.Clear();
				while (loopIndex < cleanedPoints.Count)
				{
					var elm = cleanedPoints[loopIndex].index;

					if (elm < (pointsCounter + amountOfPoints))
					{
						selectedIndices.Add(elm - pointsCounter);
						counter++;

					}
					else
					{
						pointsCounter += amountOfPoints;
						break;
					}
					loopIndex++;
				}
			}
			else
			{
				// In this mode only selected points are counted: the index picks a position in the
				// node's selection list. A node with an empty list is neither counted nor changed.
				var tempIndices = allSelectedIndices[name];
				if (tempIndices.Count > 0)
				{
					var amount = tempIndices.Count;
					var sortedSet = new SortedSet<int>();
					while (loopIndex < cleanedPoints.Count)
					{
						var elm = cleanedPoints[loopIndex].index;

						if (elm < (pointsCounter + amount))
						{
							var idx = tempIndices.Skip(elm - pointsCounter).First();
							sortedSet.Add(idx);
							counter++;
						}
						else
						{
							pointsCounter += amount;
							break;
						}
						loopIndex++;
					}

					selectedIndices.Clear();
					selectedIndices = sortedSet;
				}

			}

			foreach (OctreeNodeRendering node in children)
			{
				if (node == null) continue;

				node.HandleCleanedPoints(allSelectedIndices, cleanedPoints, onlySelected, ref pointsCounter, ref loopIndex, ref counter);
			}
		}

		#endregion

		#region VBO Class definition

		/// <summary>
		/// Holds the two OpenGL buffer names for a node; 0 means the buffer is not allocated.
		/// </summary>
		public class VBOs
		{
			public int vertexBufferID;
			public int colorBufferID;
		};

		#endregion
	}
}
