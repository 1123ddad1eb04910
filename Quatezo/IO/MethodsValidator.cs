namespace Quatezo.IO
{
    using System;
    using System.Reflection;
    using System.Text;

    internal static class MethodsValidator
    {
        /// <summary>
        /// Names the static MethodInfo fields of type that are null, i.e. whose lookup found no
        /// overload; an empty string means every handle was found.
        /// </summary>
        internal static string Validate(Type type)
        {
            StringBuilder builder = new StringBuilder();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (field.FieldType == typeof(MethodInfo) && field.GetValue(null) == null)
                {
                    builder.Append(field.Name).Append(' ');
                }
            }
            return builder.ToString().TrimEnd();
        }
    }
}
