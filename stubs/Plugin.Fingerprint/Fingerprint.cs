// Stand-in for Plugin.Fingerprint (not served here): the fingerprint sensor, answered by the person at the console or by a test.
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;
using Xamarin.Forms.Platform;

namespace Plugin.Fingerprint.Abstractions
{
    public enum FingerprintAuthenticationResultStatus
    {
        Unknown,
        Succeeded,
        FallbackRequested,
        Failed,
        Canceled
    }

    public class AuthenticationRequestConfiguration
    {
        public AuthenticationRequestConfiguration(string title, string reason)
        {
            Title = title;
            Reason = reason;
        }

        public string Title { get; }
        public string Reason { get; }
    }

    public class FingerprintAuthenticationResult
    {
        public bool Authenticated => Status == FingerprintAuthenticationResultStatus.Succeeded;
        public FingerprintAuthenticationResultStatus Status { get; set; }
    }

    public interface IFingerprint
    {
        Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
    }
}

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new ConsoleFingerprint();

        private sealed class ConsoleFingerprint : IFingerprint
        {
            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                // The plugin shows the system biometric prompt, but this stub asks on the console
                // instead. There, Touch sensor succeeds, an empty line cancels and any other
                // answer fails, and the cancellation token is ignored.
                var answer = await ConsolePhone.AskAsync($"Fingerprint: {authRequestConfig.Title} - {authRequestConfig.Reason}", "Touch sensor", "Wrong finger");
                var status = answer == "Touch sensor" ? FingerprintAuthenticationResultStatus.Succeeded : answer == null ? FingerprintAuthenticationResultStatus.Canceled : FingerprintAuthenticationResultStatus.Failed;
                return new FingerprintAuthenticationResult { Status = status };
            }
        }
    }
}
