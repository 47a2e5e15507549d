/*
 * Turns a fixed set of named MOVE3 object kinds into COM class GUIDs and creates live COM objects
 * from them. FactoryTypeToGuid is a pure lookup. The two creation overloads that take a GUID or a
 * FactoryTypes value resolve the class with Type.GetTypeFromCLSID and instantiate it with
 * Activator.CreateInstance, while the parameterless generic overload just runs new T(). Every
 * creation path is handed as a deferred lambda to the one static _creationWrapper, which is shared
 * by all instances and as initialised only invokes the lambda. The classes must already be
 * registered with COM on the machine, which ComRegistration can do.
 */
using MOVE3COMLib;
using System;

namespace Alvetro.GeodeticNetworks.MOVE3
{
    /// <summary>
    /// Creates instances of the registered MOVE3 COM objects.
    /// It is possible to use the factory to create like:
    /// CreateComObject<MOVE3COMLib.MOVE3Engine>(COMFactory.FactoryTypes.MOVE3Engine)
    /// </summary>
    public class COMFactory
    {
        #region Nested types

        /// <summary>
        /// These factory types are matches the MOVE3 COM-factory class names.
        /// </summary>
        public enum FactoryTypes
        {
            /// <summary>
            /// Members are numbered implicitly from 0 in declaration order, and every member has a
            /// case in FactoryTypeToGuid. A member added without a matching case resolves to
            /// Guid.Empty. The numbers do not line up with move3ObservationType: TPSTotalStation is
            /// 16 here but cTPSTotalStation is 1 there, so values must be mapped by name and never
            /// cast between the two enums.
            /// </summary>
            SurveyDataObjectFactory,
            MOVE3Engine,
            MOVE3ProgressBar,
            SurveyDataObject,
            SurveyPoint,
            SurveyPointGeodetic,
            SurveyPointCartesian,
            SurveyPointGrid,
            SurveySetup,
            SurveyObservation,
            SurveyRelativeEllipse,
            SurveyTestSummary,
            SurveyDataSnoopingSummary,
            TPSSetup,
            GPSSetup,
            TPSObservation,
            TPSTotalStation,
            TPSAzimuth,
            TPSHeightDifference,
            AdjustmentDataContainer,
            AdjustmentConfig,
            MOVE3Config,
            Statistics,
            SurveyObservationCollection,
            SurveySetupCollection,
            SurveyDataObjectCollection,
            GPSObservation,
            GPSBaseline,
            GPSPointObservation,
            COGOObservation,
            COGOAngle,
            COGOParallel,
            COGOCollinear,
            COGODistancePointLine,
            COGOPerpendicular,
            COGOPerpendicularLines,
            COGOChainageOffset,
            COGOIdenticalPoints,
            COGODoubleDistance,
            COGOTapeDistance,
            COGOIdenticalAngles,
            COGOIdenticalDistances,
            LocalPointObservation,
            ShiftVector,
            COGOCircleRadius
        }

        #endregion Nested types

        #region static

