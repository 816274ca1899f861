// Stand-in for Xamarin.Essentials WebAuthenticator (IWebAuthenticator, WebAuthenticatorImplementation,
// WebAuthenticatorResult): the legacy hosted-UI login through a browser window. There is no browser here and
// no job reaches it (the app signs in through its own LoginPage), so AuthenticateAsync reports the request and
// ends as a cancelled login (TaskCanceledException), which IdentityService.Authenticate treats as "no code".
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cydarex.Stubs;

namespace Xamarin.Essentials
{
    public class WebAuthenticatorResult
    {
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }
}

namespace Xamarin.Essentials.Interfaces
{
    public interface IWebAuthenticator
    {
        Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl);
    }
}

namespace Xamarin.Essentials.Implementation
{
    public class WebAuthenticatorImplementation : Interfaces.IWebAuthenticator
    {
        public Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            StandInConsole.Print("WebAuthenticator: hosted login at " + url + " is not available");
            // This always ends as a cancelled login; the Essentials class opens a browser and
            // returns the callback's values.
            return Task.FromException<WebAuthenticatorResult>(new TaskCanceledException("The hosted login (WebAuthenticator) is not available in the stand-in."));
        }
    }
}
