/*
 * Describes one model type by name and its non-ignored properties; ToString shows name and
 * property count.
 */
using System.Linq;

namespace Peach.Core.ApiGenerator.Server
{
    public class Model
    {
        public string Name { get; set; }
        public Property[] Properties { get; set; }

        public override string ToString()
        {
            return Name + " " + Properties.Count();
        }
    }
}
