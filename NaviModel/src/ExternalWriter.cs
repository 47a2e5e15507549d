/*
 * Base for writers that send point edits back to an external store; close and registerUpdateTime
 * default to doing nothing.
 */
using Alvetro.Common.BasicStructure;
using Alvetro.Common.DTM;
using System.Collections.Generic;

namespace NaviModel
{
    public abstract class ExternalWriter
    {
        public abstract bool updatePoints(List<DatabaseRecord> pts);
        public virtual void close() { }
        public virtual void registerUpdateTime(NaviModelBaseDB db, int nmid) { }
    }
}
