namespace Drametix
{
    using System;
    using System.ComponentModel;
    using System.Reflection;

    using JetBrains.Annotations;

    /// <summary>
    ///     Extension methods for System.Reflection namespace.
    /// </summary>
    public static class ReflectionExtensions
    {
        /// <summary>
        ///     Determines whether the specified <paramref name="type" /> has an accessible constructor which accepts the following
        ///     arguments.
        /// </summary>
        /// <param name="type">
        ///     The type.
        /// </param>
        /// <param name="arguments">
        ///     The arguments.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the type has an accessible constructor; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         The term 'Accessible Constructor' means an instance constructor, whether public or not.
        ///     </para>
        /// </remarks>
        public static bool HasConstructor([NotNull] this Type type, [NotNull] params Type[] arguments)
        {
            // Both arguments are checked before use. Note that params passes an empty array, not
            // null, when no types are given.
            ArgumentHelper.AssertNotNull(arguments, "arguments");
            ArgumentHelper.AssertNotNull(type, "type");

            // NOTE: All value types have a default constructor which takes no arguments.
            if (type.IsValueType && arguments.Length == 0)
            {
                return true;
            }

            // Both public and non-public instance constructors count. Matching follows the default
            // binder, so a constructor with compatible parameter types can also match.
            System.Reflection.ConstructorInfo constructor = type.GetConstructor(
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null,
                arguments,
                null);
            return constructor != null;
        }

        /// <summary>
        ///     Gets the attribute for the <paramref name="customAttributeProvider" /> given.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <returns>
        ///     The attribute <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This calls <see cref="GetAttribute{T}(ICustomAttributeProvider, bool)" /> with <paramref name="inherit" />(in
        ///         <see cref="GetAttribute{T}(ICustomAttributeProvider, bool)" />) as <c>false</c>.
        ///     </para>
        /// </remarks>
        [CanBeNull]
        public static T GetAttribute<T>(
            [NotNull] this ICustomAttributeProvider customAttributeProvider) where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");

            return GetAttribute<T>(customAttributeProvider, false);
        }

        /// <summary>
        ///     Gets the attribute for the <paramref name="customAttributeProvider" /> given.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     The attribute <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         For more information about <paramref name="inherit" />, see <see cref="MemberInfo.GetCustomAttributes(bool)" />.
        ///     </para>
        /// </remarks>
        [CanBeNull]
        public static T GetAttribute<T>(
            [NotNull] this ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");
            // Only attribute types that do not allow multiple use are accepted here. For types
            // that do allow it, GetAttributes is the one to use.
            ArgumentHelper.AssertNotAllowMultiple<T>("T");

            return UncheckedGetAttribute<T>(customAttributeProvider, inherit);
        }

        /// <summary>
        ///     Gets the attribute for the <paramref name="customAttributeProvider" /> given checked.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     The attribute <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This is the same as <see cref="GetAttribute{T}(ICustomAttributeProvider, bool)" /> but it does not check the
        ///         parameters first.
        ///     </para>
        /// </remarks>
        [CanBeNull]
        internal static T UncheckedGetAttribute<T>(
            [NotNull] ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            object[] attributes = customAttributeProvider.GetCustomAttributes(typeof(T), inherit);
            // Returns null when the attribute is absent. If more than one is found, only the first
            // is returned.
            return attributes.Length == 0 ? null : (T)attributes[0];
        }

        /// <summary>
        ///     Gets the attributes for the <paramref name="customAttributeProvider" /> given.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <returns>
        ///     An array of attributes <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This calls <see cref="GetAttributes{T}(ICustomAttributeProvider, bool)" /> with <paramref name="inherit" />(in
        ///         <see cref="GetAttributes{T}(ICustomAttributeProvider, bool)" />) as <c>false</c>.
        ///     </para>
        /// </remarks>
        [NotNull]
        public static T[] GetAttributes<T>(
            [NotNull] this ICustomAttributeProvider customAttributeProvider) where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");

