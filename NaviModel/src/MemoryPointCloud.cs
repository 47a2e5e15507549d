/*
 * Selection, tagging, deletion, point thinning and restructuring for octree nodes of the point
 * cloud. Each method recurses over non-null children and does its real work in leaves. A leaf
 * stores glPoints as flat x,y,z triples relative to center, glColors as matching byte triples and
 * glIntensities as one value per point. A leaf is selected either whole, through the _selected
 * flag, or in part, through _partlySelected with _selectedIds holding x-indices (0, 3, 6 …); those
 * indices are kept ascending for the merge walk and binary searches below. Points are handed out
 * turned by rootCloud.rotation about the manipulator position, and OptimizeOcTree and
 * UnOptimizeOcTree collapse and restore tree levels.
 */
using Alvetro.Common.MGeometry;
using Alvetro.Common.Model;
using Alvetro.Common.PointCloud;
using CaltaTec;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NaviModel.EC3D;
using NaviModel.Pointcloud;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Management;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace NaviModel
{
	namespace Pointcloud
	{
		namespace Memory
		{
			/// <summary>
			/// BSP-tree pointcloud
			/// </summary>
			public partial class MemoryPointCloud : ETopping, Alvetro.Utils.Importable, IManipulatable, Alvetro.Utils.EventSender.Listener, IPointcloudToolbar, CaltaTec.IPaletteHost
			{
			   public partial class OcNode
			   {
				  /// <summary>
				  /// Calls action once for each selected point of every leaf below. Each call gets
				  /// a new rgbiPoint holding the turned position, with color and intensity copied
				  /// only when those arrays exist.
				  /// </summary>
				  internal void ForAllSelectedPoints(Action<rgbiPoint> action)
				  {
					 if (children == null)
					 {
						// leaf
						if (_selected || _partlySelected)
						{
						   EVector3D p0 = rootCloud.GetManipulatorPosition();
						   EMatrix3D rotationMatrix = rootCloud.rotation;
						   EVector3D rotationTransform = new EVector3D();
						   // rotationTransform is R·(center − p0) − (center − p0), so R·local +
						   // center + rotationTransform equals p0 + R·(center + local − p0), which
						   // turns the point about p0. For example, with p0 at the origin, center
						   // (10,0,0), local (1,0,0) and a 90° turn about z, the result is
						   // (0,11,0).
						   rotationMatrix.multiply(center - p0, rotationTransform);
						   rotationTransform.Sub(center - p0);
						   EVector3D pnt = new EVector3D();
						   EVector3D point = new EVector3D();
						   int ii = 0;
						   if (_selected) ii = glPoints.Length / 3; //All points selected in this node/leaf
						   // When both flags are set this second assignment wins, so a partial id
						   // list takes precedence over the whole-leaf flag.
						   if (_partlySelected) ii = _selectedIds.Count; //Just these points selected in a leaf

						   for (int i = 0; i < ii; i++)
						   {
							  int pIndex;
							  // _selectedIds already holds x-indices, so only the whole-leaf case
							  // multiplies by 3. Intensity is then read at pIndex / 3, one value
							  // per point.
							  if (_partlySelected) pIndex = _selectedIds[i]; else pIndex = i * 3;
							  point.set(glPoints[pIndex], (double)glPoints[pIndex + 1], (double)glPoints[pIndex + 2]);

							  rotationMatrix.multiply(point, pnt);
							  pnt += center;
							  pnt += rotationTransform;
							  var point1 = new rgbiPoint()
							  {
								 x = pnt.x,
								 y = pnt.y,
								 z = pnt.z,
							  };
							  if (glColors != null)
							  {
								 point1.r = glColors[pIndex];
								 point1.g = glColors[pIndex + 1];
								 point1.b = glColors[pIndex + 2];
							  }
							  if (glIntensities != null)
							  {
								 point1.i = glIntensities[pIndex / 3];
							  }
							  action(point1);
						   }
						}
					 }
					 else
					 {
						// Branches only forward to their non-null children, so any points stored
						// on a branch node itself are not visited here.
						foreach (OcNode child in children.Where(x => x != null))
						   child.ForAllSelectedPoints(action);
					 }
				  }
				  /// <summary>
				  /// Walks down to the leaves and records itag in the leaf's tagset for every
				  /// selected point there.
				  /// </summary>
				  public void addTagToSelection(int itag, Alvetro.Utils.TagLibrary taglib)
				  {
					 if (children == null)
					 {
						tagselected(itag, taglib);
					 }
					 else
					 {
						foreach (OcNode child in children)
						{
						   if (child != null)
							  child.addTagToSelection(itag, taglib);
						}
					 }
				  }
				  private void tagselected(int itag, Alvetro.Utils.TagLibrary taglib)
				  {
					 if (_selected || _partlySelected)
					 {
						int ii = 0;
						if (_selected) ii = glPoints.Length / 3; //All points selected in this node/leaf
						if (_partlySelected) ii = _selectedIds.Count; //Just these points selected in a leaf

						for (int i = 0; i < ii; i++)
						{
						   int pIndex = i;
						   // tagset is indexed by point number rather than x-index, so ids from
						   // _selectedIds are divided by 3; for example, id 9 tags point 3.
						   if (_partlySelected) pIndex = _selectedIds[i] / 3;

						   if (tagset == null)
						   {
							  // tagset is created on first use with one slot per point. taglib.add
							  // receives the slot's current value, and its result is stored back
							  // into the same slot.
							  tagset = new int[glPoints.Length / 3];
						   }
						   tagset[pIndex] = taglib.add(itag, tagset[pIndex]);
						}
					 }
				  }
				  /// <summary>
				  /// Lazy counterpart of ForAllSelectedPoints that returns positions only. Nothing
				  /// is computed until the sequence is enumerated, and the manipulator position and
				  /// rotation are read when each leaf is first reached.
				  /// </summary>
				  internal IEnumerable<EVector3D> getSelectedPoints()
				  {
					 if (children == null)
					 {
						if (_selected || _partlySelected)
						{
						   EVector3D p0 = rootCloud.GetManipulatorPosition();
						   EMatrix3D rotationMatrix = rootCloud.rotation;
						   EVector3D rotationTransform = new EVector3D();
						   rotationMatrix.multiply(center - p0, rotationTransform);
						   rotationTransform.Sub(center - p0);
						   EVector3D pnt = new EVector3D();
						   EVector3D point = new EVector3D();
						   int ii = 0;
						   if (_selected) ii = glPoints.Length / 3; //All points selected in this node/leaf
						   if (_partlySelected) ii = _selectedIds.Count; //Just these points selected in a leaf

						   for (int i = 0; i < ii; i++)
						   {
							  int pIndex;
							  if (_partlySelected) pIndex = _selectedIds[i]; else pIndex = i * 3;
							  point.set(glPoints[pIndex], (double)glPoints[pIndex + 1], (double)glPoints[pIndex + 2]);

							  rotationMatrix.multiply(point, pnt);
							  pnt += center;
							  pnt += rotationTransform;
							  // pnt is reused on every iteration, so a fresh vector is yielded
							  // each time. Yielding pnt itself would make every earlier result
							  // change as enumeration continues.
							  var newpoint = new EVector3D();
							  newpoint.x = pnt.x;
							  newpoint.y = pnt.y;
							  newpoint.z = pnt.z;
							  yield return newpoint;
						   }
						}
					 }
					 else
					 {
						// Each level re-yields its children's points, so every point passes
						// through one iterator per tree level.
						foreach (OcNode child in children.Where(x => x != null))
						   foreach (var point in child.getSelectedPoints())
							  yield return point;
					 }
				  }

				  /// <summary>
				  /// Inverts the selection of every node that holds glPoints, branch or leaf, and
				  /// then recurses into its children.
				  /// </summary>
				  public void InvertSelection()
				  {
					 if (glPoints != null)
					 {
						if (_partlySelected)
						{
						   List<int> invertedIds = new List<int>();
						   int i = 0;
						   int j = 0;
						   // Merge walk: i steps through every x-index while j advances through
						   // the ascending _selectedIds. Matching ids are skipped and all others
						   // are collected. With 4 points (12 floats) and ids [3, 9], the result
						   // is [0, 6].
						   for (; i < glPoints.Length; i += 3)
						   {
							  if (j < _selectedIds.Count && i == _selectedIds[j])
							  {
								 j++;
							  }
							  else
							  {
								 invertedIds.Add(i);
							  }
						   }
						   _selectedIds = invertedIds;
						}
						else
						{
						   // Without an id list the whole-leaf flag is simply toggled, so an
						   // unselected leaf becomes fully selected and the reverse.
						   _selected = !_selected;
						}
					 }

					 if (children != null)
					 {
						foreach (OcNode child in children.Where(x => x != null))
						   child.InvertSelection();
					 }
				  }

				  /// <summary>
				  /// In every node holding glPoints, applies the mode to points whose squared
				  /// distance to radiusCenter is strictly below radiusSqrd_cm, then recurses. The
				  /// caller passes the radius already squared, for example 25 for a radius of 5.
				  /// </summary>
				  public void SelectRadius(double radiusSqrd_cm, EVector3D radiusCenter, selectionModes action)
				  {
					 if (glPoints != null)
					 {
						// possibly has pointcloud data
						var selectedPoints = GetAllPointIDs(x => x.SquaredDistance(radiusCenter) < radiusSqrd_cm);
						SelectPoints(selectedPoints, action);
					 }
					 if (children != null)
					 {
						// Recursive
						foreach (OcNode child in children.Where(x => x != null))
						   child.SelectRadius(radiusSqrd_cm, radiusCenter, action);
					 }
				  }
				  /// <summary>
				  /// Same pattern as SelectRadius, but with an inclusive range on the predicate's
				  /// middle argument: for min 10 and max 20, values 10 and 20 both match.
				  /// </summary>
				  public void SelectByIntensity(double min, double max, selectionModes action)
				  {
					 if (glPoints != null)
					 {
						// possibly has pointcloud data
						var selectedPoints = GetAllPointIDs((p, i, c) => i >= min && i <= max);
						SelectPoints(selectedPoints, action);
					 }
					 if (children != null)
					 {
						// Recursive
						foreach (OcNode child in children.Where(x => x != null))
						   child.SelectByIntensity(min, max, action);
					 }
				  }

				  /// <summary>
				  /// Only leaves store the flag; branches just pass it down.
				  /// </summary>
				  public void setDrawSelected(bool draw)
				  {
					 if (children != null)
					 {
						foreach (OcNode child in children.Where(x => x != null))
						   child.setDrawSelected(draw);
					 }
					 else
					 {
						_drawselected = draw;
					 }
				  }

				  /// <summary>
				  /// Fill DTO with points so that it can be sent to OpenCL.
				  /// </summary>
				  public void FetchPointsForNoiseRemoveOpenCL(OpenClDto dto, MemoryPointCloud parent = null)
				  {
					 // A null dto makes the whole call do nothing, including the pruning of empty
					 // children.
					 if (dto == null)
						return;

					 if (children != null)
					 {
						// Recursive
						foreach (OcNode child in children.Where(x => x != null))
						   child.FetchPointsForNoiseRemoveOpenCL(dto, parent);
						// Delete all empty children
						for (int i = children.Length - 1; i >= 0; i--)
						{
						   // Pruning runs after the recursion, so a child is dropped only if it
						   // reports zero points at that moment. Walking backwards keeps the
						   // remaining slots in place.
						   if (children[i] != null && children[i].GetNumberOfPoints() == 0) children[i] = null;
						}
					 }
					 else if (glPoints != null)
					 {
						// leaf
						var info = new XyzPointInfo()
						{
						   X = center.x,
						   Y = center.y,
						   Z = center.z,
						   GlPointLength = glPoints.Length,
						   Xmax = m_boundingBox.xmax,
						   Xmin = m_boundingBox.xmin,
						   Ymax = m_boundingBox.ymax,
						   Ymin = m_boundingBox.ymin,
						   Zmax = m_boundingBox.zmax,
						   Zmin = m_boundingBox.zmin,
						   Size = size
						};
						// Without a parent, glPointsRotated stays null and selectedIds is the
						// leaf's own list. That list is null for a leaf selected only by the flag
						// or not selected at all.
						double[] glPointsRotated = null;
						List<int> selectedIds = _selectedIds;
						if (parent != null)
						{
						   // A leaf selected only by the flag gets an explicit id list here,
						   // filled in the loop below, so the DTO sees every point as selected.
						   if (_selected && !_partlySelected && _selectedIds == null) selectedIds = new List<int>();

						   //leaf, rotated points dbRawIndex for identification when inside OpenCL
						   EVector3D p0 = parent.GetManipulatorPosition();
						   EMatrix3D rotationMatrix = parent.rotation;
						   EVector3D rotationTransform = new EVector3D();
						   rotationMatrix.multiply(center - p0, rotationTransform);
						   rotationTransform.Sub(center - p0);

						   glPointsRotated = new double[glPoints.Length];
						   EVector3D rotatedNewPoint = new EVector3D();
						   EVector3D point = new EVector3D();
						   for (int j = 0; j < glPoints.Length;)
						   {
							  // point.set reads x and y through j++ and z at j, leaving j two past
							  // the start. Subtracting 2 returns j to the x-index, so the rotated
							  // values land in the same slots before j moves on by 3.
							  point.set(glPoints[j++], (double)glPoints[j++], (double)glPoints[j]);
							  j = j - 2;

							  rotationMatrix.multiply(point, rotatedNewPoint);
							  rotatedNewPoint += center;
							  rotatedNewPoint += rotationTransform;

							  glPointsRotated[j] = rotatedNewPoint.x;
							  glPointsRotated[j + 1] = rotatedNewPoint.y;
							  glPointsRotated[j + 2] = rotatedNewPoint.z;

							  j = j + 3;

							  // j has already moved on to the next point here, so j - 3 is added,
							  // giving 0, 3, 6 … like _selectedIds, which holds the x index of
							  // each selected point.
							  if (_selected && !_partlySelected && _selectedIds == null) selectedIds.Add(j - 3); //add all points when only flag selected 
						   }
						}
						// The DTO receives the unrotated glPoints, the id list, _dbRawIndexes and
						// the rotated copy (null without a parent) together with the leaf's
						// bounds.
						dto.Add(info, glPoints, selectedIds, _dbRawIndexes, glPointsRotated, null);
					 }
				  }
				  /// <summary>
				  /// Deletion based on flags and collection. Used by Opencl code
				  /// </summary>
				  public List<rgbiPoint> RemovePointsFromIDs(ConcurrentDictionary<string, List<int>> _DeleteIDs)
				  {
					 // Branch case: gathers removed points from all children, prunes children left
					 // empty, then clears this node's selection and glPoints.
					 if (children != null)
					 {
						List<rgbiPoint> removedPoints = new List<rgbiPoint>();
						foreach (OcNode child in children.Where(x => x != null))
						{
						   List<rgbiPoint> list = child.RemovePointsFromIDs(_DeleteIDs);
						   if (list != null)
							  removedPoints.AddRange(list);
						}
						// Delete all empty children
						for (int i = children.Length - 1; i >= 0; i--)
						{
						   if (children[i] != null && children[i].GetNumberOfPoints() == 0) children[i] = null;
						}
						_partlySelected = false;
						_selected = false;
						_selectedIds = null;
						glPoints = null;
						return removedPoints;
					 }
					 else
					 {
						// A leaf is identified by its center truncated to int on each axis. A
						// center of (12.7, -3.2, 5) gives the key "E12N-3Z5", so the keys in
						// _DeleteIDs must be built the same way.
						string key = "E" + ((int)center.x).ToString() + "N" + ((int)center.y).ToString() + "Z" + ((int)center.z).ToString();
						List<int> DeleteID = new List<int>();
						List<rgbiPoint> removedPoints = new List<rgbiPoint>();
						// TryGetValue leaves DeleteID null when the key is missing, discarding the
						// list allocated above. Both that case and an empty list just drop the
						// partial selection and texture coordinates and return an empty list.
						_DeleteIDs.TryGetValue(key, out DeleteID);
						if (DeleteID == null)
						{
						   _partlySelected = false;
						   _selectedIds = null;
						   glTexCoordinates = null;
						   return removedPoints;
						}
						else if (DeleteID.Count == 0)
						{
						   _partlySelected = false;
						   _selectedIds = null;
						   glTexCoordinates = null;
						   return removedPoints;
						}

						// DeleteID entries are x-indices, and the new size assumes they are
						// distinct and inside this leaf. With 5 points (15 floats) and DeleteID
						// [3, 9], the new arrays hold 9 floats and keep points 0, 2 and 4.
						int newpartysize = this.glPoints.Length - DeleteID.Count * 3;
						//Allocators
						float[] glPoints = new float[newpartysize];
						// The intensity and color buffers are always allocated, but they are
						// installed below only when the leaf already had that data.
						float[] glIntensities = new float[newpartysize / 3];
						byte[] glColor = new byte[newpartysize];

						EVector3D p0 = rootCloud.GetManipulatorPosition();
						EMatrix3D rotationMatrix = rootCloud.rotation;
						EVector3D rotationTransform = new EVector3D();
						rotationMatrix.multiply(center - p0, rotationTransform);
						rotationTransform.Sub(center - p0);
						EVector3D pnt = new EVector3D();

						int newIndex = 0;
						// A single pass copies the kept points compactly and in order, and turns
						// each removed point about the manipulator as ForAllSelectedPoints does.
						// BinarySearch requires DeleteID to be sorted ascending.
						for (int j = 0; j < 0 + this.glPoints.Length; j += 3)
						{
						   //Keep the point when its index is not in the list, else the point is removed
						   if (DeleteID.BinarySearch(j) < 0)
						   {
							  glPoints[newIndex] = this.glPoints[j];
							  glPoints[newIndex + 1] = this.glPoints[j + 1];
							  glPoints[newIndex + 2] = this.glPoints[j + 2];
							  if (this.glIntensities != null) glIntensities[newIndex / 3] = this.glIntensities[j / 3];
							  if (this.glColors != null)
							  {
								 glColor[newIndex] = this.glColors[j];
								 glColor[newIndex + 1] = this.glColors[j + 1];
								 glColor[newIndex + 2] = this.glColors[j + 2];
							  }

							  newIndex += 3;
						   }
						   else
						   {
							  rotationMatrix.multiply(new EVector3D((double)this.glPoints[j], (double)this.glPoints[j + 1], (double)this.glPoints[j + 2]), pnt);
							  pnt += center;
							  pnt += rotationTransform;
							  // index records the point's position in the leaf before deletion (j
							  // / 3), so the caller can match it against the original arrays.
							  var point1 = new rgbiPoint()
							  {
								 x = pnt.x,
								 y = pnt.y,
								 z = pnt.z,
								 r = 0,
								 g = 0,
								 b = 0,
								 i = 0,
								 index = j / 3
							  };
							  if (this.glIntensities != null)
							  {
								 point1.i = this.glIntensities[j / 3];
							  }
							  if (this.glColors != null)
							  {
								 point1.r = this.glColors[j];
								 point1.g = this.glColors[j + 1];
								 point1.b = this.glColors[j + 2];
							  }
							  removedPoints.Add(point1);
						   }
						}
						// The selection referred to the old indices, so it is cleared once the
						// arrays are replaced; glTexCoordinates is cleared as well.
						_selected = false;
						_partlySelected = false;
						_selectedIds = null;
						glTexCoordinates = null;
						//Reallocate memory (memory footprint)
						if (this.glIntensities != null) this.glIntensities = glIntensities;
						if (this.glColors != null) this.glColors = glColor;
						this.glPoints = glPoints;
						return removedPoints;
					 }
				  }

				  /// <summary>
				  /// Delete selected points recursively from DataStructure.
				  /// </summary>
				  public List<rgbiPoint> DeleteSelected()
				  {
					 // Branch handling matches RemovePointsFromIDs; children that return null
					 // because nothing was selected are skipped.
					 if (children != null)
					 {
						List<rgbiPoint> removedPoints = new List<rgbiPoint>();
						foreach (OcNode child in children.Where(x => x != null))
						{
						   List<rgbiPoint> list = child.DeleteSelected();
						   if (list != null)
							  removedPoints.AddRange(list);
						}
						// Delete all empty children
						for (int i = children.Length - 1; i >= 0; i--)
						{
						   if (children[i] != null && children[i].GetNumberOfPoints() == 0) children[i] = null;
						}
						_partlySelected = false;
						_selected = false;
						_selectedIds = null;
						glPoints = null;
						return removedPoints;
					 }
					 else if (_partlySelected)
					 {
						// A partial selection is handled before the whole-leaf flag, so when both
						// flags are set only the listed ids are removed. _selected is not reset in
						// this branch.
						List<rgbiPoint> removedPoints = new List<rgbiPoint>();
						// Same compaction as in RemovePointsFromIDs, using _selectedIds as the
						// sorted x-index list. Points removed here carry no index.
						int newpartysize = this.glPoints.Length - _selectedIds.Count * 3;
						//Allocators
						float[] glPoints = new float[newpartysize];
						float[] glIntensities = new float[newpartysize / 3];
						byte[] glColor = new byte[newpartysize];

						EVector3D p0 = rootCloud.GetManipulatorPosition();
						EMatrix3D rotationMatrix = rootCloud.rotation;
						EVector3D rotationTransform = new EVector3D();
						rotationMatrix.multiply(center - p0, rotationTransform);
						rotationTransform.Sub(center - p0);
						EVector3D pnt = new EVector3D();

						int newIndex = 0;
						for (int j = 0; j < 0 + this.glPoints.Length; j += 3)
						{
						   //Keep the point when its index is not in the list, else the point is removed
						   if (_selectedIds.BinarySearch(j) < 0)
						   {
							  glPoints[newIndex] = this.glPoints[j];
							  glPoints[newIndex + 1] = this.glPoints[j + 1];
							  glPoints[newIndex + 2] = this.glPoints[j + 2];
							  if (this.glIntensities != null) glIntensities[newIndex / 3] = this.glIntensities[j / 3];
							  if (this.glColors != null)
							  {
								 glColor[newIndex] = this.glColors[j];
								 glColor[newIndex + 1] = this.glColors[j + 1];
								 glColor[newIndex + 2] = this.glColors[j + 2];
							  }

							  newIndex += 3;
						   }
						   else
						   {
							  rotationMatrix.multiply(new EVector3D((double)this.glPoints[j], (double)this.glPoints[j + 1], (double)this.glPoints[j + 2]), pnt);
							  pnt += center;
							  pnt += rotationTransform;
							  var point1 = new rgbiPoint()
							  {
								 x = pnt.x,
								 y = pnt.y,
								 z = pnt.z,
								 r = 0,
								 g = 0,
								 b = 0,
								 i = 0
							  };
							  if (this.glIntensities != null)
							  {
								 point1.i = this.glIntensities[j / 3];
							  }
							  if (this.glColors != null)
							  {
								 point1.r = this.glColors[j];
								 point1.g = this.glColors[j + 1];
								 point1.b = this.glColors[j + 2];
							  }
							  removedPoints.Add(point1);
						   }
						}
						_partlySelected = false;
						_selectedIds = null;
						glTexCoordinates = null;
						//Reallocate memory (memory footprint)
						if (this.glIntensities != null) this.glIntensities = glIntensities;
						if (this.glColors != null) this.glColors = glColor;
						this.glPoints = glPoints;
						return removedPoints;
					 }
					 else if (_selected)
					 {
						// leaf
						var removedPoints = GetAllrgbiPoints().ToList();
						_selected = false;
						glPoints = new float[0];
						glColors = new byte[0];
						glTexCoordinates = null;
						glIntensities = new float[0];
						// The removed points were read before the arrays were emptied above.
						return removedPoints;
					 }
					 else
					 {
						// null tells the calling branch that this leaf had nothing selected.
						return null;
					 }
				  }
				  /// <summary>
				  /// Thins nodes by moving the points that OptimizeKdTree collects in
				  /// optToBeDeleted for distSquared_cm to the end of the node's arrays. The arrays
				  /// keep their length, and OpimizedPointsCount records how many points sit in that
				  /// tail.
				  /// </summary>
				  public void OptimizePoints(float distSquared_cm, OptimizeProgressHandler progressHandler, bool useOptiNodes = false)
				  {
					 // Both results are reset at every visited node, so OpimizedPointsCount stays
					 // 0 after any early return.
					 optToBeDeleted = null;
					 OpimizedPointsCount = 0;
					 if (progressHandler != null && progressHandler.Abort)
						return;

					 // | binds tighter than &&, so this reads glPoints != null && (children ==
					 // null | useOptiNodes). With useOptiNodes set, a branch that holds glPoints
					 // is thinned itself and its children are not visited.
					 if (glPoints != null && children == null | useOptiNodes)
					 {
						// leaf
						float[] glPointsRotated = glPoints;
						int il = glPointsRotated.Length / 3;

						// Each row holds x, y, z and the point number z. The number is stored as a
						// float, which represents integers exactly only up to 16,777,216.
						float[][] points2d = new float[il][];
						for (int i = 0; i < glPointsRotated.Length; i += 3)
						{
						   int z = i / 3;
						   points2d[z] = new float[] { glPointsRotated[i], glPointsRotated[i + 1], glPointsRotated[i + 2], z };
						}
						var tagsarr = CreateKdTree(points2d, 0);
						if (tagsarr == null)
						   return;
						optToBeDeleted = new List<int>();
						OptimizeKdTree(tagsarr, tagsarr.loc, distSquared_cm);
						// When nothing is marked, progress is still reported with this node's
						// point count.
						if (optToBeDeleted.Count == 0)
						{
						   if (progressHandler != null)
							  progressHandler.Handle(il);
						   return;
						}
						// Sorting lets the loop below match marked point numbers with a single
						// forward pointer.
						optToBeDeleted.Sort();
						int optPoints = optToBeDeleted.Count;
						int newsize = il - optPoints;
						// If every point would be marked, the node is left unchanged and no
						// progress is reported for it.
						if (newsize < 1)
						   return;

						float[] buffer = new float[newsize * 3];
						float[] buffer2 = new float[optPoints * 3];
						float[] bufferi = new float[0];
						float[] bufferi2 = new float[0];
						if (glIntensities != null)
						{
						   bufferi = new float[newsize];
						   bufferi2 = new float[optPoints];
						}
						byte[] buffer3 = new byte[0];
						byte[] buffer4 = new byte[0];
						if (glColors != null)
						{
						   buffer3 = new byte[newsize * 3];
						   buffer4 = new byte[optPoints * 3];
						}
						// optnewidx counts the marked points copied into the second buffers, and
						// optnewidx2 counts the kept points copied into the first.
						int optnewidx = 0;
						int optnewidx2 = 0;
						for (int i = 0; i < il; i++)
						{
						   if (optnewidx < optToBeDeleted.Count && i == optToBeDeleted[optnewidx])
						   {
							  buffer2[optnewidx * 3] = glPoints[i * 3];
							  buffer2[optnewidx * 3 + 1] = glPoints[i * 3 + 1];
							  buffer2[optnewidx * 3 + 2] = glPoints[i * 3 + 2];
							  if (glIntensities != null)
								 bufferi2[optnewidx] = glIntensities[i];
							  if (glColors != null)
							  {
								 buffer4[optnewidx * 3] = glColors[i * 3];
								 buffer4[optnewidx * 3 + 1] = glColors[i * 3 + 1];
								 buffer4[optnewidx * 3 + 2] = glColors[i * 3 + 2];
							  }
							  optnewidx++;
						   }
						   else
						   {
							  buffer[optnewidx2 * 3] = glPoints[i * 3];
							  buffer[optnewidx2 * 3 + 1] = glPoints[i * 3 + 1];
							  buffer[optnewidx2 * 3 + 2] = glPoints[i * 3 + 2];
							  if (glIntensities != null)
								 bufferi[optnewidx2] = glIntensities[i];
							  if (glColors != null)
							  {
								 buffer3[optnewidx2 * 3] = glColors[i * 3];
								 buffer3[optnewidx2 * 3 + 1] = glColors[i * 3 + 1];
								 buffer3[optnewidx2 * 3 + 2] = glColors[i * 3 + 2];
							  }
							  optnewidx2++;
						   }
						}
						// Kept points come first and marked points after them. With 5 points and
						// marks [1, 3], the new order is 0, 2, 4, 1, 3 and OpimizedPointsCount
						// becomes 2.
						float[] p = buffer.Concat(buffer2).ToArray();
						// Without colors or intensities these concatenations are empty, and they
						// are not installed below.
						byte[] c = buffer3.Concat(buffer4).ToArray();
						float[] i2 = bufferi.Concat(bufferi2).ToArray();
						OpimizedPointsCount = optPoints;
						if (glPoints == null)
						   return;

						glPoints = p; //Doesnt pass by reference, glPoints = new float[0] (which allocates to another memory block)
						if (glIntensities != null)
						   glIntensities = i2;
						if (glColors != null)
						   glColors = c;
						// The root's total accumulates across all thinned nodes, unlike the
						// per-node count, which is reset on each call.
						rootCloud.OptmizedPointsCount += optToBeDeleted.Count;
						if (progressHandler != null)
						   progressHandler.Handle(il);
					 }
					 else if (children != null)
					 {
						// not leaf
						foreach (var child in children.Where(x => x != null))
						{
						   child.OptimizePoints(distSquared_cm, progressHandler, useOptiNodes);
						}
					 }

				  }

				  /// <summary>
				  /// Works in post-order: children are processed first, then this branch drops its
				  /// selection and glPoints. Only at sizes 512, 1024 or 4096 does it call
				  /// createCacheNode, so a parent's call comes after its children's. Leaves return
				  /// at once.
				  /// </summary>
				  public void UpdateCacheNodes(OptimizeProgressHandler handler)
				  {
					 if (children == null)
						return;
					 foreach (var child in children.Where(x => x != null))
					 {
						child.UpdateCacheNodes(handler);
					 }
					 _selected = false;
					 _partlySelected = false;
					 _selectedIds = null;
					 glPoints = null;
					 if (size != 512 && size != 1024 && size != 4096)
						return;

					 createCacheNode(handler);
				  }

				  /// <summary>
				  /// Removes ALL optimization nodes
				  /// </summary>
				  public void UnOptimizeOcTree()
				  {
					 if (children != null)
					 {
						for (int j = 0; j < children.Count(); j++)
						{
						   OcNode child = children[j];
						   if (child != null)
						   {
							  // A regular child is exactly half its parent's size, so any other
							  // size means intermediate levels were collapsed by OptimizeOcTree.
							  uint csize = this.size / 2;
							  if (child.size != csize)
							  {
								 // A missing level is restored only when the gap spans one of the
								 // sizes 512, 1024 or 4096. Each call inserts at most one node of
								 // size csize per child.
								 if ((size > 512 && child.size < 512) || (size > 1024 && child.size < 1024) || (size > 4096 && child.size < 4096))
								 {
									EVector3D newCenter = new EVector3D(center); //unoptimized node's center
									// The new center moves csize/2 toward the child on each axis,
									// using integer division. A parent of size 2048 at the origin
									// with a child at (300, -100, 50) gives csize 1024 and
									// newCenter (512, -512, 512).
									newCenter.x = newCenter.x + (long)csize / 2 * (child.center.x < center.x ? -1 : 1);
									newCenter.y = newCenter.y + (long)csize / 2 * (child.center.y < center.y ? -1 : 1);
									newCenter.z = newCenter.z + (long)csize / 2 * (child.center.z < center.z ? -1 : 1);

									var newcnode = new OcNode(csize, newCenter, rootCloud);
									int nidx = 0;
									// Octant bits are 1 for x, 2 for y and 4 for z when the child
									// is at or above the new center. In the example only y
									// qualifies (-100 >= -512), so nidx is 2.
									if (child.center.x >= newCenter.X) nidx |= 1;
									if (child.center.y >= newCenter.Y) nidx |= 2;
									if (child.center.z >= newCenter.Z) nidx |= 4;
									newcnode.children[nidx] = child;
									children[j] = newcnode;
								 }
							  }
							  // Recursion continues into the original child, not into the inserted
							  // node.
							  child.UnOptimizeOcTree();
						   }
						}
					 }
				  }
				  /// <summary>
				  /// Optimize Octree, removes small branches/leaveS, removes empty leaves/branches
				  /// </summary>
				  public OcNode OptimizeOcTree()
				  {
					 // Returns the node that should replace this one, so callers must store the
					 // result. A node with no non-null children becomes a leaf. A node with
					 // exactly one child is replaced by that child's result, collapsing chains:
					 // A→B→C, where C has two children, returns C and leaves the size gap that
					 // UnOptimizeOcTree checks for.
					 if (children == null || children.All(x => x == null))
					 {
						// This is empty leaf
						children = null;
						return this;
					 }
					 else if (children.Count(x => x != null) == 1)
					 {
						// Remove this branch (merge only child with parent)
						return children.First(x => x != null).OptimizeOcTree();
					 }
					 else
					 {
						// Recursive
						for (int i = 0; i < children.Count(); i++)
						{
						   // Each child slot is overwritten with the returned node, which may be a
						   // descendant several levels down.
						   if (children[i] != null) children[i] =  children[i].OptimizeOcTree();
						}
						return this;
					 }
				  }
			   }
			}
		}
	}
}
