/*
 * Turns a sequence of builder events into a RunlineContainer of GRunline objects. A caller opens a
 * container, opens nodes, feeds items carrying coordinates and segment data, closes the nodes,
 * closes the container, and then reads the result through Container. RunlineBuilder keeps two
 * pieces of state across these calls: the container being filled and the runline that currently
 * receives items. Each event reads its BuilderRecord's items by class and skips any kind it does
 * not handle. Items become waypoints joined by straight or arc segments, and the segment kind
 * depends on whether a radius is present.
 */
using System;

using Alvetro.Common.MGeometry;

namespace Alvetro.GeneralObject
{
    #region IBuilder
    public interface IBuilder
    {
        #region Methods

        /// <summary>
        /// The expected order is StartContainer, then StartNode, any number of NewItem calls and
        /// EndNode for each runline, and finally EndContainer. RunlineBuilder creates a missing
        /// container or runline on demand.
        /// </summary>
        void BuilderStartContainer(BuilderRecord rec);
        void BuilderStartNode(BuilderRecord rec);
        void BuilderNewItem(BuilderRecord rec);
        void BuilderEndNode(BuilderRecord rec);
        void BuilderEndContainer(BuilderRecord rec);

        #endregion

        #region Properties

        Container Container { get; }

        #endregion
    }
    #endregion

    #region RunlineBuilder
        public class RunlineBuilder : IBuilder
    {
        #region Protected members

        protected RunlineContainer _targetRC;
        /// <summary>
        /// This is the runline that node attributes and item geometry go to. Null means the next
        /// node or item starts a new runline in the container.
        /// </summary>
        protected GRunline _workRln;

        #endregion

        #region Constructors

        public RunlineBuilder()
        {
        }

        #endregion

        #region Methods

        #region Item currentator
        public void BuilderStartContainer(BuilderRecord rec)
        {
            // This drops any earlier container, so the caller must read Container before starting
            // again.
            _targetRC = new RunlineContainer();

            foreach (BuilderRecord.BuilderItem item in rec.BuilderItems)
            {
                if (item is BuilderRecord.FilePath)
                    _targetRC.ID = item.StringValue;
                else if (item is BuilderRecord.Name)
                    _targetRC.Name = item.StringValue;
            }

            _workRln = null;
        }

        public void BuilderStartNode(BuilderRecord rec)
        {
            if (_targetRC == null)
            {
                // Demand creation
                _targetRC = new RunlineContainer();
                _workRln = null;
            }

            // Only a node arriving with no current runline adds a new GRunline to the container. A
            // node opened while one is current instead appends an Overlength element to that same
            // runline, and its attributes below also apply to it.
            if (_workRln == null)
            {
                _workRln = new GRunline();
                _targetRC.Add(_workRln);
            }
            else
                _workRln.Add(new GRunline.Overlength());

            foreach (BuilderRecord.BuilderItem item in rec.BuilderItems)
            {
                if (item is BuilderRecord.Flag)
                {
                    GRunline.RunlineTypes produced;

                    produced = (GRunline.RunlineTypes)(uint)item.IntValue;

                    // Exactly one base type is picked, in the order AS_PLANNED (stored as
                    // REFERENCE), BARGE, WAVE, CROSS, STAR. Picking one replaces the whole Type,
                    // and if none of these bits is set Type keeps its earlier value. For example,
                    // a flag with both the BARGE and CROSS bits gives BARGE.
                    if (((uint)produced & (uint)GRunline.RunlineTypes.AS_PLANNED) > 0)
                        _workRln.Type = GRunline.RunlineTypes.REFERENCE;
                    else if (((uint)produced & (uint)GRunline.RunlineTypes.BARGE) > 0)
                        _workRln.Type = GRunline.RunlineTypes.BARGE;
                    else if (((uint)produced & (uint)GRunline.RunlineTypes.WAVE) > 0)
                        _workRln.Type = GRunline.RunlineTypes.WAVE;
                    else if (((uint)produced & (uint)GRunline.RunlineTypes.CROSS) > 0)
                        _workRln.Type = GRunline.RunlineTypes.CROSS;
                    else if (((uint)produced & (uint)GRunline.RunlineTypes.STAR) > 0)
                        _workRln.Type = GRunline.RunlineTypes.STAR;
                    if (((uint)produced & (uint)GRunline.RunlineTypes.PARALLEL) > 0)
                       _workRln.Type |= GRunline.RunlineTypes.PARALLEL;
                    // AS_FACTUAL is added only when the flag is exactly AS_FACTUAL with no other
                    // bits, and only if the type does not already have the CROSS bit.
                    if (produced == GRunline.RunlineTypes.AS_FACTUAL && (_workRln.Type & GRunline.RunlineTypes.CROSS) == 0)
                        _workRln.Type |= GRunline.RunlineTypes.AS_FACTUAL;
                    if (((uint)produced & (uint)GRunline.RunlineTypes.STRAIGHT) > 0)
                        _workRln.Type |= GRunline.RunlineTypes.STRAIGHT;
                }
                else if (item is BuilderRecord.Name)
                {
                    // Name and the numeric settings below are filled only while they are unset
                    // (null or 0.0). Across repeated nodes on one runline, the first non-zero
                    // value is kept.
                    if (_workRln.Name == null)
                        _workRln.Name = item.StringValue;
                }
                else if (item is BuilderRecord.Linespace)
                {
                    if (_workRln._linespace == 0.0)
                        _workRln._linespace = item.DoubleValue;
                }
                else if (item is BuilderRecord.ParallelOffset)
                {
                    if (_workRln._parallelOffset == 0.0)
                        _workRln._parallelOffset = item.DoubleValue;
                }
                else if (item is BuilderRecord.LaybackDistance)
                {
                    if (_workRln._laybackDistance == 0.0)
                        _workRln._laybackDistance = item.DoubleValue;
                }
                else if (item is BuilderRecord.CrosslineKpOffset)
                {
                    if (_workRln._crosslineKpOffset == 0.0)
                        _workRln._crosslineKpOffset = item.DoubleValue;
                }
                else if (item is BuilderRecord.AngleOffset)
                {
                    if (_workRln._angleOffset == 0.0)
                        _workRln._angleOffset = item.DoubleValue;
                }
            }
        }

