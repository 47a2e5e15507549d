/*
 * An abstract attribute that watches chosen objects for proximity, stores the close positions it
 * finds and draws them as red and orange lines with a distance label. A periodic timer, or an edit
 * of either distance, calls DoCheckup. DoCheckup gets the host's perimeter positions from the
 * subclass and passes them to the nested observer handler. The handler asks the first safety zone
 * of each observed object whether those positions are too close, updates the shared _drawList and
 * raises warnings. DrawGL reads _drawList on each frame, and the context menu lets the user choose
 * which objects are observed.
 */
using System.Collections.Generic;
using CaltaTec;
using System.Windows.Forms;
using System.Collections.Concurrent;
using System;
using System.Linq;
using Alvetro.Common.MGeometry;
using Alvetro.Common.ESerializer;
using static SelroNor.ESelectable;
using Alvetro.Utils;
using System.Drawing;
using OpenTK.Graphics.OpenGL;
using Alvetro.Common.AlertCenter;
using SelroNor;

namespace NaviModel.SafetyZones
{
	/// <summary>
	/// Distances are kept in metres and turned into centimetres only when they are handed to
	/// AreYouTooClose or to the drawing code. If both distances are zero, checking and drawing are
	/// switched off.
	/// </summary>
	public abstract class SafetyZone2 : ECAttribute
	{
		/// <summary>
		/// One close spot, made of a host perimeter point and every target point found within range
		/// of it; AreYouTooClose fills these in and DrawGL draws them.
		/// </summary>
		public class SafetyZonePositionSet
        {
			/// <summary>
			/// The position of the host perimiter that is too close to a target perimiter object
			/// </summary>
			public EVector3D hostPerimiterPosition; // The position of the host perimiter that is too close to a target perimiter object
			/// <summary>
			/// A list of positions from a tareget that is too close to a host perimiter object
			/// </summary>
			public List<EVector3D> positionsTooClose = new List<EVector3D>(); // A list of positions from a tareget that is too close to a host perimiter object
			/// <summary>
			/// Read by NotifyAboutAlerts; each set with this flag true raises one warning per
			/// check.
			/// </summary>
			public bool IsAlert;
		}

		protected double _dWarningDistance;
		protected double _dAlertDistance;

		#region observers
		protected ObjectObserverHandler m_ObservedObjects = new ObjectObserverHandler();
		#endregion

		protected bool m_isRemoved = false;

		/// <summary>
		/// Keyed by the observed object's Guid. UpdateDrawList writes it from the check path while
		/// DrawGL enumerates it during rendering, so both use the concurrent dictionary.
		/// </summary>
		protected ConcurrentDictionary<Guid, List<SafetyZonePositionSet>> _drawList = new ConcurrentDictionary<Guid, List<SafetyZonePositionSet>>();

		public SafetyZone2()
		{
			// The attribute's Name is also the grid category and the text of the context menu
			// item.
			this.Name = s_GetMenuName();
		}

		public class ObservedObject
        {
			public string ObjectName = "";
			public Guid ObjectId = Guid.Empty;
			public virtual void Serialize(ESerializer ser)
			{
				ser.SerializeString(ref this.ObjectName, "Name", "N/A");
				ser.SerializeGuid(ref this.ObjectId, "ObjectId", Guid.Empty);
			}
		}

		/// <summary>
		/// And object that observes other objects
		/// </summary>
		public class ObjectObserverHandler : ESerializable
        {
			private bool m_IsRemoved;

			protected ConcurrentDictionary<Guid, ObservedObjectExt> m_ObservedObjects = new ConcurrentDictionary<Guid, ObservedObjectExt>();

