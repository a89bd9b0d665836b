/*
 * Adds this library's assembly as an MVC application part so that PeachApiController gets routed,
 * and registers controllers as services. The generic overload also creates the configuration type
 * and runs its Configure once. This fills the shared ignore table before any controller is
 * described.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;


namespace Peach.Core.ApiGenerator.Server
{
    public static class ServiceExtensions
    {
        public static IMvcBuilder RegisterPeachApi(this IMvcBuilder builder)
        {
            var assembly = typeof(PeachApiController).Assembly;

            builder
                .AddApplicationPart(assembly)
                .AddControllersAsServices();

            return builder;
        }
        public static IMvcBuilder RegisterPeachApi<T>(this IMvcBuilder builder) where T : ApiConfiguration, new()
        {
            var assembly = typeof(PeachApiController).Assembly;

            builder
                .AddApplicationPart(assembly)
                .AddControllersAsServices();

            // Each call creates a new configuration and adds its entries to the same static table.
            T configuration = new T();
            configuration.Configure();

            return builder;
        }
    }
}
