namespace RCWebViewDBLibrary.Components.Audit_Log
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Finds the LogPointType of a description.
    /// </summary>
    public static class LogPointTypeParser
    {
        /// <summary>
        /// The type whose description is the given one, compared without regard to case.
        /// </summary>
        /// <exception cref="ArgumentException">
        /// No type has the description.
        /// </exception>
        public static LogPointType PointTypeFromDescription(string description)
        {
            FieldInfo field = typeof(LogPointType).GetFields(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(type => string.Equals(type.GetCustomAttribute<DescriptionAttribute>().Description, description, StringComparison.OrdinalIgnoreCase));
            if (field == null)
            {
                throw new ArgumentException("No log point type is described as \"" + description + "\".", nameof(description));
            }

            return (LogPointType)field.GetValue(null);
        }
    }
}
