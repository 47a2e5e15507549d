namespace Drametix
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Reflection;

    using JetBrains.Annotations;

    /// <summary>
    ///     Helper class for caching results from Reflection methods.
    /// </summary>
    public static class CachingType
    {
        /// <summary>
        /// Serializes every write to and lookup in s_Types.
        /// </summary>
        private static readonly object s_ThreadLock = new object();

        /// <summary>
        /// Maps the exact requested assembly-qualified string to its resolved Type. Keys are
        /// case-sensitive, so names that differ only in case or spacing are cached separately.
        /// </summary>
        private static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

        #region <Renamed Assemblies>

        /// <summary>
        /// Maps an old assembly simple name to the name it is loaded from now. Lookup ignores case.
        /// Several old names can point to the same target.
        /// </summary>
        private static readonly IDictionary<string, string> s_RenamedAssemblies =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
                {
                    { "Drametix.Database", "Drametix.Persistence" },
                    { "Drametix.Interfaces", "Drametix.Core" },
                    { "Drametix.TimeServices", "Drametix.Core" },
                    { "Drametix.UI", "Drametix.Core.Wpf" },
                    { "Drametix.Primitives.UI", "Drametix.Core.Wpf" },
                    { "Drametix.Solutions.ExternalTracking", "Drametix.Solutions.Ais" },
                    { "Drametix.Spatial.Attribution", "Drametix.Spatial.Core" },
                    { "Drametix.Solutions.Logger", "Drametix.Solutions.Logger.Upgrade" },
                    { "1465ADD8E033489CB62BA7D528AD4583", "Drametix.Reflection" }
                };

        /// <summary>
        ///     Determines whether a <see cref="Type" /> with the <paramref name="assemblyQualifiedName" /> given has been stored
        ///     inside CachingType.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualifiedName to search for.
        /// </param>
        /// <returns>
        ///     <c>true</c> if a <see cref="Type" /> with the <paramref name="assemblyQualifiedName" /> has been stored inside
        ///     CachingType; otherwise <c>false</c>.
        /// </returns>
        internal static bool ContainsType([NotNull] string assemblyQualifiedName)
        {
            // The check is made under the lock and reflects only types that resolved
            // successfully. Failed lookups are never stored.
            lock (s_ThreadLock)
            {
                return s_Types.ContainsKey(ArgumentExtensions.NotEmpty(assemblyQualifiedName, "assemblyQualifiedName"));
            }
        }

        #endregion <Renamed Assemblies>
        #region <ConstructAssemblyQualifiedName>

        /// <summary>
        ///     Constructs the assemblyQualifiedName.
        ///     <remarks>
        ///         This is just a helper function to ensure construction is done correctly from all parts.
        ///     </remarks>
        /// </summary>
        /// <param name="assemblyName">
        ///     The name of the assembly containing the type from <paramref name="typeFullName" />.
        /// </param>
        /// <param name="typeFullName">
        ///     The full name of the type, including the namespace.
        /// </param>
        /// <returns>
        ///     The assemblyQualifiedName.
        /// </returns>
        [NotNull]
        public static string ConstructAssemblyQualifiedName([NotNull] string assemblyName, [NotNull] string typeFullName)
        {
            // Produces "TypeFullName, AssemblyName", the order Type.GetType expects. For example,
            // ("Asm", "Ns.T") gives "Ns.T, Asm". The invariant culture keeps the result the same
            // on every locale.
            return string.Format(
                CultureInfo.InvariantCulture,
                "{0}, {1}",
                ArgumentExtensions.NotEmpty(typeFullName, "typeFullName"),
                ArgumentExtensions.NotEmpty(assemblyName, "assemblyName"));
        }

        #endregion <ConstructAssemblyQualifiedName>
        #region <Clear>

        /// <summary>
        ///     Clears the cache of all types.
        /// </summary>
        /// <remarks>
        ///     By calling this, this forces all further calls to GetType to use the <see cref="Type.GetType(string)" /> method.
        /// </remarks>
        public static void Clear()
        {
            // This runs under s_ThreadLock, so it cannot race with an Add inside GetType on another
            // thread.
            lock (s_ThreadLock)
            {
                s_Types.Clear();
            }
        }

        #endregion <Clear>
        #region <GetType>

        /// <summary>
        ///     The future assembly resolver method called when assemblies are being loaded which have been renamed.
        /// </summary>
        /// <param name="assemblyName">
        ///     The name of the assembly to load.
        /// </param>
        /// <returns>
        ///     The <see cref="Assembly" /> which has been loaded if succesful; otherwise <c>null</c>.
        /// </returns>
        [CanBeNull]
        private static Assembly AssemblyResolver([NotNull] AssemblyName assemblyName)
        {
            // Any failure is turned into null so that Type.GetType can carry on with its own
            // throwOnError handling, instead of surfacing a load exception from inside the
            // resolver.
            try
            {
                string newAssembly;
                // A renamed assembly is loaded by its new simple name only, so version, culture
                // and key from the old name are dropped. Names not in the map are loaded
                // unchanged.
                return s_RenamedAssemblies.TryGetValue(AssertionExtensions.NotEmpty(assemblyName.Name), out newAssembly)
                           ? Assembly.Load(AssertionExtensions.NotEmpty(newAssembly))
                           : Assembly.Load(assemblyName);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        ///     The future type resolver method called when types are being loaded which have been renamed.
        /// </summary>
        /// <param name="assembly">
        ///     The <see cref="Assembly" /> to look in for the type. If <c>null</c> this just looks in the current executing
        ///     assembly(same thing as
        ///     passing in null to <see cref="Type.GetType(string)" />.
        /// </param>
        /// <param name="typeFullName">
        ///     The full name of the type to find.
        /// </param>
        /// <param name="ignoreCase">
        ///     <c>true</c> to perform a case-insensitive search for <paramref name="typeFullName" />, <c>false</c> to perform a
        ///     case-sensitive search.
        /// </param>
        /// <returns>
        ///     The type if found by this method; otherwise <c>null</c>.
        /// </returns>
        [CanBeNull]
        [SuppressMessage("Drametix.Design", "FCA0013:UseCaching", Justification = "This is the Caching implementation")]
        private static Type TypeResolver([CanBeNull] Assembly assembly, [NotNull] string typeFullName, bool ignoreCase)
        {
            // Without an assembly in the name, the default lookup in the calling assembly and
            // mscorlib is used.
            if (assembly == null)
            {
                return Type.GetType(typeFullName, false, ignoreCase);
            }

            TypeRenamedAttribute[] renamedAttributes;
            // If reading the attributes fails because of load or argument errors, this is treated
            // as "no renames" and normal lookup continues.
            try
            {
                renamedAttributes = assembly.GetAttributes<TypeRenamedAttribute>(false);
            }
            catch (FileNotFoundException)
            {
                renamedAttributes = null;
            }
            catch (FileLoadException)
            {
                renamedAttributes = null;
            }
            catch (BadImageFormatException)
            {
                renamedAttributes = null;
            }
            catch (ArgumentException)
            {
                renamedAttributes = null;
            }

            if (renamedAttributes != null)
            {
                foreach (TypeRenamedAttribute attribute in renamedAttributes)
                {
                    // The redirect matches the full name exactly, with case, even when ignoreCase
                    // is true. The destination is then resolved through the cache without
                    // throwing, so it may come back null.
                    if (string.Equals(attribute.OriginalTypeName, typeFullName, StringComparison.Ordinal))
                    {
                        return GetType(attribute.DestinationTypeName, false);
                    }
                }
            }

            var type = assembly.GetType(typeFullName, false, ignoreCase);
            // Types not found in Drametix.Core are also searched in Drametix.Primitives. If that
            // assembly cannot be loaded, Assembly.Load throws here.
            if (type == null && assembly.GetName().Name.Equals("Drametix.Core", StringComparison.Ordinal))
            {
                type = Assembly.Load("Drametix.Primitives").GetType(typeFullName, false, ignoreCase);
            }

            return type;
        }

        /// <summary>
        ///     Gets the <see cref="Type" /> from the name.
        /// </summary>
        /// <param name="assemblyQualifiedTypeName">
        ///     The assemblyqualifiedname of the <see cref="Type" /> to get.
        /// </param>
        /// <param name="throwOnError">
        ///     <c>true</c> to throw an exception if the type cannot be found; <c>false</c> to return null.
        /// </param>
        /// <returns>
        ///     If the <see cref="Type" /> exists then this Type is returned.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="assemblyQualifiedTypeName" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="assemblyQualifiedTypeName" /> is an empty string ("") or only contains white space.
        /// </exception>
        [CanBeNull]
        [SuppressMessage("Drametix.Design", "FCA0013:UseCaching", Justification = "Implementation of CachingType")]
        public static Type GetType([NotNull] string assemblyQualifiedTypeName, bool throwOnError)
        {
            Type type;

            object @lock = null;
            bool lockTaken = false;
            try
            {
                System.Threading.Monitor.Enter(@lock = s_ThreadLock, ref lockTaken);
                // Cached types are returned without any further resolving.
                if (s_Types.TryGetValue(ArgumentExtensions.NotEmpty(assemblyQualifiedTypeName, "assemblyQualifiedTypeName"), out type))
                {
                    return type;
                }

                // ... try to load it directly
                try
                {
                    // The last argument is true, so type names are matched without case.
                    type = Type.GetType(
                        assemblyQualifiedTypeName,
                        AssemblyResolver,
                        TypeResolver,
                        throwOnError,
                        true);
                }
                catch (TypeLoadException)
                {
                    // A TypeLoadException is swallowed only for names that start with
                    // Drametix.Primitives and end with Drametix.Core, so that the retry below can
                    // run. Every other case is rethrown.
                    if (!assemblyQualifiedTypeName.StartsWith("Drametix.Primitives", StringComparison.Ordinal) ||
                        !assemblyQualifiedTypeName.EndsWith("Drametix.Core", StringComparison.Ordinal))
                    {
                        throw;
                    }
                }

                // OK, try again...
                if (type == null && assemblyQualifiedTypeName.StartsWith("Drametix.Primitives", StringComparison.Ordinal) &&
                    assemblyQualifiedTypeName.EndsWith("Drametix.Core", StringComparison.Ordinal))
                {
                    // This retry is reached only when the first attempt gave null or threw for
                    // such a name. It swaps every occurrence of Drametix.Core in the string,
                    // namespace included, for Drametix.Primitives.
                    type = Type.GetType(
                        assemblyQualifiedTypeName.Replace("Drametix.Core", "Drametix.Primitives"),
                        AssemblyResolver,
                        TypeResolver,
                        throwOnError,
                        true);
                }

                // If we found it then store it...
                if (type != null)
                {
                    // The entry is stored under the original requested name, not the rewritten
                    // one, so later lookups hit the cache. A null result is not stored, so it is
                    // resolved again on every call.
                    s_Types.Add(assemblyQualifiedTypeName, type);
                }

                return type;
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(@lock);
                }
            }
        }

        /// <summary>
        ///     Gets the <see cref="Type" /> from the name. If the name does not exist then this method throws a
        ///     <see cref="TypeLoadException" />.
        /// </summary>
        /// <param name="assemblyQualifiedTypeName">
        ///     The assemblyqualifiedname of the <see cref="Type" /> to get.
        /// </param>
        /// <returns>
        ///     Returns the <see cref="Type" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="assemblyQualifiedTypeName" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="assemblyQualifiedTypeName" /> is an empty string ("") or only contains white space.
        /// </exception>
        /// <exception cref="TypeLoadException">
        ///     The type cannot be loaded.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        ///     The assembly cannot be found when resolving dependencies in a reflection-only context.
        /// </exception>
        [NotNull]
        public static Type GetType([NotNull] string assemblyQualifiedTypeName) =>
            GetType(assemblyQualifiedTypeName, true);

        /// <summary>
        ///     Gets the <see cref="Type" /> from the assembly name and type given.
        /// </summary>
        /// <param name="assemblyName">
        ///     The name of the assembly containing the type from <paramref name="typeFullName" />.
        /// </param>
        /// <param name="typeFullName">
        ///     The full name of the type, including the namespace.
        /// </param>
        /// <returns>
        ///     Returns the <see cref="Type" />.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="assemblyName" /> is <c>null</c>.<br />
        ///     -- or --<br />
        ///     <paramref name="typeFullName" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="assemblyName" /> is an empty string ("") or only contains white space.<br />
        ///     -or-<br />
        ///     <paramref name="typeFullName" /> is an empty string ("") or only contains white space.
        /// </exception>
        [NotNull]
        public static Type GetType([NotNull] string assemblyName, [NotNull] string typeFullName)
            => GetType(ConstructAssemblyQualifiedName(assemblyName, typeFullName));

        #endregion <GetType>
    }
}
