/*
 * Containers keep child objects in an ordered list. Each child gets its list index as NO and the
 * container as Parent, so sibling lookups read the list at NO minus or plus one. A runline
 * container numbers its runlines from 1, finalises each one, and picks a reference runline by its
 * type flag.
 */
using Alvetro.Common.MGeometry;
using System;
using System.Collections.Generic;

namespace Alvetro.GeneralObject
{
    public abstract class Container : BaseObject
    {
        protected List<BaseObject> _objectList;
        public List<BaseObject> Objects
        {
            get
            {
                return _objectList;
            }
        }

        protected Container()
        {
            _objectList = new List<BaseObject>();
        }

        public virtual void Add(BaseObject obj)
        {
            if (obj == null) throw new NullReferenceException();
            // NO equals the list index only while children are appended through Add, and both
            // sibling lookups depend on that.
            obj.NO = (uint)_objectList.Count;
            obj.Parent = this;

            _objectList.Add(obj);
        }

        public BaseObject GetPrevSibling(BaseObject child)
        {
            if (child.NO > 0)
            {
                return _objectList[(int)child.NO - 1];
            }
            return null;
        }
        public BaseObject GetNextSibling(BaseObject child)
        {
            // For the last child, such as NO 2 in a list of three, 2 < 2 fails and the result is
            // null.
            if(child.NO < _objectList.Count - 1)
            {
                return _objectList[(int)child.NO + 1];
            }
            return null;
        }
    }

    public class ParamPoint3D : EVector3D
    {
        public double KP;
        public ParamPoint3D(double x, double y, double z, double kp) : base(x,y,z)
        {
            KP = kp;
        }
    }

    public class RunlineContainer : Container
    {
        public string Name;

        public RunlineContainer() { }

        public void Finalise()
        {
            if (_objectList.Count == 0)
            {
                throw new NullReferenceException("no runlines!");
            }

            var nextId = 1;
            // Each item is cast to GRunline, so any other BaseObject in the list throws
            // InvalidCastException.
            foreach (GRunline rl in _objectList)
            {
                rl.ID = nextId++;
                rl.Finalise(false);
            }
        }

        private GRunline SearchReferenceRunline()
        {
            // With several runlines, the first one with the REFERENCE bit set is returned,
            // otherwise null. A lone runline is returned whatever its flags.
            if (_objectList.Count > 1)
            {
                foreach (GRunline rl in _objectList)
                {
                    if ((rl.Type & GRunline.RunlineTypes.REFERENCE) == GRunline.RunlineTypes.REFERENCE)
                    {
                        return rl;
                    }
                }
            }
            else if (_objectList.Count == 1)
            {
                return (GRunline)_objectList[0];
            }

            return null;
        }

        public GRunline ReferenceRunline
        {
            get
            {
                // The list is searched again on every read.
                return SearchReferenceRunline();
            }
        }

    }
}