        /// <summary>
        /// Translates a FactoryType to its corresponding COM object GUID.
        /// </summary>
        /// <param name="factoryType">Factory type to get GUID for.</param>
        /// <returns>The corresponding GUID or Guid.Empty if factory type was unknown.</returns>
        public static Guid FactoryTypeToGuid(FactoryTypes factoryType)
        {
            // Each case parses its GUID string afresh on every call, so the result is a new Guid
            // value with no shared state. Because all declared members are covered, only a value
            // cast from an out-of-range integer, such as (FactoryTypes)99, reaches the default
            // branch.
            switch (factoryType)
            {
                case FactoryTypes.SurveyDataObjectFactory:
                    return new Guid("641D49EE-4282-496F-8375-617E727BC480");
                case FactoryTypes.MOVE3Engine:
                    return new Guid("BD0267ED-1E53-4DFB-AD83-0CBFEEA49676");
                case FactoryTypes.MOVE3ProgressBar:
                    return new Guid("551F2FA3-AC5A-4A71-9BDE-9A609FDA3E10");
                case FactoryTypes.SurveyDataObject:
                    return new Guid("991FA1B2-905A-4C8B-B7EF-3E9B2851B7D7");
                case FactoryTypes.SurveyPoint:
                    return new Guid("F283BB1F-DFAA-42F6-BEE3-1657F264C272");
                case FactoryTypes.SurveyPointGeodetic:
                    return new Guid("1B605EE3-3E36-41E1-A38A-12AD2C053C9D");
                case FactoryTypes.SurveyPointCartesian:
                    return new Guid("96434C60-A5E4-4E4D-9238-20B7279FE48C");
                case FactoryTypes.SurveyPointGrid:
                    return new Guid("E2B3D387-A8F6-44B5-81AF-107EB6F18F0A");
                case FactoryTypes.SurveySetup:
                    return new Guid("441F821B-1E41-4AC1-9E2A-E44150419A3D");
                case FactoryTypes.SurveyObservation:
                    return new Guid("13EF8323-0C08-474D-AF20-F868D080FB7E");
                case FactoryTypes.SurveyRelativeEllipse:
                    return new Guid("294806A9-9732-4D30-853E-E445EE2C014A");
                case FactoryTypes.SurveyTestSummary:
                    return new Guid("CA74FCAD-0880-4BD8-ACA0-0D53F5027E4C");
                case FactoryTypes.SurveyDataSnoopingSummary:
                    return new Guid("930A7B0A-BB05-498D-BD1F-0808D0EB88C5");
                case FactoryTypes.TPSSetup:
                    return new Guid("719A48A7-BBCB-4C16-B949-26905B86146D");
                case FactoryTypes.GPSSetup:
                    return new Guid("E5A5FDE2-0395-49CF-AFDB-F57A7B3F2422");
                case FactoryTypes.TPSObservation:
                    return new Guid("04A25DDF-5403-467C-8160-96D205F8866D");
                case FactoryTypes.TPSTotalStation:
                    return new Guid("38A7AC74-26EE-4D00-8B63-408297F1EF2B");
                case FactoryTypes.TPSAzimuth:
                    return new Guid("2CC000FC-ED5A-423E-8077-333D9768E409");
                case FactoryTypes.TPSHeightDifference:
                    return new Guid("76622781-57AF-41D6-90D9-7BE7556B7D5B");
                case FactoryTypes.AdjustmentDataContainer:
                    return new Guid("6ECB5865-50A9-4444-AD6A-849C961D00F2");
                case FactoryTypes.AdjustmentConfig:
                    return new Guid("EE43DBE4-0589-487D-84E1-2550F14E7FAE");
                case FactoryTypes.MOVE3Config:
                    return new Guid("13DAAF8B-62AD-4921-993F-301DFCE8D02C");
                case FactoryTypes.Statistics:
                    return new Guid("804455FC-663E-4253-A98F-52348597D33D");
                case FactoryTypes.SurveyObservationCollection:
                    return new Guid("5147D990-C544-48AF-BFE3-2B1F873693F3");
                case FactoryTypes.SurveySetupCollection:
                    return new Guid("4B2103D4-0E2F-4036-AF3B-35AF278974D4");
                case FactoryTypes.SurveyDataObjectCollection:
                    return new Guid("C69373EE-0280-43EB-B1AB-932E18C5F976");
                case FactoryTypes.GPSObservation:
                    return new Guid("0FDD5721-F5F8-41D8-8D5F-2C311DEE8B70");
                case FactoryTypes.GPSBaseline:
                    return new Guid("EFA8AE90-F342-4818-8CB0-4523283A428C");
                case FactoryTypes.GPSPointObservation:
                    return new Guid("8188D024-C963-4955-82B2-D7AB93354D25");
                case FactoryTypes.COGOObservation:
                    return new Guid("BB0894FE-1146-49B8-B107-AC95C4791C9E");
                case FactoryTypes.COGOAngle:
                    return new Guid("6B60015D-1535-4DFE-ABBE-4A5359506439");
                case FactoryTypes.COGOParallel:
                    return new Guid("AFB0DE80-7887-4159-B07D-B7443A184BA4");
                case FactoryTypes.COGOCollinear:
                    return new Guid("64F79E60-6B08-42FF-8F00-CFF55B9EEF7F");
                case FactoryTypes.COGODistancePointLine:
                    return new Guid("EBC3D6ED-7CDE-4EEC-846D-6B9D45D06DAF");
                case FactoryTypes.COGOPerpendicular:
                    return new Guid("F691D487-2BC1-4F8A-ADF7-E685DB05BDBB");
                case FactoryTypes.COGOPerpendicularLines:
                    return new Guid("3A802F17-9457-491D-B185-D122DA6D8668");
                case FactoryTypes.COGOChainageOffset:
                    return new Guid("734035CE-047D-4BED-8068-9D4FB2516E7A");
                case FactoryTypes.COGOIdenticalPoints:
                    return new Guid("3B84585C-F4B3-435F-A2CD-AA77781170CA");
                case FactoryTypes.COGODoubleDistance:
                    return new Guid("F7B4F53E-A29E-4F47-8AE5-9467EA90BEE7");
                case FactoryTypes.COGOTapeDistance:
                    return new Guid("306C51B2-DD93-4A9B-9FB0-8550CA9B9BF6");
                case FactoryTypes.COGOIdenticalAngles:
                    return new Guid("C6DB543F-2E77-4F6D-85F3-D9E200501C95");
                case FactoryTypes.COGOIdenticalDistances:
                    return new Guid("4B8E0537-8F90-46F4-A976-FDC8E2B0B2A4");
                case FactoryTypes.LocalPointObservation:
                    return new Guid("D3C919AC-46B5-489B-80CB-A88EDEEA4127");
                case FactoryTypes.ShiftVector:
                    return new Guid("5809E058-A4E9-4230-9050-849E3F00B46A");
                case FactoryTypes.COGOCircleRadius:
                    return new Guid("AADA0EAB-D904-4C35-846A-F0B1A2ECA32A");
                default:
                    // The creation overload below does not check for Guid.Empty and hands this
                    // value to Type.GetTypeFromCLSID as it is.
                    return Guid.Empty;
            }
        }

