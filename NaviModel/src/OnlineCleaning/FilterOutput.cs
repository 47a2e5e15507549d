/*
 * Provides two destinations for online-filtered scans behind one abstract contract: DtmOutput
 * queues a scan's points into a survey's live DTM builder, and DigitizedLineOutput appends a
 * scan's accepted points as 3D vectors to a digitized line. Each keeps its target in a single
 * NMReference, which PromptUserSetup sets interactively and Serialize saves or restores under a
 * fixed key. Add only has an effect once a target exists, so setup or loading has to come before
 * scans are passed in. HasReference and GetReferenceName let callers check the target without
 * touching the reference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

using Alvetro.Common.ESerializer;
using Alvetro.Common.Model;
using Alvetro.Common.MGeometry;

using SelroNor;

using Alvetro.DBIO;
using Alvetro.DBIO.Filtering;

using Alvetro.Utils;

namespace NaviModel.OnlineCleaning
{
    /// <summary>
    /// Where the filtered scans go. The XmlInclude attributes list the concrete outputs for the XML
    /// serializer.
    /// </summary>
    [XmlInclude(typeof(DtmOutput))]
    [XmlInclude(typeof(DigitizedLineOutput))]
    public abstract class FilterOutputBase : ESerializable, dynamicGridContent.IPropertyHost
    {
        public abstract void Serialize(ESerializer ser);
        public abstract void SerializeList(string sListName, List<ESerializable> v, bool bSaving);
        public abstract string GetTypeName();
        public abstract void GetDynamicGrid(dynamicGridContent dgc);

        /// <summary>
        /// Called once per filtered scan; each implementation writes the scan's points to its own
        /// target.
        /// </summary>
        public abstract void Add(ScanToFilter scanToFilter);
        public abstract void PromptUserSetup();
        public abstract bool HasReference();
        /// <summary>
        /// Implementations return an empty string when no target is set, so callers need no null
        /// check.
        /// </summary>
        public abstract string GetReferenceName();
    }

    public class DtmOutput : FilterOutputBase
    {
        public override string ToString()
        {
            return "Online DTM";
        }

        public override void Serialize(ESerializer ser)
        {
            // Only the reference is stored, under this key; nothing else of the output is
            // persisted.
            ser.SerializeReference(_dtmReference, "onlineFilteredDTM");
        }

        public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public override string GetTypeName()
        {
            return "DtmOutput";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addReference("OnlineDTM", _dtmReference, "The DTM the filtered scans received should be added to");
        }

        /// <summary>
        /// With no DTM set, the scan is dropped silently.
        /// </summary>
        public override void Add(ScanToFilter scanToFilter)
        {
            DBSurvey dtm = _dtmReference.Target;
            // The whole point list is passed on, rejected points included, whereas
            // DigitizedLineOutput keeps only accepted ones.
            dtm?.GetLiveDTMBuilder().EnqueueNewPoints(scanToFilter.DbRawPoints, Alvetro.Common.BasicStructure.DatabaseRecordUtilities.EditPointMethod.Default);
        }

        /// <summary>
        /// Asks the user for a DTM. If none is set afterwards, offers to create a new survey as the
        /// target.
        /// </summary>
        public override void PromptUserSetup()
        {
            // A null result leaves any earlier target unchanged rather than clearing it.
            DBSurvey dtm = GlobalSingleton.DataModel.getSelectableFromUser<DBSurvey>("No DTM reference", GlobalSingleton.MF);

            if (dtm != null)
            {
                _dtmReference.Target = dtm;
            }

            // The short-circuit means the question is shown only when neither an earlier nor a
            // newly picked DTM is set.
            if (!HasReference() &&
                EMessageBox.Show("No online DTM is building at the moment. Would you like to build one?", "Online DTM Missing", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                BuildOnlineDTM();
            }
        }

        public override bool HasReference()
        {
            return _dtmReference.Target != null;
        }

        public override string GetReferenceName()
        {
            return HasReference() ? _dtmReference.Target.EModel.Name : string.Empty;
        }

        private void BuildOnlineDTM()
        {
            // The new survey is created with null arguments and becomes the target directly,
            // replacing nothing.
            DBSurvey newSurvey = DBSurveyFactory.AddNewSurvey(null, null, null);
            _dtmReference.Target = newSurvey;
        }

        private readonly NMReference<DBSurvey> _dtmReference = new NMReference<DBSurvey>();
    }

    public class DigitizedLineOutput : FilterOutputBase
    {
        public override string ToString()
        {
            return "Digitized Line";
        }

        public override void Serialize(ESerializer ser)
        {
            // The line reference alone is persisted, under its own key, so a loaded output appends
            // to the same line.
            ser.SerializeReference(_digitizedLineReference, "onlineDigitizedLine");
        }

        public override void SerializeList(string sListName, List<ESerializable> v, bool bSaving)
        {
        }

        public override string GetTypeName()
        {
            return "DigitizedLineOutput";
        }

        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addReference("Digitized Line", _digitizedLineReference, "The digitized line the filtered scans received should be added to");
        }

        /// <summary>
        /// Only accepted points are added. Coordinates are the integer centimetre values, and with
        /// no line set, nothing is added.
        /// </summary>
        public override void Add(ScanToFilter scanToFilter)
        {
            foreach (var filteredPoint in scanToFilter.DbRawPoints.Where(x => x.IsAccepted))
            {
                // The null check runs per point, so with no target the loop still walks every
                // accepted point but adds nothing.
                _digitizedLineReference.Target?.Add(new EVector3D()
                {
                    X = filteredPoint.E_cm_asInteger,
                    Y = filteredPoint.N_cm_asInteger,
                    Z = filteredPoint.Depth_cm_asInteger
                });
            }
        }

        /// <summary>
        /// Always creates a new line under the digitized line manager rather than offering an
        /// existing one.
        /// </summary>
        public override void PromptUserSetup()
        {
            string name = EUtil.GetUserString("Digitized line collection", "Digitized Line", "Online Filtered Line", null);

            var dataModel = GlobalSingleton.DataModel;
            NaviModel.ProjectTree.LinesManager collectionModel = dataModel.GetDigitizedLineManager(true);

            EDigitizedLine newLine = new EDigitizedLine();
            newLine.EModel.Name = name;
            // The line is added to the manager and refreshed before it becomes the target, so it
            // exists in the collection first.
            collectionModel.AddChild(newLine);
            collectionModel.Refresh(newLine);

            // A previous target line is only dropped from this reference; it stays in the manager.
            _digitizedLineReference.Target = newLine;
        }

        public override bool HasReference()
        {
            return _digitizedLineReference.Target != null;
        }

        public override string GetReferenceName()
        {
            return HasReference() ? _digitizedLineReference.Target.EModel.Name : string.Empty;
        }

        private readonly NMReference<EDigitizedLine> _digitizedLineReference = new NMReference<EDigitizedLine>();
    }
}
