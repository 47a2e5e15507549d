using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Drametix
{
   /// <summary>
   /// Helper class for working with types.
   /// </summary>
   public static class TypeHelper
   {
      /// <summary>
      /// Gets the types in the specified assembly, handling any exception
      /// regarding type loading.
      /// </summary>
      /// <param name="assembly">The assembly.</param>
      /// <returns>A array of types in the assembly.</returns>
      /// <exception cref="ArgumentNullException">Thrown if assembly is <see langword="null"/>.</exception>
      [NotNull]
      public static Type[] GetTypes([NotNull]Assembly assembly)
      {
         Type[] types;
         try
         {
            // When some types fail to load, the exception still carries the types that did load,
            // with null entries for the failures.
            types = assembly.NotNull(nameof(assembly)).GetTypes();
         }
         catch (ReflectionTypeLoadException e)
         {
            types = e.Types;
            if (types != null)
            {
               // The null entries are dropped so callers only see types that loaded.
               types = types.Where(type => type != null).ToArray();
            }
         }
         // A null array is replaced by an empty one, so the result is never null.
         return types ?? Type.EmptyTypes;
      }

      /// <summary>
      /// Will simplify an assembly qualified name by removing things that is added by the
      /// framework but redundant for the definining the type.
      /// </summary>
      /// <param name="assemblyQualifiedName">Name of the assembly qualified type.</param>
      /// <returns>The simplified assembly qualified name.</returns>
      [NotNull]
      public static string SimplifyAssemblyQualifiedName([NotNull]string assemblyQualifiedName)
      {
         int assemblyIndex, endOfInfoIndex, endOfCoreIndex;
         if (!assemblyQualifiedName.NotEmpty(nameof(assemblyQualifiedName)).Contains("[["))
         {
            // It doesn't contain any generic parameters so it is easy to simplify
            // Find the index of the first ','. This is the end of the type name
            // After this the assembly version, culture and key identification will
            // come
            // We are searching from the beginning of the string, so a ',' within '`2'
            //  in the type name will not confuse us.
            assemblyIndex = assemblyQualifiedName.IndexOf(',', 0);

            // Then find the end of this part, which is the assembly name
            endOfInfoIndex = assemblyQualifiedName.IndexOf(
               ',',
               assemblyIndex + 1);

            // The name is searched as given; the case-insensitive comparison below stands in for
            // lowercasing.
            string asmLowercase = assemblyQualifiedName;
            endOfCoreIndex = asmLowercase.IndexOf("mscorlib", 0, StringComparison.OrdinalIgnoreCase);

            if (endOfCoreIndex != -1)
            {
               return assemblyQualifiedName.Substring(0, assemblyIndex);
            }

            return endOfInfoIndex != -1
                      ? assemblyQualifiedName.Substring(0, endOfInfoIndex)
                      : assemblyQualifiedName;
         }

         // The name contains generic parameters, which will make this more fun.
         // We need to find all the generic parameters as every occurance of ", Version=" in them
         // also need to be stripped out
         int by = assemblyQualifiedName.IndexOf('`');
         // The first '[' opens the argument list and the last ']' closes it; the arity between the
         // backtick and that bracket sizes the parameter array, so "List`1[[...]]" gives one
         // parameter.
         int by1 = assemblyQualifiedName.IndexOf('[');
         int by2 = assemblyQualifiedName.LastIndexOf(']');

         int genericCount = SumGenericArity(assemblyQualifiedName.Substring(by, by1 - by));
         int parameterCount = 0;
         string[] parameters = new string[genericCount];

         int parameterStart = 0;
         int levelCount = 0;
         // Depth counting finds each top-level argument in brackets, so arguments that are generic
         // themselves are cut as whole units and simplified by recursion.
         for (int i = by1 + 1; i < by2; i++)
         {
            switch (assemblyQualifiedName[i])
            {
               case '[':
                  levelCount++;
                  if (levelCount == 1)
                  {
                     parameterStart = i;
                  }
                  break;
               case ']':
                  levelCount--;
                  if (levelCount == 0)
                  {
                     // The text inside the outer brackets is a full assembly qualified name, so it
                     // is simplified with the same rules.
                     parameters[parameterCount++] = SimplifyAssemblyQualifiedName(assemblyQualifiedName.Substring(parameterStart + 1, (i - parameterStart) - 1));
                  }
                  break;
            }
         }

         var builder = new StringBuilder();

         // The prefix up to and including the opening '[' is kept unchanged, for example
         // "System.Collections.Generic.List`1[".
         builder.Append(assemblyQualifiedName.Substring(0, by1 + 1));

         // Now that we have the parameters append them to the builder
         parameterCount = 0;
         while (parameterCount < genericCount)
         {
            builder.Append('[');
            builder.Append(parameters[parameterCount]);
            builder.Append(']');

            parameterCount++;
            if (parameterCount < genericCount)
            {
               builder.Append(", ");
            }
         }

         // The remainder from the closing ']' onward holds the outer type's assembly part, which
         // is simplified by the non-generic branch.
         builder.Append(SimplifyAssemblyQualifiedName(assemblyQualifiedName.Substring(by2)));
         return builder.ToString();
      }

      /// <summary>
      /// Gets a simpler version of the assemlby qualified name for this type.
      /// The simple version cuts the assembly version off the end of the
      /// assembly string.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <returns>The assembly qualified name of the type where the version is stripped off.</returns>
      /// <exception cref="ArgumentNullException">Thrown if type is <see langword="null"/>.</exception>
      /// <exception cref="ArgumentException">Thrown if type does not have a valid assembly qualified name.</exception>
      [NotNull]
      public static string SimpleAssemblyQualifiedName([NotNull]this Type type)
      {
         string assemblyQualifiedName = type.NotNull(nameof(type)).AssemblyQualifiedName;
         if (string.IsNullOrEmpty(assemblyQualifiedName))
         {
            throw new ArgumentException("Type does not have a valid assembly name", nameof(type));
         }

         return SimplifyAssemblyQualifiedName(assemblyQualifiedName);
      }

      /// <summary>
      /// Determines whether the left hand side assembly qualified name is equal to the right hand side.
      /// </summary>
      /// <param name="leftHandSide">The left hand side.</param>
      /// <param name="rightHandSide">The right hand side.</param>
      /// <returns>
      ///   <c>true</c> if the left hand side assembly qualified name is equal to the right hand side; otherwise, <c>false</c>.
      /// </returns>
      public static bool AssemblyQualifiedEquals([NotNull]string leftHandSide, [NotNull]string rightHandSide)
      {
         ArgumentHelper.AssertNotNull(rightHandSide, nameof(rightHandSide));
         ArgumentHelper.AssertNotNull(leftHandSide, nameof(leftHandSide));

         // Both sides are reduced to the same form first, so names differing only in version,
         // culture or key compare equal; the final comparison is ordinal and case-sensitive.
         string simpleLeft = SimplifyAssemblyQualifiedName(leftHandSide);
         string simpleRight = SimplifyAssemblyQualifiedName(rightHandSide);

         return simpleLeft.Equals(simpleRight);
      }

      /// <summary>
      /// Gets the interfaces in the specified type that match the given
      /// interface. The interface can either be a non-generic
      /// interface or a generic interface with no specified parameters.
      /// </summary>
      /// <param name="type">The type to find implemented interfaces of.</param>
      /// <param name="interfaceType">The interface type.</param>
      /// <returns>
      /// A collection of <see cref="Type"/>s that represent the interfaces that match the given type.
      /// </returns>
      /// <exception cref="ArgumentNullException">Thrown if type is <see langword="null" />.</exception>
      /// <exception cref="ArgumentException">Thrown if the type is generic.</exception>
      [NotNull]
      public static IEnumerable<Type> ImplementedInterfacesMatching(
         [NotNull]this Type type,
         [CanBeNull]Type interfaceType)
      {
         ArgumentHelper.AssertNotNull(type, nameof(type));
         if (type.IsGenericTypeDefinition)
         {
            throw new ArgumentException("Type can not be an incomplete GenericTypeDefinition", nameof(type));
         }

         if (type.IsInterface)
         {
            // Because the || binds loosest, an interface type also matches when it equals
            // interfaceType itself, whether or not interfaceType is a generic definition.
            if (interfaceType != null && (interfaceType.IsGenericTypeDefinition && type.IsGenericType &&
               type.GetGenericTypeDefinition() == interfaceType) || interfaceType == type)
            {
               return new[] { type };
            }
         }

         // Do the (to my knowledge fastest way to find the interfaces)
         Type[] interfaces = type.GetInterfaces();
         // A null interfaceType yields an empty sequence when the type implements any interface,
         // and otherwise a one-element array holding null.
         if (interfaceType == null)
         {
            return interfaces.Length != 0 ? Enumerable.Empty<Type>() : new Type[1];
         }

         if (!interfaceType.IsGenericTypeDefinition)
         {
            // A non-generic or closed interface matches only by exact type equality.
            return interfaces.Where(implementedInterface => implementedInterface == interfaceType);
         }

         // An open generic definition matches every closed form the type implements, for example
         // IEnumerable<> matches IEnumerable<int>.
         return interfaces.Where(
            implementedInterface => implementedInterface.IsGenericType &&
                                    implementedInterface.GetGenericTypeDefinition() == interfaceType);
      }

      /// <summary>
      /// Gets whether the type implements the specified interface.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="interfaceType">The type of the interface.</param>
      /// <returns>
      ///   <see langword="true"/> if the type implements (either directly or transitively)
      ///   the type; otherwise <see langword="false"/>.
      /// </returns>
      public static bool ImplementsInterface([NotNull]this Type type, [CanBeNull] Type interfaceType)
      {
         ArgumentHelper.AssertNotNull(type, nameof(type));
         return type.ImplementedInterfacesMatching(interfaceType).Any();
      }

      /// <summary>
      /// Gets whether the type is a struct.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <returns>
      ///   <see langword="true"/> if the type is a struct; otherwise, <see langword="false"/>.
      /// </returns>
      public static bool IsStruct([NotNull] this Type type)
      {
         ArgumentHelper.AssertNotNull(type, nameof(type));
         // Only user-defined value types count; primitives such as int and all enums are excluded,
         // while decimal and DateTime are included.
         return type.IsValueType && !type.IsPrimitive && !type.IsEnum;
      }

      /// <summary>
      /// Gets the name of the generic part of the specified type name.
      /// </summary>
      /// <param name="typeName">The type name.</param>
      /// <returns>
      /// The generic name for this type, if the type name is not a generic
      /// name the whole type name is returned.
      /// </returns>
      /// <exception cref="ArgumentNullException">Thrown if typeName is <see langword="null"/>.</exception>
      /// <exception cref="ArgumentException">Thrown if the type name is malformed.</exception>
      [NotNull]
      public static string GenericName([NotNull]string typeName)
      {
         ArgumentHelper.AssertNotNull(typeName, nameof(typeName));

         int genericStart = typeName.IndexOf("[[", StringComparison.Ordinal);
         // An index of 0 is treated like no match, so a name beginning with "[[" is returned
         // whole.
         return genericStart > 0 ? typeName.Substring(0, genericStart) : typeName;
      }

      /// <summary>
      /// Gets the parameters in the generic part of the specified type name.
      /// </summary>
      /// <param name="typeName">The type name.</param>
      /// <returns>
      /// The generic parameurs for this type, if there are no parameters
      /// an empty string is returned.
      /// </returns>
      /// <exception cref="ArgumentNullException">Thrown if typeName is <see langword="null"/>.</exception>
      /// <exception cref="ArgumentException">Thrown if the type name is malformed.</exception>
      [NotNull]
      public static string GenericParameters([NotNull]string typeName)
      {
         ArgumentHelper.AssertNotNull(typeName, nameof(typeName));

         int genericStart = typeName.IndexOf("[[", StringComparison.Ordinal);
         int genericEnd = typeName.LastIndexOf("]]", StringComparison.Ordinal);
         // The slice runs from the first "[[" to the last "]]" including both, so nested arguments
         // stay whole; without "[[" the result is empty.
         return genericStart > 0 ? typeName.Substring(genericStart, genericEnd + 2 - genericStart) : string.Empty;
      }

      /// <summary>
      /// Recursively searches the base types of a specified type to find a specific generic definition
      /// given in the parameters.
      /// </summary>
      /// <param name="type">The type, which is searched for the definition.</param>
      /// <param name="genericDefinition">The generic definition.</param>
      /// <returns>
      /// If the type has a base type that is closed contruction of a definition of the generic definition,
      /// that type is returnes; otherwise, <see langword="null"/> is returned.
      /// </returns>
      /// <exception cref="ArgumentNullException">Thrown if type is <see langword="null"/>.</exception>
      [CanBeNull]
      public static Type FindSpecificBaseMatching([NotNull]this Type type, [CanBeNull]Type genericDefinition)
      {
         // Only generic types are searched for; a null or non-generic definition returns null at
         // once.
         if (genericDefinition == null || !genericDefinition.IsGenericType)
            { return null; }

         // The walk stops at object, which is never generic, and also ends when an interface or
         // object has no base type.
         while (type != null && type != typeof(object))
         {
            // Comparing against the definition of each base finds the closed construction, so
            // Base<> finds Base<int> further up the chain.
            if (type.IsGenericType && genericDefinition == type.GetGenericTypeDefinition())
               { return type; }

            type = type.BaseType;
         }

         return null;
      }

      private static int SumGenericArity(string segment)
      {
         int count = 0;
         foreach (string part in segment.Split('+'))
         {
            int tick = part.IndexOf('`');
            if (tick != -1)
            {
               count += int.Parse(part.Substring(tick + 1), CultureInfo.InvariantCulture);
            }
         }
         return count;
      }
   }
}
