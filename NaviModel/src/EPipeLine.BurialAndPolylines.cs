/*
 * Extends the pipeline with burial classification, navigation, export naming and the two-way
 * exchange of polylines with an external operation. FindBurialStatus compares each pipe point's
 * top and keel with the average of the inner left and right seabed flag lines and labels it
 * Covered, Freespan or Exposed. Manual statuses in m_sAlignedBurialStatus are kept. The polyline
 * path runs getPolylineCollectionInit, which stores the pipe and flag-line choices in Recent, then
 * GetPolylines to send points in metres, then ApplyChanges to write the results back in
 * centimetres over the same index range, which the marked area limits when one is set. Pipe edits
 * are posted as undo data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Alvetro.Common.MGeometry;
using System.IO;
using Alvetro.Common.BasicStructure;
using System.Windows.Forms;
using System.Drawing.Imaging;
using Alvetro.MGeodesy.Definitions;
using Alvetro.Utils;
using System.Threading;
using NaviModel.Event;
using CaltaTec;
using System.Diagnostics;
using static SelroNor.AutoForm;
using static SelroNor.AutoControl;
using NaviModel.ProjectTree;

namespace NaviModel
{
    public partial class EPipeLine : ETopping
    {
        [DebuggerDisplay("PipeInfo {m_sQuality} - {m_sBurialStatus} - {m_dCover_Exposed_Depth.ToString(\"N2\")} m ")]
        public partial class PipeInformation
        {
            public const string PBurialError = "Possible Burial Error";
            /// <summary>
            /// Flexibility in vertical direction
            /// </summary>
            public double m_dFlexV;
            /// <summary>
            /// Flexiblitiy in horizontal direction
            /// </summary>
            public double m_dFlexH;

            /// <summary>
            /// A curvature computed from three points
            /// </summary>
            public double dcc = Double.NaN;            
            /// <summary>
            /// Angle of pipe
            /// </summary>
            public double m_dAngle;

            /// <summary>
            /// Burial status from the visual estimate
            /// </summary>

            public string m_sBurialStatus = "Unknown";
            /// <summary>
            /// Manual burial status. FindBurialStatus copies it into m_sBurialStatus whenever it is
            /// neither empty nor "Auto", and only classifies the point itself otherwise.
            /// </summary>
            public string m_sAlignedBurialStatus = "";
            /// <summary>
            /// Where did the burial status come from? From current user (it can be the survey members) or is an estimate
            /// </summary>
            public string m_sBurialSource = "Unknown";

            /// <summary>
            /// Possible burial error if top of pipe exceed the inner estimated seabed 
            /// </summary>
            public bool m_bPossibleBurialError;
            public bool m_bUserQuality;
            public double m_dDistanceToPipeObservation_m;
            /// <summary>
            /// Top of pipe and mean inner seabed depth in cm, both written by FindBurialStatus for
            /// each point it visits, even when the burial status is left unchanged.
            /// </summary>
            public double m_dTopOfPipe_cm;
            public double m_dInnerAverage_cm;
            public string m_sQuality;
            public TrackRecord trackRecord;
            internal EVector3D m_ScanProfileCenterPoint;

            /// <summary>
            /// Creates a copy of the pipe information
            /// </summary>
            /// <returns></returns>
            public PipeInformation Clone()
            {
                // Builds a new instance by copying the listed fields one by one, so later changes
                // to the clone's value fields do not touch this instance.
                return new PipeInformation()
                {
                    m_bPossibleBurialError = this.m_bPossibleBurialError,
                    m_bUserQuality = this.m_bUserQuality,
                    dcc = this.dcc,
                    m_dAngle = this.m_dAngle,
                    m_dDistanceToPipeObservation_m = this.m_dDistanceToPipeObservation_m,
                    m_dInnerAverage_cm = this.m_dInnerAverage_cm,
                    m_dTopOfPipe_cm = this.m_dTopOfPipe_cm,
                    m_sAlignedBurialStatus = this.m_sAlignedBurialStatus,
                    m_sBurialSource = this.m_sBurialSource,
                    m_sBurialStatus = this.m_sBurialStatus,
                    m_sQuality = this.m_sQuality,
                    trackRecord = this.trackRecord,
                    m_ScanProfileCenterPoint = this.m_ScanProfileCenterPoint
                };
            }

            /// <summary>
            /// Pairs the angle labels with colour values stored as int. The unchecked cast is
            /// needed because each hex literal is above int.MaxValue.
            /// </summary>
            public class Angle
            {
                public const string Ok = "OK";
                public const string Na = "NA";
                public const int OKColor = unchecked((int)0xFF00FF00);
                public const int NAColor = unchecked((int)0xFFFF0000);
                public const int NoColor = unchecked((int)0xFF808080);              
            }
        }


        /// <summary>
        /// Builds an area id from the folder of the first video, which needs at least two path
        /// segments. For a directory ending in \Block7\DATA_20 it returns "Block7_20": the parent
        /// folder, an underscore, then the last folder with "DATA_" removed. Returns an empty
        /// string when there are no videos.
        /// </summary>
        public static string GetAreaID(List<Video> vVideoFiles, DataModel dataModel)
        {
            if (vVideoFiles.Count == 0)
            {
                return "";
            }
            string[] sp = Path.GetDirectoryName(vVideoFiles[0].m_sFile).Split('\\');
            var ss = sp[sp.Length - 1];
            ss = ss.Replace("DATA_", "");
            return sp[sp.Length - 2] + "_" + ss;
        }
        /// <summary>
        /// Builds a file name from the first video's last folder. "DATA_" is removed and the rest
        /// is cut to 14 characters, the pipeline system is added in front with "_" when set, and
        /// the video's extension is kept. Example: folder DATA_ABCDEFGHIJKLMNOP with system PS1 and
        /// a .mp4 file gives PS1_ABCDEFGHIJKLMN.mp4.
        /// </summary>
        public static string GetSpecialViiName(List<Video> vVideoFiles, DataModel dataModel)
        {
            if (vVideoFiles.Count == 0)
            {
                return "";
            }
            string[] sp = Path.GetDirectoryName(vVideoFiles[0].m_sFile).Split('\\');
            string var;
            string extName = Path.GetExtension(vVideoFiles[0].m_sFile);
            var = sp[sp.Length - 1];
            var = var.Replace("DATA_", "");
            if (var.Length > 14)
            {
                 var = var.Substring(0, 14);
            }

            string sPipeLineSystem = dataModel.projectSettings.exportSettings.m_sPipeLineSystem;
            if (sPipeLineSystem != "")
            {
                var = sPipeLineSystem + "_" + var;
            }

            var += extName;
            return var;
        }
        /// <summary>
        /// Negates dx_m in place when the column asks to flip for the current direction, for
        /// example when FlipIfAscending is set and bAscending is true. Otherwise the value is left
        /// as it is.
        /// </summary>
        public static void TransformDeltaX(ENMSelectable.ColumnData cd, bool bAscending, ref double dx_m)
        {
            if ((cd.FlipIfAscending && bAscending) || (cd.FlipIfDescending && !bAscending))
            {
                dx_m = dx_m * -1;
            }
        }

		/// <summary>
		/// Gives the survey held in the current export parameters, which are set elsewhere before
		/// export.
		/// </summary>
		private BaseSurvey GetSurvey()
		{
			return exportParameters.survey;
		}


        /// <summary>
        /// Creates an extrainfo object for the selected column
        /// </summary>
        /// <param name="cd"></param>
        /// <returns></returns>
        /// <remarks>
        /// The cd argument comes with invariant culture. Reset the culture if you want to convert to string
        /// </remarks>
        public override ENMSelectable.ExtraInfo GetExtraInfoForType(ENMSelectable.ColumnData cd)
        {
            // The type string is built as "Pipe" or "Rov", then the column separator, then an
            // entry of DataModel.m_vTypes, so these comparisons depend on the same separator that
            // the column uses.
            string sType = cd.DataType;
            string[] vTypes = DataModel.m_vTypes;
            ENMSelectable.ExtraInfo ei = new ENMSelectable.ExtraInfo();

            if (sType == ("Pipe" + cd.sSep + vTypes[(int)DataModel.m_ePipeTypes.ScanProfileGeometry]) 
                || sType == ("Pipe" + cd.sSep + vTypes[(int)DataModel.m_ePipeTypes.ScanProfileQuality]))
            {
                // With an EPSG system the projection and datum are listed; without one the
                // projection and ellipsoid names are used instead.
                AlvetroReferenceSystem op = GetDataModel().GetGeodesy().GetAlvetroReferenceSystem();
                if (op.EpsgSystem != null)
                {
                    ReferenceSystem r = op.EpsgSystem;
                    ei = new ENMSelectable.ExtraInfo();
                    ei.m_sType = "Geodesy";
                    ei.m_vInfo.Add(r.projection.ToString());
                    ei.m_vInfo.Add(r.datum.ToString());
                }
                else
                {
                    ei = new ENMSelectable.ExtraInfo();
                    ei.m_sType = "Geodesy";
                    ei.m_vInfo.Add(op.Projection.Name);
                    ei.m_vInfo.Add(op.Ellipsoid.Name);
                }

            }
            if (sType == "Rov" + cd.sSep + vTypes[(int)DataModel.m_nroDataTypes.ScanProfiles])
            {
                // Adds editable properties that are bound by member name to the export settings
                // and to this pipe, so the ASCII export form can change them.
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Remove below", GetDataModel().projectSettings.exportSettings, "m_nRemoveProfileIfLessXPoints", "Remove Profile if point number is below", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Profile Width", this, "ProfileWidth_m", "Profile Width", 1));
                cd.Properties.AddPropertie(new AsciiExportForm.PropertyObject.DGCObject("Raw point profile thickness", this, "RawProfileThickness_m", "Raw point profile thickness", 1));

                ei.m_sType = "Profile info";

                ei.m_vInfo.Add("Width: " + m_nProfileWidth_cm.ToString());
                ei.m_vInfo.Add("Thickness: " + m_dRawProfileThickness_cm.ToString());
                //edit last profile range
                if (m_ToFewPointRange.kp0 != Int32.MinValue)
                {
                    if(m_ToFewPointRange.kp0 > m_ToFewPointRange.kp1)
                    {
                        double temp= m_ToFewPointRange.kp0;
                        m_ToFewPointRange.kp0 = m_ToFewPointRange.kp1 ;
                        m_ToFewPointRange.kp1 = temp;
                    }
                    m_vToFewPointRanges.Add(m_ToFewPointRange);
                }
                // The ranges are logged, shown in the extra info and then cleared, so each range
                // is reported only once per call.
                if(m_vToFewPointRanges.Count>0)
                {
                    string s = "Ranges with less than " + GetDataModel().projectSettings.exportSettings.m_nRemoveProfileIfLessXPoints.ToString() + "  points:";                    
                    for (int i = 0; i < m_vToFewPointRanges.Count; i++ )
                    {
                        s += " (Kp: " + m_vToFewPointRanges[i].kp0.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + " - " + m_vToFewPointRanges[i].kp1.ToString("F3", System.Globalization.CultureInfo.InvariantCulture) + ")";
                    }
                    GlobalSingleton.LogMessage(s);
                    ei.m_vInfo.Add(s);
                    m_vToFewPointRanges.Clear();
                }
            }

            // Falls back to the base class info when neither branch added any text.
            if (ei.m_vInfo.Count == 0)
            {
                return base.GetExtraInfoForType(cd);
            }
            return ei;

        }

        /// <summary>
        /// Parses a raw point string and returns a list of EVector3D
        /// </summary>
        /// <param name="rawPointString"></param>
        /// <returns></returns>
        private List<EVector3D> RawPointStringToList(string rawPointString)
        {
            //Parse raw point string
            EVector3D vector;
            List<EVector3D> vRawprofile_cm = new List<EVector3D>();

            if (rawPointString == null)
                return vRawprofile_cm;

            // Expects x;y;z triples with a trailing separator. "1;2;3;4;5;6;" splits into 7
            // chunks, so (7 - 1) / 3 = 2 points. Any extra chunks past the last full triple are
            // ignored.
            string[] chunks = rawPointString.Split(';');
            bool parseSuccess = true;
            int nNbr = (chunks.Length - 1) / 3;
            int chunk_read = 0;
            for (int i = 0; i < nNbr; i++)
            {
                double x, y, z;
                // parseSuccess accumulates with &=. After the first value that fails to parse,
                // that triple and every later one are skipped, and only the points before it are
                // returned.
                parseSuccess &= double.TryParse(chunks[chunk_read++], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x);
                parseSuccess &= double.TryParse(chunks[chunk_read++], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y);
                parseSuccess &= double.TryParse(chunks[chunk_read++], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out z);
                if (parseSuccess)
                {
                    vector = new EVector3D(x, y, z);
                    vRawprofile_cm.Add(vector);
                }

            }

            return vRawprofile_cm;
        }

		/// <summary>
		/// Judges the direction by comparing the times of track records in point order. Each later
		/// time counts as ascending, and an equal or earlier time counts as descending. Points
		/// without a record are skipped. Ties, empty pipes and pipes with only one record give
		/// true.
		/// </summary>
		public bool IsRovAscending()
		{
		    int nAscend = 0;
            int nDescend = 0;
            DateTime tPrevious = DateTime.MinValue;
		    if (GetDataModel() != null)
		    {
		        for (int i=0; i<m_vPoints_cm.Count; i++)
                {
                    TrackRecord tr = GetTrackRecord(i);
                    if (tr != null)
                    {
                        if (tPrevious != DateTime.MinValue)
                        {
                            if (tr.time > tPrevious)
                            {
                                nAscend++;
                            }
                            else
                            {
                                nDescend++;
                            }
                        }
                        tPrevious = tr.time;
                    }
                }
			}
			
			return nAscend >= nDescend;
		}

        /// <summary>
        /// Adjust the selectable
        /// </summary>
        /// <param name="Adjuster">The adjuster strategy</param>
        /// <returns>Returns true of not handled, othervise false. This is important so that the adjust loop will continue or not</returns>
        public override bool LevelAdjust( ENMSelectable.LevelAdjuster.Adjuster Adjuster )
        {
            //This makes the pipeline adjustments
            bool adjusted = Adjuster.Adjust( m_vPoints_cm );                
            // Rebuilds the rendered polyline after the adjuster has changed m_vPoints_cm in place;
            // without it the display would keep the old positions.
            m_polyline.Update(); // adjust the points

            return adjusted;
        }
		
		internal void gotoKp(double kp)
		{
			// m_vKPList must be sorted ascending for BinarySearch. A kp that is not found gives
			// the complement of its insertion index. With [0,1,2], kp 1.5 gives index 2, and kp 5
			// gives 3, which is then clamped to 2.
			int nIndex = m_vKPList.BinarySearch(kp);
			if (nIndex < 0)
				nIndex = ~nIndex;
			
			if (nIndex < 0)
				nIndex = 0;
			
			// With an empty list this yields -1, and gotoIndex then returns without moving the
			// camera.
			if (nIndex > m_vKPList.Count-1)
				nIndex = m_vKPList.Count-1;

			gotoIndex(nIndex);
		}
		
		internal void gotoIndex(int iPipe)
		{
			if (iPipe < 0 || iPipe >= m_vPoints_cm.Count)
				return;
			
            EVector3D WPPosition = new EVector3D(m_vPoints_cm[iPipe]);
            // Aims the camera at the top of the pipe: the stored point is the centre, and half the
            // diameter is subtracted from z.
            WPPosition.z -= getPipeDiameterAt_cm(iPipe) * 0.5;
            GlobalSingleton.glp.Camera.SetTarget(WPPosition);
		}
		
		/// <summary>
		/// Returns the first child flag line of the requested type, or null when there is none.
		/// </summary>
		internal EFlagLine getFlagLine(EDigitizedLine.Types flagType)
		{
			List<EFlagLine> vFlags = getSelectables<EFlagLine>();
			
			foreach (EFlagLine f in vFlags)
			{
				if (f.m_type != flagType)
					continue;
				
				return f;
			}
			return null;
		}
		
		/// <summary>
		/// Classifies every pipe point and updates its burial status.
		/// </summary>
		public void FindBurialStatus()
		{
		   FindBurialStatus(0, m_vPoints_cm.Count-1, true);
		}

		/// <summary>
		/// Finds burial status for projected pipeline
		/// </summary>
		/// <param name="iBeg"></param>
		/// <param name="iEnd"></param>
		public void FindBurialStatus(int iBeg, int iEnd, bool bUpdateBurialStatus)
		{
			EFlagLine innerleft, innerright, cover;
			
			// All three flag lines must exist and have one point per pipe point; otherwise nothing
			// is computed.
			if (!getFlags(out innerleft, out innerright, out cover))
				return;
			
			double d = m_dFuzzFactor;
			// The pipe information, both inner flag lines and the point type list must all match
			// the pipe's point count. When they do not, an error is shown and the loop below
			// changes nothing.
			bool ok = m_PipeInformation.Length == m_vPoints_cm.Count &&
                innerleft.m_vPointList_cm.Count == m_vPoints_cm.Count && innerright.m_vPointList_cm.Count == m_vPoints_cm.Count && m_vPointList_Types.Count == m_vPoints_cm.Count;
			
			if (!ok)
			{
                EMessageBox.ShowError("Corrupt Pipe.\nNot possible to Calculate Burial Status\nPlease try to recalculate the pipe", "Corrupt Pipe");
			}
			
			for (int j = iBeg; j <= iEnd; j++)
			{
				if (ok)
				{
				    if (j >= 0 && j < m_PipeInformation.Length && j >= 0 && j < m_vPoints_cm.Count)
                    {
                        PipeInformation pi = m_PipeInformation[j];
                        double radius_cm = getPipeDiameterAt_cm(j) * 0.5;
                        // z grows downward here: the top is the centre minus the radius and the
                        // keel is the top plus the diameter. Example: z 1000 cm with a 100 cm
                        // diameter gives a top of 950 and a keel of 1050.
                        double newtopofpipe_cm = m_vPoints_cm[j].z - radius_cm;
                        double newkeel_cm = newtopofpipe_cm + getPipeDiameterAt_cm(j);
                        double il = innerleft.m_vPointList_cm[j].z;
                        double ir = innerright.m_vPointList_cm[j].z;
                        double newinneraverage_cm = (il + ir) * 0.5;
                        pi.m_dTopOfPipe_cm = newtopofpipe_cm;
                        pi.m_dInnerAverage_cm = newinneraverage_cm;

                        if (bUpdateBurialStatus)
                        {
                            // The user can set the burial status manually. This value will not be changed
                            if (pi.m_sAlignedBurialStatus != "" && pi.m_sAlignedBurialStatus != "Auto")
                            {
                                pi.m_sBurialSource = m_vPointList_Types[j];
                                pi.m_sBurialStatus = pi.m_sAlignedBurialStatus;
                            }
                            else
                            {
                                pi.m_sBurialSource = "Calc";
                                // m_dFuzzFactor is the tolerance. Continuing the example with d =
                                // 10: an inner average of 900 gives 950 - 900 = 50 > 10, so
                                // Covered. An average of 1070 gives 1070 - 1050 = 20 > 10, so
                                // Freespan. Anything between gives Exposed.
                                if ((newtopofpipe_cm - newinneraverage_cm) > d)
                                {
                                    pi.m_sBurialStatus = "Covered";
                                }
                                else
                                    if ((newinneraverage_cm - newkeel_cm) > d)
                                    {
                                        pi.m_sBurialStatus = "Freespan";
                                    }
                                    else
                                    {
                                        pi.m_sBurialStatus = "Exposed";
                                    }
                            }
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Picks the inner left, inner right and cover flag lines from the children. If there are
		/// duplicates, the last one of each type wins. Returns true only when all three pass
		/// validflagline.
		/// </summary>
		private bool getFlags(out EFlagLine left, out EFlagLine right, out EFlagLine cover)
		{
			left = right = cover = null;
			
			foreach (EFlagLine ff in wGetChildsOfType(typeof(EFlagLine)))
			{
				if (ff.m_type == EDigitizedLine.Types.LeftSeabedInner)
					left = ff;
				
				if (ff.m_type == EDigitizedLine.Types.RightSeabedInner)
					right = ff;
				
				if (ff.m_type == EDigitizedLine.Types.Cover)
					cover = ff;
			}
			
			return validflagline(left) && validflagline(right) && validflagline(cover);
		}
		
		/// <summary>
		/// A flag line is usable only when it exists and has exactly one point per pipe point, so
		/// it can be indexed with the same j as the pipe.
		/// </summary>
		private bool validflagline(EFlagLine ff)
		{
			if (ff == null)
				return false;
			
			if (ff.m_vPointList_cm == null)
				return false;
			
			if (ff.m_vPointList_cm.Count != m_vPoints_cm.Count)
				return false;
			
			return true;
		}

		/// <summary>
		/// Selects the first item whose text matches s; when nothing matches, the current selection
		/// stays as it is.
		/// </summary>
		private void setComboSelection(string s, ComboBox combo)
		{
			for (int i=0; i<combo.Items.Count; i++)
			{
				if (combo.Items[i].ToString() == s)
				{
					combo.SelectedIndex = i;
					return;
				}
			}
		}
		
	    private void onApplyBurialFromEvents()
	    {
			// Stops at once when CheckForPipeDongle returns false.
			if (!CheckForPipeDongle())
	    		return;
	    	
	    	List<EventType> vTypes = GetDataModel().getSelectables<EventType>();
	    	
	    	if (vTypes.Count < 2)
	    	{
	    		EMessageBox.Show("Need at least to types of events, start and end of burial", "Apply Burial");
	    		return;
	    	}
	    	
	    	ApplyFromEventsForm form = new ApplyFromEventsForm();
	    	form.begCombo.Items.AddRange(vTypes.ToArray());
	    	form.endCombo.Items.AddRange(vTypes.ToArray());
	    	form.actionCombo.Items.Add("Covered");
	    	form.actionCombo.Items.Add("Exposed");
	    	form.actionCombo.Items.Add("Freespan");
	    	
	    	// Restores the last used start event, end event and action so the dialog opens with
	    	// the previous choices.
	    	string begeventold = Recent.getString("ApplyBurialStatusBegEvent", "");
	    	string endeventold = Recent.getString("ApplyBurialStatusEndEvent", "");
	    	string actionold = Recent.getString("ApplyBurialStatusAction", "");
	    	
	    	setComboSelection(begeventold, form.begCombo);
	    	setComboSelection(endeventold, form.endCombo);
	    	setComboSelection(actionold, form.actionCombo);

			form.messageLabel.Text = "Select burial start and end events";
			form.Text = "Apply Burial Status from Events";
			
			form.startLabel.Text = "Start event";
			form.endLabel.Text = "End event";
			
			// Shows the dialog again for as long as the user picks Retry with a choice missing;
			// Cancel, or closing the dialog, leaves without changes.
			while (true)
			{
				if (form.ShowDialog(GlobalSingleton.MF) != DialogResult.OK)
					return;
				
				if (form.begCombo.SelectedItem == null ||
				    form.endCombo.SelectedItem == null ||
				    form.actionCombo.SelectedItem == null)
				{
					DialogResult d = EMessageBox.Show("Please select start, and end action!", "Ouch!", MessageBoxButtons.RetryCancel, MessageBoxIcon.Warning);
					
					if (d == DialogResult.Retry)
						continue;
					
					return;
				}
				
				break;
			}
			
			EventType startevent = (EventType)form.begCombo.SelectedItem;
			EventType stopevent = (EventType)form.endCombo.SelectedItem;
			string begevent = startevent.EModel.Name;
			string endevent = stopevent.EModel.Name;
			string action = form.actionCombo.SelectedItem.ToString();

			// Stores the chosen event names and action for the next time the dialog opens.
			Recent.setString("ApplyBurialStatusBegEvent", begevent);
			Recent.setString("ApplyBurialStatusEndEvent", endevent);
			Recent.setString("ApplyBurialStatusAction", action);
			
			// Start and end events are merged into one list and put in the Event type's own sort
			// order, so that start and end events can be paired by walking the list once.
			List<Event.Event> events = startevent.getSelectables<Event.Event>();
			events.AddRange(stopevent.getSelectables<Event.Event>());
			events.Sort();
			
			ProgressForm progressForm = new ProgressForm("Updating Burial Status", "Please wait" + Environment.NewLine + "Applying Burial Status");
			
			progressForm.DisableCancel();
			progressForm.Show(GlobalSingleton.MF);

			// Each start event is paired with the next end event after it. Start events between
			// the two are skipped, and a start event with no later end event is ignored. The outer
			// loop then continues after that end event. onApplyBurial is called with the two KP
			// values for each pair.
			GlobalSingleton.addCommand("Updating Burial Status", new simpleCommand((object s, progressCallback e) =>
			{
				for (int i=0; i<events.Count; i++)
				{
					progressForm.onProgress(1.0 / events.Count * i, "Updating Burial Status");
					
					if (events[i].EModel.Name == begevent)
					{
						double dBegKP = (double)events[i].GetDynamicData(DynamicEventData.DynamicEventTypes.KP);
						
						i++;
						
						for (; i<events.Count; i++)
						{
							if (events[i].EModel.Name == endevent)
							{
								double dEndKP = (double)events[i].GetDynamicData(DynamicEventData.DynamicEventTypes.KP);
								
								onApplyBurial(action, dBegKP, dEndKP);
								
								Thread.Sleep(1000);
								break;
							}
						}
					}
				}
			}), null).WaitForFinished(false);

			((Form)progressForm).Close();
	    }
	    
	    /// <summary>
	    /// Asks whether the pipe and the flag lines take part in the polyline operation. The
	    /// answers are kept in Recent, and both GetPolylines and ApplyChanges later read them from
	    /// there. Returns false when the user cancels.
	    /// </summary>
	    private bool lineSelectionFromUser()
	    {
	    	List<string> vChecks = new List<string>();
	    	vChecks.Add("Include Pipe");
	    	vChecks.Add("Include Flaglines");

	    	List<bool> vInitialValues = new List<bool>() { Recent.getBool("IncludePipe", true), Recent.getBool("IncludeFlags", false) };    	

	    	CheckBoxWindow w = new CheckBoxWindow(vChecks, vInitialValues, "What should be included?");
	    	
	    	if (w.ShowDialog() != DialogResult.OK)
	    		return false;
	    	
	    	Recent.setBool("IncludePipe", w.checkList[0]);
	    	Recent.setBool("IncludeFlags", w.checkList[1]);
	    	return true;
	    }

		public override bool getPolylineCollectionInit()
		{
			return lineSelectionFromUser();			
		}

        /// <summary>
        /// Main polyline collection method
        /// </summary>
        /// <param name="pcp">the polyline collection parameters</param>
        /// <returns></returns>
        public override bool getPolylineCollection(PolylineCollectionParameters pcp)
        {
            // Sends each phase of the polyline operation to its handler; an unknown task returns
            // false.
            switch (pcp.t)
            {
                case PolylineCollectionParameters.polylineTask.collectCapabilities:
                    return CollectCapabilities(pcp);
                case PolylineCollectionParameters.polylineTask.getPolylines:
                    return GetPolylines(pcp);
                case PolylineCollectionParameters.polylineTask.applyChanges:
                    return ApplyChanges(pcp);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Collects capabilities
        /// </summary>
        /// <param name="pcp"></param>
        /// <returns></returns>
        private bool CollectCapabilities(PolylineCollectionParameters pcp)
        {
            // Offers a single line whose changes can be applied back; a pipe with no points
            // reports that it has no capability.
            pcp.canApplyChanges = true;
            pcp.isSingleLine = true;
            return m_vPoints_cm.Count > 0;
        }

        /// <summary>
        /// Applies the changes returned from an MPI task
        /// </summary>
        /// <param name="pcp"></param>
        /// <returns></returns>
        private bool ApplyChanges(PolylineCollectionParameters pcp)
        {
            if (!CheckForPipeDongle())
                return false;

            bool bIncPipe = Recent.getBool("IncludePipe", true);
            bool bIncFlags = Recent.getBool("IncludeFlags", false);

            //Indices for pipe or marked area
            int nStart = 0;
            int nEnd = m_vPoints_cm.Count - 1;

            if (m_MarkedArea != null)
            {
                CalculateIndexRange(m_MarkedArea.m_dStartKP, m_MarkedArea.m_dEndKP, out m_MarkedArea.i0, out m_MarkedArea.i1, false);
                nStart = m_MarkedArea.i0;
                nEnd = m_MarkedArea.i1;
            }

            if (bIncPipe)
                ApplyChangesPipe(pcp, nStart, nEnd);

            if (bIncFlags)
                ApplyChangesFlags(pcp, nStart, nEnd);

            return true;
        }

        /// <summary>
        /// Helper function to apply changes to a flagline.
        /// </summary>
        /// <param name="pcp"></param>
        private void ApplyChangesFlags(PolylineCollectionParameters pcp, int nStart, int nEnd)
        {
            //Make flag copy list
            var flags = m_Children.OfType<EFlagLine>().ToList();

            bool valid = true;
            for (int i = 0; i < flags.Count(); i++)
            {
                // Every returned list must cover the whole range and every flag line must hold
                // nEnd. If any check fails, no flag line is changed.
                if (nEnd - nStart + 1 > pcp.vv_m[i].Count
                    || nStart < 0
                    || nEnd >= flags[i].m_vPointList_cm.Count)
                {
                    valid = false;
                    break;
                }
            }

            if (!valid)
            {
                EMessageBox.ShowError("The points returned from the operation are invalid to apply to the flagline", "Error applying change to flagline");
                return;
            }

            for (int i = 0; i < flags.Count(); i++)
            {
                int j = 0;
                for (int pc = nStart; pc <= nEnd; pc++)
                {
                    // Only z is written back, converted from metres to centimetres; x and y of the
                    // flag points stay as they were.
                    flags[i].m_vPointList_cm[pc].z = pcp.vv_m[i][j++].z * 1e2;
                }
                flags[i].m_polyline.UpdateRange(nStart, nEnd);
            }
        }

        /// <summary>
        /// Helper function to apply changes to the pipe
        /// </summary>
        /// <param name="pcp"></param>
        private void ApplyChangesPipe(PolylineCollectionParameters pcp, int nStart, int nEnd)
        {
            var points = pcp.getPoints();

            if (points == null || points.Count == 0)
            {
                EMessageBox.ShowError("No points returned from operation!", "Error applying change to pipe");
                return;
            }

            // Checks everything first, so that a returned list that is too short or an index that
            // is out of range leaves the pipe unchanged.
            if (nEnd - nStart + 1 > points.Count
                || nStart < 0
                || nEnd >= m_vPoints_cm.Count)
            {
                EMessageBox.ShowError("The points returned from the operation are invalid to apply to the pipe", "Error applying change to pipe");
                return;
            }

            var tmpPoints = new List<EVector3D>(points.Count());
            // Reverses GetPolylinesPipe: metres go back to centimetres and the radius is added
            // again to turn top-of-pipe into centre. Example: 9.8 m with a 40 cm diameter gives
            // 980 + 20 = 1000 cm.
            for (int i = 0; i < points.Count; i++)
            {
                var v = new EVector3D(points[i]);
                v.Scale(1e2);
                v.z += getPipeDiameterAt_cm(nStart + i) * 0.5;
                tmpPoints.Add(v);
            }
            points = tmpPoints;

            // Old values are captured before the points are overwritten and new ones after, so the
            // posted undo event can restore either state.
            var oldUndo = CreateOldUndoData(nStart, nEnd);

            int j = 0;
            for (int k = nStart; k <= nEnd; k++)
            {
                m_vPoints_cm[k] = points[j++];
            }

            m_polyline.UpdateRange(nStart, nEnd);
            if (m_MarkedArea != null)
            {
                // Keeps the marked area's own pipe copy in step, passing the centimetre points
                // with a 1e-2 scale.
                m_MarkedArea.m_MarkedPipe.SetPoints(points, 1e-2);
            }

            CreateNewUndoDataAndPost(nStart, nEnd, oldUndo);
        }

        /// <summary>
        /// Returns pcp based on relevant UI input
        /// Marked Area will decide correct indices (MI)
        /// </summary>
        /// <param name="pcp"></param>
        /// <returns>False if pipe has no points</returns>
        private bool GetPolylines(PolylineCollectionParameters pcp)
        {
            bool bIncPipe = Recent.getBool("IncludePipe", true);
            bool bIncFlags = Recent.getBool("IncludeFlags", false);

            //Calculate start and end indices
            int nStart = 0;
            int nEnd = m_vPoints_cm.Count - 1;
            if (nEnd < 0)
                return false;

            if (m_MarkedArea != null)
            {
                CalculateIndexRange(m_MarkedArea.m_dStartKP, m_MarkedArea.m_dEndKP, out m_MarkedArea.i0, out m_MarkedArea.i1, false);
                nStart = m_MarkedArea.i0;
                nEnd = m_MarkedArea.i1;
            }

            if (bIncPipe)
                GetPolylinesPipe(nEnd, nStart, pcp);

            if (bIncFlags)
                GetPolylinesFlags(nEnd, nStart, pcp);

            return true;
        }

        /// <summary>
        /// Helper method to get flaglines for getPolylines
        /// </summary>
        /// <param name="nEnd"></param>
        /// <param name="nStart"></param>
        /// <param name="pcp"></param>
        private void GetPolylinesFlags(int nEnd, int nStart, PolylineCollectionParameters pcp)
        {
            var collection = m_Children.OfType<EFlagLine>();
            foreach (var eflagLine in collection)
            {
                // Copies the slice nStart..nEnd of each flag line and scales it from centimetres
                // to metres.
                List<EVector3D> points = eflagLine.m_vPointList_cm.GetRange(nStart, nEnd - nStart + 1);
                pcp.addLine(eflagLine, Geometry.scale(points, 1.0 / 100), eflagLine.GetLabel());
            }
        }

        /// <summary>
        /// Helper method to get the pipe for getPolylines
        /// </summary>
        /// <param name="nEnd"></param>
        /// <param name="nStart"></param>
        /// <param name="pcp"></param>
        private void GetPolylinesPipe(int nEnd, int nStart, PolylineCollectionParameters pcp)
        {
            //Copy pipeline points and re-adjust z
            var points = new List<EVector3D>(nEnd - nStart + 1);
            for (int i = nStart; i <= nEnd; i++)
            {
                EVector3D v3 = new EVector3D(m_vPoints_cm[i]);
                // Sends the top of the pipe rather than its centre, in metres: z 1000 cm with a 40
                // cm diameter becomes 980 cm, which is 9.8 m.
                v3.z -= getPipeDiameterAt_cm(i) * 0.5;
                points.Add(v3 * 1e-2);
            }

            pcp.addLine(this, points, GetLabel());
        }

        // Track changes of pipe position.
        private class PointsMovedEvent : UserEvent
        {
            /// <summary>
            /// Affected pipe data 
            /// </summary>
            public class PipeData
            {
                /// <summary>
                /// The state of one pipe point at one moment: position, dirty flag, point type and
                /// pipe information.
                /// </summary>
                public EVector3D point;
                public bool dirty;
                public string type;
                public PipeInformation pipeInfo;

                public PipeData(EVector3D point, bool dirty, string type, PipeInformation pipeInfo)
                {
                    this.point = point;
                    this.dirty = dirty;
                    this.type = type;
                    this.pipeInfo = pipeInfo;
                }
            }

            /// <summary>
            /// Undo-data for each point; old and new pipe data respectively. 
            /// </summary>
            public class UndoData
            {
                /// <summary>
                /// Item1 holds the state before the move and Item2 the state after; the properties
                /// below read the two sides by name.
                /// </summary>
                private Tuple<PipeData, PipeData> data;

                public EVector3D OldPoint => data.Item1.point;
                public EVector3D NewPoint => data.Item2.point;
                public bool OldDirty => data.Item1.dirty;
                public bool NewDirty => data.Item2.dirty;
                public string OldType => data.Item1.type;
                public string NewType => data.Item2.type;
                public PipeInformation OldPipeInfo => data.Item1.pipeInfo;
                public PipeInformation NewPipeInfo => data.Item2.pipeInfo;

                public UndoData(PipeData oldData, PipeData newData)
                {
                    data = new Tuple<PipeData, PipeData>(oldData, newData);
                }
            }

            // Key: point index of pipe
            public List<KeyValuePair<int, UndoData>> vIndexValue
                = new List<KeyValuePair<int, UndoData>>();

            public PointsMovedEvent(Undoable u) : base(u) { }

            /// <summary>
            /// String representation of what happened.
            /// </summary>
            /// <returns>
            /// Examples:
            /// Pipe Points 118 - 122 Moved
            /// Pipe Point 22 Moved
            /// </returns>
            public override string ToString()
            {
                // Min and Max need at least one entry; the text shows one index, or the first and
                // last index when they differ.
                var firstIndex = vIndexValue.Min(x => x.Key);
                var lastIndex = vIndexValue.Max(x => x.Key);

                var range = firstIndex.ToString();
                if (firstIndex != lastIndex)
                {
                    range = string.Format("{0} - {1}", firstIndex, lastIndex);
                }

                return string.Format(
                    "Pipe Point{0} {1} Moved",
                    vIndexValue.Count > 1 ? "s" : string.Empty, range);
            }
        }
        private class NewPipeEvent : UserEvent
        {
            //this is the only case where we need to have two pipelines present at the same time
            public EPipeLine oldPipe, newPipe;
            public NewPipeEvent(Undoable u) : base(u) { }
            public override string ToString()
            {
                return "New Pipe Create";
            }
        }
    
        /// <summary>
        /// Burial status at a KP together with a height in cm.
        /// </summary>
        public class BurialStatusRecord
        {
            public double kp;
            public double height_cm;
            public BurialStatus status;
            
            public BurialStatusRecord(double kp, double h_cm, BurialStatus status)
            {
                this.kp = kp;
                this.height_cm = h_cm;
                this.status = status;
            }
        }

		/// <summary>
		/// Geometry modes and flag lines chosen for export, plus the survey that GetSurvey returns.
		/// </summary>
		public class ExportParameters
		{
		    public string leftInnerGeometryMode;
			public string leftOuterGeometryMode;
			public string rightInnerGeometryMode;
			public string rightOuterGeometryMode;
			public string coverGeometryMode;
			
			public EFlagLine innerLeft, innerRight, outerLeft, outerRight, cover;
			
			public BaseSurvey survey;
		}

        public class EventSelect : Host
        {
            private List<EventType> _EventTypes;
            private string _label;
            private string _type;
            public EventType typeStart;

            public EventSelect(string label, string type)
            {
                // Uses the active event collection or asks the user for one. If none is chosen,
                // the constructor returns early and _EventTypes, _label and _type stay null.
                EventCollection ec = EventManager.ActiveChild ?? GlobalSingleton.DataModel.getSelectableFromUser<EventCollection>("Select Event Collection", GlobalSingleton.MF, GlobalSingleton.DataModel.getSelectables<EventCollection>());
                if (ec == null)
                    return;

                // Only event types whose link type is not None are offered in the combo.
                _EventTypes = ec.getSelectables<EventType>().Where(x => x.GetLinkType() != Event.Event.LinkType.None).ToList();
                _label = label;
                _type = type;
            }

            public void ExposeGui(Handler v)
            {
                v.Label(_label);
                // Binds the combo to typeStart, so the selection made in the GUI is written
                // straight into that field.
                v.Combo(string.Format("{0} Start:", _type), ref typeStart, _EventTypes, null, false, null, true, true);
            }
        }
    }
}