            return GetAttributes<T>(customAttributeProvider, false);
        }

        /// <summary>
        ///     Gets the attributes for the <paramref name="customAttributeProvider" /> given.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     An array of attributes <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         For more information about <paramref name="inherit" />, see <see cref="MemberInfo.GetCustomAttributes(bool)" />.
        ///     </para>
        /// </remarks>
        [NotNull]
        public static T[] GetAttributes<T>(
            [NotNull] this ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");
            // Only attribute types that allow multiple use are accepted here. Single-use types go
            // through GetAttribute.
            ArgumentHelper.AssertAllowMultiple<T>("T");

            return UncheckedGetAttributes<T>(customAttributeProvider, inherit);
        }

        /// <summary>
        ///     Gets an array of attributes from the <paramref name="customAttributeProvider" /> given checked.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     The attribute <typeparamref name="T" /> from the <paramref name="customAttributeProvider" />.
        /// </returns>
        /// <exception cref="TypeLoadException">
        ///     A custom attribute type cannot be loaded.
        /// </exception>
        [NotNull]
        internal static T[] UncheckedGetAttributes<T>(
            [NotNull] ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            // The cast works because GetCustomAttributes on an attribute type returns an array
            // typed as that type. When none are present, the result is an empty array, not null.
            return (T[])customAttributeProvider.GetCustomAttributes(typeof(T), inherit);
        }

        /// <summary>
        ///     Determines whether the <paramref name="customAttributeProvider" /> given has an attribute matching the type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the <paramref name="customAttributeProvider" /> has the attribute; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This calls <see cref="HasAttribute{T}(ICustomAttributeProvider, bool)" /> with <paramref name="inherit" />(in
        ///         <see cref="HasAttribute{T}(ICustomAttributeProvider, bool)" />) as <c>false</c>.
        ///     </para>
        /// </remarks>
        public static bool HasAttribute<T>([NotNull] this ICustomAttributeProvider customAttributeProvider)
            where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");

            return HasAttribute<T>(customAttributeProvider, false);
        }

        /// <summary>
        ///     Determines whether the <paramref name="customAttributeProvider" /> given has an attribute matching the type
        ///     <typeparamref name="T" />.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the <paramref name="customAttributeProvider" /> has the attribute; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         For more information about <paramref name="inherit" />, see <see cref="MemberInfo.GetCustomAttributes(bool)" />.
        ///     </para>
        /// </remarks>
        public static bool HasAttribute<T>(
            [NotNull] this ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            ArgumentHelper.AssertNotNull(customAttributeProvider, "customAttributeProvider");

            return UncheckedHasAttribute<T>(customAttributeProvider, inherit);
        }

        /// <summary>
        ///     Determines whether the <paramref name="customAttributeProvider" /> given has an attribute matching the type
        ///     <typeparamref name="T" /> checked.
        /// </summary>
        /// <param name="customAttributeProvider">
        ///     The <see cref="ICustomAttributeProvider" />(such as <see cref="Assembly" />, <see cref="PropertyInfo" />, etc) to retrieve the
        ///     attribute from.
        /// </param>
        /// <param name="inherit">
        ///     <c>true</c> to search this member's inheritance chain to find the attributes; otherwise, <c>false</c>. This
        ///     parameter is ignored for properties and events.
        /// </param>
        /// <returns>
        ///     <c>true</c> if the <paramref name="customAttributeProvider" /> has the attribute; otherwise, <c>false</c>.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         This is the same as <see cref="HasAttribute{T}(ICustomAttributeProvider, bool)" /> but it does not check the
        ///         parameters first.
        ///     </para>
        /// </remarks>
        internal static bool UncheckedHasAttribute<T>(
            [NotNull] ICustomAttributeProvider customAttributeProvider,
            bool inherit) where T : Attribute
        {
            // This tests for presence only, without creating the attribute objects.
            return customAttributeProvider.IsDefined(typeof(T), inherit);
        }

        #region <IsBrowsable>

        /// <summary>
        ///     Gets whether the <paramref name="propertyInfo" /> given should be browsable in a design tool.
        /// </summary>
        /// <param name="propertyInfo">
        ///     The <see cref="PropertyInfo" /> to retrieve the browsable information for.
        /// </param>
        /// <returns>
        ///     <c>true</c> to indicate the property should be browsable; <c>false</c> to hide the property from a designer.
        /// </returns>
        /// <remarks>
        ///     <para>
        ///         Properties are browsable by default. The browsable attributes you apply to this item are meta information about
        ///         a property while the item is not being used in code (at design time) and is part of a
        ///         <see cref="TypeConverter" />. Setting <paramref name="propertyInfo" /> to this attribute equivalent to using
        ///         the attribute class without a parameter.
        ///     </para>
        /// </remarks>
        public static bool IsBrowsable([NotNull] this PropertyInfo propertyInfo)
        {
            ArgumentHelper.AssertNotNull(propertyInfo, "propertyInfo");

            // Inherited attributes are included, so a Browsable setting on an overridden base
            // property still applies.
            var attribute = Attribute.GetCustomAttribute(propertyInfo, typeof(BrowsableAttribute), true) as BrowsableAttribute;
            // A property with no BrowsableAttribute counts as browsable.
            return attribute == null || attribute.Browsable;
        }

        #endregion <IsBrowsable>
    }
}