			/// <summary>
			/// Updates the atgeted list based on the recid draw list
			/// Should only be called, when recieved list is valid
			/// </summary>
			/// <remarks>
			/// drawListToUpdate -> List of safety zines currently active
			/// </remarks>
			public void UpdateDrawList(ref ConcurrentDictionary<Guid,List<SafetyZonePositionSet>> drawListToUpdate,
                    List<EVector3D> hostPositions, string hostName, double warningDistance, double alertDistance, bool senderPosIs2D = false)
			{
				// Any of these cases leaves drawListToUpdate unchanged, so stale drawings stay
				// until a valid call comes in.
				if((drawListToUpdate == null)
					|| (warningDistance.Equals(0) && alertDistance.Equals(0))
					|| m_IsRemoved
					|| (hostPositions == null)
					|| (hostPositions.Any()== false)
					)
                {
					return;
                }


				if(m_ObservedObjects.IsEmpty)
                {
					return;
                }

				// Keys that found a close spot in this pass. Any other key is dropped from the
				// draw list after the loop.
				HashSet<Guid> markOfDrawList = new HashSet<Guid>();

				foreach(var item in m_ObservedObjects)
                {
					try
					{
						var target = item.Value.GetTargetObject();
						if(target == null)
                        {
							drawListToUpdate.TryRemove(item.Key, out var unusedButNeeded);
							continue;
						}

						var safetyZones = target.GetAttributesOfType<SafetyZone2>();
						if(safetyZones == null)
                        {
							drawListToUpdate.TryRemove(item.Key, out var unusedButNeeded1);
							continue;
						}

						SafetyZone2 firstSafetyZone = safetyZones.FirstOrDefault();
						if(firstSafetyZone == null)
                        {
							drawListToUpdate.TryRemove(item.Key, out var unusedButNeeded2);
							continue;
						}

                        //Do actual checking
                        if (firstSafetyZone.AreYouTooClose(hostPositions, 
							warningDistance*100, 
							alertDistance*100, 
							out var positionTooClose, 
							out var targetName,
                            senderPosIs2D))  // The distances is given in cm
						{
							// A new result replaces the old one instead of being merged with it.
							drawListToUpdate.AddOrUpdate(item.Key, positionTooClose, (k, existing) =>
							{
								return positionTooClose;
							});

							markOfDrawList.Add(item.Key);

							// This runs on every pass that finds alert sets, so a target that
							// stays inside alert range gets its warning again each time.
							NotifyAboutAlerts(targetName, hostName, positionTooClose);
						}
						else
						{
							drawListToUpdate.TryRemove(item.Key, out var unneeded1);
						}
					}
					catch(Exception ex)
                    { 
						try
                        {
							ECrashLog.sLogMessage($"SafetyZone2.ObjectObserverHandler.UpdateDrawList.Item Exception E3312{ex}");
                        }
						catch
                        {
							//normal
                        }
						drawListToUpdate.TryRemove(item.Key, out var _);
					}
                }
				//Remove safety zone drawings of elements that are removed from the observer list
				foreach(var item in drawListToUpdate)
                {
					if(!markOfDrawList.Contains(item.Key))
                    {
						drawListToUpdate.TryRemove(item.Key, out var _);
					}
                }
            }

			/// <summary>
			/// One warning is raised for each position set marked as an alert, so a single target
			/// can produce several warnings in one call.
			/// </summary>
			private void NotifyAboutAlerts(string targetName, string ourHostName,
				List<SafetyZonePositionSet> positionList)
            {
				foreach(var p in positionList)
                {
					if(p.IsAlert)
                    {
						AlertAbout.Warning($"{ourHostName} <- {targetName}",
							$"{ourHostName}: {targetName} is too close!");
					}
                }
            }


			#region add remove clear
			public bool Contains(Guid uniqueObjectId)
			{
				return m_ObservedObjects.ContainsKey(uniqueObjectId);
			}

			public int Count => m_ObservedObjects.Count;
			/// <summary>
			/// Only objects whose Guid matches a selectable in the data model are added. An unknown
			/// Guid is ignored without notice.
			/// </summary>
			public void Add(ObservedObject obj)
			{
				ObservedObjectExt val = new ObservedObjectExt(obj);
				var p = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().FirstOrDefault(s => s.GUID == obj.ObjectId);
				if (p != null)
				{
					val.SetTargetObject(p);
					Add(val, true);
				}
			}
			

			/// <summary>
			/// TryAdd ignores a duplicate Guid, so the project is marked dirty only when the entry
			/// is new and the caller asks for it. Loading passes false so that reading a file does
			/// not dirty the project.
			/// </summary>
			private void Add(ObservedObjectExt obj, bool makeDirtyIfNeeded)
			{
				if (m_ObservedObjects.TryAdd(obj.ObjectId, obj))
				{
					if (makeDirtyIfNeeded)
					{
						GlobalSingleton.DataModel.ProjectDirty = true;
					}
				}
			}

			/// <summary>
			/// The project is flagged dirty only when an entry was actually removed.
			/// </summary>
			public void Remove(Guid uniqueObjectId)
			{
				if (m_ObservedObjects.TryRemove(uniqueObjectId, out var _))
				{
					GlobalSingleton.DataModel.ProjectDirty = true;
				}
			}

