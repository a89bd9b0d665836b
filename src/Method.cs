/*
 * Describes one controller action by name, Get or Post, rendered return type and parameters;
 * ToString gives name and parameter count.
 */
using System.Linq;

namespace Peach.Core.ApiGenerator.Server
{
    public class Method
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public string ReturnType { get; set; }
        public Parameter[] InputParameters { get; set; }

        public override string ToString()
        {
            return Name + " " + InputParameters.Count();
        }
    }
}
