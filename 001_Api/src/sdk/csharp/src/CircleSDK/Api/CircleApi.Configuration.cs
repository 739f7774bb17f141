/*
 * Holds the Configuration and ExceptionFactory that CircleApi uses; the string constructor wraps a
 * base path in a new Configuration and chains on.
 */
using CircleSDK.Client;

namespace CircleSDK.Api
{
    public partial class CircleApi
    {
        public CircleApi(string basePath) : this(new Configuration { BasePath = basePath })
        {
        }

        public CircleApi(Configuration configuration)
        {
            Configuration = configuration;
            // Copied once; a null configuration throws NullReferenceException here.
            ExceptionFactory = configuration.ExceptionFactory;
        }

        public Configuration Configuration { get; set; }

        public ExceptionFactory ExceptionFactory { get; set; }

        public string GetBasePath()
        {
            return Configuration.BasePath;
        }
    }
}
