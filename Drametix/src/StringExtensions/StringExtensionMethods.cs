using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Drametix.StringExtensions
{
   /// <summary>
   /// String helpers used for messages and names.
   /// </summary>
   public static class StringExtensionMethods
   {
      /// <summary>
      /// Formats <paramref name="format"/> with <paramref name="args"/> in the invariant culture.
      /// </summary>
      [NotNull, StringFormatMethod("format")]
      public static string Inject([NotNull] this string format, [NotNull] params object[] args)
      {
         return string.Format(CultureInfo.InvariantCulture, format.NotNull("format"), args);
      }

      /// <summary>
      /// Joins the items with <paramref name="separator"/> between them.
      /// </summary>
      [NotNull]
      public static string Join([NotNull] this IEnumerable<string> items, [NotNull] string separator)
      {
         return string.Join(separator, items.NotNull("items"));
      }

      /// <summary>
      /// Replaces every CR LF, CR or LF by <paramref name="newLine"/>.
      /// </summary>
      [NotNull]
      public static string ReplaceNewLinesWith([NotNull] this string value, [NotNull] string newLine)
      {
         return Regex.Replace(value.NotNull("value"), "\r\n|\r|\n", newLine.Replace("$", "$$"));
      }
   }
}
