/*
 * Plain data for one cluster config: a serialization version, a revision counter and three maps
 * from object id to stored XML for buoys, radios and groups. The copy constructor copies every
 * XElement as well as the dictionaries. ConfigGuard relies on this to change a copy without
 * touching the original.
 */
using System.Xml.Linq;
using System.Collections.Generic;
using System;

namespace NaviModel.Perio.Clustering
{
    public class PerioConfig 
    {
        public PerioConfig()
        {

        }

        /// <summary>
        /// Copy serialized object.
        /// </summary>
        /// <param name="org"></param>
        public PerioConfig(PerioConfig org)
        {
            this.version = org.version;
            this.revision = org.revision;

            foreach (var item in org.buoys)
            {
                this.buoys.Add(item.Key, new XElement(item.Value));
            }

            foreach (var item in org.radios)
            {
                this.radios.Add(item.Key, new XElement(item.Value));
            }

            foreach (var item in org.groups)
            {
                this.groups.Add(item.Key, new XElement(item.Value));
            }

        }

        /// <summary>
        /// Starts at 0 and is increased by ConfigGuard once per batch of changes; LoadConfig sets
        /// it from the file.
        /// </summary>
        public uint revision;
        public uint version = 1; //Persistence serialization version!
        //Id, Data
        public Dictionary<Guid, XElement> buoys = new Dictionary<Guid, XElement>();
        public Dictionary<Guid, XElement> radios = new Dictionary<Guid, XElement>();
        public Dictionary<Guid, XElement> groups = new Dictionary<Guid, XElement>();
    }
}
