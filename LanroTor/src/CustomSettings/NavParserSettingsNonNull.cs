/*
 * Holds navigation parser options without nullable wrappers and converts them to and from the
 * API's NavParserSettings. Equality requires the same parser type string, tagging flag and input
 * protocol.
 */
using System;
using JalriNor.Api;

namespace LanroTor.CustomSettings
{
    public struct NavParserSettingsNonNull : IEquatable<NavParserSettingsNonNull>
    {
        public InputProtocol input_protocol;
        /// <summary>
        /// May be null, because FromNullabe copies the API value as it is. Equals compares it with
        /// ==, which is ordinal and treats two nulls as equal.
        /// </summary>
        public string parser_type;
        public bool enable_nav_tagging;

        #region wrapper

        public static JalriNor.Api.NavParserSettings ToNullabe(LanroTor.CustomSettings.NavParserSettingsNonNull navParserSettingsNonNull)
        {
            return new JalriNor.Api.NavParserSettings
            {
                input_protocol = navParserSettingsNonNull.input_protocol,
                parser_type = navParserSettingsNonNull.parser_type,
                enable_nav_tagging = navParserSettingsNonNull.enable_nav_tagging
            };
        }

        /// <summary>
        /// Throws InvalidOperationException from .Value when input_protocol or enable_nav_tagging
        /// is unset; SettingsRequestNonNull.FromNullable catches that exception and falls back.
        /// </summary>
        public static NavParserSettingsNonNull FromNullabe(JalriNor.Api.NavParserSettings parserSettings)
        {
            return new NavParserSettingsNonNull
            {
                input_protocol = parserSettings.input_protocol.Value,
                parser_type = parserSettings.parser_type,
                enable_nav_tagging = parserSettings.enable_nav_tagging.Value
            };
        }

        #endregion

        #region comparision
        public bool Equals(NavParserSettingsNonNull other)
        {
            if (parser_type != other.parser_type)
            {
                return false;
            }

            if (enable_nav_tagging != other.enable_nav_tagging)
            {
                return false;
            }
            if (!input_protocol.Equals(other.input_protocol))
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
