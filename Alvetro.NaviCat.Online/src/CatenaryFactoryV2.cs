/*
 * Builds the "2.0" family of catenary objects. Packages, segments and items come out as their V2
 * subclasses, and the serializer it returns reads and writes CatenaryPackageV2. FactoryProvider
 * picks this factory when the requested version equals its Ver string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Alvetro.NaviCat.Online
{
    public class CatenaryFactoryV2 : ICatenaryFactory
    {
        public static string Ver = "2.0";

        public string Version { get { return CatenaryFactoryV2.Ver; } }

        /// <summary>
        /// Starts from CreatePackage(), so the result is a CatenaryPackageV2 with GUID and Name
        /// filled in from the arguments.
        /// </summary>
        public CatenaryPackage CreatePackage(string guid, string label)
        {
            var package = this.CreatePackage();
            package.GUID = guid;
            package.Name = label;
            return package;
        }

        public CatenaryPackage CreatePackage()
        {
            return new CatenaryPackageV2();
        }
        public CatenaryLineCalcParametres CreateCatenaryLineCalcParametres()
        {
            return new CatenaryLineCalcParametres();
        }
        public ICatenaryPackageSerializer CreateSerializer()
        {
            return new CatenaryPackageSerializerV2();
        }
        public CatenaryLineSegment CreateCatenaryLineSegment()
        {
            return new CatenaryLineSegmentV2();
        }
        public CatenaryLineItem CreateCatenaryLineItem()
        {
            return new CatenaryLineItemV2();
        }
    }
}
