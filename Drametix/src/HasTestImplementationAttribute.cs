namespace Drametix
{
    #region using ...

    using System;
    using JetBrains.Annotations;

    #endregion // using ...

    #region class HasTestImplementationAttribute

    /// <summary>
    /// Marks an interface as having a test implementation, optionally naming the implementing type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public sealed class HasTestImplementationAttribute : Attribute
    {
        /// <summary>
        /// This is fixed at construction and read back unchanged by ImplementationTypeName.
        /// </summary>
        private readonly string m_ImplementationTypeName;

        /// <summary>
        /// Initializes a new <see cref="HasTestImplementationAttribute"/>.
        /// </summary>
        /// <param name="implementationTypeName">The name of the implementing type, if any.</param>
        public HasTestImplementationAttribute([CanBeNull] string implementationTypeName = null)
        {
            // Null is the default and is allowed. In that case the interface is marked without
            // naming an implementing type.
            m_ImplementationTypeName = implementationTypeName;
        }

        /// <summary>
        /// Gets the name of the implementing type, if any.
        /// </summary>
        [CanBeNull]
        public string ImplementationTypeName
        {
            get { return m_ImplementationTypeName; }
        }
    }

    #endregion // class HasTestImplementationAttribute
}
