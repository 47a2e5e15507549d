using System;

namespace Alvetro.Utils.Annotations
{
    /// <summary>
    /// Bit flags; Default is declared before its parts but its value is still 1|2|4 = 7, and
    /// InstantiatedNoFixedConstructorSignature (8) is not included.
    /// </summary>
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default value, which is the same as combining <see cref="Access"/>, <see cref="Assign"/>
        /// and <see cref="InstantiatedWithFixedConstructorSignature"/>.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

        /// <summary>
        /// Only entity marked with attribute considered used.
        /// </summary>
        Access = 1,

        /// <summary>
        /// Indicates implicit assignment to a target.
        /// </summary>
        Assign = 2,

        /// <summary>
        /// Indicates implicit instantiation of a type with fixed constructor signature.
        /// That means any unused constructor parameters won't be reported as such.
        /// </summary>
        InstantiatedWithFixedConstructorSignature = 4,

        /// <summary>
        /// Indicates implicit instantiation of a type.
        /// </summary>
        InstantiatedNoFixedConstructorSignature = 8
    }

    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Default value, which is the same as <see cref="Itself"/>.
        /// </summary>
        Default = Itself,

        /// <summary>
        /// Applies only to the marked member or type itself.
        /// </summary>
        Itself = 1,

        /// <summary>
        /// Applies to the members of the marked type.
        /// </summary>
        Members = 2,

        /// <summary>
        /// Members|Itself gives 3, covering both the type and its members.
        /// </summary>
        WithMembers = Members | Itself
    }
}
