/*
 * Settings shared by API classes, with one ApiClient created on demand.
 */
using System.Collections.Generic;

namespace CircleSDK.Client
{
    public class Configuration
    {
        private ApiClient _apiClient;

        public string BasePath { get; set; }

        public IDictionary<string, string> DefaultHeader { get; set; } = new Dictionary<string, string>();

        public ApiClient ApiClient
        {
            get
            {
                // Built on first read from the BasePath of that moment; later BasePath changes do
                // not reach it.
                if (_apiClient == null)
                    _apiClient = new ApiClient(BasePath);
                return _apiClient;
            }
        }

        public ExceptionFactory ExceptionFactory { get; set; } = (methodName, response) =>
        {
            int status = (int) response.StatusCode;
            // Status 0 means no response arrived, so ErrorMessage replaces the body; a status
            // below 400 returns null, meaning no error.
            if (status >= 400 || status == 0)
                return new ApiException(status, string.Format("Error calling {0}: {1}", methodName, status == 0 ? response.ErrorMessage : response.Content));
            return null;
        };
    }
}
