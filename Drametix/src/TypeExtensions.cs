using JetBrains.Annotations;
using System;
using System.Linq;
using System.Reflection;

namespace Drametix
{
   /// <summary>
   /// Extensions for <see cref="Type"/>.
   /// </summary>
   public static class TypeExtensions
   {
      /// <summary>
      /// Returns the generic parameters of the specified type that corresponds to
      /// the specified interface. The interface must be generic and have complete
      /// type arguments.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="interfaceType">The type of the interface.</param>
      /// <returns>
      /// Returns the generic type arguments the specified type has for the
      /// specified interface.
      /// </returns>
      [CanBeNull]
      public static Type[] ImplementedGenericInterfaceParameters(
         [NotNull]this Type type,
         [NotNull]Type interfaceType)
      {
         // Only the type is checked here; the interface is checked for null and for being an open
         // generic definition on the next line, so a closed or non-generic interface is rejected.
         ArgumentHelper.AssertNotNull(type, nameof(type));
         ArgumentHelper.AssertEqualTo(interfaceType.NotNull(nameof(interfaceType)).IsGenericTypeDefinition, nameof(interfaceType), true);

         // Only the first match is used, so when a type implements the same generic interface with
         // several argument sets, the arguments returned depend on the order reflection reports
         // the interfaces.
         Type interfaceMatch = type.ImplementedInterfacesMatching(interfaceType).FirstOrDefault();
         // Null means the type does not implement the interface at all, which callers must tell
         // apart from an interface with arguments.
         return interfaceMatch != null ? interfaceMatch.GetGenericArguments() : null;
      }

      /// <summary>
      /// Gets the generic method.
      /// </summary>
      /// <param name="type">The type.</param>
      /// <param name="name">The name.</param>
      /// <param name="genericParametersTypes">The generic parameters types.</param>
      /// <param name="methodArgumentTypes">The method argument types.</param>
      /// <returns>The matching method, or <see langword="null"/> if none matches.</returns>
      [CanBeNull]
      public static MethodInfo GetGenericMethod(
         [NotNull]this Type type,
         [NotNull]string name,
         [NotNull]Type[] genericParametersTypes,
         [NotNull]Type[] methodArgumentTypes)
      {
         ArgumentHelper.AssertNotNull(genericParametersTypes, nameof(genericParametersTypes));
         ArgumentHelper.AssertNotNull(methodArgumentTypes, nameof(methodArgumentTypes));
         ArgumentHelper.AssertNotNull(type, nameof(type));

         // FlattenHierarchy together with both Instance and Static makes inherited public and
         // protected static methods candidates as well as declared ones.
         MethodInfo[] methods = type.GetMethods(
                                       BindingFlags.Instance |
                                       BindingFlags.Static |
                                       BindingFlags.Public |
                                       BindingFlags.NonPublic |
                                       BindingFlags.FlattenHierarchy);
         foreach (MethodInfo info in methods)
         {
            if (info.Name != name) continue;
            var methodParameters = info.GetParameters();
            // Comparing counts first also guards the index into methodArgumentTypes in the
            // assignability loop below.
            if (methodParameters.Length != methodArgumentTypes.Length) continue;
            MethodInfo target;
            if (info.IsGenericMethodDefinition)
            {
               Type[] generic = info.GetGenericArguments();
               if (generic.Length != genericParametersTypes.Length) continue;

               try
               {
                  // MakeGenericMethod throws ArgumentException when the supplied types break the
                  // method's constraints; such a candidate is skipped instead of failing the whole
                  // search.
                  target = info.MakeGenericMethod(genericParametersTypes);
               }
               catch (ArgumentException)
               {
                  continue;
               }

               // The parameters are read again from the closed method so that parameters typed by
               // a generic argument are compared as concrete types.
               methodParameters = target.GetParameters();
            }
            else target = info;
            int i;
            for (i = 0; i < methodParameters.Length; i++)
            {
               if (!methodParameters[i].ParameterType.IsAssignableFrom(methodArgumentTypes[i])) break;
            }
            // The loop runs to the end only when every argument type is assignable to its
            // parameter; the first such method in reflection order wins, with no ranking by
            // closeness.
            if (i == methodParameters.Length) return target;
         }
         return null;
      }
   }
}
