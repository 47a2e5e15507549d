using System.Collections.Generic;
using JetBrains.Annotations;

namespace Drametix.Collections
{
   /// <summary>
   /// Value resolver interface, that can resolve hierachies of values by a multi-part name.
   /// </summary>
   /// <typeparam name="T">The value type.</typeparam>
   public interface IValueResolver<out T>
      where T : class
   {
      /// <summary>
      /// Resolves the value for the specified identifier.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <returns>The resolved value.</returns>
      [CanBeNull]
      T Resolve([CanBeNull] string name);

      /// <summary>
      /// Gets an enumerator for all names in the registry.
      /// </summary>
      /// <returns>
      /// An enumerator of the <see cref="string"/> type.
      /// </returns>
      [NotNull]
      IEnumerable<string> GetNames();
   }
}
