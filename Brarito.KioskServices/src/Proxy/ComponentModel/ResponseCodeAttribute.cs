using System;
using System.Reflection;
using Brarito.Core;

namespace Brarito.KioskServices.Proxy.ComponentModel
{
    /// <summary>
    /// Attribute designed to describe the return codes from the 'SubmitOrder'
    /// REDS Embedded service. 
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    internal class ResponseCodeAttribute : Attribute
    {
        /// <summary>
        /// Returns the value of the first field carrying the response code specified.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="code"></param>
        /// <returns>object</returns>
        public static object GetFieldsForResponseCode(Type type,string code)
        {
            // Unwraps the type first, so the lookup also works when a nullable type is passed in.
            Type actualType = ConversionHelper.GetNullableTypeIfWrapped(type);
            FieldInfo[] members = actualType.GetFields();
            foreach (FieldInfo member in members)
            {
                // Fields are tested in reflection order, and the first field naming the code
                // exactly wins over any field matched only by the "*" wildcard.
                ResponseCodeAttribute codeAttribute = GetResponseCodes(member, code);
                if (codeAttribute != null && codeAttribute.Name != "*")
                {
                    // Passes null as the target, so the value is read as a static field, as an
                    // enum member is.
                    return member.GetValue(null);
                }
            }
            foreach (FieldInfo member in members)
            {
                if (GetResponseCodes(member, code) != null)
                    return member.GetValue(null);
            }
            return null;
        }

        /// <summary>
        /// Gets or sets the value for the response code.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the value of a ResponseCodeAttribute for the provided
        /// member info and code name.
        /// </summary>
        /// <param name="fieldInfo"></param>
        /// <param name="code"></param>
        /// <returns>ResponseCodeAttribute</returns>
        private static ResponseCodeAttribute GetResponseCodes(MemberInfo fieldInfo,string code)
        {
            ResponseCodeAttribute[] codes = (ResponseCodeAttribute[])Attribute.GetCustomAttributes(fieldInfo,typeof(ResponseCodeAttribute));
            foreach (ResponseCodeAttribute codeAttribute in codes)
            {
                // The comparison ignores case. An exact name on a field is preferred over that
                // field's own "*" entry.
                if (String.Compare(codeAttribute.Name,code,true) == 0)
                {
                    return codeAttribute;
                }
            }
            // "*" is checked only after no named code on this field matched, so it acts as a
            // catch-all for the field.
            foreach (ResponseCodeAttribute codeAttribute in codes)
            {
                if (codeAttribute.Name == "*")
                {
                    return codeAttribute;
                }
            }
            return null;
        }
    }
}
