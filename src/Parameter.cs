/*
 * Describes one action parameter; ParameterType is internal and is read by ApiHelper to collect
 * model types.
 */
using System;

namespace Peach.Core.ApiGenerator.Server
{
    public class Parameter
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Position { get; set; }
        internal Type ParameterType { get; set; }
    }
}
