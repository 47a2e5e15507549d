/*
 * Transformation is the coordinate-operation type for datum transformations, built from a database
 * row or data reader and adding nothing of its own.
 */
using System.Data.SQLite;
using Alvetro.MGeodesy.Definitions;
using System.Data.Common;
using static Alvetro.MGeodesy.Definitions.SimpleSQLReader;

namespace Alvetro.MGeodesy.Definitions
{
    public class Transformation : CoordinateOperation
    {
       
        internal Transformation(SQLRow dr)
            :
            base(dr)
        {
          
        }
        internal Transformation(DbDataReader record)
            :
            base(record)
        {
        }
    }
}
