/*
 * Exception for a setting value that cannot be converted to a requested type, keeping the
 * conversion failure as its inner exception.
 */
using System;

namespace SharpConfig
{
    [Serializable]
    internal sealed class SettingValueCastException : Exception
    {
        public SettingValueCastException(string stringValue, Type destType, Exception innerException)
            : base(CreateMessage(stringValue, destType), innerException)
        {
        }

        private static string CreateMessage(string stringValue, Type destType)
        {
            return string.Format("Failed to convert value '{0}' to type {1}.", stringValue, destType.FullName);
        }
    }
}
