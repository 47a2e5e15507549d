/*
 * Pairs a material name with the face indexes it colors; the face list starts empty.
 */
using System.Collections.Generic;

namespace CaltaTec
{
    public class MaterialGroup
    {
        public string m_sMaterialName;
      
        public List<int> m_aFaces;

        public MaterialGroup(string name)
        {
            m_sMaterialName = name;
            m_aFaces = new List<int>();           
        }
    }
}