			/// <summary>
			/// Drops each observed object that no longer exists in the data model or no longer
			/// carries a SafetyZone2. The ConcurrentDictionary enumerator allows removal during
			/// iteration.
			/// </summary>
			public void Cleanup()
			{
				if (m_IsRemoved)
				{
					return;
				}
				using (var enumerator = m_ObservedObjects.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						var enumerItem = enumerator.Current;
						var selectable = GlobalSingleton.DataModel.getSelectables<ENMSelectable>().FirstOrDefault(x => x.GUID == enumerItem.Key);
						if (selectable == null || !selectable.GetAttributesOfType<SafetyZone2>().Any())
						{
							Remove(enumerItem.Key);
							GlobalSingleton.DataModel.ProjectDirty = true;
						}
					}
				}
			}

			/// <summary>
			/// Goes through Remove, so clearing a non-empty list marks the project dirty.
			/// </summary>
			public void Clear()
			{
				foreach (var item in m_ObservedObjects)
				{
					Remove(item.Key);
				}
			}

			/// <summary>
			/// Works out the difference between the current and requested lists with Except and the
			/// default equality of ObservedObject. Entries found only in the current list are
			/// removed first, then entries found only in the new list are added through Add, which
			/// resolves each one's target object by Guid.
			/// </summary>
			public void UpdateList(List<ObservedObject>newList)
            {
				var currentList = GetList();
				var removeVaues = currentList.Except(newList).ToList();
				var addValues = newList.Except(currentList).ToList();

				foreach (var item in removeVaues)
				{
					Remove(item.ObjectId);
				}

				foreach (var item in addValues)
				{
					Add(item);
				}
			}
			#endregion
			#region OnRemoved
			/// <summary>
			/// After this call, UpdateDrawList and Cleanup return at once.
			/// </summary>
			public void OnRemoved(RemoveEvents mode)
			{
				m_IsRemoved = true;
			}
			#endregion
			#region Serialize
			private List<ObservedObject> GetList()
            {
				var list = m_ObservedObjects.Values.Cast<ObservedObject>().ToList();
				return list;
            }

			public void Serialize(ESerializer ser)
			{
				ser.SerializeList(this, "OBSERVEDOBJECTS");
			}

			/// <summary>
			/// On save, every stored ObservedObjectExt is written. On load, the handler is cleared
			/// and each loaded item is cast back to ObservedObjectExt and added without dirtying
			/// the project.
			/// </summary>
			public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
			{
				if (bSaving)
				{
					if (sListName == "OBSERVEDOBJECTS")
					{
						foreach (var item in this.m_ObservedObjects)
						{
							v.Add(item.Value);
						}
					}
				}
				else if (sListName == "OBSERVEDOBJECTS")
				{
					this.Clear();
					foreach (ESerializable loadedObject in v)
					{
						Add((ObservedObjectExt)loadedObject, false);
					}
				}
			}

			public string GetTypeName()
			{
				return s_GetTypeName();
			}
			public static string s_GetTypeName()
			{
				return "OBJECTOBSERVERHANDLER";
			}
			#endregion
			#region private classes
			/// <summary>
			/// Adds a reference to the actual selectable on top of the name and id. UpdateDrawList
			/// resolves its target through that reference, and the reference is written and read
			/// under "Obj" together with the base fields.
			/// </summary>
			protected class ObservedObjectExt : ObservedObject, ESerializable
			{
				private NMReference<ENMSelectable> objectRef = new NMReference<ENMSelectable>();

				public ObservedObjectExt()
				{
				}

				public ObservedObjectExt(ObservedObject src)
				{
					this.ObjectId = src.ObjectId;
					this.ObjectName = src.ObjectName;
				}

				public ObservedObject AsObservedObject()
				{
					return new ObservedObject()
					{
						ObjectId = this.ObjectId,
						ObjectName = this.ObjectName,
					};
				}

				public void SetTargetObject(ENMSelectable obj)
				{
					this.objectRef.Target = obj;
				}

				public ENMSelectable GetTargetObject()
				{
					return this.objectRef.Target;
				}

				public override void Serialize(ESerializer ser)
				{
					base.Serialize(ser);
					ser.SerializeReference<ENMSelectable>(this.objectRef, "Obj");
				}

				public void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
				{
				}

				public string GetTypeName()
				{
					return s_GetTypeName();
				}
				public static string s_GetTypeName()
				{
					return "OBSERVEDOBJECTEXT";
				}
			}
			#endregion
		}

