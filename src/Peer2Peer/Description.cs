/*
 * Attribute carrying display text for enum fields, with helpers that read that text by reflection,
 * list an enum's values with their texts, and map a text back to its value.
 */
using System;
using System.Collections;

namespace Agilent.MimeVia.ModuleDriver.TRxModule.Peer2Peer
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class Description : Attribute
    {
        public Description(string value)
        {
            Text = value;
        }

        public string Text { get; private set; }

        /// <summary>
        /// Returns the field's Description text, or the value's name when the field has none.
        /// </summary>
        public static string GetAttribute(Enum e)
        {
            var attributes = (Description[])e.GetType().GetField(e.ToString()).GetCustomAttributes(typeof(Description), false);
            return attributes.Length > 0 ? attributes[0].Text : e.ToString();
        }

        public static IList ToList(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            var list = new ArrayList();
            Array enumValues = Enum.GetValues(type);

            foreach (Enum value in enumValues)
            {
                list.Add(new DictionaryEntry(value, GetAttribute(value)));
            }
            return list;
        }

        /// <summary>
        /// Linear, case-sensitive search in Enum.GetValues order; the first matching text wins, and
        /// no match throws ComErrorException with E_NOTIMPL.
        /// </summary>
        public static Enum FindByDescription(string description, Type type)
        {
            foreach (DictionaryEntry entry in ToList(type))
            {
                if (description.Equals(entry.Value))
                {
                    return (Enum)entry.Key;
                }
            }
            throw new ComErrorException((int)COMErrorCodes.E_NOTIMPL, string.Format("No matching value {0} in Type {1}", description, type.Name));
        }
    }
}
