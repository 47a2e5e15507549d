using System;

namespace JetBrains.Annotations
{
   /// <summary>
   /// Conditions that an assertion method checks on its argument.
   /// </summary>
   public enum AssertionConditionType
   {
      /// <summary>
      /// The argument must be <see langword="true"/>.
      /// </summary>
      IS_TRUE = 0,

      /// <summary>
      /// The argument must be <see langword="false"/>.
      /// </summary>
      IS_FALSE = 1,

      /// <summary>
      /// The argument must be <see langword="null"/>.
      /// </summary>
      IS_NULL = 2,

      /// <summary>
      /// The argument must not be <see langword="null"/>.
      /// </summary>
      IS_NOT_NULL = 3,
   }

   /// <summary>
   /// Kinds of access a method makes to a collection.
   /// </summary>
   [Flags]
   public enum CollectionAccessType
   {
      /// <summary>
      /// The collection is not touched.
      /// </summary>
      None = 0,

      /// <summary>
      /// The collection content is read.
      /// </summary>
      Read = 1,

      /// <summary>
      /// Existing content of the collection is modified.
      /// </summary>
      ModifyExistingContent = 2,

      /// <summary>
      /// New content is added to the collection.
      /// </summary>
      UpdatedContent = ModifyExistingContent | 4,
   }

   /// <summary>
   /// Kinds of implicit use of a symbol.
   /// </summary>
   [Flags]
   public enum ImplicitUseKindFlags
   {
      /// <summary>
      /// Access, assignment and instantiation with a fixed constructor signature.
      /// </summary>
      Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

      /// <summary>
      /// The symbol is read.
      /// </summary>
      Access = 1,

      /// <summary>
      /// The symbol is assigned.
      /// </summary>
      Assign = 2,

      /// <summary>
      /// The type is instantiated through a constructor with a fixed signature.
      /// </summary>
      InstantiatedWithFixedConstructorSignature = 4,

      /// <summary>
      /// The type is instantiated without a fixed constructor signature.
      /// </summary>
      InstantiatedNoFixedConstructorSignature = 8,
   }

   /// <summary>
   /// Targets to which implicit use applies.
   /// </summary>
   [Flags]
   public enum ImplicitUseTargetFlags
   {
      /// <summary>
      /// The symbol itself.
      /// </summary>
      Default = Itself,

      /// <summary>
      /// The symbol itself.
      /// </summary>
      Itself = 1,

      /// <summary>
      /// The members of the symbol.
      /// </summary>
      Members = 2,

      /// <summary>
      /// The symbol and its members.
      /// </summary>
      WithMembers = Itself | Members,
   }
}
