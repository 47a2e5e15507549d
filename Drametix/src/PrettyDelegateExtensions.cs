/*
 * Describes a delegate by its method signature, qualified by the bound target's runtime type
 * rather than the declaring type, without the namespace.
 */
using System;
using JetBrains.Annotations;

namespace Drametix
{
    public static class PrettyDelegateExtensions
    {
        [NotNull]
        public static String BuildDescription([NotNull] this Delegate @delegate)
        {
            ArgumentHelper.AssertNotNull(@delegate, "delegate");

            return @delegate.Method.GetCSharpSignature(target: @delegate.Target, withNamespace: false);
        }
    }
}
