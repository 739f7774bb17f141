/*
 * Exception carrying a numeric error code, which the default ExceptionFactory fills with the HTTP
 * status.
 */
using System;

namespace CircleSDK.Client
{
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; set; }
    }
}
