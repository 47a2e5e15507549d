/*
 * Builds C#-style text for types and methods from reflection data: display names, declarations and
 * fully qualified signatures. Every name passes through one private helper that shortens closure
 * class names and, for generic types or methods, drops the backtick arity and recurses into each
 * generic argument. A signature walks the chain of declaring types from outermost to innermost,
 * joins nested types with '+', then appends the method declaration, whose parameter list comes
 * from the same naming helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Drametix.StringExtensions;
using JetBrains.Annotations;

namespace Drametix
{
    public static class CSharpExtensions
    {
        [NotNull]
        public static string GetCSharpName([NotNull] this Type type)
        {
            ArgumentHelper.AssertNotNull(type, "type");

            // The generic arguments are passed as a delegate, so they are fetched only when the
            // type is generic.
            return GetCSharpName(type.Name, type.IsGenericType, () => type.GetGenericArguments());
        }

        [NotNull]
        public static string GetCSharpName([NotNull] this MethodBase method)
        {
            ArgumentHelper.AssertNotNull(method, "method");

            return GetCSharpName(method.Name, method.IsGenericMethod, () => method.GetGenericArguments());
        }

        [NotNull]
        private static string GetCSharpName(
            [NotNull] string name,
            bool isGeneric,
            [NotNull] Func<Type[]> getGenericArguments)
        {
            // Closure class names are shortened before any generic handling, e.g.
            // "<>c__DisplayClass5" becomes "_5".
            String rename = ShortenClosureClassName(name);
            if (!isGeneric)
            {
                return rename;
            }
            // Each argument is named recursively, so nested generics work, e.g. Dictionary`2 of
            // String and List`1 of Int32 gives "Dictionary<String, List<Int32>>".
            Type[] genericArguments = getGenericArguments();
            return "{0}<{1}>".Inject(
                RemoveTick(rename),
                genericArguments
                    .Select(x => x.GetCSharpName())
                    .Join(", ")
                );
        }

        [NotNull]
        private static String ShortenClosureClassName([NotNull] String typeName)
        {
            return typeName.Replace("<>c__DisplayClass", "_");
        }

        [NotNull]
        private static String RemoveTick([NotNull] String name)
        {
            // Only the text before the first backtick is kept, e.g. "List`1" becomes "List"; a
            // name without a backtick is returned unchanged.
            Int32 index = name.IndexOf('`');
            if (index == -1)
            {
                return name;
            }
            return name.Substring(startIndex: 0, length: index);
        }

        [NotNull]
        public static String GetCSharpSignature([NotNull] this MethodBase method)
        {
            ArgumentHelper.AssertNotNull(method, "method");

            return method.GetCSharpSignature(target: null, withNamespace: true);
        }

        [NotNull]
        internal static String GetCSharpSignature(
            [NotNull] this MethodBase method,
            [CanBeNull] Object target,
            Boolean withNamespace)
        {
            // With a target, its runtime type is used instead of the declaring type, so a
            // delegate's signature shows the class of the object it is bound to.
            Type type = target == null ? method.DeclaringType : target.GetType();
            if (type == null)
            {
                // Without any type, the output is the declaration alone, with no type prefix and
                // no namespace.
                return method.GetCSharpDeclaration();
            }
            // Pushing inner to outer means the first Pop yields the outermost type, and the
            // foreach then enumerates the remaining types in pop order, outer to inner. Example:
            // method M(Int32 x) on Ns.Outer+Inner gives "Ns.Outer+Inner.M(Int32 x)".
            Stack<Type> declaringType = new Stack<Type>();
            while (type != null)
            {
                declaringType.Push(type);
                type = type.DeclaringType;
            }
            StringBuilder stringbuilder = new StringBuilder();

            Type typeElement = declaringType.Pop();
            if (withNamespace)
            {
                // Only the outermost type's namespace is written, since nested types share it.
                stringbuilder.Append(typeElement.Namespace).Append('.');
            }
            stringbuilder.Append(typeElement.GetCSharpName());
            foreach (Type classType in declaringType)
            {
                stringbuilder
                    .Append('+')
                    .Append(classType.GetCSharpName());
            }

            stringbuilder
                .Append('.')
                .Append(method.GetCSharpDeclaration());

            return stringbuilder.ToString();
        }

        [NotNull]
        public static String GetCSharpDeclaration([NotNull] this MethodBase method)
        {
            ArgumentHelper.AssertNotNull(method, "method");
            return new StringBuilder()
                .Append(method.GetCSharpName())
                .Append('(')
                .Append(method.GetCSharpParameters())
                .Append(')')
                .ToString();
        }

        [NotNull]
        private static String GetCSharpParameters([NotNull] this MethodBase method)
        {
            return method
                .GetParameters()
                .Select(parameter =>
                {
                    String name = parameter.Name;
                    String type = parameter.ParameterType.GetCSharpName();
                    // A parameter with no name is written as its type alone.
                    return name == null ? type : type + " " + name;
                })
                .Join(", ");
        }
    }
}
