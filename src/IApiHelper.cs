/*
 * Lets PeachApiController call ApiHelper<T> for a controller type chosen at run time.
 */
namespace Peach.Core.ApiGenerator.Server
{
    public interface IApiHelper
    {
        ClassResult GetJson();
        ModelsResult GetModels();
    }

}
