using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NaviModel.MOVE3.Helper
{
    /// <summary>
    /// Class contains some functions in order to insert getting an existent type from string as e.g. in ESDataSerializer
    /// </summary>
    public class SerializerHelper
    {
        public SerializerHelper()
        {
        }

        /// <summary>
        /// Taken from ESDataSerializer in RenriNixUtils as there the function is internal
        /// </summary>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public static Type GetTypeFrom(string valueType)
        {
            //- Check within current assembly for type
            Type retVal = Type.GetType(valueType);
            // Type.GetType without an assembly-qualified name only searches the calling assembly
            // and mscorlib, so other assemblies are tried below.
            if (retVal != null)
            {
                return retVal;
            }

            //- Check within any assembly for type
            try
            {
                // Takes a snapshot of assemblies loaded at this moment; assemblies loaded further
                // down do not extend this array.
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                // Preciously the type is searched in all assemblies
                foreach (Assembly asm in assemblies)
                {
                    // The first loaded assembly that defines the name wins, so a type defined in
                    // several assemblies resolves to whichever the domain lists first.
                    retVal = asm.GetType(valueType);
                    if (retVal != null)
                    {
                        break;
                    }
                }

                if (retVal != null)
                {
                    return retVal;
                }
                
                // Found no type in already loaded assemblies, try with assemblies referenced bei this project but not loaded

                List<Assembly> processedAssemblies =assemblies.ToList();

                // Iterate over all assemblies in current domain
                foreach (Assembly assembly in assemblies)
                {
                    // Iterate over all assemblies referenced by this assembly
                    foreach (var referencedAssemblyName in assembly.GetReferencedAssemblies())
                    {
                        // Check if assembly was not processed already
                        // Use the AssemblyName as key as it's not changing even if loadForm and loadFile are used
                        // https://stackoverflow.com/questions/1142903/difference-between-assemblyname-and-assembly-fullname
                        if (processedAssemblies.All(x => x.GetName().FullName != referencedAssemblyName.FullName))
                        {
                            // A reference that cannot be loaded is skipped, and the search goes on
                            // with the remaining references.
                            try
                            {
                                // Load Assembly
                                Assembly loadedAssembly = Assembly.Load(referencedAssemblyName);

                                // Check if type is now availible
                                retVal = loadedAssembly.GetType(valueType);
                                // Only references of assemblies in the original snapshot are
                                // searched; references of newly loaded assemblies are not
                                // followed.
                                if (retVal != null)
                                {
                                    // Abort if type was found
                                    return retVal;
                                }

                                // Recorded so the same reference reached through another assembly
                                // is not loaded again.
                                processedAssemblies.Add(loadedAssembly);
                            }
                            catch
                            {
                                // Ignore errors, just continue
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            // Null when the name matched nothing, including when the search threw part way.
            return retVal;
        }
    }
}
