using System;
using System.Diagnostics;
using System.Globalization;
using JetBrains.Annotations;
using Microsoft.Annotations;

namespace Drametix
{
   /// <summary>
   /// Argument guards in extension form; they throw the same argument exceptions as
   /// <see cref="ArgumentHelper"/>. The returning forms let a check sit inline in an expression.
   /// </summary>
   public static class ArgumentExtensions
   {
      /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
      [AssertionMethod, ContractAnnotation("value:null => halt; => notnull"), DebuggerHidden, NotNull]
      public static T NotNull<T>([CanBeNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL), NoEnumeration, ValidatedNotNull] this T value, [InvokerParameterName, NotNull] string parameterName)
      {
         if (value == null)
         {
            throw new ArgumentNullException(parameterName);
         }
         return value;
      }

      /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
      [AssertionMethod, ContractAnnotation("value:null => halt"), DebuggerHidden]
      public static void AssertNotNull<T>([CanBeNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL), NoEnumeration, ValidatedNotNull] this T value, [InvokerParameterName, NotNull] string parameterName)
      {
         NotNull(value, parameterName);
      }

      /// <exception cref="ArgumentNullException"><paramref name="value"/> is null.</exception>
      /// <exception cref="ArgumentException"><paramref name="value"/> is empty or only white space.</exception>
      [AssertionMethod, ContractAnnotation("value:null => halt; => notnull"), DebuggerHidden, NotNull]
      public static string NotEmpty([CanBeNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL), ValidatedNotNull] this string value, [InvokerParameterName, NotNull] string parameterName)
      {
         if (NotNull(value, parameterName).Trim().Length == 0)
         {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ArgumentHelper.AssertNotEmptyMessage, parameterName), parameterName);
         }
         return value;
      }

      /// <exception cref="ArgumentException"><paramref name="value"/> is <see cref="Guid.Empty"/>.</exception>
      [AssertionMethod, DebuggerHidden]
      public static Guid NotEmpty(this Guid value, [InvokerParameterName, NotNull] string parameterName)
      {
         if (value == Guid.Empty)
         {
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, ArgumentHelper.AssertNotEmptyMessage, parameterName), parameterName);
         }
         return value;
      }
   }
}
