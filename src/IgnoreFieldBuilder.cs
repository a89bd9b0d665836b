/*
 * Keeps a process-wide registry of the property names to skip for each type. Subclasses fill it in
 * SetupFieldsToIgnore, either by naming single members with lambdas or by excluding every
 * collection-typed public property of a type. ShouldIgnore then answers lookups by type and name.
 * The collection helpers treat string as a scalar even though it is enumerable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Peach.Core.ApiGenerator.Server
{
    /// <summary>
    /// Builder化することで、動的にフィールドを除外できるようにする。
    /// </summary>
    public abstract class IgnoreFieldBuilder
    {
        /// <summary>
        /// Maps a type to its skipped member names. It is static, so every builder instance adds to
        /// the same map, and running setup again adds duplicate names, which Contains tolerates.
        /// </summary>
        public static readonly Dictionary<Type, List<string>> ignoredFields
            = new Dictionary<Type, List<string>>();

        /// <summary>
        /// 除外フィールド構成用のメソッド。
        /// </summary>
        public abstract void SetupFieldsToIgnore();

        /// <summary>
        /// 指定したType、Propertyを無視するかどうかを判定する。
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
        /// 指定したTypeがCollectionの場合、要素のType情報を返す。
        /// </summary>
        public static Type GetCollectionElementType(Type type)
        {
            if (type == typeof(string))
                return typeof(string); // string should not be treated as a collection

            if (type.IsArray)
                return type.GetElementType();

            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                // Searches the implemented interfaces plus the type itself, so an interface type
                // such as IEnumerable<int> matches too; List<int> yields int, and
                // Dictionary<string,int> yields KeyValuePair<string,int>.
                var enumerableType = type.GetInterfaces().Concat(new[] { type })
                                          .FirstOrDefault(t => t.IsGenericType &&
                                                               t.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IEnumerable <>));
                if (enumerableType != null)
                {
                    return enumerableType.GetGenericArguments()[0];
                }
            }

            // Non-generic enumerables such as ArrayList fall through to null, as do non-collection
            // types.
            return null;
        }

        /// <summary>
        /// 指定したTypeがCollectionかどうかを判定する。
        /// </summary>
        public static bool IsCollection(Type type)
        {
            if (type == typeof(string))
                return false; // string should not be treated as a collection

            if (type.IsArray)
            {
                return true;
            }

            // Any other enumerable counts as a collection, including dictionaries and non-generic
            // collections.
            if (typeof(System.Collections.IEnumerable).IsAssignableFrom(type))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// 指定するLambdaを使用して除外フィールドを構成する。
        /// </summary>
        protected void IgnoreField<T>(Expression<Func<T, object>> expression)
        {
            // A lambda like x => x.Name with a reference-type result has a plain member body. A
            // lambda like x => x.Id with an int Id is boxed to object, which wraps the member in a
            // Convert node handled below. Other bodies, such as method calls, add nothing.
            if (expression.Body is MemberExpression memberExpression)
            {
                AddIgnoredField(typeof(T), memberExpression.Member.Name);
            }
            else if (expression.Body is UnaryExpression unaryExpression && unaryExpression.Operand is MemberExpression operand)
            {
                AddIgnoredField(typeof(T), operand.Member.Name);
            }
        }

        /// <summary>
        /// 指定したTypeのCollectionプロパティを無視する。
        /// </summary>
        protected void IgnoreCollections<T>()
        {
            // Only public properties are examined, so fields are never added here.
            PropertyInfo[] properties = typeof(T).GetProperties();

            foreach (PropertyInfo prop in properties)
            {
                if (IsCollection(prop.PropertyType))
                {
                    AddIgnoredField(typeof(T), prop.Name);
                }
            }
        }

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
