// Stands in for the instrument API's Description attribute for enum members and its reader (Agilent.ModularInstruments.Utility).
using System;

namespace Agilent.ModularInstruments.Utility
{
    /// <summary>A display text for an enum member.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class Description : Attribute
    {
        /// <summary>Creates the attribute with its text.</summary>
        public Description(string text)
        {
            Text = text;
        }

        /// <summary>The display text.</summary>
        public string Text { get; private set; }

        /// <summary>The Description text of an enum member, or its name when it has none.</summary>
        public static string GetAttribute(Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attributes = field == null ? new Description[0] : (Description[])field.GetCustomAttributes(typeof(Description), false);
            return attributes.Length > 0 ? attributes[0].Text : value.ToString();
        }
    }

    /// <summary>Reads the Description of an enum member.</summary>
    public static class DescriptionExtensions
    {
        /// <summary>The Description text of an enum member, or its name when it has none.</summary>
        public static string GetAttribute(this Enum value)
        {
            return Description.GetAttribute(value);
        }
    }
}
