/*
 * Carries the model list for the models endpoint and for GetModels.
 */
using System.Collections.Generic;

namespace Peach.Core.ApiGenerator.Server
{
    public class ModelsResult
    {
        public List<Model> Models { get; set; }
    }
}
