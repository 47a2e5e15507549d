/*
 * Keeps one catenary line as a tree of alternating child nodes: line items sit at even positions
 * and line segments at odd positions, so n segments need 2n+1 children. processPackage takes the
 * packages received for this line's GUID. It renames the line, grows or trims the children to that
 * layout through the wAddChild and wRemoveChild wrappers, and hands item and segment data to the
 * matching children. The display property setters push their values down to the children, and the
 * container draws its own caption after the base class has drawn the children. Serialize stores
 * the GUID and the display settings and rejects an empty GUID.
 */
using System;
using System.Windows.Forms;
using SelroNor;

namespace NaviModel.NaviCat
{
	/// <summary>
	/// Container class for oneline Catenary objects. It simply organizes the child nodes,
	/// hence catenary lines are child nodes of this catenary line container
	/// instances of this class are constructed when serializing the Catenary
	/// back from file. Catenary lines constructed using the 
	/// OnlineCatenaryDlg is just associated with the specific instance retrieved from the file
	/// </summary>
	public class OnlineCatenaryLineCntr : ENCSelectable
	{
        #region ESERIALIZER INTERFACE

        public static string s_GetTypeName() { return "CATENARYLINECNTR"; }
        public override string GetTypeName() { return s_GetTypeName(); }

        #endregion ESERIALIZER INTERFACE

        #region Static misc. routines

        /// <summary>
        /// Shared by all containers and only ever incremented in this class, so the numbers keep
        /// rising.
        /// </summary>
        static int m_iLineCounter;

        /// <summary>
        /// Increments before returning, so the first call returns 1 and the next returns 2.
        /// </summary>
        public static int GetNextLineNumber()
		{
			m_iLineCounter++;
			return m_iLineCounter;
		}

		#endregion

		/// <summary>
		/// Identifies which incoming packages belong to this line: processPackage compares it
		/// ordinally with the package GUID, and Serialize throws if it is empty.
		/// </summary>
		protected string m_GUID = string.Empty;
		protected string label = string.Empty;

        private bool m_displayCaption = true;
        private LabelPosition m_DisplayCaptionVerticalPosition = LabelPosition.Center;
        private LabelPosition m_DisplaySegmentLableVerticalPosition = LabelPosition.Center;
        private bool m_bDisplaySegmentType;
        private bool m_bDisplayItemLables;
        private bool m_bDisplaySegmentNodes;

        /// <summary>
        /// Leaves m_GUID empty; Serialize throws if it is still empty after SerializeString has
        /// run.
        /// </summary>
        public OnlineCatenaryLineCntr() : base("Line")
		{
			label = EModel.Name;
		}

		/// <summary>
		/// Chains to the two-argument constructor with a numbered default name, then replaces label
		/// with EModel.Name.
		/// </summary>
		public OnlineCatenaryLineCntr(string guid) 
			: this( guid, "Line " + GetNextLineNumber().ToString() )
		{
			m_GUID = guid;
			label = EModel.Name;
		}

		public OnlineCatenaryLineCntr(string guid, string label)
			: base( label)
		{
			m_GUID = guid;
			this.label = label;
		}
		
		/// <summary>
		/// Returns the segment with the given zero-based segment index, or null when the container
		/// has no segment or the index falls outside the children.
		/// </summary>
		OnlineCatenaryLineSegment wGetOnlineCatenaryLineSegmentObject( int index ) 
		{
			OnlineCatenaryLineSegment res = null;

			// Segments sit at odd child positions: index 0 maps to child 1 and index 2 maps to
			// child 5, which needs at least six children.
			int idxSeg = index*2 + 1;
			// Zero or one child means there is at most the first item and no segment.
			if(m_Children.Count <= 1) //contains at least one catenary line item
			{
				return res;
			}
            else if (index < 0 || m_Children.Count <= idxSeg)
            {
                return res;
            }

            // The lookup happens inside the delegate passed to MF_Invoke, so res holds the segment
            // only once that delegate has run.
            GlobalSingleton.MF_Invoke(new simpleDel(() => { res = m_Children[idxSeg] as OnlineCatenaryLineSegment; }));

			return res;
		}

		[System.ComponentModel.Browsable(false)]
		public string LineContainerGUID
		{
			get
			{
				return m_GUID;
			}
		}

		public override string GetLabel()
		{
			return label;
		}

