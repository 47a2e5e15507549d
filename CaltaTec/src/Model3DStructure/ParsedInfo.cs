/*
 * Collects the result of parsing a 3D file: nodes, materials, attributes and error messages, each
 * in its own list created empty. Has3DInfo reports whether any node was found. ToINodes3D hands
 * the nodes on as INode3D, and ClearData releases everything.
 */
using System.Collections.Generic;

using Alvetro.Common.BasicStructure;
using Alvetro.Common.BasicStructure.Models3D;

namespace CaltaTec.Model3DStructure
{
    public class ParsedInfo
    {
        public List<ENode> allNodes;
        public List<EMaterial> allMaterials;
        public List<EAttribute> allAttributes;
        public List<string> errors;

        public ParsedInfo()
        {
            allNodes = new List<ENode>();
            allMaterials = new List<EMaterial>();
            allAttributes = new List<EAttribute>();
            errors = new List<string>();
        }

        public bool Has3DInfo()
        {
            // The null-conditional makes this false after ClearData as well as when the list is
            // empty.
            return allNodes?.Count > 0;
        }

        /// <summary>
        /// Each list is emptied and then set to null, so after this only Has3DInfo can be called
        /// safely.
        /// </summary>
        public void ClearData()
        {
            for (int ii = 0; ii < allNodes.Count; ++ii)
                allNodes[ii] = null;
            allNodes.Clear();
            allNodes = null;

            for (int ii = 0; ii < allMaterials.Count; ++ii)
                allMaterials[ii] = null;
            allMaterials.Clear();
            allMaterials = null;

            for (int ii = 0; ii < allAttributes.Count; ++ii)
                allAttributes[ii] = null;
            allAttributes.Clear();
            allAttributes = null;

            for (int ii = 0; ii < errors.Count; ++ii)
                errors[ii] = null;
            errors.Clear();
            errors = null;
        }

        public List<INode3D> ToINodes3D()
        {
            // A shallow copy holding the same node objects. The List constructor throws on a null
            // list, so this cannot run after ClearData.
            return new List<INode3D>(allNodes);
        }
    }
}
