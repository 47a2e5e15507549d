using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Alvetro.Common.ESerializer;
using Alvetro.Utils;

namespace NaviModel.Serialization
{
    /// <summary>
    /// TypeSerializationService is a service that provides a mapping between given string names and its belonging ESerializable type.
    /// </summary>
    public class TypeSerializationService : ITypeSerializationService
    {
        private readonly IGlobalSingletonWrapper _globalSingleton;
        private Dictionary<string, System.Type> _types;

        public TypeSerializationService(IGlobalSingletonWrapper globalSingleton)
        {
            _globalSingleton = globalSingleton;
        }

        /// <summary>
        /// Create a new instance of a type based on the serialized name.
        /// </summary>
        /// <param name="serializedTypeName">Name of the type provided by the Serializer from the type used to serialize it.</param>
        /// <returns>A new instance of the ESerializable or null if type is not found</returns>
        public ESerializable CreateSerializable(string serializedTypeName)
        {
            System.Type myType;
            // The type table is built on first call and reused afterwards.
            if (GetSerializableTypes().TryGetValue(serializedTypeName, out myType))
            {
                return CreateInstance(myType);
            }
            return null;
        }
        private Dictionary<string, System.Type> GetSerializableTypes()
        {
            // Once built, the table is never rebuilt, so assemblies or plugins loaded later are
            // not seen.
            if (_types != null)
            {
                return _types;
            }

            //get ser types by main assembly
            var sertype = typeof(ESerializable);
            // Only types that implement ESerializable directly in their interface list are kept.
            List<System.Type> customSerables = GetType().Assembly.GetTypesSafe().Where(x => x.GetInterfaces().Contains(sertype)).ToList();
            //then add the types from the factories available
            customSerables.AddRange( AddAdditionalFactoryAssemblyTypes(sertype, "EUtils.dll"));
            // Types found earlier win on duplicate names, so the main assembly takes priority over
            // these libraries and then plugins.
            customSerables.AddRange(AddAdditionalFactoryAssemblyTypes(sertype, "Alvetro.DBIO.dll"));
            //last add plugin selectables.
            //NOTE: should search time is not as optimal as it loads all assemblies on each time - is not used by mainbase tools.
            customSerables.AddRange(_globalSingleton.GetRenriNixApplication()
                .PluginAssemblies()
                .SelectMany(x => x.GetTypesSafe().Where(
                    y => y.GetInterfaces().Contains(sertype)))
                            );

            System.Type[] serableTypes = customSerables.ToArray();


            //cache it try not to repeat this entire routine all over again.
            _types = new Dictionary<string, System.Type>();

            foreach (System.Type sub in serableTypes)
            {
                string[] names = GetCustomTypeNamesOfType(sub);
                // A type without custom names is looked up by its short name, not its full name.
                if (names.Length == 0)
                {
                    //dont add Event, CameraSetup, ImportTemplate and PointSelectTool by their plain names.
                    if (sub.FullName != "NaviModel.Event.Event" && sub.Name != "CameraSetup" && sub.Name !="ImportTemplate" && sub.Name != "PointSelectTool")
                    {
                        // Short names from different namespaces can clash; only the first type
                        // seen keeps the name.
                        AddType(sub.Name, sub, _types);
                    }
                }
                else
                {
                    // Each part of a pipe-separated name becomes its own key for the same type.
                    for (int i = 0; i < names.Length; i++)
                    {
                        string name = names[i];
                        AddType(name, sub, _types);

                    }
                }
            }
            return _types;
        }
        /// <summary>
        /// The types from
        /// EUTILS custom nodes are looked up but may not be loaded in memory yet. This adds them.
        /// </summary>
        /// <param name="serilizationInterfaceType">Type of the serilization interface.</param>
        /// <param name="assemblySearchPattern">The assembly search pattern.</param>
        /// <returns>The assembly types as a list</returns>
        private IEnumerable<System.Type> AddAdditionalFactoryAssemblyTypes(System.Type serilizationInterfaceType, string assemblySearchPattern)
        {
            var classes = new List<System.Type>();
            // Files are searched next to the executing assembly, not in the current working
            // directory.
            var dir = new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
            // The pattern is a file search pattern, so it can match zero files, giving an empty
            // list.
            var euFiles = dir.GetFiles(assemblySearchPattern);
            foreach (var euFile in euFiles)
            {
                List<System.Type> euClasses = System.Reflection.Assembly.LoadFrom(euFile.FullName).GetTypesSafe().ToList();
                euClasses = euClasses.Where(x => x.GetInterfaces().Contains(serilizationInterfaceType)).ToList();
                classes.AddRange(euClasses);
            }
            return classes;
        }



        /// <summary>
        /// Reads a custom field defining (through common code names) allowing a class to be addressed by multiple names.
        /// Look for a static string method in the given type named  "s_GetTypeName"
        /// If it exists the content of the string returned by it will be used for the caller to 
        /// addres the type. 
        /// If multiple names is required then split the string with |
        /// </summary>
        /// <param name="t">The type to evaluate</param>
        /// <returns>List of names</returns>
        public string[] GetCustomTypeNamesOfType(System.Type t)
        {
            // GetMethod finds public methods only, so a non-public s_GetTypeName is ignored.
            MethodInfo getType = t.GetMethod("s_GetTypeName");
            if (getType == null)
            {
                return new string[0];
            }
            if (!getType.IsStatic)
            {
                return new string[0];
            }
            if (getType.ReturnType != typeof(string))
            {
                return new string[0];
            }
            if (getType.GetParameters().Length != 0)
            {
                return new string[0];
            }
            // If the method returns null, Split throws here.
            var v = getType.Invoke(null, null) as string;
            // For example "A|B" gives the keys A and B; "A||B" also gives an empty-string key.
            string[] names = v.Split('|');
            return names;
        }
        /// <summary>
        /// Adds the type to the dictionary as a lookup by names.
        /// </summary>
        private void AddType(string name, System.Type t, Dictionary<string, System.Type> types)
        {
            // The first type stored under a name is kept; later duplicates are skipped without
            // error.
            if (!types.ContainsKey(name))
            {
                types[name] = t;
            }

        }
        /// <summary>
        /// Creates an instance from type
        /// </summary>
        /// <param name="t">The type to change</param>
        /// <returns>Instance of the ESerializable OR null if could not be created</returns>
        private ESerializable CreateInstance(System.Type t)
        {
            try
            {
                // A type with no public parameterless constructor throws and is reported as null.
                return System.Activator.CreateInstance(t) as ESerializable;
            }
            catch
            {
                // On failure the crash log is signalled, and the caller gets null just as for an
                // unknown name.
                ECrashLog.Break();
                return null;
            }

        }

    }
}