		[System.ComponentModel.Browsable(false)]
		public string LABEL
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
			}
		}

		public override Alvetro.Common.MGeometry.EBoundingBox GetBoundingBox()
		{
			Alvetro.Common.MGeometry.EBoundingBox boundingBox = new Alvetro.Common.MGeometry.EBoundingBox();
			CalcBoundingBox( ref boundingBox );
			return boundingBox;
		}

		/// <summary>
		/// Only segment children add to the caller's box, so items contribute nothing, and an empty
		/// container leaves the box as it was passed in.
		/// </summary>
		public void CalcBoundingBox( ref Alvetro.Common.MGeometry.EBoundingBox boundingBox )
		{
			foreach(ENMSelectable el in this.m_Children)
			{
				if( el is OnlineCatenaryLineSegment )
				{
					(el as OnlineCatenaryLineSegment).CalcBoundingBox( ref boundingBox );
				}
			}
		}

		public override bool canBeDeleted()
		{
			return true;
		}

		protected override bool canRemoveChildren()
		{
			return false;
		}

		/// <summary>
		/// Get the collection of polylines associated with this line. Used for export
		/// of Catenary data to various formats
		/// </summary>
		/// <param name="pcp">PolylineCollectionParameters object</param>
		/// <returns>Returns true on success and false on failure</returns>
		public override bool getPolylineCollection(PolylineCollectionParameters pcp)
		{
			// A capability query succeeds without collecting anything; only getPolylines adds
			// lines, and any other task reports failure.
			if (pcp.t == PolylineCollectionParameters.polylineTask.collectCapabilities)
			{
				return true;
			}
			if (pcp.t == PolylineCollectionParameters.polylineTask.getPolylines)
			{
                foreach (Object obj in this.m_Children)
                {
                    if (obj is OnlineCatenaryLineSegment)
                    {
                        System.Collections.Generic.List<Alvetro.Common.MGeometry.EVector3D> lv = (obj as OnlineCatenaryLineSegment).v;
                        string label = (obj as OnlineCatenaryLineSegment).GetLabel();
                        // Each segment contributes its vertex list v at scale 1 under its own
                        // label, with the segment object passed as the line's owner.
                        pcp.addLine(obj, Alvetro.Common.MGeometry.Geometry.scale(lv, 1), label);
                    }
                }

				return true;
			}
			return false;
		}

		/// <summary>
		/// Used to determine whether or not the specified child object can/is allowed
		/// to be removed from the current object.
		/// </summary>
		/// <param name="sel"></param>
		/// <returns></returns>
		public override bool CanRemoveChild(ESelectable sel)
		{
			// Children cannot be removed one by one. With canRemoveChildren also false, the layout
			// is managed by processPackage.
			return false;
		}

		public override void GetDynamicGrid(SelroNor.dynamicGridContent dgc)
		{
			// The second string of each entry matches a property name of this class, so renaming
			// one of the display properties means changing its string here too.
			dgc.addCategory("Display Settings");
            dgc.add("Line caption", "DisplayCaption").setDescription("Display caption for line");
            dgc.add("Caption position", "DisplayCaptionVerticalPosition").setDescription("Vertical Caption position for line at center of boundingbox");
            dgc.add("Segment type", "DisplaySegmentType").setDescription("Display line segment type labels for line");
            dgc.add("Segment label position", "DisplaySegmentLableVerticalPosition").setDescription("Vertical position for the line segment type lable at center of boundingbox");
            dgc.add("Item lables", "DisplayItemLables").setDescription("Display item lables for the individual line segments");
            dgc.add("Display segment nodes", "DisplaySegmentNodes").setDescription("Display item nodes for the individual line segments");
		}

		public override bool HasContextMenu()
		{
			return true;
		}

		public override void GetContextMenuItems(ToolStripItemCollection items)
		{
			// The profile entry comes before a separator and the inherited menu items.
			items.Add("Add Profile", null, new EventHandler(this.OnAddProfile));
			items.Add(new ToolStripSeparator());
			base.GetContextMenuItems (items);
		}

		private void OnAddProfile(object sender, System.EventArgs e)
		{
			// With no children there are no endpoints for a profile.
			if (m_Children.Count == 0)
			{
				return;
			}
			// Uses the first and last children, both line items in the item-segment layout, as the
			// profile endpoints and names the profile after the line. With a single child both
			// ends are the same item.
			GetDataModel().addWaypointProfile((m_Children[0] as E3DLink), (m_Children[m_Children.Count-1] as E3DLink), GetLabel());
		}	
	
		delegate void simpleDel();

        public bool DisplayCaption
        {
            get
            {
                return m_displayCaption;
            }
            set
            {
                m_displayCaption = value;
            }
        }

        public LabelPosition DisplayCaptionVerticalPosition
        {
            get
            {
                return m_DisplayCaptionVerticalPosition;
            }
            set
            {
                m_DisplayCaptionVerticalPosition = value;
            }
        }

		public bool DisplaySegmentType
        {
            get
            {
                return m_bDisplaySegmentType;
            }
            set
            {
                m_bDisplaySegmentType = value;
                // Pushes the new value to every segment child so the segments follow the container
                // setting; items are skipped.
                foreach( ENMSelectable el in m_Children )
                {
                    if (el is OnlineCatenaryLineSegment)
                    {
                        (el as OnlineCatenaryLineSegment).SetDisplaySegmentType(m_bDisplaySegmentType);
                    }
                }
            }
        }

        public LabelPosition DisplaySegmentLableVerticalPosition
        {
            get
            {
                return m_DisplaySegmentLableVerticalPosition;
            }
            set
            {
                m_DisplaySegmentLableVerticalPosition = value;
                foreach (ENMSelectable el in m_Children)
                {
                    if (el is OnlineCatenaryLineSegment)
                    {
                        (el as OnlineCatenaryLineSegment).DisplaySegmentLableVerticalPosition = m_DisplaySegmentLableVerticalPosition;
                    }
                }
            }
        }

        public bool DisplayItemLables
        {
            get
            {
                return m_bDisplayItemLables;
            }
            set
            {
                m_bDisplayItemLables = value;
                // Unlike the other setters, this one targets line items, not segments.
                foreach (ENMSelectable el in m_Children)
                {
                    if (el is OnlineCatenaryLineItem)
                    {
                        (el as OnlineCatenaryLineItem).DisplayItemLabel = m_bDisplayItemLables;
                    }
                }
            }
        }

        private bool DisplaySegmentNodes
        {
            get
            {
                return m_bDisplaySegmentNodes;
            }
            set
            {
                m_bDisplaySegmentNodes = value;
                foreach (ENMSelectable el in m_Children)
                {
                    if (el is OnlineCatenaryLineSegment)
                    {
                        (el as OnlineCatenaryLineSegment).DisplaySegmentNodes = m_bDisplaySegmentNodes;
                    }
                }
            }
        }

        private void DrawLineCaption(CaltaTec.GLParameters Glp)
        {
            // Nothing is drawn for a hidden line or when the caption is turned off.
            if (!IsVisible())
            {
                return;
            }

            if (!DisplayCaption)
            {
                return;
            }

			Alvetro.Common.MGeometry.EBoundingBox eBoundingBox = new Alvetro.Common.MGeometry.EBoundingBox();
			this.CalcBoundingBox(ref eBoundingBox);
			// The scene is drawn relative to the camera target, so the caption is translated by
			// its offset from that target.
			Alvetro.Common.MGeometry.EVector3D camereTarget = Glp.Camera.TargetENZ_cm;

            Alvetro.Common.MGeometry.EVector3D captionPosition = null;
            // Center uses the box center. Top and Bottom keep the center's x and y and set z to
            // the box's zmin or zmax respectively, and any other value falls back to the center.
            switch (m_DisplayCaptionVerticalPosition)
            {
                case LabelPosition.Top:
                    captionPosition = eBoundingBox.Center;
                    captionPosition.z = eBoundingBox.zmin;
                    break;
                case LabelPosition.Center:
                    captionPosition = eBoundingBox.Center;
                    break;
                case LabelPosition.Bottom:
                    captionPosition = eBoundingBox.Center;
                    captionPosition.z = eBoundingBox.zmax;
                    break;
                default:
                    captionPosition = eBoundingBox.Center;
                    break;
            }

            CaltaTec.eGl.PushMatrix();
            // PushMatrix before and PopMatrix after keep this translation out of later drawing.
            CaltaTec.eGl.glTranslate(captionPosition.x - camereTarget.x, captionPosition.y - camereTarget.y, captionPosition.z - camereTarget.z);
			if (this.LABEL != null)
			{
				Glp.DrawString(this.label, 2, 0);
			}
			CaltaTec.eGl.PopMatrix();
		}

		/// <summary>
		/// Draw the lines child in 3DView window
		/// </summary>
		/// <param name="Glp">OpenGL context</param>
		public override void DrawGL(CaltaTec.GLParameters Glp)
		{
			// The base class draws the children first, then the caption is drawn.
			base.DrawGL(Glp);

            this.DrawLineCaption(Glp);
        }

        internal virtual void processPackage(Alvetro.NaviCat.Online.CatenaryPackage ncPck)
        {
            // Packages for other lines are ignored; the comparison is ordinal and therefore
            // case-sensitive.
            if (string.Compare(ncPck.GUID, this.m_GUID, StringComparison.Ordinal) != 0)
            {
                return;
            }

            // A package announcing no segments changes nothing, not even the name.
            if (ncPck.NoSegments <= 0)
            {
                return;
            }

            //update name
            EModel.Name = ncPck.Name;
            // label follows the model name, so GetLabel and the caption show the package name.
            this.label = EModel.Name;

            // Set only when children are added or removed, so a refresh is issued once at the end
            // and never for data-only updates. Example: NoSegments 3 gives childCnt 7, laid out as
            // Item, Segment, Item, Segment, Item, Segment, Item, with items at 0, 2, 4, 6 and
            // segments at 1, 3, 5.
            bool bRefreshNeeded = false;

            //calculate original number of child needed ( No catenary segments * 2 + 1)
            int childCnt = ncPck.NoSegments * 2 + 1;

            // The lock covers both the resize and the data copy, so other code reading m_Children
            // needs the same lock to see a consistent layout.
            lock (m_Children)
            {

                //remove childs -> to match current number of catenary segments
                while (m_Children.Count > childCnt)
                {
                    // Trims from the end. The loop ends only if each wRemoveChild call has removed
                    // the child by the time it returns.
                    this.wRemoveChild(m_Children[m_Children.Count - 1] as ESelectable);
                    bRefreshNeeded = true;
                }

                // i numbers the added pairs from 1 on every call, whatever children already exist.
                int i = 0;
                // An empty container first gets the leading item, so each later Segment/Item pair
                // keeps segments at odd positions.
                if (m_Children.Count == 0)
                {
                    //Add first item 
                    this.wAddChild(new OnlineCatenaryLineItemV2("Item" + i.ToString()));
                    bRefreshNeeded = true;
                }

                //add childs for segments
                while (m_Children.Count < childCnt)
                {
                    // Each pass adds one segment and then one item, keeping the layout. Starting
                    // from one child, three segments need three passes to reach seven children.
                    i++;
                    this.wAddChild(new OnlineCatenaryLineSegmentV2("Segment" + i.ToString()));
                    this.wAddChild(new OnlineCatenaryLineItemV2("Item" + i.ToString()));
                    bRefreshNeeded = true;
                }

                // Any mismatch after resizing, for example a child that was not actually added,
                // aborts the update with an exception.
                if (m_Children.Count != childCnt)
                {
                    throw new Alvetro.NaviCat.Online.NaviCatOnlineException("Error initializing catenary objects. The specified number of items and segment differ from number of created child objects");
                }

                if (ncPck.itemList.Count > 0)
                {
                    int idxCatItem = 0;
                    int idxChildItem = 0;
                    foreach (Alvetro.NaviCat.Online.CatenaryLineItem catItem in ncPck.itemList)
                    {
                        // The k-th package item goes to child 2k. With seven children, the fifth
                        // item would map to child 8, so the loop stops there.
                        idxChildItem = idxCatItem * 2;
                        if (idxChildItem >= m_Children.Count)
                        {
                            break;
                        }

                        (m_Children[idxChildItem] as OnlineCatenaryLineItem)?.CopyTo(catItem);

                        idxCatItem++;
                    }
                }

                // At most one segment is updated per package, and only when its index lies in 0 to
                // NoSegments-1.
                if (null != ncPck.lineSegment
                    && ncPck.lineSegment.segmentIndex >= 0
                    && ncPck.lineSegment.segmentIndex < ncPck.NoSegments)
                {
                    // Segment index 2 maps to child 5.
                    int idxSeg = ncPck.lineSegment.segmentIndex * 2 + 1;
                    //update item
                    (m_Children[idxSeg] as OnlineCatenaryLineSegment)?.processSegment(ncPck.lineSegment);
                }

                // Refreshes the container itself once per structural change.
                if (bRefreshNeeded)
                {
                    wRefresh(this);
                }
            }
        }

		public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
		{
			// Base data is handled before the container's own fields, so those fields follow the
			// base data in the stream.
			base.Serialize (ser);

			ser.SerializeString(ref this.m_GUID, "LineContainerGUID", string.Empty);
			// An empty GUID after SerializeString aborts serialization with ArgumentNullException.
			if (string.Compare(this.m_GUID, string.Empty, StringComparison.Ordinal) == 0)
			{
				throw new ArgumentNullException("Line Container GUID must be specified");
			}

            // Missing entries default to true for all four flags, although the fields start as
            // false. The fields are set directly, so the setters that push flags to the children
            // do not run. The caption flag is stored under the key DisplayLineCaption.
            ser.SerializeBool(ref m_bDisplayItemLables, "DisplayItemLables", true);
            ser.SerializeBool(ref m_bDisplaySegmentNodes, "DisplaySegmentNodes", true);
            ser.SerializeBool(ref m_bDisplaySegmentType, "DisplaySegmentType", true);
            ser.SerializeBool(ref m_displayCaption, "DisplayLineCaption", true);
            // Both label positions default to Center.
            ser.SerializeEnum<LabelPosition>(ref m_DisplayCaptionVerticalPosition, "DisplayCaptionVerticalPosition", LabelPosition.Center);
            ser.SerializeEnum<LabelPosition>(ref m_DisplaySegmentLableVerticalPosition, "DisplaySegmentLabelVerticalPosition", LabelPosition.Center);
        }
    }
}
