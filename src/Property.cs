/*
 * Describes one model property; Type is the rendered type name and IsCollection is true for any
 * non-string enumerable.
 */
namespace Peach.Core.ApiGenerator.Server
{
    public class Property
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public bool IsGenericType { get; set; }
        public bool IsCollection { get; set; }
    }
}
