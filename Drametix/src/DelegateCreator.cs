using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Annotations;

namespace Drametix
{
   /// <summary>
   /// Compiles delegates of type <typeparamref name="TDelegate"/> that call a constructor. The
   /// delegate takes the declared parameter types; the constructor is chosen by the runtime
   /// argument types, and each argument is converted to the constructor's parameter type.
   /// </summary>
   internal sealed class DelegateCreator<TDelegate> where TDelegate : class
   {
      private readonly object m_Lock = new object();

      private readonly Dictionary<string, TDelegate> m_Delegates = new Dictionary<string, TDelegate>();

      /// <summary>
      /// Returns the cached delegate for <paramref name="type"/> and <paramref name="constructorParameterTypes"/>,
      /// building it on first use.
      /// </summary>
      [NotNull]
      public TDelegate ObtainDelegate<TReturn>([NotNull] Type type, [NotNull] Type[] delegateParameterTypes, [NotNull] Type[] constructorParameterTypes)
      {
         string key = type.AssemblyQualifiedName + "|" + string.Join("|", constructorParameterTypes.Select(x => x.AssemblyQualifiedName));
         lock (m_Lock)
         {
            TDelegate result;
            if (!m_Delegates.TryGetValue(key, out result))
            {
               result = CreateDelegate<TReturn>(type, delegateParameterTypes, constructorParameterTypes);
               m_Delegates.Add(key, result);
            }
            return result;
         }
      }

      /// <summary>
      /// Builds a delegate that constructs <paramref name="type"/> and returns it as <typeparamref name="TReturn"/>.
      /// </summary>
      /// <exception cref="MissingMethodException">No constructor takes <paramref name="constructorParameterTypes"/>.</exception>
      [NotNull]
      public static TDelegate CreateDelegate<TReturn>([NotNull] Type type, [NotNull] Type[] delegateParameterTypes, [NotNull] Type[] constructorParameterTypes)
      {
         ConstructorInfo constructor = type.NotNull("type").GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, constructorParameterTypes, null);
         if (constructor == null)
         {
            throw new MissingMethodException(type.FullName, ".ctor(" + string.Join(", ", constructorParameterTypes.Select(x => x.Name)) + ")");
         }

         ParameterExpression[] parameters = delegateParameterTypes.Select(Expression.Parameter).ToArray();
         ParameterInfo[] constructorParameters = constructor.GetParameters();
         IEnumerable<Expression> arguments = parameters.Select((p, i) => p.Type == constructorParameters[i].ParameterType ? (Expression)p : Expression.Convert(p, constructorParameters[i].ParameterType));
         Expression body = Expression.Convert(Expression.New(constructor, arguments), typeof(TReturn));
         return Expression.Lambda<TDelegate>(body, parameters).Compile();
      }
   }
}
