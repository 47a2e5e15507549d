/*
 * An abstract method type that only keeps the operation parameter list in a private field and adds
 * no projection code of its own.
 */
using Alvetro.Common.MGeometry;
using System.Collections.Generic;

namespace Alvetro.MGeodesy.Definitions.CoordinateOperationMethods
{
    abstract class NewZealandMapGrid : CoordinateOperationMethod
    {
        List<opParam> pars;

        public NewZealandMapGrid(List<opParam> pars)
        {
            this.pars = pars;
        }
    }
}
