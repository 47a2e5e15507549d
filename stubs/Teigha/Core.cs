// Stand-in for Teigha.Core, the runtime part of the Teigha (ODA) CAD SDK's .NET wrapper, a
// commercial SDK that can't be had here. It keeps the calls CADManager makes: the runtime starts
// and stops, activation is refused (it holds no licence), no extension module (.tx) is found, and
// errors come as OdError with an OdResult code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Teigha.Core
{
    public enum OdResult
    {
        eOk = 0,
        eInvalidInput,
        eNotImplementedYet,
        eFileNotFound,
        eCantOpenFile,
        eNotThatKindOfClass,
        eNotApplicable,
        eInvalidLicense,
    }

    public class OdError : ApplicationException, IDisposable
    {
        public OdError(OdResult code) : base(code.ToString()) { }
        public OdError(string message) : base(message) { }
        public OdError(OdResult code, string message) : base(code + ": " + message) { }

        public string description() => Message;
        public void Dispose() { }
    }

    public class OdRxObject : IDisposable
    {
        /// <summary>
        /// Tests the .NET type wrapped by the OdRxClass, where the SDK checks its own runtime class
        /// tree. Only classes that hand out a descriptor, such as OdDbAttribute.desc, can be tested
        /// here.
        /// </summary>
        public virtual bool isKindOf(OdRxClass cls) => cls != null && cls.Type.IsInstanceOfType(this);
        /// <summary>
        /// Dispose frees nothing here. The SDK's wrappers release their native object on Dispose.
        /// </summary>
        public virtual void Dispose() { }
    }

    public class OdRxClass : OdRxObject
    {
        public readonly Type Type;
        public OdRxClass(Type type) { Type = type; }
    }

    public class OdRxModule : OdRxObject
    {
        private readonly IntPtr handle = IntPtr.Zero;
        /// <summary>
        /// The handle is always IntPtr.Zero because no native module exists. The SDK returns the
        /// module's native pointer.
        /// </summary>
        public static HandleRef getCPtr(OdRxModule module) => new HandleRef(module, module == null ? IntPtr.Zero : module.handle);
    }

    public class OdRxDynamicLinker : OdRxObject
    {
        /// <summary>The stand-in ships no extension modules, so no application loads.</summary>
        public OdRxModule loadApp(string moduleName, bool silent) => null;
    }

    public class OdRxDictionary : OdRxObject
    {
        private readonly Dictionary<string, object> items = new Dictionary<string, object>();
        public object putAt(string key, object value)
        {
            items.TryGetValue(key, out object old);
            items[key] = value;
            return old;
        }
    }

    public class OdRxVariantValue : OdRxObject
    {
        public readonly object Value;
        public OdRxVariantValue(string value) { Value = value; }
    }

    public class OdRxObjectPtrArray : List<OdRxObject>, IDisposable
    {
        public void Dispose() { }
    }

    public class OdGePoint3d : IDisposable
    {
        public double x, y, z;
        public OdGePoint3d() { }
        public void Dispose() { }
    }

    public class OdGePoint3dArray : List<OdGePoint3d>, IDisposable
    {
        public void Dispose() { }
    }

    public class OdInt32Array : List<int>, IDisposable
    {
        public void Dispose() { }
    }

    public class OdCmEntityColor : IDisposable
    {
        public enum Methods { kByLayer = 0xC0, kByBlock, kByColor, kByACI, kByPen, kForeground, kLayerOff, kLayerFrozen, kNone }
        private readonly Methods method;
        private readonly uint rgb;
        public OdCmEntityColor(Methods method, uint rgb) { this.method = method; this.rgb = rgb; }
        public Methods colorMethod() => method;
        public uint color() => rgb;
        public void Dispose() { }
    }

    public class RxSystemServicesImpl : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class MemoryTransaction { }

    public class MemoryManager
    {
        private static readonly MemoryManager instance = new MemoryManager();
        private readonly Stack<MemoryTransaction> transactions = new Stack<MemoryTransaction>();

        public static MemoryManager GetMemoryManager() => instance;

        public MemoryTransaction StartTransaction()
        {
            var tr = new MemoryTransaction();
            lock (transactions) transactions.Push(tr);
            return tr;
        }

        public void StopTransaction(MemoryTransaction tr)
        {
            lock (transactions)
            {
                if (transactions.Count == 0 || transactions.Peek() != tr)
                    throw new OdError(OdResult.eInvalidInput, "Memory transactions must be stopped in reverse order of starting");
                transactions.Pop();
            }
        }
    }

    public static class Globals
    {
        private static int gsInitCount;

        /// <summary>The stand-in holds no licence: every activation is refused.</summary>
        public static void odActivate(string userInfo, string userSignature)
            => throw new OdError(OdResult.eInvalidLicense, "The CAD SDK stand-in accepts no activation");

        public static void odgsInitialize() => gsInitCount++;

        public static void odgsUninitialize()
        {
            if (gsInitCount == 0) throw new OdError(OdResult.eNotApplicable, "Graphics system is not initialized");
            gsInitCount--;
        }

        public static OdRxDynamicLinker odrxDynamicLinker() => new OdRxDynamicLinker();
    }
}
