/*
 * Sends HTTP requests through a RestSharp RestClient bound to one base path and converts JSON with
 * Newtonsoft.Json. CallApiAsync builds and runs one request, Serialize produces its body string,
 * Deserialize reads response content into a given type, and the selectors pick header values.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace CircleSDK.Client
{
    public class ApiClient
    {
        public ApiClient(string basePath)
        {
            RestClient = new RestClient(basePath);
        }

        public RestClient RestClient { get; private set; }

        public async Task<object> CallApiAsync(string path, Method method, List<KeyValuePair<string, string>> queryParams, object postBody,
            Dictionary<string, string> headerParams, Dictionary<string, string> formParams, Dictionary<string, FileParameter> fileParams,
            Dictionary<string, string> pathParams, string contentType)
        {
            var request = new RestRequest(path, method);
            // headerParams must be non-null; each entry becomes one request header.
            foreach (var param in headerParams)
                request.AddHeader(param.Key, param.Value);
            // A null postBody sends no body and leaves contentType unused.
            if (postBody != null)
                request.AddParameter(contentType, postBody, ParameterType.RequestBody);
            // The RestSharp response is returned typed as object.
            return await RestClient.ExecuteAsync(request);
        }

        public string Serialize(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public object Deserialize(IRestResponse response, Type type)
        {
            return JsonConvert.DeserializeObject(response.Content, type);
        }

        public string SelectHeaderContentType(string[] contentTypes)
        {
            // Takes the first entry; an empty array throws IndexOutOfRangeException.
            return contentTypes[0];
        }

        public string SelectHeaderAccept(string[] accepts)
        {
            // For example, application/json and text/plain give application/json,text/plain.
            return string.Join(",", accepts);
        }

        public string ParameterToString(object obj)
        {
            // Convert.ToString gives an empty string for null.
            return Convert.ToString(obj);
        }
    }
}
