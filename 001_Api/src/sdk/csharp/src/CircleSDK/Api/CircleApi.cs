/*
 * Sends JSON POST requests to a set of /v1 endpoints through the shared Configuration.ApiClient
 * and turns each reply into a typed model. Each method ending in WithHttpInfo builds its own
 * header, query, form, file and path collections, picks JSON content and accept types, adds the
 * Authorization and x-circle-appkey headers and serializes the request model as the body. It then
 * awaits CallApiAsync and, unless ExceptionFactory supplies an exception, wraps the numeric
 * status, the response headers and the deserialized reply in an ApiResponse. The shorter Async
 * methods await their matching WithHttpInfo call and return only its Data. Configuration and the
 * ExceptionFactory delegate are the only state the methods share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RestSharp;
using CircleSDK.Client;
using CircleSDK.Model;

namespace CircleSDK.Api
{
    /// <summary>
    /// Represents a collection of functions to interact with the API endpoints
    /// </summary>
    public partial class CircleApi : ICircleApi, CircleSDK.Client.IApiAccessor
    {
        /// <summary>
        /// Posts a DenyCoTInvokeRequest to /v1/denyCoTInvoke and returns status, headers and the
        /// DenyCoTInvokeReply together. The three null checks run before anything is built, so a
        /// missing argument fails as an ApiException with code 400 and no request is sent; an empty
        /// string passes these checks.
        /// </summary>
        public async System.Threading.Tasks.Task<CircleSDK.Client.ApiResponse<CircleSDK.Model.DenyCoTInvokeReply>> DenyCoTInvokeAsyncWithHttpInfo (DenyCoTInvokeRequest body, string authorization, string xCircleAppkey)
        {
            // verify the required parameter 'body' is set
            if (body == null) throw new ApiException(400, "Missing required parameter 'body' when calling CircleApi->DenyCoTInvoke");
            // verify the required parameter 'authorization' is set
            if (authorization == null) throw new ApiException(400, "Missing required parameter 'authorization' when calling CircleApi->DenyCoTInvoke");
            // verify the required parameter 'xCircleAppkey' is set
            if (xCircleAppkey == null) throw new ApiException(400, "Missing required parameter 'xCircleAppkey' when calling CircleApi->DenyCoTInvoke");
            
            // The path is fixed, and pathParams stays empty, so the client has no placeholders to
            // substitute.
            var path_ = "/v1/denyCoTInvoke";

            // query params
            var pathParams = new Dictionary<String, String>();
            // Copying Configuration.DefaultHeader into a new dictionary keeps the headers added
            // below local to this call, so the shared defaults are not changed for later requests.
            // Dictionary.Add throws on an existing key, so the defaults must not already hold
            // Accept, Authorization or x-circle-appkey.
            var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
            // The form, file and query collections stay empty for this JSON endpoint and are
            // passed only because CallApiAsync takes all of them.
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            var queryParamsList = new List<KeyValuePair<String, String>>();
            // Left null until the branch below decides between a serialized model and a value
            // passed through unchanged.
            Object postBody = null;

            // to determine the Content-Type header
            String[] http_content_types = new String[] {"application/json"};
            // The candidate list holds only application/json, so the selector can only choose that
            // type or whatever else it returns for it.
            String http_content_type = Configuration.ApiClient.SelectHeaderContentType(http_content_types);

            // to determine the Accept header
            String[] http_accepts = new String[] {"application/json"};
            String http_accept = Configuration.ApiClient.SelectHeaderAccept(http_accepts);
            // Accept is added only when the selector returns a value, so a null result leaves the
            // header out of the request.
            if (http_accept != null)
                headerParams.Add("Accept", http_accept);

            // The checks at the top guarantee both values are non-null here, so both headers are
            // always sent, each turned into header text by ParameterToString.
            if (authorization != null) headerParams.Add("Authorization", Configuration.ApiClient.ParameterToString(authorization)); // header parameter
if (xCircleAppkey != null) headerParams.Add("x-circle-appkey", Configuration.ApiClient.ParameterToString(xCircleAppkey)); // header parameter
            

            // body params
            if (body != null && body.GetType() != typeof(byte[]))
            {
            	// A model body is serialized by the client, matching the application/json content
            	// type chosen above.
            	postBody = Configuration.ApiClient.Serialize(body); // http body (model) parameter
            }
            else
            {
            	// Any body that is null or a byte array reaches this branch and goes to
            	// CallApiAsync unchanged.
            	postBody = body; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path_,
            	Method.POST, queryParamsList, postBody, headerParams, formParams, fileParams,
            	pathParams, http_content_type);

            // The HttpStatusCode enum is cast to its numeric value, so OK becomes 200 and NotFound
            // becomes 404.
            int statusCode = (int) response.StatusCode;

            // Error handling depends on ExceptionFactory. When it is null, the status is not
            // examined and a failing response is still returned as an ApiResponse, holding
            // whatever Deserialize makes of the error body.
            if (ExceptionFactory != null)
            {
                // The operation name lets the factory label the exception. A null result means the
                // factory accepts the response and the method goes on to build the reply.
                Exception exception = ExceptionFactory("DenyCoTInvoke", response);
                if (exception != null) throw exception;
            }

            // Header names become dictionary keys, so ToDictionary throws if the response repeats
            // a name; each value is stored as a string. The reply model comes from Deserialize
            // with the declared reply type and is cast to it.
            return new ApiResponse<CircleSDK.Model.DenyCoTInvokeReply>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => string.Join(",", x.Value)),
            	(CircleSDK.Model.DenyCoTInvokeReply) Configuration.ApiClient.Deserialize(response, typeof(CircleSDK.Model.DenyCoTInvokeReply)));
            
        }

        /// <summary>
        /// Posts a DownloadFileRequest to /v1/downloadFile through the same steps as DenyCoTInvoke:
        /// argument checks, then headers, body, call, factory check and wrapping.
        /// </summary>
        public async System.Threading.Tasks.Task<CircleSDK.Client.ApiResponse<CircleSDK.Model.DownloadFileReply>> DownloadFileAsyncWithHttpInfo (DownloadFileRequest body, string authorization, string xCircleAppkey)
        {
            // verify the required parameter 'body' is set
            if (body == null) throw new ApiException(400, "Missing required parameter 'body' when calling CircleApi->DownloadFile");
            // verify the required parameter 'authorization' is set
            if (authorization == null) throw new ApiException(400, "Missing required parameter 'authorization' when calling CircleApi->DownloadFile");
            // verify the required parameter 'xCircleAppkey' is set
            if (xCircleAppkey == null) throw new ApiException(400, "Missing required parameter 'xCircleAppkey' when calling CircleApi->DownloadFile");
            
            var path_ = "/v1/downloadFile";

            // query params
            var pathParams = new Dictionary<String, String>();
            // Each call copies the defaults into its own dictionary, so the headers added for one
            // download never appear on another request.
            var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            var queryParamsList = new List<KeyValuePair<String, String>>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] http_content_types = new String[] {"application/json"};
            String http_content_type = Configuration.ApiClient.SelectHeaderContentType(http_content_types);

            // to determine the Accept header
            String[] http_accepts = new String[] {"application/json"};
            String http_accept = Configuration.ApiClient.SelectHeaderAccept(http_accepts);
            if (http_accept != null)
                headerParams.Add("Accept", http_accept);

            // Both headers are always added here, because the earlier checks throw on null.
            if (authorization != null) headerParams.Add("Authorization", Configuration.ApiClient.ParameterToString(authorization)); // header parameter
if (xCircleAppkey != null) headerParams.Add("x-circle-appkey", Configuration.ApiClient.ParameterToString(xCircleAppkey)); // header parameter
            

            // body params
            if (body != null && body.GetType() != typeof(byte[]))
            {
            	postBody = Configuration.ApiClient.Serialize(body); // http body (model) parameter
            }
            else
            {
            	postBody = body; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path_,
            	Method.POST, queryParamsList, postBody, headerParams, formParams, fileParams,
            	pathParams, http_content_type);

            // The numeric status is kept whether or not the call succeeded; only ExceptionFactory
            // decides whether it counts as an error.
            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // The factory receives the operation name DownloadFile together with the raw
                // response.
                Exception exception = ExceptionFactory("DownloadFile", response);
                if (exception != null) throw exception;
            }

            // The reply is deserialized as DownloadFileReply; the caller reads it from Data and
            // the headers from the dictionary built here.
            return new ApiResponse<CircleSDK.Model.DownloadFileReply>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => string.Join(",", x.Value)),
            	(CircleSDK.Model.DownloadFileReply) Configuration.ApiClient.Deserialize(response, typeof(CircleSDK.Model.DownloadFileReply)));
            
        }

        /// <summary>
        /// called by user to download file process complete file 
        /// </summary>
        /// <param name="body">request parameters</param> 
        /// <param name="authorization">(required) (required)</param> 
        /// <param name="xCircleAppkey">(required) (required)</param> 
        /// <returns>DownloadFileReply</returns>
        public async System.Threading.Tasks.Task<CircleSDK.Model.DownloadFileReply> DownloadFileAsync (DownloadFileRequest body, string authorization, string xCircleAppkey)
        {
             // Awaits the full call and discards the status code and headers. Any ApiException
             // from the argument checks or from ExceptionFactory reaches the caller unchanged.
             ApiResponse<CircleSDK.Model.DownloadFileReply> localVarResponse = await DownloadFileAsyncWithHttpInfo(body, authorization, xCircleAppkey);
             return localVarResponse.Data;
             
        }

        /// <summary>
        /// Posts an EncryptRequest to /v1/encrypt and returns status, headers and the EncryptReply.
        /// No argument checks run before the request is built, so the header tests below decide
        /// whether Authorization and x-circle-appkey are sent.
        /// </summary>
        public async System.Threading.Tasks.Task<CircleSDK.Client.ApiResponse<CircleSDK.Model.EncryptReply>> EncryptAsyncWithHttpInfo (EncryptRequest body, string authorization, string xCircleAppkey)
        {
            var path_ = "/v1/encrypt";

            // query params
            var pathParams = new Dictionary<String, String>();
            // Each call builds its own copy of the defaults, the same as in the other methods.
            var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            var queryParamsList = new List<KeyValuePair<String, String>>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] http_content_types = new String[] {"application/json"};
            String http_content_type = Configuration.ApiClient.SelectHeaderContentType(http_content_types);

            // to determine the Accept header
            String[] http_accepts = new String[] {"application/json"};
            String http_accept = Configuration.ApiClient.SelectHeaderAccept(http_accepts);
            if (http_accept != null)
                headerParams.Add("Accept", http_accept);

            // Here a null authorization or app key leaves that header out of the request instead
            // of throwing.
            if (authorization != null) headerParams.Add("Authorization", Configuration.ApiClient.ParameterToString(authorization)); // header parameter
if (xCircleAppkey != null) headerParams.Add("x-circle-appkey", Configuration.ApiClient.ParameterToString(xCircleAppkey)); // header parameter
            

            // body params
            if (body != null && body.GetType() != typeof(byte[]))
            {
            	postBody = Configuration.ApiClient.Serialize(body); // http body (model) parameter
            }
            else
            {
            	// A null body reaches this branch and is handed to CallApiAsync as null.
            	postBody = body; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path_,
            	Method.POST, queryParamsList, postBody, headerParams, formParams, fileParams,
            	pathParams, http_content_type);

            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // Encrypt is the operation name the factory receives; a non-null exception stops
                // the method before any deserialization.
                Exception exception = ExceptionFactory("Encrypt", response);
                if (exception != null) throw exception;
            }

            // The response body is read as an EncryptReply whatever the status, unless the factory
            // threw first.
            return new ApiResponse<CircleSDK.Model.EncryptReply>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => string.Join(",", x.Value)),
            	(CircleSDK.Model.EncryptReply) Configuration.ApiClient.Deserialize(response, typeof(CircleSDK.Model.EncryptReply)));
            
        }

        /// <summary>
        /// called by user to encrypt file 
        /// </summary>
        /// <param name="body">request parameters</param> 
        /// <param name="authorization">(required) (required)</param> 
        /// <param name="xCircleAppkey">(required) (required)</param> 
        /// <returns>EncryptReply</returns>
        public async System.Threading.Tasks.Task<CircleSDK.Model.EncryptReply> EncryptAsync (EncryptRequest body, string authorization, string xCircleAppkey)
        {
             // Only Data is returned, so a caller that needs the status code or headers of an
             // encrypt call must use EncryptAsyncWithHttpInfo.
             ApiResponse<CircleSDK.Model.EncryptReply> localVarResponse = await EncryptAsyncWithHttpInfo(body, authorization, xCircleAppkey);
             return localVarResponse.Data;
             
        }

        /// <summary>
        /// Posts an EnumCircleMembersRequest to /v1/enumCircleMembers. All three arguments are
        /// required, and a null one fails with a 400 ApiException before any request is made.
        /// </summary>
        public async System.Threading.Tasks.Task<CircleSDK.Client.ApiResponse<CircleSDK.Model.EnumCircleMembersReply>> EnumCircleMembersAsyncWithHttpInfo (EnumCircleMembersRequest body, string authorization, string xCircleAppkey)
        {
            // verify the required parameter 'body' is set
            if (body == null) throw new ApiException(400, "Missing required parameter 'body' when calling CircleApi->EnumCircleMembers");
            // verify the required parameter 'authorization' is set
            if (authorization == null) throw new ApiException(400, "Missing required parameter 'authorization' when calling CircleApi->EnumCircleMembers");
            // verify the required parameter 'xCircleAppkey' is set
            if (xCircleAppkey == null) throw new ApiException(400, "Missing required parameter 'xCircleAppkey' when calling CircleApi->EnumCircleMembers");
            
            var path_ = "/v1/enumCircleMembers";

            // query params
            var pathParams = new Dictionary<String, String>();
            // A per-call copy of the defaults, for the same reason as in the other methods.
            var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            var queryParamsList = new List<KeyValuePair<String, String>>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] http_content_types = new String[] {"application/json"};
            String http_content_type = Configuration.ApiClient.SelectHeaderContentType(http_content_types);

            // to determine the Accept header
            String[] http_accepts = new String[] {"application/json"};
            String http_accept = Configuration.ApiClient.SelectHeaderAccept(http_accepts);
            if (http_accept != null)
                headerParams.Add("Accept", http_accept);

            // After the checks at the top, both headers are always present on this request.
            if (authorization != null) headerParams.Add("Authorization", Configuration.ApiClient.ParameterToString(authorization)); // header parameter
if (xCircleAppkey != null) headerParams.Add("x-circle-appkey", Configuration.ApiClient.ParameterToString(xCircleAppkey)); // header parameter
            

            // body params
            if (body != null && body.GetType() != typeof(byte[]))
            {
            	postBody = Configuration.ApiClient.Serialize(body); // http body (model) parameter
            }
            else
            {
            	postBody = body; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path_,
            	Method.POST, queryParamsList, postBody, headerParams, formParams, fileParams,
            	pathParams, http_content_type);

            // The numeric status, for example 200, goes unchanged into the ApiResponse.
            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // EnumCircleMembers is the operation name given to the factory.
                Exception exception = ExceptionFactory("EnumCircleMembers", response);
                if (exception != null) throw exception;
            }

            // Response headers become a string dictionary, and the body is read as
            // EnumCircleMembersReply.
            return new ApiResponse<CircleSDK.Model.EnumCircleMembersReply>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => string.Join(",", x.Value)),
            	(CircleSDK.Model.EnumCircleMembersReply) Configuration.ApiClient.Deserialize(response, typeof(CircleSDK.Model.EnumCircleMembersReply)));
            
        }

        /// <summary>
        /// called by user to enum cricle members 
        /// </summary>
        /// <param name="body">request parameters</param> 
        /// <param name="authorization">(required) (required)</param> 
        /// <param name="xCircleAppkey">(required) (required)</param> 
        /// <returns>EnumCircleMembersReply</returns>
        public async System.Threading.Tasks.Task<CircleSDK.Model.EnumCircleMembersReply> EnumCircleMembersAsync (EnumCircleMembersRequest body, string authorization, string xCircleAppkey)
        {
             // Awaits the full call and returns its Data, which holds the deserialized
             // EnumCircleMembersReply; status and headers are dropped.
             ApiResponse<CircleSDK.Model.EnumCircleMembersReply> localVarResponse = await EnumCircleMembersAsyncWithHttpInfo(body, authorization, xCircleAppkey);
             return localVarResponse.Data;
             
        }

        /// <summary>
        /// Posts an EnumCirclesRequest to /v1/enumCircles. As in the other checked methods, a null
        /// body, authorization or app key throws a 400 ApiException before anything is sent.
        /// </summary>
        public async System.Threading.Tasks.Task<CircleSDK.Client.ApiResponse<CircleSDK.Model.EnumCirclesReply>> EnumCirclesAsyncWithHttpInfo (EnumCirclesRequest body, string authorization, string xCircleAppkey)
        {
            // verify the required parameter 'body' is set
            if (body == null) throw new ApiException(400, "Missing required parameter 'body' when calling CircleApi->EnumCircles");
            // verify the required parameter 'authorization' is set
            if (authorization == null) throw new ApiException(400, "Missing required parameter 'authorization' when calling CircleApi->EnumCircles");
            // verify the required parameter 'xCircleAppkey' is set
            if (xCircleAppkey == null) throw new ApiException(400, "Missing required parameter 'xCircleAppkey' when calling CircleApi->EnumCircles");
            
            var path_ = "/v1/enumCircles";

            // query params
            var pathParams = new Dictionary<String, String>();
            // The copy of the defaults keeps the Accept, Authorization and app key headers added
            // below out of the shared defaults.
            var headerParams = new Dictionary<String, String>(Configuration.DefaultHeader);
            var formParams = new Dictionary<String, String>();
            var fileParams = new Dictionary<String, FileParameter>();
            var queryParamsList = new List<KeyValuePair<String, String>>();
            Object postBody = null;

            // to determine the Content-Type header
            String[] http_content_types = new String[] {"application/json"};
            String http_content_type = Configuration.ApiClient.SelectHeaderContentType(http_content_types);

            // to determine the Accept header
            String[] http_accepts = new String[] {"application/json"};
            String http_accept = Configuration.ApiClient.SelectHeaderAccept(http_accepts);
            if (http_accept != null)
                headerParams.Add("Accept", http_accept);

            // These two headers are always added, because the checks above have already ruled out
            // null.
            if (authorization != null) headerParams.Add("Authorization", Configuration.ApiClient.ParameterToString(authorization)); // header parameter
if (xCircleAppkey != null) headerParams.Add("x-circle-appkey", Configuration.ApiClient.ParameterToString(xCircleAppkey)); // header parameter
            

            // body params
            if (body != null && body.GetType() != typeof(byte[]))
            {
            	// The request model is serialized by the client to match the JSON content type.
            	postBody = Configuration.ApiClient.Serialize(body); // http body (model) parameter
            }
            else
            {
            	postBody = body; // byte array
            }

            // make the HTTP request
            IRestResponse response = (IRestResponse) await Configuration.ApiClient.CallApiAsync(path_,
            	Method.POST, queryParamsList, postBody, headerParams, formParams, fileParams,
            	pathParams, http_content_type);

            // The status code is recorded before the factory check, so it is available even when
            // no exception is raised.
            int statusCode = (int) response.StatusCode;

            if (ExceptionFactory != null)
            {
                // EnumCircles is the operation name the factory sees for this call.
                Exception exception = ExceptionFactory("EnumCircles", response);
                if (exception != null) throw exception;
            }

            // Builds the ApiResponse from the numeric status, the header dictionary and the
            // EnumCirclesReply produced by Deserialize.
            return new ApiResponse<CircleSDK.Model.EnumCirclesReply>(statusCode,
                response.Headers.ToDictionary(x => x.Name, x => string.Join(",", x.Value)),
            	(CircleSDK.Model.EnumCirclesReply) Configuration.ApiClient.Deserialize(response, typeof(CircleSDK.Model.EnumCirclesReply)));
            
        }

        /// <summary>
        /// called by user to enum circles 
        /// </summary>
        /// <param name="body">request parameters</param> 
        /// <param name="authorization">(required) (required)</param> 
        /// <param name="xCircleAppkey">(required) (required)</param> 
        /// <returns>EnumCirclesReply</returns>
        public async System.Threading.Tasks.Task<CircleSDK.Model.EnumCirclesReply> EnumCirclesAsync (EnumCirclesRequest body, string authorization, string xCircleAppkey)
        {
             // Awaits the full call and returns its Data; exceptions from the checks or the
             // factory propagate to the caller.
             ApiResponse<CircleSDK.Model.EnumCirclesReply> localVarResponse = await EnumCirclesAsyncWithHttpInfo(body, authorization, xCircleAppkey);
             return localVarResponse.Data;
             
        }

    }
}
