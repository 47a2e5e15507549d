/*
 * Abstract base for survey point nodes that wrap a MOVE3 SurveyPoint and its point type. It maps
 * fixed/free and deselection states between the MOVE3 COM enums and NaviModel's own enums, and the
 * observation classes reuse those maps. The node name and SurveyPoint.StationName are kept in
 * step: Serialize copies the name on load, and OnTimer pushes later renames into the station
 * unless a sibling already uses the name, in which case the rename is reverted. Removal is blocked
 * while the point name is in use by observations, as reported by the parent NmSurveyPointManager.
 * Drawing flags set by the public setters, a DTM depth lookup and a cached, dirty-flagged status
 * bulb are shared with subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvetro.Common.MGeometry;
using SelroNor;
using Alvetro.Utils;
using MOVE3COMLib;
using NaviModel.MOVE3.Helper;

namespace NaviModel.MOVE3
{
    public abstract class NmSurveyPoint : NmSurveyPoint3D
    {
        public enum FixedType
        {
            Fixed = 0,
            Free = 1
        }

        /// <summary>
        /// Only cFixed and cFree map. Any other MOVE3 value throws ArgumentOutOfRangeException,
        /// whose message reuses the deselection wording.
        /// </summary>
        protected static FixedType move3FixedTypeToNmFixedType(move3FixedType fixedType)
        {
            switch (fixedType)
            {
                case move3FixedType.cFixed:
                    return FixedType.Fixed;
                case move3FixedType.cFree:
                    return FixedType.Free;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fixedType),
                        "Unsupported deselection type " + fixedType);
            }
        }

        protected static move3FixedType nmFixedTypeToMove3FixedType(FixedType fixedType)
        {
            switch (fixedType)
            {
                case FixedType.Fixed:
                    return move3FixedType.cFixed;
                case FixedType.Free:
                    return move3FixedType.cFree;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fixedType),
                        "Unsupported deselection type " + fixedType);
            }
        }

        /// <summary>
        /// Each instance starts with a new Guid. Serialize replaces it with the stored one on load,
        /// and PointNameInUse passes it along with the name.
        /// </summary>
        protected System.Guid _guid = System.Guid.NewGuid();
        public enum DeselectionType
        {
            Active = 0,
            Deselected = 1,
            Deactivated = 2
        }
        
        /// <summary>
        /// Public and static so observation classes can map their per-component deselection states.
        /// Both directions throw ArgumentOutOfRangeException for values outside the three listed
        /// states.
        /// </summary>
        public static DeselectionType move3DeselectionTypeToNmDeselectionType(move3DeselectionType deselectionType)
        {
            switch (deselectionType)
            {
                case move3DeselectionType.cActive:
                    return DeselectionType.Active;
                case move3DeselectionType.cDeselected:
                    return DeselectionType.Deselected;
                case move3DeselectionType.cDeactivated:
                    return DeselectionType.Deactivated;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deselectionType), "Unsupported deselection type " + deselectionType);
            }
        }
        
        public static move3DeselectionType nmDeselectionTypeToMove3DeselectionType(DeselectionType deselectionType)
        {
            switch (deselectionType)
            {
                case DeselectionType.Active:
                    return move3DeselectionType.cActive;
                case DeselectionType.Deselected:
                    return move3DeselectionType.cDeselected;
                case DeselectionType.Deactivated:
                    return move3DeselectionType.cDeactivated;
                default:
                    throw new ArgumentOutOfRangeException(nameof(deselectionType), "Unsupported deselection type " + deselectionType);
            }
        }

        protected SurveyPoint _surveyPoint;
        protected SurveyPoint.PointTypes _surveyPointType;
        
        protected bool _bDrawStatisticSymbolsForStations = true;
        /// <summary>
        /// Integer multiplier applied to error-ellipse axes when drawing; set through
        /// SetDrawDrawStatisticSymbols.
        /// </summary>
        protected int _iErrorEllipseScaleFactor = 1;
        
        public abstract int AddToProject(Move3Project m3Project);
        
        protected bool m_bUseAdjustedCoordinatesForDisplay = false;
        protected bool _bDrawFixedSymbolsForStations = false;
        protected bool _bDrawErrorEllipseAxis = false;
        protected bool _bShowOriginalStationPoints = true;

        protected bool bAdjustedCoordinatesInUse = false;
        protected ErrorEllipseStatistics _errorEllipseAbsolute = new ErrorEllipseStatistics();
        
        public abstract void RefreshStatistics(bool bUseAdjustedCoordinatesForDisplay, bool bShowOriginalStationPoints);

        protected NmSurveyPoint(SurveyPoint surveyPoint, SurveyPoint.PointTypes surveyPointType)
        {
            _surveyPoint = surveyPoint;
            _surveyPointType = surveyPointType;
        }

        new public static string s_GetTypeName()
        {
            return "NmSurveyPoint";
        }
        
        public override string GetTypeName()
        {
            return s_GetTypeName();
        }

        public Guid GetGUID()
        {
            return _guid;
        }

        public SurveyPoint GetSurveyPoint()
        {
            return _surveyPoint;
        }

        protected SurveyPoint.PointTypes GetSurveyPointType()
        {
            return _surveyPointType;
        }
        
        public SurveyPoint.PointTypes SurveyPointType => GetSurveyPointType();
        
        /// <summary>
        /// Both lookups return null when no NmMove3Project ancestor exists, because of the
        /// null-conditional access.
        /// </summary>
        protected Move3Config GetConfig()
        {
            return getParent<NmMove3Project>()?.GetProject().GetConfig();
        }
        
        protected Move3Project GetProject()
        {
            return getParent<NmMove3Project>()?.GetProject();
        }

        /// <summary>
        /// Same name-in-use check as OnDelete: it shows a message and refuses while any observation
        /// refers to this point.
        /// </summary>
        public override bool CanRemove()
        {
            bool nameInUse = PointNameInUse(EModel.Name, GetGUID());
            if (nameInUse)
            {
                EMessageBox.Show("Cannot remove Survey Point: " + EModel.Name + ". The Survey Point is in use by one or more Survey Observations.");
                return false;
            }
            return true;
        }

        public override void OnDelete(object sender, EventArgs e)
        {
            bool nameInUse = PointNameInUse(EModel.Name, GetGUID());
            if (nameInUse)
            {
                EMessageBox.Show("Cannot remove Survey Point: " + EModel.Name + ". The Survey Point is in use by one or more Survey Observations.");
                return;
            }

            base.OnDelete(sender, e);
        }

        /// <summary>
        /// The check is done by the parent NmSurveyPointManager, which is reached without a null
        /// check, so the node must sit under one.
        /// </summary>
        protected bool PointNameInUse(string pointName, Guid pointGuid)
        {
            return getParent<NmSurveyPointManager>().SurveyPointNameInUse(pointName, pointGuid);
        }

        /// <summary>
        /// On load, copies the node name as it stands after base.Serialize into StationName, so
        /// both start in step and OnTimer does not treat it as a rename.
        /// </summary>
        public override void Serialize(Alvetro.Common.ESerializer.ESerializer ser)
        {
            //--- call base method
            base.Serialize(ser);

            if (ser.IsLoading())
            {
                _surveyPoint.StationName = EModel.Name;
            }
            
            ser.SerializeGuid(ref _guid, "SurveyPointGUID", System.Guid.NewGuid());
            ser.SerializeBool(ref m_bUseAdjustedCoordinatesForDisplay, "UseAdjustedCoordinatesForDisplay", false);
        }

        public void SetDrawFixedFreeSymbols(bool bDrawFixedSymbolsForStations)
        {
            _bDrawFixedSymbolsForStations = bDrawFixedSymbolsForStations;
        }
        
        public void SetDrawDrawStatisticSymbols(
            bool bDrawStatisticSymbolsForStations, 
            int iErrorEllipseScaleFactor,
            bool bDrawErrorEllipseAxis)
        {
            _bDrawStatisticSymbolsForStations = bDrawStatisticSymbolsForStations;
            _bDrawErrorEllipseAxis = bDrawErrorEllipseAxis;
            _iErrorEllipseScaleFactor = iErrorEllipseScaleFactor;
        }
        
        public void SetShowOriginalStationPoint(bool bShowOriginalStationPoints)
        {
            _bShowOriginalStationPoints = bShowOriginalStationPoints;
        }

        public abstract void AssignDefaultUncertainty(Move3Config config);

        public abstract void SetPosition(EVector3D pos, Move3Project m3Project);
        
        /// <summary>
        /// Looks up the active DTM at a position given in metres. Coordinates are passed in
        /// centimetres and the result is scaled back. Results at or below Int32.MinValue count as
        /// no data. Example: (12.5 m, 40 m) queries (1250, 4000), and a returned -350 gives -3.5 m.
        /// Without a DTM or without data it returns false with NaN.
        /// </summary>
        protected bool HasValidDTM(double dEasting_m, double dNorthing_m,
            out double dDtmDepth_m)
        {
            dDtmDepth_m = double.NaN;
            BaseSurvey dtm = GetActiveDTM();
            if (dtm == null)
            {
                return false;
            }
            
            dDtmDepth_m = dtm.GetFastZ(
                dEasting_m * 100.0,
                dNorthing_m * 100.0);
            if (dDtmDepth_m <= -2147483648.0)
            {
                dDtmDepth_m = double.NaN;
                return false;
            }

            dDtmDepth_m = dDtmDepth_m * 0.01;
            return GetActiveDTM() != null;
        }

        protected BaseSurvey GetActiveDTM()
        {
            // Null when the global data model is missing or has no survey.
            return GlobalSingleton.DataModel?.GetSurvey();
        }
        
        public abstract void InitializeDepthOffsetFromDTM();
        
        /// <summary>
        /// Compares names on each timer tick. A differing node name is a rename: if a sibling
        /// already has it, the node name reverts to StationName and an error is shown. Otherwise
        /// the station takes the new name. Example: siblings A and B, with B renamed to A, revert
        /// to B.
        /// </summary>
        public override bool OnTimer(int ticks)
        {
            //--- call base method
            bool updated = base.OnTimer(ticks);
            
            if (EModel.Name != _surveyPoint.StationName)
            {
                if (hasSiblingsWithName(EModel.Name))
                {
                    string oldName = EModel.Name;
                    EModel.Name = _surveyPoint.StationName;
                    EMessageBox.ShowError(
                        "Survey Point name " + oldName + " already exists. The specified Survey Point name must be unique.", 
                        "Survey Point name already exists.");
                    this.Refresh(this);
                }
                else
                {
                    _surveyPoint.StationName = EModel.Name;
                }
            }
            
            return updated;
        }
        
        /// <summary>
        /// Compares against every other child of the parent node with C# string equality, which is
        /// ordinal and case-sensitive, so "P1" and "p1" count as different.
        /// </summary>
        protected bool hasSiblingsWithName(string name)
        {
            //--- get all siblings except this treeentry (copied to a list in order to avoid a System.InvalidOperationException)
            IEnumerable<ENMSelectable> selectables = getParent<ENMSelectable>().getSelectables<ENMSelectable>().Where(k => k != this).ToList();   // Get siblings
            bool hasSiblingsWithSameName = selectables.Any(k => k.EModel.Name == name);
            return hasSiblingsWithSameName;
        }

        /// <summary>
        /// Cached bulb, rebuilt by GetTreeNodeInfo only while treeNodeInfoIsDirty is set.
        /// </summary>
        protected StatusBulb treeNodeStatusBulb;

        abstract protected StatusBulb UpdateStatusBulb();
        
        /// <summary>
        /// The bulb is rebuilt only when marked dirty, then the flag is cleared. The cached bulb is
        /// still added on every call, so a state change shows only after something sets
        /// treeNodeInfoIsDirty again.
        /// </summary>
        public override void GetTreeNodeInfo(TreeNodeInfo tni)
        {
            //--- Call base method
            base.GetTreeNodeInfo(tni);
            
            if (treeNodeInfoIsDirty)
            {
                //--- Create new PosStatusBulb
                treeNodeStatusBulb = UpdateStatusBulb();
                
                //--- Ready
                treeNodeInfoIsDirty = false;
            }
            
            tni.status_bulps.Add(treeNodeStatusBulb);
        }

        /// <summary>
        /// Starts true so the first GetTreeNodeInfo call builds the bulb before it is added.
        /// </summary>
        protected bool treeNodeInfoIsDirty = true;
    }
}
