/*
 * Builds objects by constructor in two ways. InternalActivator works from a runtime Type through
 * one shared DelegateCreator, while InternalActivatorDirect<T> compiles its own parameterless
 * factory for each closed type. The multi-argument InternalActivatorDirect forms forward to the
 * InternalActivator generic with the same number of parameters and cast the object it returns.
 */
using System;
using System.Linq.Expressions;
using JetBrains.Annotations;

namespace Drametix
{
   /// <summary>
   /// Creates objects through their parameterless constructor, keeping one compiled delegate per type.
   /// </summary>
   internal static class InternalActivator
   {
      /// <summary>
      /// One creator serves every type passed to CreateInstance, and being static readonly it lives
      /// as long as the app domain.
      /// </summary>
      private static readonly DelegateCreator<Func<object>> s_DelegateCreator = new DelegateCreator<Func<object>>();

      [NotNull]
      internal static object CreateInstance([NotNull] Type type)
      {
         // Both type arrays are empty because the constructor sought takes no arguments; the
         // delegate obtained is invoked at once and its object is returned without a cast.
         return s_DelegateCreator.ObtainDelegate<object>(type, Type.EmptyTypes, Type.EmptyTypes)();
      }
   }

   /// <summary>
   /// Creates <typeparamref name="T"/> through its parameterless constructor, compiled once.
   /// </summary>
   internal static class InternalActivatorDirect<T>
   {
      /// <summary>
      /// Static fields of a generic class exist once per closed T, so the expression is built and
      /// compiled only on the first use of each T. If T has no public parameterless constructor,
      /// Expression.New throws inside the type initializer. Every later call for that T then fails
      /// with TypeInitializationException. For a value type, Expression.New yields its default
      /// value.
      /// </summary>
      private static readonly Func<T> s_Create = Expression.Lambda<Func<T>>(Expression.New(typeof(T))).Compile();

      [NotNull]
      internal static T CreateInstance()
      {
         return s_Create();
      }
   }

   /// <summary>
   /// The forms below create <typeparamref name="TReturn"/> with the constructor that fits the
   /// runtime argument types, as <see cref="InternalActivator{TParameter}"/> does.
   /// </summary>
   internal static class InternalActivatorDirect<TParameter, TReturn>
   {
      [NotNull]
      internal static TReturn CreateInstance(TParameter parameter)
      {
         // typeof(TReturn) tells InternalActivator which type to build; the cast throws
         // InvalidCastException if the returned object is not a TReturn.
         return (TReturn)InternalActivator<TParameter>.CreateInstance(typeof(TReturn), parameter);
      }
   }

   /// <summary>
   /// Same forwarding as the single-parameter form, with the InternalActivator arity matching the
   /// number of parameters here.
   /// </summary>
   internal static class InternalActivatorDirect<TParameter1, TParameter2, TReturn>
   {
      [NotNull]
      internal static TReturn CreateInstance(TParameter1 parameter1, TParameter2 parameter2)
      {
         return (TReturn)InternalActivator<TParameter1, TParameter2>.CreateInstance(typeof(TReturn), parameter1, parameter2);
      }
   }

   internal static class InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TReturn>
   {
      [NotNull]
      internal static TReturn CreateInstance(TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3)
      {
         return (TReturn)InternalActivator<TParameter1, TParameter2, TParameter3>.CreateInstance(typeof(TReturn), parameter1, parameter2, parameter3);
      }
   }

   internal static class InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TParameter4, TReturn>
   {
      [NotNull]
      internal static TReturn CreateInstance(TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4)
      {
         return (TReturn)InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4>.CreateInstance(typeof(TReturn), parameter1, parameter2, parameter3, parameter4);
      }
   }

   internal static class InternalActivatorDirect<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5, TReturn>
   {
      [NotNull]
      internal static TReturn CreateInstance(TParameter1 parameter1, TParameter2 parameter2, TParameter3 parameter3, TParameter4 parameter4, TParameter5 parameter5)
      {
         return (TReturn)InternalActivator<TParameter1, TParameter2, TParameter3, TParameter4, TParameter5>.CreateInstance(typeof(TReturn), parameter1, parameter2, parameter3, parameter4, parameter5);
      }
   }
}
