/*
 * Keeps one process-wide record of network packages, shared through the static Packages instance.
 * Add appends under a lock, trims the oldest entries when the list is full, and then raises
 * newpackageEvent with the new entry. GetPacks copies the list under the same lock and yields from
 * that copy, so readers get a snapshot while other threads keep adding. Each Pack holds its text,
 * address, direction and creation time.
 */
using System;
using System.Collections;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;


namespace NaviModel
{
    public class EOnlineMonitor
    {
        public EOnlineMonitor()
        {

        }

        static public Packages m_NetworkData = new Packages();
        

        [DebuggerDisplay("{vObjects}")]
        public class Packages
        {
            public delegate void NewPackage(Pack p);
            public NewPackage newpackageEvent = null;
            List<Pack> vObjects = new List<Pack>();
            object addLock = new object();
            public IEnumerable<Pack> GetPacks()
            {
                List<Pack> tmp;
                lock (addLock)
                {
                    tmp = vObjects.ToList<Pack>();
                }
                foreach (var item in tmp)
                {
                    yield return item;
                }
            }
            public int Count()
            {
                return vObjects.Count;
            }
            public void Add(Pack p)
            {
                lock (addLock)
                {
                    // Once 10000 entries are held, the oldest 500 are dropped before the append,
                    // so the list never exceeds 10000; for example, 10000 becomes 9501.
                    if (vObjects.Count >= 10000)
                    {
                        vObjects.RemoveRange(0, 500);
                    }
                    vObjects.Add(p);
                }
                // The handler runs on the caller's thread after the lock is released, so a slow
                // handler does not hold up other threads calling Add or GetPacks.
                if (newpackageEvent != null)
                    newpackageEvent(p);
            }
            [DebuggerDisplay("{time} : ({pt.ToString()}) {str}")]
            public class Pack
            {
                /// <summary>
                /// The time is set when the Pack is constructed, not when it is added.
                /// </summary>
                public DateTime time = DateTime.Now;
                public string str;
                public string adresse;
                public PackageType pt;

                public Pack(string s, string adresse, PackageType pt) 
                {
                    str = s;
                    this.pt = pt;
                    this.adresse = adresse;
                }
                public override string ToString()
                {
                    return str;
                }
            }
        }

        public enum PackageType
        {
            Both,
            Send,
            Received,
            None
        }
    }

}
