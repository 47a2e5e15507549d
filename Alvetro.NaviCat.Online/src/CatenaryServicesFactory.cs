/*
 * Declares the contract that each version's factory implements and the serializer contract its
 * CreateSerializer returns; FactoryProvider hands out a factory by version.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using System.IO;

namespace Alvetro.NaviCat.Online
{
    //----------- INTERFACES -------------//
    public interface ICatenaryFactory
    {
        string Version { get; }
        CatenaryPackage CreatePackage(string guid, string label);
        CatenaryPackage CreatePackage();
        CatenaryLineSegment CreateCatenaryLineSegment();
        CatenaryLineItem CreateCatenaryLineItem();
        /// <summary>
        /// The basic and test factories return null here; of those shown, only the V2 factory
        /// creates parameters.
        /// </summary>
        CatenaryLineCalcParametres CreateCatenaryLineCalcParametres();
        ICatenaryPackageSerializer CreateSerializer();
    }

    public interface ICatenaryPackageSerializer
    {
        CatenaryPackage Deserialize(ref MemoryStream memStream);
        void Serialize(ref MemoryStream memStream, ref CatenaryPackage pck);
    }
}
