// Stand-in for the Plugin.Fingerprint package and the phone's fingerprint sensor, which can't be
// had here. It holds only what the app calls. The sensor is always present; each scan's outcome
// comes from Scan, which the phone stand-in or a test sets. With none set, a scan is cancelled.
namespace Plugin.Fingerprint.Abstractions
{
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
        public bool Authenticated { get; init; }
    }
}

namespace Plugin.Fingerprint
{
    using Plugin.Fingerprint.Abstractions;

    public class FingerprintSensor
    {
        /// <summary>Answers whether the finger on the sensor matches; null cancels every scan.</summary>
        public Func<AuthenticationRequestConfiguration, bool>? Scan { get; set; }

        public Task<bool> IsAvailableAsync() => Task.FromResult(true);

        public Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration request) =>
            Task.FromResult(new FingerprintAuthenticationResult { Authenticated = Scan?.Invoke(request) ?? false });
    }

    public static class CrossFingerprint
    {
        public static FingerprintSensor Current { get; } = new();
    }
}
