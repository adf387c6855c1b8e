/*
 * Looks up attributes of type T on any reflection provider. FindAll returns the array from
 * GetCustomAttributes, Find takes its first entry or null when there is none, and Get turns that
 * null into an exception. The one-argument overloads pass inherit as false.
 */
using System;
using System.Data;
using System.Reflection;

namespace Brarito.JSONPrettyPrinter
{
    internal static class AttributeQuery<T> where T : Attribute
    {
        public static T Get<P>(P provider) where P : ICustomAttributeProvider
        {
            return AttributeQuery<T>.Get<P>(provider, false);
        }

        public static T Get<P>(P provider, bool inherit)
            where P : ICustomAttributeProvider
        {
            T attribute = AttributeQuery<T>.Find<P>(provider, inherit);
            if (attribute == null)
            {
                // ObjectNotFoundException comes from System.Data; callers that can do without the
                // attribute should use Find instead.
                throw new ObjectNotFoundException(string.Format("The attribute {0} was not found.", typeof(T).FullName));
            }
            return attribute;
        }

        public static T Find<P>(P provider) where P : ICustomAttributeProvider
        {
            return AttributeQuery<T>.Find<P>(provider, false);
        }

        public static T Find<P>(P provider, bool inherit) where P : ICustomAttributeProvider
        {
            T[] attributes = AttributeQuery<T>.FindAll<P>(provider, inherit);
            T found;
            // Only the first match is kept when an attribute type is applied more than once.
            if (attributes.Length <= 0)
            {
                found = default(T);
            }
            else
                found = attributes[0];
            return found;
        }

        public static T FindAll<P>(P provider) where P : ICustomAttributeProvider
        {
            return AttributeQuery<T>.Find<P>(provider, false);
        }

        public static T[] FindAll<P>(P provider, bool inherit) where P : ICustomAttributeProvider
        {
            return (T[])provider.GetCustomAttributes(typeof(T), inherit);
        }
    }
}
