/*
 * Names one described controller and the services link where its description is served.
 */
namespace Peach.Core.ApiGenerator.Server
{
    public class ApiDefinitions
    {
        public string Name { get; set; }
        public string Api { get; set; }
    }
}
