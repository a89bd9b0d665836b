/*
 * Serves descriptions of marked controllers under the "peach" route. Each action scans every
 * loaded assembly for concrete ControllerBase subclasses carrying PeachApiAttribute. Available
 * lists them with links, services/{id} describes one of them through ApiHelper<T>, and models
 * merges the model lists of all of them. The scan runs again on every request, and IgnoreApi keeps
 * this controller out of API explorer output.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Peach.Core.ApiGenerator.Server
{
    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    sealed class MapArrayAttribute : Attribute
    {
    }
    

    [Route("peach")]
    [Microsoft.AspNetCore.Mvc.ApiExplorerSettings(IgnoreApi = true)]
    public class PeachApiController : ControllerBase
    {
        private readonly ILogger<PeachApiController> _logger;


        public PeachApiController(ILogger<PeachApiController> logger)
        {
            _logger = logger;
        }


        [Route("services/{id}")]
        [HttpGet]
        public ActionResult Define(string id)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var list = new List<Type>();
            foreach (var item in assemblies)
            {
                // A failing GetTypes on any assembly is logged, and controllers in that assembly
                // are left out.
                try
                {
                    // Keeps only concrete controllers that carry PeachApiAttribute.
                    var items = item.GetTypes().Where(type => typeof(ControllerBase).IsAssignableFrom(type) && !type.IsAbstract).Where(x => x.GetCustomAttribute(typeof(PeachApiAttribute)) != null);

                    list.AddRange(items);
                }
                catch (Exception exp)
                {
                    _logger.LogWarning(exp, "Types of {Assembly} could not be read; its controllers are left out.", item.FullName);
                }
            }

            // Accepts "Orders", "Orders.pvx" or "OrdersController"; an unknown id gives not found.
            var t = list.FirstOrDefault(x => x.Name == id.Replace(".pvx", "") + "Controller" || x.Name == id.Replace(".pvx", ""));
            if (t == null)
                return NotFound();
            // Builds ApiHelper closed over the found controller, e.g. ApiHelper<OrdersController>,
            // and creates it through its parameterless constructor.
            Type helperType = typeof(ApiHelper<>).MakeGenericType(t);

            IApiHelper helper = (IApiHelper)Activator.CreateInstance(helperType);


            var description = helper.GetJson();

            return Ok(description);
        }

        [Route("models")]
        [HttpGet]
        public ActionResult Models()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var list = new List<Type>();
            foreach (var item in assemblies)
            {
                try
                {
                    var items = item.GetTypes().Where(type => typeof(ControllerBase).IsAssignableFrom(type) && !type.IsAbstract).Where(x => x.GetCustomAttribute(typeof(PeachApiAttribute)) != null);

                    list.AddRange(items);
                }
                catch (Exception exp)
                {
                    _logger.LogWarning(exp, "Types of {Assembly} could not be read; its controllers are left out.", item.FullName);
                }
            }

            var result = new ModelsResult();

            result.Models = new List<Model>();

            foreach (var item in list)
            {
                Type helperType = typeof(ApiHelper<>).MakeGenericType(item);

                IApiHelper helper = (IApiHelper)Activator.CreateInstance(helperType);

                var models = helper.GetModels();

                foreach (var model in models.Models)
                {
                    // Models are merged by Name alone, so of two types with the same name from
                    // different namespaces only the first one found is kept.
                    if (!result.Models.Any(x => x.Name == model.Name))
                    {
                        result.Models.Add(model);
                    }
                }
            }

            return Ok(result);
        }


        [Route("available")]
        [HttpGet]
        public ActionResult Available()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            var list = new List<Type>();
            foreach (var item in assemblies)
            {
                try
                {
                    var items = item.GetTypes().Where(type => typeof(ControllerBase).IsAssignableFrom(type) && !type.IsAbstract).Where(x => x.GetCustomAttribute(typeof(PeachApiAttribute)) != null);

                    list.AddRange(items);
                }
                catch (Exception exp)
                {
                    _logger.LogWarning(exp, "Types of {Assembly} could not be read; its controllers are left out.", item.FullName);
                }
            }

            // OrdersController gives Name "Orders" and Api "/peach/services/Orders.pvx", a link
            // that Define accepts.
            var result = list.Select(x => Regex.Replace(x.Name, "Controller$", "")).Select(name => new ApiDefinitions() { Name = name, Api = "/peach/services/" + name + ".pvx"}).ToArray();

            return Ok(result);
        }


    }
}