        public void BuilderNewItem(BuilderRecord rec)
        {
            EVector2D coordinate = new EVector2D();
            // double.MaxValue marks a value that the record did not supply. If radius stays at
            // MaxValue, a straight segment is chosen below.
            double radius = double.MaxValue, arc = double.MaxValue;
            // This stays at MaxValue unless a negative Factor item sets it to double.MinValue. A
            // zero or positive Factor leaves it unchanged.
            double scaleFactor = double.MaxValue;
            double kp = double.MaxValue;

            // When no runline is open, this same record opens one, so its Name, Flag and offset
            // items also become runline attributes.
            if (_workRln == null)
                BuilderStartNode(rec);

            foreach (BuilderRecord.BuilderItem item in rec.BuilderItems)
            {
                // X and Easting are treated alike, as are Y and Northing. A missing axis keeps the
                // value from EVector2D's constructor.
                if (item is BuilderRecord.X || item is BuilderRecord.Easting)
                    coordinate.x = item.DoubleValue;
                else if (item is BuilderRecord.Y || item is BuilderRecord.Northing)
                    coordinate.y = item.DoubleValue;
                else if (item is BuilderRecord.KP)
                    kp = item.DoubleValue;
                else if (item is BuilderRecord.Factor)
                {
                    if (item.DoubleValue < 0.0)
                        scaleFactor = double.MinValue;
                }
                else if (item is BuilderRecord.Radius)
                    radius = item.DoubleValue;
                else if (item is BuilderRecord.ArcLength)
                    arc = item.DoubleValue;
            }

            if (radius < double.MaxValue)
                AddArc(coordinate, kp, scaleFactor, radius, arc);
            else
                AddStraight(coordinate, kp, scaleFactor);
        }

        public void BuilderEndNode(BuilderRecord rec)
        {
            // This moves back to the nearest GRunline among the current runline's parents. If
            // there is none, the current runline is cleared, so the next node starts a fresh
            // GRunline in the container.
            BaseObject po = null;

            if (_workRln != null)
            {
                po = _workRln.Parent;
                for (; po != null; po = po.Parent)
                {
                    if( po is GRunline)
                        break;
                }
            }
            
            if( po != null && po is GRunline)
                _workRln = (GRunline)po;
            else
                _workRln = null;
        }

        public void BuilderEndContainer(BuilderRecord rec)
        {
            // This needs a container, either from BuilderStartContainer or created on demand by a
            // node. After finalising, the container remains readable through Container.
            _targetRC.Finalise();
            _workRln = null;
        }

        #endregion

        #region Support Functions
        /// <summary>
        /// The first waypoint of a runline is added on its own, and each later one is preceded by a
        /// Straight segment carrying the scale factor. A coordinate equal to the current end adds
        /// nothing and returns false.
        /// </summary>
        private bool AddStraight(EVector2D coordinate, double kp, double scaleFactor)
        {
            if(coordinate is null)
                return false;

            GRunline.Waypoint wp = _workRln.End;

            if(!(wp is null))
            {
                if( wp == coordinate )
                    return false;

                _workRln.Add(new GRunline.Straight(scaleFactor));
            }

            _workRln.Add(new GRunline.Waypoint(coordinate, kp));

            return true;
        }

        /// <summary>
        /// This follows the same pattern as AddStraight but adds an Arc segment. The direction
        /// comes from the sign of radius, and the sign of arc overrides it when arc is given and
        /// non-zero. The large flag is set when the magnitude of arc exceeds π. For example, radius
        /// 100 with arc −4.0 gives a negative large arc, and radius 100 with no arc gives a
        /// positive small one.
        /// </summary>
        private bool AddArc(EVector2D coordinate, double kp, double scaleFactor, double radius, double arc)
        {
            if( coordinate is null )
                return false;

            GRunline.Waypoint wp = _workRln.End;

            if(!(wp is null))
            {
                if( wp == coordinate )
                    return false;

                // default : positive radius
                bool positiveArc = radius > 0.0;
                bool largeArc = false;
                if(arc != 0.0 && arc != double.MaxValue)
                {
                    positiveArc = arc > 0.0;
                    if( Math.Abs(arc) > Math.PI )
                        largeArc = true;
                }

                _workRln.Add(new GRunline.Arc(radius, positiveArc, largeArc, scaleFactor));
            }

            _workRln.Add(new GRunline.Waypoint(coordinate, kp));

            return true;
        }
        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// This is null until a node or container has been started.
        /// </summary>
        public virtual Container Container
        {
            get
            {
                return _targetRC;
            }
        }

        #endregion
    }
    #endregion
}
