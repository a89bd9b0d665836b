/*
 * Marks a controller for discovery by PeachApiController; as an action filter it only passes each
 * call to its base.
 */
using Microsoft.AspNetCore.Mvc.Filters;

namespace Peach.Core.ApiGenerator.Server
{
    public class PeachApiAttribute : ActionFilterAttribute
    {
        public PeachApiAttribute() : base()
        {
        }

        public override void OnActionExecuting(ActionExecutingContext context)
        {
            base.OnActionExecuting(context);
        }
    }
}
