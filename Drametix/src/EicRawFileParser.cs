namespace Drametix
{
    using System;
    using System.Reflection;

    using JetBrains.Annotations;

    /// <summary>
    /// Creates objects through a one-argument constructor, keeping one compiled delegate per target
    /// type and per runtime argument type. Both cache levels live in s_TypeConstructors and are
    /// guarded by s_ThreadLock.
    /// </summary>
    internal static class InternalActivator<TParameter>
    {
        /// <summary>
        /// Holds the declared parameter type. It is passed as the delegate's signature and is also
        /// used as the lookup type when the argument is null.
        /// </summary>
        [NotNull]
        private static readonly Type[] s_ParameterTypes = { typeof(TParameter) };

        /// <summary>
        /// Guards s_TypeConstructors, because Dictionary is not safe for concurrent writers. The
        /// lock is per closed generic type, so each TParameter has its own lock and its own cache.
        /// </summary>
        private static readonly object s_ThreadLock = new object();

        /// <summary>
        /// Maps target type to runtime argument type to constructor delegate. The two-level key
        /// lets one TParameter reach different constructor overloads. For example, TParameter
        /// object with a string argument and with an int argument gives two separate entries under
        /// the same target type.
        /// </summary>
        private static
            readonly System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<Type, ConstructorDelegate>> s_TypeConstructors =
                new System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<Type, ConstructorDelegate>>();

        /// <summary>
        /// Looks up or builds the constructor delegate while holding the lock, then calls it
        /// outside the lock. Because the constructor runs unlocked, a slow or reentrant constructor
        /// cannot block other callers or deadlock on this cache.
        /// </summary>
        [NotNull]
        internal static object CreateInstance([NotNull] Type type, [CanBeNull] TParameter parameter)
        {
            // A null argument has no runtime type, so the declared TParameter is used instead. The
            // constructor is then chosen by the static type, and the delegate cached for null is
            // shared with non-null arguments whose runtime type equals TParameter.
            Type parameterType = parameter == null ? s_ParameterTypes[0] : parameter.GetType();

            // The lock object is captured in @lock and lockTaken is passed by ref. This way
            // finally releases the monitor only when it was really entered, even if an exception
            // hits inside Monitor.Enter.
            object @lock = null;
            bool lockTaken = false;
            System.Collections.Generic.Dictionary<Type, ConstructorDelegate> constructors;
            ConstructorDelegate constructor;
            try
            {
                // The assignment inside the call ensures that the object released in finally is
                // the same one that was locked.
                System.Threading.Monitor.Enter(@lock = s_ThreadLock, ref lockTaken);
                // The first request for a type adds an empty inner map. It stays in the cache even
                // if building the delegate below throws.
                if (!s_TypeConstructors.TryGetValue(type, out constructors))
                {
                    constructors = new System.Collections.Generic.Dictionary<Type, ConstructorDelegate>();
                    s_TypeConstructors.Add(type, constructors);
                }

                // The delegate is cached only after it is built. If CreateDelegate throws, nothing
                // is added, so the next call tries again for that type pair.
                if (!constructors.TryGetValue(parameterType, out constructor))
                {
                    Type[] parameterTypes = { parameterType };
                    // The delegate signature uses the declared TParameter, while constructor
                    // lookup uses the runtime type. This lets a constructor taking a more derived
                    // type be called through a delegate that accepts the base type. The double
                    // cast through object is needed because the generic return type cannot be cast
                    // straight to ConstructorDelegate.
                    constructor = (ConstructorDelegate)(object)DelegateCreator<ConstructorDelegate>.CreateDelegate<object>(type, s_ParameterTypes, parameterTypes);
                    constructors.Add(parameterType, constructor);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(@lock);
                }
            }

            // The delegate is called after the lock is released. If no matching delegate could be
            // built, the exception comes from CreateDelegate above, not from this call.
            return constructor(parameter);
        }

        /// <summary>
        /// The signature matches s_ParameterTypes, one argument of the declared type, and it
        /// returns the new object as object.
        /// </summary>
        private delegate object ConstructorDelegate(
            TParameter parameter);
    }

    /// <summary>
    /// This is the two-argument form. Caching and thread safety are left to the shared
    /// DelegateCreator instance, not a local lock.
    /// </summary>
    internal static class InternalActivator<TParameter1, TParameter2>
    {
        /// <summary>
        /// Holds the declared parameter types in order. Each is used both as the delegate signature
        /// and as the lookup type for a null argument at that position.
        /// </summary>
        [NotNull]
        private static readonly Type[] s_ParameterTypes = { typeof(TParameter1), typeof(TParameter2) };

        /// <summary>
        /// There is one creator per closed generic type, so all callers with the same TParameter1
        /// and TParameter2 share its cache.
        /// </summary>
        [NotNull]
        private static readonly DelegateCreator<ConstructorDelegate> s_DelegateCreator = new DelegateCreator<ConstructorDelegate>();

        [NotNull]
        internal static object CreateInstance([NotNull] Type type, [CanBeNull] TParameter1 parameter1, [CanBeNull] TParameter2 parameter2)
        {
            // Each position falls back to its declared type when its argument is null. For
            // example, with string and object declared and arguments ("a", null), the lookup uses
            // (string, object). With ("a", 5) it uses (string, int) and may pick a different
            // overload.
            Type[] parameterTypes =
                {
                    parameter1 == null ? s_ParameterTypes[0] : parameter1.GetType(),
                    parameter2 == null ? s_ParameterTypes[1] : parameter2.GetType()
                };
            // ObtainDelegate is asked for a delegate keyed on the target type and the runtime
            // argument types, and declared with s_ParameterTypes.
            ConstructorDelegate constructor = (ConstructorDelegate)(object)s_DelegateCreator.ObtainDelegate<object>(type, s_ParameterTypes, parameterTypes);
            return constructor(parameter1, parameter2);
        }

        private delegate object ConstructorDelegate(
            TParameter1 parameter,
            TParameter2 parameter2);
    }

    /// <summary>
    /// This is the three-argument form. It follows the same rules as the two-argument form.
    /// </summary>
    internal static class InternalActivator<TParameter1, TParameter2, TParameter3>
    {
        [NotNull]
        private static readonly Type[] s_ParameterTypes = { typeof(TParameter1), typeof(TParameter2), typeof(TParameter3) };

        [NotNull]
        private static readonly DelegateCreator<ConstructorDelegate> s_DelegateCreator = new DelegateCreator<ConstructorDelegate>();

        [NotNull]
        internal static object CreateInstance(
            [NotNull] Type type,
            [CanBeNull] TParameter1 parameter1,
            [CanBeNull] TParameter2 parameter2,
            [CanBeNull] TParameter3 parameter3)
        {
            // Each null argument is replaced by its declared type at the same index, so the array
            // always has exactly three entries in parameter order.
            Type[] parameterTypes =
                {
                    parameter1 == null ? s_ParameterTypes[0] : parameter1.GetType(),
                    parameter2 == null ? s_ParameterTypes[1] : parameter2.GetType(),
                    parameter3 == null ? s_ParameterTypes[2] : parameter3.GetType()
                };
            ConstructorDelegate constructor = (ConstructorDelegate)(object)s_DelegateCreator.ObtainDelegate<object>(type, s_ParameterTypes, parameterTypes);
            return constructor(parameter1, parameter2, parameter3);
        }

        private delegate object ConstructorDelegate(
            TParameter1 parameter,
            TParameter2 parameter2,
            TParameter3 parameter3);
    }

    /// <summary>
    /// This is the four-argument form. It follows the same rules as the two-argument form.
    /// </summary>
    internal static class InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4>
    {
        [NotNull]
        private static readonly Type[] s_ParameterTypes =
            {
                typeof(TParameter1),
                typeof(TParameter2),
                typeof(TParameter3),
                typeof(TParameter4)
            };

        [NotNull]
        private static readonly DelegateCreator<ConstructorDelegate> s_DelegateCreator = new DelegateCreator<ConstructorDelegate>();

        [NotNull]
        internal static object CreateInstance(
            [NotNull] Type type,
            [CanBeNull] TParameter1 parameter1,
            [CanBeNull] TParameter2 parameter2,
            [CanBeNull] TParameter3 parameter3,
            [CanBeNull] TParameter4 parameter4)
        {
            // Each null argument is replaced by its declared type at the same index, so the array
            // always has exactly four entries in parameter order.
            Type[] parameterTypes =
                {
                    parameter1 == null ? s_ParameterTypes[0] : parameter1.GetType(),
                    parameter2 == null ? s_ParameterTypes[1] : parameter2.GetType(),
                    parameter3 == null ? s_ParameterTypes[2] : parameter3.GetType(),
                    parameter4 == null ? s_ParameterTypes[3] : parameter4.GetType()
                };
            ConstructorDelegate constructor = (ConstructorDelegate)(object)s_DelegateCreator.ObtainDelegate<object>(type, s_ParameterTypes, parameterTypes);
            return constructor(parameter1, parameter2, parameter3, parameter4);
        }

        private delegate object ConstructorDelegate(
            TParameter1 parameter,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4);
    }

    /// <summary>
    /// This is the five-argument form. It follows the same rules as the two-argument form.
    /// </summary>
    internal static class InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>
    {
        [NotNull]
        private static readonly Type[] s_ParameterTypes =
            {
                typeof(TParameter1),
                typeof(TParameter2),
                typeof(TParameter3),
                typeof(TParameter4),
                typeof(TParameter5)
            };

        [NotNull]
        private static readonly DelegateCreator<ConstructorDelegate> s_DelegateCreator = new DelegateCreator<ConstructorDelegate>();

        [NotNull]
        internal static object CreateInstance(
            [NotNull] Type type,
            [CanBeNull] TParameter1 parameter1,
            [CanBeNull] TParameter2 parameter2,
            [CanBeNull] TParameter3 parameter3,
            [CanBeNull] TParameter4 parameter4,
            [CanBeNull] TParameter5 parameter5)
        {
            // Each null argument is replaced by its declared type at the same index, so the array
            // always has exactly five entries in parameter order.
            Type[] parameterTypes =
                {
                    parameter1 == null ? s_ParameterTypes[0] : parameter1.GetType(),
                    parameter2 == null ? s_ParameterTypes[1] : parameter2.GetType(),
                    parameter3 == null ? s_ParameterTypes[2] : parameter3.GetType(),
                    parameter4 == null ? s_ParameterTypes[3] : parameter4.GetType(),
                    parameter5 == null ? s_ParameterTypes[4] : parameter5.GetType()
                };
            ConstructorDelegate constructor = (ConstructorDelegate)(object)s_DelegateCreator.ObtainDelegate<object>(type, s_ParameterTypes, parameterTypes);
            return constructor(parameter1, parameter2, parameter3, parameter4, parameter5);
        }

        private delegate object ConstructorDelegate(
            TParameter1 parameter,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4,
            TParameter5 parameter5);
    }

    /// <summary>
    ///     An Activator type that caches the constructors used to speed up the process.
    /// </summary>
    public static class CachingActivator
    {
        /// <summary>
        ///     Get's the <see cref="Type" /> from the assemblyQualifiedName given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the <see cref="Type" /> to get.
        /// </param>
        /// <returns>
        ///     The <see cref="Type" /> given.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="assemblyQualifiedName" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="assemblyQualifiedName" /> is an empty string ("") or only contains white space.
        /// </exception>
        [NotNull]
        public static Type CreateType([NotNull] string assemblyQualifiedName)
        {
            // The name is checked for null, empty and white space before the cache is reached, so
            // those inputs throw argument exceptions instead of type-load errors.
            return CachingType.GetType(ArgumentExtensions.NotEmpty(assemblyQualifiedName, "assemblyQualifiedName"));
        }

        /// <summary>
        ///     Creates an instance of the type given
        /// </summary>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the default constructor.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="type" /> is <c>null</c>.
        /// </exception>
        [NotNull]
        public static object CreateInstance([NotNull] Type type)
        {
            // The type is checked for null first. Creation uses the parameterless path of
            // InternalActivator.
            return InternalActivator.CreateInstance(ArgumentExtensions.NotNull(type, "type"));
        }

        /// <summary>
        ///     Creates an instance of the type given
        /// </summary>
        /// <typeparam name="T">
        ///     The type to create.
        /// </typeparam>
        /// <returns>
        ///     An instance of this type created using the default constructor.
        /// </returns>
        [NotNull]
        public static T CreateInstance<T>()
        {
            return InternalActivatorDirect<T>.CreateInstance();
        }

        #region <Assembly Name, Type Name>

        /// <summary>
        ///     Creates an instance of the type given
        /// </summary>
        /// <param name="assemblyName">
        ///     The name of the assembly containing the type.
        /// </param>
        /// <param name="typeFullName">
        ///     The full name of the type, including the namespace
        /// </param>
        /// <returns>
        ///     An instance of this type created using the default constructor.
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
        public static object CreateInstance(
            [NotNull] string assemblyName,
            [NotNull] string typeFullName)
        {
            // The name is built from its parts, then resolved through the throwing GetType
            // overload. An unknown type therefore raises TypeLoadException instead of returning
            // null.
            return CreateInstance(CachingType.GetType(assemblyName, typeFullName));
        }

        /// <summary>
        ///     Creates an instance of the type given
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the default constructor.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="assemblyQualifiedName" /> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        ///     <paramref name="assemblyQualifiedName" /> is an empty string ("") or only contains white space.
        /// </exception>
        [NotNull]
        public static object CreateInstance(
            [NotNull] string assemblyQualifiedName)
        {
            // This uses the throwing resolve, so the result passed on is never null.
            return CreateInstance(CachingType.GetType(assemblyQualifiedName));
        }

        #endregion <Assembly Name, Type Name>
        #region <Assembly Name, Type Name, param>

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <param name="parameter">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter>(
            [NotNull] string assemblyQualifiedName,
            TParameter parameter)
        {
            // The resolved type is handed to the Type-based overload, which picks the constructor
            // from the runtime argument types.
            return CreateInstance(CachingType.GetType(assemblyQualifiedName), parameter);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2>(
            [NotNull] string assemblyQualifiedName,
            TParameter1 parameter1,
            TParameter2 parameter2)
        {
            return CreateInstance(CachingType.GetType(assemblyQualifiedName), parameter1, parameter2);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3>(
            [NotNull] string assemblyQualifiedName,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3)
        {
            return CreateInstance(CachingType.GetType(assemblyQualifiedName), parameter1, parameter2, parameter3);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4>(
            [NotNull] string assemblyQualifiedName,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4)
        {
            return
                CreateInstance(
                    CachingType.GetType(assemblyQualifiedName),
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <param name="assemblyQualifiedName">
        ///     The assemblyQualified name of the type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter5">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>(
            [NotNull] string assemblyQualifiedName,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4,
            TParameter5 parameter5)
        {
            return
                CreateInstance(
                    CachingType.GetType(assemblyQualifiedName),
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4,
                    parameter5);
        }

        #endregion <Assembly Name, Type Name, param>
        #region <Type, params>

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TParameter">
        ///     The type of parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <param name="parameter">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter>(
            [NotNull] Type type,
            TParameter parameter)
        {
            // A null argument still works: the constructor is then chosen by TParameter alone.
            return InternalActivator<TParameter>.CreateInstance(ArgumentExtensions.NotNull(type, "type"), parameter);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2>(
            [NotNull] Type type,
            TParameter1 parameter1,
            TParameter2 parameter2)
        {
            return InternalActivator<TParameter1, TParameter2>.CreateInstance(ArgumentExtensions.NotNull(type, "type"), parameter1, parameter2);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3>(
            [NotNull] Type type,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3)
        {
            return InternalActivator<TParameter1, TParameter2, TParameter3>.CreateInstance(ArgumentExtensions.NotNull(type, "type"), parameter1, parameter2, parameter3);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter4">
        ///     The type of the fourth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The fourth parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4>(
            [NotNull] Type type,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4)
        {
            return
                InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4>.CreateInstance(
                    ArgumentExtensions.NotNull(type, "type"),
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter4">
        ///     The type of the fourth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter5">
        ///     The type of the fifth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="type">
        ///     The type to create.
        /// </param>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The fourth parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter5">
        ///     The fifth parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static object CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>(
            [NotNull] Type type,
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4,
            TParameter5 parameter5)
        {
            return
                InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>.CreateInstance(
                    ArgumentExtensions.NotNull(type, "type"),
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4,
                    parameter5);
        }

        #endregion <Type, params>
        #region <params>

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TReturn">
        ///     The type of the instance to create.
        /// </typeparam>
        /// <typeparam name="TParameter">
        ///     The type of parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="parameter">
        ///     The parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter" />.
        /// </returns>
        [NotNull]
        public static TReturn CreateInstance<TParameter, TReturn>(
            TParameter parameter)
        {
            // The target type is fixed at compile time, so no name resolution or Type argument is
            // involved.
            return InternalActivatorDirect<TParameter, TReturn>.CreateInstance(parameter);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TReturn">
        ///     The type of the instance to create.
        /// </typeparam>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static TReturn CreateInstance<TParameter1, TParameter2, TReturn>(
            TParameter1 parameter1,
            TParameter2 parameter2)
        {
            return InternalActivatorDirect<TParameter1, TParameter2, TReturn>.CreateInstance(parameter1, parameter2);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TReturn">
        ///     The type of the instance to create.
        /// </typeparam>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static TReturn CreateInstance<TParameter1, TParameter2, TParameter3, TReturn>(
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3)
        {
            return InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TReturn>.CreateInstance(parameter1, parameter2, parameter3);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TReturn">
        ///     The type of the instance to create.
        /// </typeparam>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter4">
        ///     The type of the fourth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The fourth parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static TReturn CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4, TReturn>(
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4)
        {
            return
                InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TParameter4, TReturn>.CreateInstance(
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4);
        }

        /// <summary>
        ///     Creates an instance of the type given.
        /// </summary>
        /// <typeparam name="TReturn">
        ///     The type of the instance to create.
        /// </typeparam>
        /// <typeparam name="TParameter1">
        ///     The type of the first parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter2">
        ///     The type of the second parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter3">
        ///     The type of the third parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter4">
        ///     The type of the fourth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <typeparam name="TParameter5">
        ///     The type of the fifth parameter which the constructor to use accepts.
        /// </typeparam>
        /// <param name="parameter1">
        ///     The first parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter2">
        ///     The second parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter3">
        ///     The third parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter4">
        ///     The fourth parameter to pass to the constructor.
        /// </param>
        /// <param name="parameter5">
        ///     The fifth parameter to pass to the constructor.
        /// </param>
        /// <returns>
        ///     An instance of this type created using the constructor which accepts <typeparamref name="TParameter1" />.
        /// </returns>
        [NotNull]
        public static TReturn CreateInstance<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TReturn>(
            TParameter1 parameter1,
            TParameter2 parameter2,
            TParameter3 parameter3,
            TParameter4 parameter4,
            TParameter5 parameter5)
        {
            return
                InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TReturn>.CreateInstance(
                    parameter1,
                    parameter2,
                    parameter3,
                    parameter4,
                    parameter5);
        }

        #endregion <params>
    }
}