		#region Abstract
		/// <summary>
		/// Returning false makes DoCheckup skip the check for this pass.
		/// </summary>
		protected abstract bool TryGetHostPositionsAndName(out List<EVector3D> perimeterPositions, out string name);

		/// <summary>
		/// Called on the target's zone with the host's perimeter and distances in centimetres. When
		/// it returns true, the close position sets and the target's name are stored and reported.
		/// </summary>
		public abstract bool AreYouTooClose(List<EVector3D> senderPerimeterPositions,
			double warningDistance,
			double alertDistance,
			out List<SafetyZonePositionSet> pointsInsideRange,
			out string targetName, bool senderPosIs2D = false);
		#endregion Abstract
		#region virtuals
		/// <summary>
		/// When false, the distance fields are left out of the grid and no context menu item is
		/// offered.
		/// </summary>
		public virtual bool CanBeObserver()
		{
			return true;
		}
		#endregion
		#region overrides
		/// <summary>
		/// Each time a host is set, a timer target is registered with the period argument 1000, and
		/// it runs the proximity check repeatedly. OnRemoved unregisters it.
		/// </summary>
		public override void SetHost(WeakReference<ENMSelectable> host)
		{
			base.SetHost(host);

			GlobalTimer.addTimerTarget(() =>
			{
				DoCheckup();
			}, 1000);
		}
		#region removeEvents
		/// <summary>
		/// Sets the flags on both this attribute and the handler, so any check already scheduled
		/// finds them set and returns.
		/// </summary>
		public override void OnRemoved(RemoveEvents mode)
		{
			m_isRemoved = true;
			GlobalTimer.removeTimerTarget(this);

			m_ObservedObjects.OnRemoved(mode);
			base.OnRemoved(mode);
		}
		#endregion
		public override void GetDynamicGrid(dynamicGridContent dgc)
		{
			dgc.addCategory(Name);
			base.GetDynamicGrid(dgc);

			if (CanBeObserver())
			{
				// An edit reruns the check at once through OnChanged, without waiting for the next
				// timer tick.
				dgc.addDoubleWithXYUnit("Warning distance_m", "_dWarningDistance", 1, "A warning will be issued if monitored object enters this close").onChanged =
					delegate
					{
						OnChanged();
					};

				dgc.addDoubleWithXYUnit("Alert distance_m", "_dAlertDistance", 1, "An alarm will be issued if monitored object enters this close").onChanged =
					delegate
					{
						OnChanged();
					};
			}
		}
		/// <summary>
		/// Both distances load as 0 when missing, which leaves a zone inert until the user sets
		/// one.
		/// </summary>
		public override void Serialize(ESerializer ser)
		{
			base.Serialize(ser);

			ser.SerializeDouble(ref _dWarningDistance, "WarningDistance", 0);
			ser.SerializeDouble(ref _dAlertDistance, "AlertDistance", 0);
			ser.SerializeSerializable(m_ObservedObjects, "ObservedObjects");
		}
		#endregion overrides
		#region DoCheckup
		/// <summary>
		/// Used to check if the "attackers" are close to "victimes".
		/// </summary>
		protected void OnChanged()
		{
			DoCheckup();
		}
		/// <summary>
		/// Also used to update the recid safety zone list.
		/// </summary>
		protected virtual void DoCheckup()
		{
			if (m_isRemoved || (_dWarningDistance.Equals(0) && _dAlertDistance.Equals(0)))
			{
				return;
			}
			
			if(!TryGetHostPositionsAndName(out var positions, out var name))
            {
				return;
            }

			m_ObservedObjects.UpdateDrawList(ref _drawList, positions, name, _dWarningDistance, _dAlertDistance);
		}
		#endregion DoCheckup
		#region Draw methods
		/// <summary>
		/// Given two positions and a warning & alert distance. We calculate a point in between the two,
		/// where the warning & alert will be placed.
		/// </summary>
		private void CalculateDistanceAndPositions(EVector3D hostPos, EVector3D targetPos, double warningDist_cm,
			double alertDist_cm, out double distance_cm, out EVector3D warningColorPos, out EVector3D alertColorPos)
		{
			distance_cm = hostPos.Distance(targetPos);

			if (alertDist_cm > 0)
			{
				if (distance_cm <= alertDist_cm)
				{
					alertColorPos = targetPos;
				}
				else
				{
					alertColorPos = CalculatePointAlongLine(hostPos, targetPos, alertDist_cm);
				}
			}
			else
			{
				alertColorPos = null;
			}

			// No warning segment exists when the target is already inside alert range, because the
			// red line reaches the target.
			if (warningDist_cm > 0 && (distance_cm > alertDist_cm))
			{
				if (distance_cm <= warningDist_cm)
				{
					warningColorPos = targetPos;
				}
				else
				{
					warningColorPos = CalculatePointAlongLine(hostPos, targetPos, warningDist_cm);
				}
			}
			else
			{
				warningColorPos = null;
			}
		}

