// Replacement of CodeBureau's StringEnum helper (outside code no registry serves): reads the
// StringValue attributes of an enum's fields.
using System;
using System.Linq;
using System.Reflection;

namespace CodeBureau
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class StringValueAttribute : Attribute
    {
        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public class StringEnum
    {
        readonly Type enumType;

        public StringEnum(Type enumType)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("Supplied type must be an Enum.  Type was " + enumType);
            this.enumType = enumType;
        }

        /// <summary>The string values of the enum's fields, in declaration order.</summary>
        public Array GetStringValues() =>
            enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => f.GetCustomAttribute<StringValueAttribute>()?.Value)
                .Where(v => v != null).ToArray();
    }
}
