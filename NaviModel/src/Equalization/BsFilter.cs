/*
 * Base class for filters that turn an input point cloud PC into an output held in pc. prepare
 * combines the input's hash with the subclass's settings hash. It calls writebs and refreshes
 * stats only when that value differs from the stored one; otherwise it returns the earlier output.
 * The clone helpers make deep copies of clouds, scans and points, so a filter can change data
 * without touching its input.
 */
namespace NaviModel.Equalization
{
    using Alvetro.Common.ESerializer;
    using Alvetro.Common.MGeometry;
    using static SelroNor.AutoControl;
    using Alvetro.Utils;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    public abstract class BsFilter
    {
        /// <summary>
        /// Combined input-and-settings hash of the last computation; starts at 0.
        /// </summary>
        public int hash;
        public PC pc = new PC();
        public bool enabled = true;
        public Guid guid = Guid.NewGuid();

        protected BsFilter()
        {
        }

        protected PC clone(PC pc)
        {
            PC item = new PC();
            item.scans = new List<scan>();
            foreach (scan scan in pc.scans)
            {
                item.scans.Add(this.clone(scan));
            }
            return item;
        }

        /// <summary>
        /// Copies all six point values; a null point stays null.
        /// </summary>
        protected point clone(point p) => 
            (p != null) ? new point(p.x, p.y, p.z, p.r, p.a, p.i) : null;

        protected scan clone(scan s)
        {
            List<point> initdata = new List<point>();
            foreach (point point in s.points)
            {
                initdata.Add(this.clone(point));
            }
            return new scan(initdata);
        }

        public abstract void ExposeGui(Handler v);
        public abstract string getname();
        public abstract int getmysettingshash();
        /// <summary>
        /// An unchanged input hash and settings hash give the same combined value, so the cached pc
        /// is returned without recomputing.
        /// </summary>
        internal PC prepare(PC spc)
        {
            Hash hash = new Hash();
            hash.add(spc.hash);
            hash.add(this.getmysettingshash());
            if (hash.val != this.hash)
            {
                this.hash = hash.val;
                this.writebs(spc);
                this.pc.updatestats();
            }
            return this.pc;
        }

        /// <summary>
        /// Must fill this.pc from the given input; prepare calls updatestats right after.
        /// </summary>
        public abstract void writebs(PC pc);
    }
}