        /// <summary>
        /// Wrapper through which every COM object creation passes.
        /// </summary>
        private static Func<Func<object>, object> _creationWrapper = function => function();

        #endregion static

        /// <summary>
        /// This generic method takes any type that has a parameterless constructor and returns an instance of that type.
        /// To use it call CreateComObject<SomeComObjectInterface>(); It will create the object and return it typed as SomeComObjectInterface.
        /// </summary>
        /// <typeparam name="T">Any type with a parameterless constructor.</typeparam>
        /// <returns></returns>
        public T CreateComObject<T>() where T : new()
        {
            // The constructor call is wrapped in a lambda so that _creationWrapper decides when
            // and how it runs. The wrapper returns object, hence the cast back to T. No GUID is
            // involved on this path, so T itself must be constructible, unlike with the
            // FactoryTypes overload.
            return (T)_creationWrapper(() => new T());
        }

        /// <summary>
        /// Creates a new instance of the specified COM-object.
        /// </summary>
        /// <param name="guid">Guid of the COM-object to create.</param>
        /// <returns>An instance of the type.</returns>
        public object CreateComObject(Guid guid)
        {
            // Type.GetTypeFromCLSID only yields a type for the CLSID. The actual object creation,
            // and any class-not-registered COMException, happen inside Activator.CreateInstance,
            // within the wrapper. The result is untyped, so callers either cast it or use the
            // generic overload.
            var comObject = Type.GetTypeFromCLSID(guid);
            return _creationWrapper(() => Activator.CreateInstance(comObject));
        }

        /// <summary>
        /// Creates a new instance of the specified COM-object type.
        /// </summary>
        /// <typeparam name="T">Type of com object type. Use the proprietary object interfaces to get access to auto complete in editors.
        /// ex. CreateComObject<MOVE3COMLib.MOVE3Engine>(COMFactory.FactoryTypes.MOVE3Engine);
        /// </typeparam>
        /// <param name="factoryType">Factory type of com object to create.</param>
        /// <returns>An instance of the com object.</returns>
        public T CreateComObject<T>(FactoryTypes factoryType)
        {
            // After FactoryTypeToGuid maps the enum, this follows the same path as the GUID
            // overload; for example, FactoryTypes.MOVE3Engine becomes its registered CLSID and
            // EMOVE3 takes the result as MOVE3COMLib.MOVE3Engine. T has no constraint, so the cast
            // to T is checked only at run time. For a COM object, that cast asks the object for
            // the interface and throws InvalidCastException if the interface is not supported.
            var comObject = Type.GetTypeFromCLSID(FactoryTypeToGuid(factoryType));
            return (T)_creationWrapper(() => Activator.CreateInstance(comObject));
        }
    }
}
