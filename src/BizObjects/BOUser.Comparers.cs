/*
 * Provides three shared equality comparers: one for user view models, one for contact data and one
 * for GDV attributes. Each decides equality by reading, through reflection, every public readable
 * non-indexed property not marked NotViewEquatable. Equals and GetHashCode walk the same cached
 * property list over one type. Collection-valued properties (strings excepted) are compared
 * element by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Veldabex.BizObjects.Model.AdminTool;

namespace Veldabex.BizObjects
{
    public partial class BOUser
    {
        private static readonly IEqualityComparer<UserModel> UserViewComparerInstance = new ViewComparer<UserModel>();

        private static readonly IEqualityComparer<ContactData> ContactDataComparerInstance = new ViewComparer<ContactData>();

        private static readonly IEqualityComparer<GDV.UserAttributes> UserAttributesComparerInstance = new ViewComparer<GDV.UserAttributes>();

        /// <summary>
        /// Compares what a view shows of two objects: their public properties, except the ones marked <see cref="NotViewEquatableAttribute"/>.
        /// Collections are compared element by element.
        /// </summary>
        private sealed class ViewComparer<T> : IEqualityComparer<T> where T : class
        {
            /// <summary>
            /// As a static field of a generic class, this list is built once per T, on first use of
            /// ViewComparer&lt;T&gt;. Indexers and write-only properties are left out because
            /// GetValue(obj, null) could not read them.
            /// </summary>
            private static readonly PropertyInfo[] Properties = typeof(T)
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(NotViewEquatableAttribute), true))
                .ToArray();

            public bool Equals(T x, T y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                // A subclass instance and a plain T instance are unequal even when every listed
                // property matches.
                if (x.GetType() != y.GetType())
                    return false;

                return Properties.All(p => AreValuesEqual(p.GetValue(x, null), p.GetValue(y, null)));
            }

            public int GetHashCode(T obj)
            {
                if (obj == null)
                    return 0;

                unchecked
                {
                    int hash = 17;
                    foreach (PropertyInfo property in Properties)
                    {
                        // Example with two properties hashing to 5 and 0: (17*31+5)*31+0 = 16492.
                        // Unchecked lets the product wrap instead of throwing on overflow.
                        hash = hash * 31 + GetValueHashCode(property.GetValue(obj, null));
                    }
                    return hash;
                }
            }

            private static bool AreValuesEqual(object x, object y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;

                var xs = x as IEnumerable;
                var ys = y as IEnumerable;
                // A string is an IEnumerable of char but is compared whole by Equals below. A
                // collection paired with a non-collection also falls through to Equals.
                if (xs != null && ys != null && !(x is string))
                {
                    // Order and length both count: [1,2] differs from [2,1] and from [1,2,3].
                    return xs.Cast<object>().SequenceEqual(ys.Cast<object>(), ElementComparer.Instance);
                }
                return x.Equals(y);
            }

            private static int GetValueHashCode(object value)
            {
                if (value == null)
                    return 0;

                var values = value as IEnumerable;
                if (values != null && !(value is string))
                {
                    unchecked
                    {
                        int hash = 19;
                        foreach (object element in values)
                        {
                            hash = hash * 31 + (element != null ? element.GetHashCode() : 0);
                        }
                        return hash;
                    }
                }
                return value.GetHashCode();
            }

            private sealed class ElementComparer : IEqualityComparer<object>
            {
                public static readonly ElementComparer Instance = new ElementComparer();

                /// <summary>
                /// Declared with new because object already has a static Equals(object, object).
                /// This method implements the interface by calling back into AreValuesEqual, so
                /// elements that are themselves collections are compared element by element too.
                /// </summary>
                public new bool Equals(object x, object y)
                {
                    return AreValuesEqual(x, y);
                }

                public int GetHashCode(object obj)
                {
                    return GetValueHashCode(obj);
                }
            }
        }
    }
}