		/// <summary>
		/// This method calculates a point along the line between two points
		/// </summary>
		private EVector3D CalculatePointAlongLine(EVector3D pos1, EVector3D pos2, double distance)
		{
			// normalize is given the wanted distance, so the returned point is meant to lie that
			// far from pos1 toward pos2.
			var direction = (pos2 - pos1);
			direction.normalize(distance);

			return (pos1 + direction);
		}

		private void DrawLine(GLParameters Glp, Color _color, EVector3D pos1, EVector3D pos2, bool isWarningLine = false)
		{
			var lineThicknes = 10;

			if (isWarningLine)
			{
				lineThicknes = 4;
			}

			GL.PushMatrix();
			EVector3D Center = Glp.Camera.TargetENZ_cm;
			GL.PushAttrib(AttribMask.EnableBit | AttribMask.LineBit | AttribMask.CurrentBit);
			// Vertices are in world centimetres, so shifting by the camera target places them
			// relative to the view centre.
			eGl.glTranslate(Center * -1);
			GL.Color3(_color);
			GL.LineWidth(lineThicknes);
			if (isWarningLine)
			{
				GL.LineStipple(1, 0x0F0F);
				GL.Enable(EnableCap.LineStipple);
			}
			GL.Begin(PrimitiveType.Lines);

			eGl.glVertex(pos1);
			eGl.glVertex(pos2);

			GL.End();
			eGl.PopAttributes();
			GL.PopMatrix();
		}
		#endregion
		#region public methods
		public override void DrawGL(GLParameters Glp)
		{
			if (_dWarningDistance.Equals(0) && _dAlertDistance.Equals(0))
			{
				return;
			}

			// The distances are read once into locals, so every position set in a frame uses the
			// same values.
			var dWarningDistance = _dWarningDistance;
			var dAlertDistance = _dAlertDistance;

			foreach (var drawEntry in _drawList)
			{
				foreach (var positionSet in drawEntry.Value)
				{
					EVector3D hostPos = positionSet.hostPerimiterPosition;

					//Ensure that we have a valid position
					if (!EVector3D.isValid(hostPos))
					{
						continue;
					}

					foreach (var targetPos in positionSet.positionsTooClose)
					{
						if (!EVector3D.isValid(targetPos))
						{
							continue;
						}

						// The distance label sits halfway between the host point and the target
						// point.
						EVector3D textPosition = (hostPos + targetPos) * 0.5;

						var logicSize = Glp.Camera.LogicSize_cm(10, textPosition);

						CalculateDistanceAndPositions(hostPos, targetPos, (dWarningDistance* 100), (dAlertDistance* 100), out var distance_cm ,
							out var warningColorPos, out var alertColorPos);

						var distance_m = distance_cm / 100;

						EVector3D propperStartPos = hostPos;

						Glp.CameraLightBeg();

						//Draw red line
						if (EVector3D.isValid(alertColorPos))
						{
							DrawLine(Glp, Color.Red, hostPos, alertColorPos);

							//if warning is close to alert, they wont be drawing
							if(dAlertDistance< distance_m)
                            {
								propperStartPos = alertColorPos;
							}
						}

						//Draw orange line
						if (EVector3D.isValid(warningColorPos))
						{
							DrawLine(Glp, Color.Orange, propperStartPos, warningColorPos, true);
						}

						Glp.CameraLightEnd();

						//Draw text
						GL.PushMatrix();
						EVector3D Center = Glp.Camera.TargetENZ_cm;
						GL.PushAttrib(AttribMask.EnableBit | AttribMask.CurrentBit);
						eGl.glTranslate(textPosition - Center);
						// These rotations undo the camera's Z and X angles so the label faces the
						// viewer.
						GL.Rotate(-Glp.Camera.ZAngle_deg, 0, 0, 1);
						GL.Rotate((-Glp.Camera.XAngle_deg + 90.0), 1, 0, 0);

						var text = EUtil.FormatWithXYUnit(distance_m, false);

						eGl.DrawString(0, 0, -200, text, 0.0, 0.0, logicSize, 0.0, eGl.xAlign.Middle, eGl.yAlign.Top, Color.AliceBlue, false);

						eGl.PopAttributes();
						GL.PopMatrix();


					}
				}
			}
		}
		#endregion public methods
		#region ContextMenu
		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			if (CanBeObserver())
			{
				items.Add("Manage " + Name);
			}
		}
		/// <summary>
		/// Follows the shared index scheme: this attribute takes index 0 when it shows its item and
		/// returns the index minus one for later handlers. For example, 0 opens the manager and
		/// returns -1, while 2 returns 1. When it is not an observer, the index passes through
		/// unchanged.
		/// </summary>
		public override int OnContextMenuCommand(int nIndex)
		{
			if (CanBeObserver())
			{
				if (nIndex-- == 0)
				{
					OnManageSafetyZone();
				}
			}
			return nIndex;
		}
		/// <summary>
		/// Offers every object that carries a safety zone, except those holding this same
		/// attribute, and pre-selects the ones already observed. The Guid is read back from the
		/// second column.
		/// </summary>
		private void OnManageSafetyZone()
		{
			string sMessage = "Select objects to monitor";
			var listOfPossibleObjects = SafetyZone2.GetAvailableObjects(UniqueAttributeId);

			var sHeaders = new List<string>()
			{
				"Object", "Id"
			};

			var alreadySelectedIndex = new List<int>();

			for (int i = 0; i < listOfPossibleObjects.Count; i++)
			{
				if (m_ObservedObjects.Contains(listOfPossibleObjects[i].ObjectId))
				{
					alreadySelectedIndex.Add(i);
				}
			}

			alreadySelectedIndex.Sort();

			var itemsAvaliable = listOfPossibleObjects.Select(x => new List<string>()
			{
				x.ObjectName,
				x.ObjectId.ToString()
			}).ToList();

			ListSelectWindow select = new ListSelectWindow(sHeaders, itemsAvaliable, sHeadingString: sMessage, alreadySelectedIndex: alreadySelectedIndex);

			if (select.ShowDialog() != DialogResult.OK)
			{
				return;
			}

			var selectedItems = select.selectedItems;

			var newObserverList = new List<ObservedObject>();

			foreach (var selectedItem in selectedItems)
			{
				var guid = Guid.Empty;
				if (Guid.TryParse(selectedItem[1], out guid))
				{
					var ObjAsObservedObj = listOfPossibleObjects.FirstOrDefault(x => x.ObjectId == guid);
					if (ObjAsObservedObj != null)
					{
						newObserverList.Add(ObjAsObservedObj);
					}
				}
			}

			m_ObservedObjects.UpdateList(newObserverList);

			// Runs the check straight away so drawings match the new selection. The host's
			// property notification follows.
			DoCheckup();

			int nPlaceholder = 0;
			host.OnPropertyChanged(ref nPlaceholder);
		}
		#endregion

		#region Serialize
		public override string GetMenuName()
		{
			return s_GetMenuName();
		}
		public static string s_GetMenuName()
		{
			return "Safety zone";
		}
		#endregion Serialize
		#region private methods
		/// <summary>
		/// When getAll is false, objects holding an attribute with myUniqueAttributeId are skipped,
		/// which keeps the host out of its own list. When getAll is true, every object with a
		/// SafetyZone2 is returned.
		/// </summary>
		private static List<ObservedObject> GetAvailableObjects(Guid myUniqueAttributeId, bool getAll)
		{
			List<ObservedObject> listOfPossibleObjects = new List<ObservedObject>();
			var allSelectables = GlobalSingleton.DataModel.getSelectables<ENMSelectable>();
			foreach (var item in allSelectables)
			{
				if (item.SupportsAttributes())
				{
					var attributes = item.GetAttributesOfType<SafetyZone2>().ToList();

					if (attributes.Any())
					{
						if (!getAll)
						{
							if (attributes.Any(z => z.UniqueAttributeId == myUniqueAttributeId))
							{
								continue; //Skip element - since it is already in list
							}
						}

						var toAdd = new ObservedObject();
						toAdd.ObjectId = item.GUID;
						toAdd.ObjectName = item.GetName();
						listOfPossibleObjects.Add(toAdd);
					}
				}
			}
			return listOfPossibleObjects;
		}
		public static List<ObservedObject> GetAvailableObjects(Guid myUniqueAttributeId)
        {
			return GetAvailableObjects(myUniqueAttributeId,false);
        }

		public static List<ObservedObject> GetAvailableObjects()
        {
			return GetAvailableObjects(Guid.Empty,true);
        }
		#endregion
	}
}
