/*
 * Abstract base holding a parent Container reference, an unsigned number and a string identifier,
 * each exposed through a plain get/set property that stores whatever it is given, null included,
 * with no checks or side effects.
 */
using System;

namespace Alvetro.GeneralObject
{
    public abstract class BaseObject
    {
        protected Container _parent;
        private UInt32 _no;
        protected string _id;
        protected BaseObject() { }
        public Container Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }
        public UInt32 NO
        {
            get
            {
                return _no;
            }
            set
            {
                _no = value;
            }
        }
        public string ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }
    }
}
