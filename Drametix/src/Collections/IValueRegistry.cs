using System;
using JetBrains.Annotations;

namespace Drametix.Collections
{
   /// <summary>
   /// Value resolver that can resolve names of different sizes.
   /// </summary>
   public interface IValueRegistry<T> : IValueResolver<T>
      where T : class
   {
      /// <summary>
      /// Updates the resolver with the specified name and value.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <param name="value">The value.</param>
      /// <exception cref="ArgumentNullException">Thrown if any parameter is <see langword="null"/>.</exception>
      void Update([NotNull] string name, [NotNull] T value);

      /// <summary>
      /// Given the name of the thing to update, the name of a parent, and a transformation function, updates
      /// this tranformation withthe supplied value.
      /// </summary>
      /// <param name="name">The name of the thing to be updated.</param>
      /// <param name="parent">
      ///    The names of a parent value whose current value will be passed to the transformation function.
      ///    This name must be present in the resolver already.
      /// </param>
      /// <param name="transform">The transfomation function.</param>
      /// <exception cref="ArgumentNullException">Thrown if any parameter is <see langword="null"/>.</exception>
      void Update([NotNull] string name, [NotNull] string parent, [NotNull] Func<T, T> transform);

      /// <summary>
      /// Removes a value from the value resolver.
      /// </summary>
      /// <param name="name">The name.</param>
      /// <exception cref="ArgumentNullException"><paramref name="name"/> is <see langword="null"/>.</exception>
      void Remove([NotNull] string name);

      /// <summary>
      /// Returns an instance of the <see cref="IDisposable"/> which makes it easier to perform coarse-grained locking in situation where you are
      /// updating more than once value in a batch. See remarks for notes on this class.
      /// </summary>
      /// <remarks>
      /// Implementors of this interface should speed up updates by using efficient locking strategies.
      /// Often it will be adventageous to acquire several write-locks at once instead of incrementing and decrementing
      /// while executing a large number of increments and decrements.
      /// </remarks>
      /// <returns>An instance of an object that implements the <see cref="IDisposable"/> interface.</returns>
      [NotNull]
      IDisposable PostponeConcurrentUpdates();
   }
}
