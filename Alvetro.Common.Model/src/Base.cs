using System;

namespace Alvetro.Common.Model
{
    /// <summary>
    /// Root of every named, versioned model object; subclasses inherit Name, Id and RevisionNumber
    /// rather than declaring their own.
    /// </summary>
    public class Base
    {

        public String Name { get; set; }

        public Guid Id { get; set; }

        public int RevisionNumber { get; set; }

        /// <summary>The object this model was read from or belongs to (a file, for example); null when none.</summary>
        public object Parent { get; set; }


        public Base()
        {

        }

    }
}
