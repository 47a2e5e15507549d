/*
 * Static object that vessels navigate. It has an id, a name, a parent name, start and end KP, a
 * container path, and the vessels navigating it.
 */
using System.Collections.Generic;
using Alvetro.Common.BasicStructure;

namespace NaviModel.NaviPacStaticObjects
{
    public interface INavigatableStaticObject
    {
        string GetID();
        string GetName();
        string GetParentName();
        double GetStartKP();
        double GetEndKP();

        void SetRelativePath(string containersRelativePath);
        string GetRelativePathOfContainer();

        List<Vessel> VesselsNavigatingMe();
    }
}
