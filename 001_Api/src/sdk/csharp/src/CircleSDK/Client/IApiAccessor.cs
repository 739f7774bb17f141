/*
 * Members every API class exposes: its Configuration, error factory and base path.
 */
namespace CircleSDK.Client
{
    public interface IApiAccessor
    {
        Configuration Configuration { get; set; }
        ExceptionFactory ExceptionFactory { get; set; }
        string GetBasePath();
    }
}
