/*
 * Describes one controller for the services endpoint: route, trimmed name and methods.
 */
namespace Peach.Core.ApiGenerator.Server
{
    public class ClassResult
    {
        public string Route { get; set; }
        public string Name { get; set; }
        public Method[] Methods { get; set; }
    }
}
