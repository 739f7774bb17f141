/*
 * Declares the asynchronous Circle calls a client exposes, on top of the configuration members of
 * IApiAccessor. Most calls come in pairs: one returns only the deserialized reply, and the
 * WithHttpInfo form wraps the same reply type in ApiResponse with its status code and headers.
 * Every call takes a request body plus authorization and xCircleAppkey strings.
 */
using System.Threading.Tasks;
using CircleSDK.Client;
using CircleSDK.Model;

namespace CircleSDK.Api
{
    public interface ICircleApi : IApiAccessor
    {
        /// <summary>
        /// DenyCoTInvoke has only the WithHttpInfo form, so callers read its reply from
        /// ApiResponse.Data.
        /// </summary>
        Task<ApiResponse<DenyCoTInvokeReply>> DenyCoTInvokeAsyncWithHttpInfo (DenyCoTInvokeRequest body, string authorization, string xCircleAppkey);
        Task<DownloadFileReply> DownloadFileAsync (DownloadFileRequest body, string authorization, string xCircleAppkey);
        Task<ApiResponse<DownloadFileReply>> DownloadFileAsyncWithHttpInfo (DownloadFileRequest body, string authorization, string xCircleAppkey);
        Task<EncryptReply> EncryptAsync (EncryptRequest body, string authorization, string xCircleAppkey);
        Task<ApiResponse<EncryptReply>> EncryptAsyncWithHttpInfo (EncryptRequest body, string authorization, string xCircleAppkey);
        Task<EnumCircleMembersReply> EnumCircleMembersAsync (EnumCircleMembersRequest body, string authorization, string xCircleAppkey);
        Task<ApiResponse<EnumCircleMembersReply>> EnumCircleMembersAsyncWithHttpInfo (EnumCircleMembersRequest body, string authorization, string xCircleAppkey);
        Task<EnumCirclesReply> EnumCirclesAsync (EnumCirclesRequest body, string authorization, string xCircleAppkey);
        Task<ApiResponse<EnumCirclesReply>> EnumCirclesAsyncWithHttpInfo (EnumCirclesRequest body, string authorization, string xCircleAppkey);
    }
}
