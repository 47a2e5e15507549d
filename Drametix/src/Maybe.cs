using System;
using JetBrains.Annotations;

namespace Drametix
{
   /// <summary>
   /// A value that may be missing. A null value gives <see cref="Nothing"/>.
   /// </summary>
   public struct Maybe<T>
   {
      /// <summary>
      /// The missing value.
      /// </summary>
      public static readonly Maybe<T> Nothing = new Maybe<T>();

      private readonly T m_Value;
      private readonly bool m_HasValue;

      public Maybe([CanBeNull] T value)
      {
         m_Value = value;
         m_HasValue = value != null;
      }

      public bool HasValue
      {
         get { return m_HasValue; }
      }

      /// <summary>
      /// Returns the value, or <paramref name="fallback"/> when there is none.
      /// </summary>
      public T Or(T fallback)
      {
         return m_HasValue ? m_Value : fallback;
      }

      /// <summary>
      /// Returns the value; throws when there is none.
      /// </summary>
      /// <exception cref="InvalidOperationException">There is no value.</exception>
      public T OrThrow()
      {
         if (!m_HasValue)
         {
            throw new InvalidOperationException("Maybe has no value");
         }
         return m_Value;
      }

      public static implicit operator Maybe<T>([CanBeNull] T value)
      {
         return new Maybe<T>(value);
      }
   }
}
