using System;

// ReSharper disable once CheckNamespace
namespace Alvetro.Common.Licence.Annotations
{
    /// <summary>
    ///     Specify what is considered to be used implicitly
    ///     when marked with <see cref="MeansImplicitUseAttribute" /> or
    ///     <see cref="UsedImplicitlyAttribute" />.
    /// </summary>
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Equals Itself (1), so members of the marked entity are not covered by default.
        /// WithMembers (3) covers both.
        /// </summary>
        Default = Itself,

        /// <summary>Entity marked with attribute is considered used.</summary>
        Itself = 1,

        /// <summary>Members of entity marked with attribute are considered used.</summary>
        Members = 2,

        /// <summary>Entity marked with attribute and all its members considered used.</summary>
        WithMembers = Itself | Members
    }
}
