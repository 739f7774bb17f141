/*
 * SDK error codes with explicit values; the numbering skips 5, 7 and 8, so stored numbers matter,
 * not order.
 */
namespace CircleSDK
{
    public enum SdkErrorCode
    {
        Success = 0,
        NotInitialized = 1,
        CircleNotFound = 2,
        TopicNotFound = 3,
        FileNotFound = 4,
        FileDownloadNotComplete = 6,
        FileDownloadFinished = 9,
        EnumDevicesProfileNotFound = 10,
        Exception = 11,
    }
}
