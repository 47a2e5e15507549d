using JetBrains.Annotations;
using System;

namespace Drametix.MsgFormat
{
   /// <summary>
   /// Interface for classes that can provide a data definition for a complex
   /// type (seen as all non-primitive types).
   /// </summary>
   public interface IComplexDataDefinition
   {
      /// <summary>
      /// Gets the data definition.
      /// </summary>
      /// <returns>A <see cref="DataDefinition"/> instance.</returns>
      /// <exception cref="InvalidOperationException">Thrown if the instance has a name but type key or
      /// the implementing type is not registered in the building database so no data definition can be found.</exception>
      [NotNull]
      DataDefinition GetDataDefinition();
   }
}
