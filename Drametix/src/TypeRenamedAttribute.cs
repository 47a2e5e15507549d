using System;
using System.Diagnostics.CodeAnalysis;

namespace Drametix
{
   /// <summary>
   /// Assembly level attribute that aliases old named that has been changed
   /// in a new version of the code.
   /// </summary>
   [SuppressMessage(
      "Microsoft.Design",
      "CA1019:DefineAccessorsForAttributeArguments",
      Justification = "The definedType override is so that type references are automatically renamed if the type is")]
   [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
   public sealed class TypeRenamedAttribute : Attribute
   {
      /// <summary>
      /// The original type name.
      /// </summary>
      [JetBrains.Annotations.NotNull]
      private readonly string m_OriginalTypeName;

      /// <summary>
      /// The destination type name.
      /// </summary>
      [JetBrains.Annotations.NotNull]
      private readonly string m_DestinationTypeName;

      /// <summary>
      /// Initializes a new instance of the <see cref="TypeRenamedAttribute"/> class.
      /// </summary>
      /// <param name="originalTypeName">The original type name.</param>
      /// <param name="destinationTypeName">The destination type name.</param>
      public TypeRenamedAttribute(
         [JetBrains.Annotations.NotNull]string originalTypeName,
         [JetBrains.Annotations.NotNull]string destinationTypeName)
      {
         // Both names must be non-empty, so every instance holds usable names for the renamed type
         // lookup.
         m_OriginalTypeName = originalTypeName.NotEmpty(nameof(originalTypeName));
         m_DestinationTypeName = destinationTypeName.NotEmpty(nameof(destinationTypeName));
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="TypeRenamedAttribute"/> class.
      /// </summary>
      /// <param name="originalTypeName">The original type name.</param>
      /// <param name="destinationType">Type of the destination.</param>
      public TypeRenamedAttribute(
         [JetBrains.Annotations.NotNull]string originalTypeName,
         [JetBrains.Annotations.NotNull]Type destinationType)
         : this(originalTypeName, TypeHelper.SimpleAssemblyQualifiedName(destinationType.NotNull(nameof(destinationType))))
      {
      }

      /// <summary>
      /// Gets the original type name.
      /// </summary>
      [JetBrains.Annotations.NotNull]
      public string OriginalTypeName => m_OriginalTypeName;

      /// <summary>
      /// Gets the destination type name.
      /// </summary>
      [JetBrains.Annotations.NotNull]
      public string DestinationTypeName => m_DestinationTypeName;
   }
}
