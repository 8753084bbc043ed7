/*
 * Thin wrappers over the fingerprint plugin that turn every failure into false. An exception while
 * checking availability or while authenticating gives false, and so does a cancelled or rejected
 * prompt. The first argument of the request is the dialog title, and reason is the text shown with
 * it.
 */
using Plugin.Fingerprint.Abstractions;

namespace MelveNex.AdminApp.Services;

public class BiometricService
{
    public async Task<bool> IsBiometricAvailableAsync()
    {
        try
        {
            return await Plugin.Fingerprint.CrossFingerprint.Current.IsAvailableAsync();
        }
        catch
        {
            return false;
        }
    }

    public async Task<bool> AuthenticateAsync(string reason = "Authenticate to continue")
    {
        try
        {
            var request = new AuthenticationRequestConfiguration("MelveNex Admin", reason);
            var result = await Plugin.Fingerprint.CrossFingerprint.Current.AuthenticateAsync(request);
            return result.Authenticated;
        }
        catch
        {
            return false;
        }
    }
}
