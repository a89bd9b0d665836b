/*
 * Describes a controller type T by reflection. GetInfo lists T's own public methods as Method
 * entries, unwrapping ActionResult<X> to X and marking each as Get or Post. It collects non-System
 * types from return and parameter types, expands them with GetAllSubModels into nested model
 * types, and builds a Model for each type. GetJson and GetModels each run the full GetInfo and
 * keep only the part they need.
 */
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Peach.Core.ApiGenerator.Server
{
    public class ApiHelper<T> : IApiHelper
    {
        /// <summary>
        /// Renders CLR names in angle-bracket form, e.g. Dictionary&lt;string,List&lt;int&gt;&gt;
        /// gives "Dictionary&lt;String,List&lt;Int32&gt;&gt;" and int? gives "Int32?".
        /// </summary>
        internal string ToGenericTypeString(Type t)
        {
            if (!t.IsGenericType)
                return t.Name;

            string genericTypeName;

            if (Nullable.GetUnderlyingType(t) != null)
            {
                return Nullable.GetUnderlyingType(t).Name + "?";
            }
            else
            {
                genericTypeName = t.GetGenericTypeDefinition().Name;
                // Generic definition names carry a backtick and arity suffix, as in "List`1",
                // which is cut off here.
                genericTypeName = genericTypeName.Substring(0, genericTypeName.IndexOf('`'));
            }

            string genericArgs = string.Join(",",
                t.GetGenericArguments()
                    .Select(ta => ToGenericTypeString(ta)).ToArray());

            return genericTypeName + "<" + genericArgs + ">";
        }

        /// <summary>
        /// Returns the generic definition followed by the types from the first generic argument
        /// only, e.g. List&lt;Order&gt; gives [List&lt;&gt;, Order] and
        /// Dictionary&lt;string,Order&gt; gives [Dictionary&lt;,&gt;, String].
        /// </summary>
        internal List<System.Type> GetGenericTypes(System.Type t)
        {
            List<System.Type> result = new List<Type>();
            if (!t.IsGenericType)
            {
                result.Add(t);

            }
            else
            {
                var genericArgs = t.GetGenericArguments()
                        .Select(ta => GetGenericTypes(ta)).ToArray();
                result.Add(t.GetGenericTypeDefinition());
                result.AddRange(genericArgs[0]);
            }
            return result;
        }

        /// <summary>
        /// Recursively collects the model types reachable through an item's properties, skipping
        /// ignored fields, system types and ActionResult types; nested types come before the type
        /// that holds them. Seen holds every type entered in this walk, so a model that refers
        /// back to itself or to a type that holds it is not entered again.
        /// </summary>
        internal List<System.Type> GetAllSubModels(System.Type item, HashSet<System.Type> seen = null)
        {
            List<System.Type> result = new List<Type>();
            // The root item is put in seen at the start, so a property that points back to it is
            // not walked again.
            seen ??= new HashSet<Type> { item };

            PropertyInfo[] props = item.GetProperties();
            foreach (PropertyInfo prop in props)
            {
               

                if (ApiConfiguration.ShouldIgnore(item, prop.Name))
                {
                    continue;
                }

                if (!ApiConfiguration.IsCollection(prop.PropertyType) && ApiConfiguration.IsSystemType(prop.PropertyType))
                    continue;
                if (ApiConfiguration.IsDictionary(prop.PropertyType) && ApiConfiguration.IsSystemType(prop.PropertyType))
                    continue;
                // Collections pass whatever their namespace; other types pass only when their full
                // name lacks "System". Anything with "ActionResult" in its full name is skipped,
                // as is a type with a null FullName, such as a generic parameter.
                if (prop.PropertyType.FullName != null && ( ApiConfiguration.IsCollection(prop.PropertyType) || !prop.PropertyType.FullName.Contains("System")) && !prop.PropertyType.FullName.Contains("ActionResult"))
                {
                    

                    if (ApiConfiguration.IsCollection(prop.PropertyType))
                    {
                        var type = ApiConfiguration.GetCollectionElementType(prop.PropertyType);

                        // This is judged on the element type, so List<int> stops here while
                        // List<Order> goes on to walk Order.
                        if (!ApiConfiguration.IsSystemType(prop.PropertyType))
                        {
                            // Checks the element type against the types already entered, so a type
                            // seen twice in one walk is not expanded twice.
                            if (seen.Add(type))
                            {
                                result.AddRange(GetAllSubModels(type, seen));
                                // Nested types are added before the type that holds them.
                                result.Add(type);
                            }
                        }
                        
                    }
                    else
                    {
                        // The property is no collection, so its own type is walked, also when the
                        // item itself is a collection.
                        if (seen.Add(prop.PropertyType))
                        {
                            result.AddRange(GetAllSubModels(prop.PropertyType, seen));
                            result.Add(prop.PropertyType);
                        }
                    }
                   
                }
            }
            return result;
        }
        
        public ClassResult GetJson()
        {
            string route;
            List<Model> modelList;
            List<Method> methodList;
            GetInfo(out route, out modelList, out methodList);


            var result = new ClassResult();
            result.Methods = methodList.ToArray();
            // OrdersController becomes "Orders"; the model list built by GetInfo is not used here.
            result.Name = Regex.Replace(typeof(T).Name, "Controller$", "");
            result.Route = route;

            return result;
        }

        public void GetInfo(out string route, out List<Model> modelList, out List<Method> methodList)
        {

            // DeclaringType keeps out members inherited from ControllerBase, and IsSpecialName
            // drops property accessors.
            var methods = typeof(T).GetMethods().Where(x => x.DeclaringType == typeof(T) && x.Name != "GetStructure" && !x.IsSpecialName).ToList();
            var types = new List<System.Type>();

            modelList = new List<Model>();
            methodList = new List<Method>();



            foreach (var item in methods)
            {
                System.Type type = item.ReturnType;
                if (item.ReturnType == typeof(ActionResult<>))
                {
                    continue;
                }

                // ActionResult<Order> is described by its Order argument.
                if (item.ReturnType.IsGenericType &&
                    item.ReturnType.GetGenericTypeDefinition() == typeof(ActionResult<>))
                {
                    type = item.ReturnType.GetGenericArguments()[0];
                }
                // Anything still rendered with ActionResult drops the method, e.g. IActionResult
                // or Task<ActionResult<Order>>.
                if (ToGenericTypeString(type).Contains("ActionResult"))
                {
                    continue;
                }

                Method method = new Method();
                method.Name = item.Name;

                method.ReturnType = ToGenericTypeString(type);
                types.AddRange(GetGenericTypes(type));

                method.InputParameters = item.GetParameters().Select(ConvertToInputParameter).ToArray();

                foreach (Parameter para in method.InputParameters)
                {
                    // A parameter such as List<Order> has a full name under
                    // System.Collections.Generic, so its Order type is not collected from here.
                    if (!para.ParameterType.FullName.Contains("System"))
                    {
                        types.AddRange(GetGenericTypes(para.ParameterType));

                    }
                }

                // Only HttpPost changes the type; any other attribute leaves "Get".
                method.Type = "Get";
                
                if (item.GetCustomAttribute<HttpPostAttribute>() != null)
                {
                    method.Type = "Post";
                }

               


                methodList.Add(method);
            }
            // Drops generic definitions such as List<> along with primitives, strings and
            // ActionResult types.
            types = types.Where(x => !x.FullName.Contains("System") && !x.FullName.Contains("ActionResult")).ToList();

            types = types.Distinct().ToList();
            // Walked from a snapshot because types grows inside the loop.
            var directTypes = types.ToArray();
            foreach (var item in directTypes)
            {
                var subModels = GetAllSubModels(item);

                foreach (var subModel in subModels)
                {
                    if (!types.Contains(subModel))
                    {
                        types.Add(subModel);
                    }
                }

            }
            foreach (var item in types)
            {
                var model = new Model();
                // Only a "`1" suffix is removed, so names of types with two or more generic
                // parameters keep their suffix.
                model.Name = item.Name.Replace("`1", "");
                model.Properties = item.GetProperties().Where(x => !ApiConfiguration.ShouldIgnore(item, x.Name)).Select(ConvertToProperty).ToArray();
                modelList.Add(model);
            }

            // Only a Route attribute written directly on T counts, e.g. [Route("api/orders")]
            // gives "api/orders"; otherwise the trimmed class name is used.
            var routeAttribute = typeof(T).CustomAttributes.FirstOrDefault(x => x.AttributeType == typeof(RouteAttribute));

            if (routeAttribute != null)
            {
                route = routeAttribute.ConstructorArguments.FirstOrDefault().Value.ToString();
            }
            else
            {
                route = Regex.Replace(typeof(T).Name, "Controller$", "");
            }
        }
        
        private Property ConvertToProperty(PropertyInfo info)
        {
            var result = new Property()
            {
                Name = info.Name.Replace("`1", ""),
                Type = ToGenericTypeString(info.PropertyType),
                IsGenericType = info.PropertyType.IsGenericParameter,
                IsCollection = ApiConfiguration.IsCollection(info.PropertyType)
            };

            return result;
        }

        private Parameter ConvertToInputParameter(ParameterInfo info)
        {
            var result = new Parameter()
            {
                Name = info.Name.Replace("`1", ""),
                Type = info.ParameterType.Name.Replace("`1", ""),
                Position = info.Position,
                ParameterType = info.ParameterType
            };

            return result;
        }

        /// <summary>
        /// Runs the full GetInfo and returns only its models.
        /// </summary>
        public ModelsResult GetModels()
        {
            string route;
            List<Model> modelList;
            List<Method> methodList;
            GetInfo(out route, out modelList, out methodList);
            var result = new ModelsResult()
            {
                Models = modelList
            };

            return result;
        }
    }
}
