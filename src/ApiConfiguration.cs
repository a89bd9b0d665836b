/*
 * Keeps one shared table of properties to leave out of generated model descriptions, plus type
 * tests the generator uses while walking models. A subclass fills the table in Configure by
 * calling IgnoreField for single members or IgnoreCollections for every collection property of a
 * type. ApiHelper then calls ShouldIgnore for each property it reads. The table is static, so
 * entries from every configuration instance accumulate across the process, and running Configure
 * twice adds each name twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Peach.Core.ApiGenerator.Server
{
    public abstract class ApiConfiguration
    {
        /// <summary>
        /// Keyed by the exact type that was passed to IgnoreField or IgnoreCollections; each list
        /// holds member names and may contain duplicates.
        /// </summary>
        public static readonly Dictionary<Type, List<string>> ignoredFields = new Dictionary<Type, List<string>>();
        public abstract void Configure();

        /// <summary>
        /// The lookup uses the exact type as its key, so a name ignored for a base type is not
        /// ignored when a derived type is asked about.
        /// </summary>
        public static bool ShouldIgnore(Type type, string name)
        {
            if (ignoredFields.ContainsKey(type))
            {
                if (ignoredFields[type].Contains(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Worked cases: int[] gives int, List&lt;Order&gt; gives Order through its
        /// IEnumerable&lt;Order&gt; interface, Dictionary&lt;string,Order&gt; gives
        /// KeyValuePair&lt;String,Order&gt;, and a non-generic ArrayList gives null.
        /// </summary>
        public static Type GetCollectionElementType(Type type)
        {
            if (type == typeof(string))
                return typeof(string);

            if (type.IsArray)
                return type.GetElementType();

            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                // The type itself is appended because GetInterfaces on IEnumerable<T> does not
                // list IEnumerable<T> itself.
                var enumerableType = type.GetInterfaces()
                        .Concat(new[] { type })
                        .FirstOrDefault(t => t.IsGenericType &&
                        t.GetGenericTypeDefinition() == typeof(IEnumerable<>));

                if (enumerableType != null)
                {
                    return enumerableType.GetGenericArguments()[0];
                }

            }
            return null;
        }

        /// <summary>
        /// Collections are judged by their element type, so List&lt;int&gt; counts as system but
        /// List&lt;Order&gt; does not; a non-generic collection holds objects, so it counts as system.
        /// </summary>
        internal static bool IsSystemType(Type type)
        {
            // Order[] is judged as Order and is not a system type; an ArrayList has no element
            // type, so it falls back to object and counts as system.
            if (IsCollection(type))
                type = GetCollectionElementType(type) ?? typeof(object);

            // The namespace test also catches every type under System, such as
            // System.Collections.Generic.List<Order> when it is not reached as a collection.
            if (
                type.IsPrimitive ||
                type.IsEnum ||
                (type == typeof(string)) ||
                (type == typeof(DateTime)) ||
                (type == typeof(decimal)) ||
                (type == typeof(Guid)) ||
                (type == typeof(byte)) ||
                type.Namespace != null && type.Namespace.StartsWith("System")
                )
            {
                return true;

            }
            else
                return false;
        }

        /// <summary>
        /// Matches only the concrete Dictionary&lt;,&gt; type, not IDictionary&lt;,&gt; or classes
        /// derived from Dictionary.
        /// </summary>
        public static bool IsDictionary(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>);
        }

        /// <summary>
        /// Any IEnumerable except string counts, including dictionaries and other non-generic
        /// collections.
        /// </summary>
        public static bool IsCollection(Type type)
        {
            if (type == typeof(string))
                return false;

            if (type.IsArray)
            {
                return true;
            }

            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For x =&gt; x.Name the body is a MemberExpression; for a value-type member such as x
        /// =&gt; x.Id the conversion to object wraps it in a UnaryExpression. Any other body, such
        /// as a method call, adds nothing.
        /// </summary>
        protected void IgnoreField<T>(Expression<Func<T, object>> expression)
        {
            if (expression.Body is MemberExpression memberExpression)
            {
                AddIgnoredField(typeof(T), memberExpression.Member.Name);
            }
            else if (expression.Body is UnaryExpression unaryExpression &&
                     unaryExpression.Operand is MemberExpression unaryMemberExpression)
            {
                AddIgnoredField(typeof(T), unaryMemberExpression.Member.Name);
            }
        }

        /// <summary>
        /// Only properties returned by GetProperties are checked, and each one that IsCollection
        /// accepts is added under T.
        /// </summary>
        protected void IgnoreCollections<T>()
        {
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo prop in props)
            {
                if (IsCollection(prop.PropertyType))
                {
                    AddIgnoredField(typeof(T), prop.Name);
                }
            }
        }

        /// <summary>
        /// Creates the list for a type the first time a name is added for it.
        /// </summary>
        private void AddIgnoredField(Type type, string fieldName)
        {
            if (!ignoredFields.ContainsKey(type))
            {
                ignoredFields[type] = new List<string>();
            }
            ignoredFields[type].Add(fieldName);
        }
    }
}
