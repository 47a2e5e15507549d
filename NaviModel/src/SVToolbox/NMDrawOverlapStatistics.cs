/*
 * Wraps a set of computed overlap statistics as a selectable item that can be shown in the
 * property grid and drawn in the view. The constructor wraps each result in an NMOverlapStatResult
 * and records the area and item counts from the OverlapFinder. It also keeps its own
 * NMFilterSettings, built from a clone of the filter that was passed in. GetDynamicGrid shows the
 * filter and the counts read-only and lets the user switch the statistics on and pick the
 * reference block. When that reference choice changes, the new index is pushed into every wrapped
 * result. DrawGL then labels each result at its position while ShowStatistics is set.
 */
using System;
using System.Collections.Generic;
using Alvetro.Common.MGeometry;
using System.ComponentModel;
using CaltaTec;
using SelroNor;
using Alvetro.SVToolbox;
using Alvetro.SVToolbox.CrossCheckCalculator;
using Alvetro.SVToolbox.GST;
using NaviModel;
using System.Windows.Forms;
using Alvetro.Common.Utils;
using Alvetro.Utils;

namespace NaviModel.SVToolbox
{
    public class NMDrawOverlapStatistics : ENMSelectable
    {
        /// <summary>
        /// The numeric value of each member is passed as the block index to SetStatIndex, so
        /// ReferenceLine gives index 0 and CrossLine gives index 1; reordering the members changes
        /// which block the statistics use.
        /// </summary>
        private enum StatisticsReference : byte
        {
            [Description("Reference Line")]
            ReferenceLine,
            [Description("Cross Line")]
            CrossLine,
        }


        public NMDrawOverlapStatistics() : base() {}

        /// <summary>
        /// Holds one wrapper per input result, in the same order as the list given to the
        /// constructor.
        /// </summary>
        private List<NMOverlapStatResult> _overlapStat = new List<NMOverlapStatResult>();
        private StatisticsReference _statRef;
        private int _overlapAreaCount;
        private int _overlapBlockCount;
        /// <summary>
        /// Stays null when the parameterless constructor is used, which is why GetDynamicGrid reads
        /// it with null-conditional access.
        /// </summary>
        private NMFilterSettings _appliedFilter;

        /// <summary>
        /// Constructor of NMDrawOverlapStatistics to create a UIproxy to the underlying overlap-statistics-object.<br />
        /// By this mean all other properties can be put directly "into" the overlap-statistics-object and the information related to the GUI (choosing state and describing the overlap statistics) can be added.
        /// </summary>
        /// <param name="overlapStatResults">Underlying object containing the calculated overlap statistics</param>
        /// <param name="overlapFinder">Underlying object containing which block have been chosen</param>
        /// <param name="filterSelected">Underlying object containing the selected filter</param>
        /// <param name="statLabel">Name describing which type of block, file/designline, have been chosen.</param>
        public NMDrawOverlapStatistics(List<OverlapStatResult> overlapStatResults, OverlapFinder overlapFinder, NMFilterSettings filterSelected, string statLabel) : base(statLabel + "-" + DateTime.Now.ToString("yyMMddHHmmss"))
        {
            foreach (OverlapStatResult stat in overlapStatResults)
            {
                NMOverlapStatResult nmOverlapStatResult = new NMOverlapStatResult(stat);
                _overlapStat.Add(nmOverlapStatResult);
            }
            // The counts are copied at construction time, so later changes to the finder do not
            // change the numbers shown here.
            _overlapAreaCount = overlapFinder.OverlapAreasCount;
            _overlapBlockCount = overlapFinder.OverlapItemsCount;
            _appliedFilter = filterSelected.Clone() as NMFilterSettings;
        }


        /// <summary>
        /// Draw GUI-elements in the F2.
        /// </summary>
        public override void GetDynamicGrid(dynamicGridContent dgc)
        {
            dgc.addCategory("Settings");
            dgc.addStringReadOnly("Filter name", _appliedFilter?.Filter.FilterName);
            _appliedFilter?.GetDynamicGrid(dgc, true);
            // Resets the grid's client object to this instance, because
            // NMFilterSettings.GetDynamicGrid switched it to itself and the filter UI; without
            // this, the following entries would bind to the filter UI instead of this object.
            dgc.currentClientObject = this;
            dgc.addIntReadOnly("Blocks selected", BlocksSelected, string.Empty, 1.0, "Number of blocks selected.");
            dgc.addIntReadOnly("Overlaps found", OverlapsFound, string.Empty, 1.0, "Number of overlaps found.");

            dgc.addCategory("Drawing");
            dgc.addBool("Show Statistics", "ShowStatistics", "Show overlap statistics if computed.");

            // Bound to the private field by its name string, so renaming _statRef breaks the
            // binding.
            dgc.addEnum("Stat Reference", "_statRef", "Main Line or Cross line reference block for statistics computation.");
            // The results are re-indexed only when the check reports a change in _statRef, not on
            // every grid build.
            if (DirtyCheck.begin(this, "StatReferenceSelected").add(_statRef).isDirty())
            {
                // For example, choosing Cross Line gives index 1, and every result then computes
                // its statistics against the second block of its overlap area.
                int index = Convert.ToInt32(_statRef);
                foreach (NMOverlapStatResult stat in _overlapStat)
                {                    
                    stat.SetStatIndex(index);
                }
            }
            
        }

        private int BlocksSelected
        {
            get
            {
                return _overlapBlockCount;
            }
        }

        private int OverlapsFound
        {
            get
            {
                return _overlapAreaCount;
            }
        }

        /// <summary>
        /// Bound by name from the grid and false by default, so no labels are drawn until the user
        /// turns it on.
        /// </summary>
        private bool ShowStatistics
        {
            get;
            set;
        }

        /// <summary>
        /// Draw method in the F3.
        /// </summary>
        public override void DrawGL(GLParameters Glp)
        {
            // Saves the line state so that the width increase below is undone by PopAttributes and
            // does not leak into other drawables.
            eGl.PushAttributes(eGl.AttributeMask.LineBit);
            // The width grows by 1 for hover and by 1 for selection, so a hovered and selected
            // item is drawn 2 units wider than the current width.
            float linewidth = 0;
            if (MouseTouchInfo.isMouseTouched(this)) linewidth += 1f;
            if (IsSelected(this)) linewidth += 1f;
            if (linewidth != 0) eGl.LineWidth(eGl.getLineWidth() + linewidth);
            
                if (ShowStatistics)
                {
                    DrawStatistics(Glp, _overlapStat);
                }

            eGl.PopAttributes();

        }

        private void DrawStatistics(GLParameters Glp, List<NMOverlapStatResult> overlapStat)
        {
            foreach (var statResult in _overlapStat)
            {
                // The label text is produced through a delegate, so ToString runs only when the
                // clustered string is actually drawn.
                Glp.DrawStringClustered(statResult.Pos, () => statResult.ToString());
            }
        }

        public override void DrawTransparentGL(GLParameters Glp)
        {
            base.DrawTransparentGL(Glp);
        }

    }
}
