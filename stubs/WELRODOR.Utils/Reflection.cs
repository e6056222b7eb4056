// Stand-in for the maker's WELRODOR.Utils library, written from its callers in Veldabex.
using System;
using System.Reflection;

namespace WELRODOR.Utils
{
    public static class Reflection
    {
        /// <summary>
        /// Copies the values of the public readable instance properties of <paramref name="source"/> to the public writable
        /// properties of the same name of <paramref name="target"/> whose type can take the value (so a base-class DTO can
        /// fill a derived model). Indexers are skipped. Returns the number of properties copied.
        /// </summary>
        public static int CopyProperties(object source, object target)
        {
            if (source == null || target == null)
            {
                return 0;
            }

            int copied = 0;
            Type targetType = target.GetType();
            foreach (PropertyInfo sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                PropertyInfo targetProperty = targetType.GetProperty(sourceProperty.Name, BindingFlags.Public | BindingFlags.Instance);
                if (targetProperty == null || !targetProperty.CanWrite || targetProperty.GetSetMethod() == null
                    || targetProperty.GetIndexParameters().Length > 0
                    || !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    continue;
                }

                targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
                copied++;
            }

            return copied;
        }
    }
}
