using System;

namespace Utilities
{
    public static class EnumUtil
    {
        /// <summary>
        /// Parses value as a member name of T, ignoring case; an empty or unknown value gives
        /// defaultValue.
        /// </summary>
        public static T Parse<T>(T defaultValue, string value) where T : struct
        {
            T result;
            if (!string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out result) && Enum.IsDefined(typeof(T), result))
            {
                return result;
            }
            return defaultValue;
        }
    }
}
