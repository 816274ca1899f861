/*
 * Each test starts its own AppSession (an app plus an in-process backend) and drives it only
 * through the text screen: waiting for text, tapping and typing. It checks results in three ways:
 * on the screen, in lines the app prints (WaitForLine), or in the server's Log. Where a test needs
 * a server-side change, it edits app.Server.Store directly. ForcedSignOut does these edits under
 * Store.Sync, so no request is answered halfway through the change. The last test leaves the app
 * out and checks TokenVerifier against ID tokens issued by the server's Auth.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Cydarex.Constants;
using Cydarex.Enums;
using Cydarex.Server;
using Cydarex.Webservice;
using Microsoft.IdentityModel.Tokens;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>Launch, sign in, new and forgotten passwords, sign out, deep link and token refresh, as a person does them.</summary>
    public class AuthJobTests
    {
        /// <summary>
        /// A first sign-in with this pair lands on Reset Password, not Home; once a new password is
        /// set, this one is refused.
        /// </summary>
        const string Starter = "new.starter@harbourcoffee.test", StarterPassword = "Welcome1!";

        /// <summary>
        /// Stops at the LoginPage without typing anything; "PasswordEntry" showing on the screen
        /// marks that the page is up.
        /// </summary>
        static void OpenLoginPage(AppSession app)
        {
            app.WaitForPage("Welcome");
            app.Tap("Sign In");
            app.WaitFor("PasswordEntry");
        }

        /// <summary>
        /// Only fills both fields, so each caller taps its own button and can first try a mismatch.
        /// </summary>
        static void SetNewPassword(AppSession app, string password, string confirmation)
        {
            app.Type("NewPassword", password);
            app.Type("ConfirmPassword", confirmation);
        }

        [Fact]
        public async Task Launch_ADailyRetailerRestartsOnHome_AndRetryStartsAgainOnceTheServerIsBack()
        {
            await using var app = await AppSession.StartAsync();
            HomeJobTests.SignInToHome(app);

            // Restart keeps the app-data folder, so the saved sign-in takes the app through the
            // "Cydarex" launch page straight to Home.
            app.Restart();
            Assert.Contains("== Cydarex ==", app.Screen);
            Assert.Contains("== Home ==", HomeJobTests.WaitForHome(app));

            // With the server stopped, the restarted app's first call fails, and the error page
            // shows the refused connection.
            await app.StopServerAsync();
            app.Restart();
            app.WaitForPage("Something went wrong");
            app.WaitFor("Connection refused");
            // The server comes back on the same URL, so Retry reaches it without any new settings.
            await app.StartServerAsync();
            app.Tap("Retry");
            app.WaitFor("Document for consent"); // the home page asks again: the server restarted with its seed
        }

        [Fact]
        public async Task SignIn_RefusesEmptyFields_RemembersThemWhenAsked_AndLandsOnHome()
        {
            await using var app = await AppSession.StartAsync();
            OpenLoginPage(app);
            // With both fields empty, the combined message is printed; the two checks below leave
            // out one field each.
            app.Tap("Sign In");
            app.WaitForLine("Please enter the email and password.");
            app.Type("Email", AppSession.DailyUser);
            app.Tap("Sign In");
            app.WaitForLine("Please enter the password.");
            app.Type("Email", "");
            app.Type("Password", "Wrong1!");
            app.Tap("Sign In");
            app.WaitForLine("Please enter the email.");

            app.Type("Email", AppSession.DailyUser);
            // Remember-me is switched on before a failing attempt, and the reopened LoginPage then
            // shows both the email and the wrong password, so they are kept even though sign-in
            // failed.
            app.Tap("RememberMeSwitch");
            app.Tap("Sign In");
            app.WaitFor("Incorrect username or password.");
            app.Tap("Retry");
            OpenLoginPage(app);
            var login = app.WaitFor("Wrong1!");
            Assert.Contains(AppSession.DailyUser, login);

            app.Type("Password", AppSession.DailyPassword);
            app.Tap("Sign In");
            app.WaitFor("Document for consent");
            app.Tap("Continue");
            app.WaitForPage("Home");
        }

        [Fact]
        public async Task NewPassword_AskedAtFirstSignIn_IsSet_AndThenTheOnlyOneThatSignsIn()
        {
            await using var app = await AppSession.StartAsync();
            app.SignIn(Starter, StarterPassword);
            // The page shows the account in the form ": email]", which is matched here.
            app.WaitForPage("Reset Password");
            app.WaitFor(": " + Starter + "]");
            SetNewPassword(app, "Starter22!", "Starter22!");
            app.Tap("Reset Password");
            app.WaitForLine("Successfully updated your password.");

            // The old password is now refused, and only the new one gets past sign-in.
            app.SignIn(Starter, StarterPassword);
            app.WaitFor("Incorrect username or password.");
            app.Tap("Retry");
            app.SignIn(Starter, "Starter22!");
            app.WaitFor("Document for consent");
        }

        [Fact]
        public async Task ForgotPassword_TheServersCodeAndAConfirmedPassword_ThenSignIn()
        {
            const string user = "ben.carter@pagequill.test";
            await using var app = await AppSession.StartAsync();
            OpenLoginPage(app);
            app.Tap("Forgot password?");
            app.WaitFor("Forgot your password?");
            app.Type("input", user);
            app.Tap("Reset Password");
            app.WaitForPage("Forgot Password");

            // The server logs the code at the end of a line that starts with the user's address;
            // the test takes the last such line and its last word.
            var code = app.Server.Log.Last(l => l.StartsWith("Forgot-password code for " + user)).Split(' ').Last();
            app.Type("ResetCode", code);
            // The confirmation differs on purpose, to draw the mismatch message before the
            // matching one is typed.
            SetNewPassword(app, "Quill2024!", "Quill2024?");
            app.Tap("Change Password");
            app.WaitForLine("Confirm password does not match your new password.");
            app.Type("ConfirmPassword", "Quill2024!");
            app.Tap("Change Password");
            app.WaitForLine("Successfully change your password.");

            app.SignIn(user, "Quill2024!");
            app.WaitFor("Document for consent");
        }

        /// <summary>Signs in; then, the server refusing, pull-to-refresh makes the app sign the user out.</summary>
        static void ForcedSignOut(AppSession app, Action refuse)
        {
            // refuse runs while Store.Sync is held, so the server answers no call until the change
            // is finished. Pull-to-refresh then makes a call that is refused, and the app shows
            // the unauthenticated message before going back to the launcher.
            app.SignIn();
            HomeJobTests.WaitForHome(app);
            lock (app.Server.Store.Sync)
                refuse();
            TextScreen.Refresh();
            app.WaitFor(ErrorMessageConstants.MessageUnauthenticated);
            app.Tap("Ok");
            app.WaitForPage("Welcome");
        }

        [Fact]
        public async Task SignOut_FromTheStaffCard_OrForcedBy401OrARefusedRefreshToken_EndsOnTheLauncher()
        {
            await using var app = await AppSession.StartAsync();
            var store = app.Server.Store;
            HomeJobTests.SignInToHome(app);
            app.Tap("Staff Card");
            app.WaitForPage("Staff Card");
            app.Tap("Sign out");
            app.WaitFor("Are you sure you want to logout");
            app.Tap("Ok");
            app.WaitForPage("Welcome");
            app.Restart();
            app.WaitForPage("Welcome");

            store.TokenLifetime = TimeSpan.FromSeconds(11); // a second later within the app's 10 s margin: the next call refreshes first
            ForcedSignOut(app, () =>
            {
                // The sleep runs under the lock: once it ends, the 11 s token is within the app's
                // margin, and the refresh the app tries first finds no grant.
                store.RefreshTokens.Clear();
                Thread.Sleep(1100);
            });

            // Back to an hour, so the second case reaches the Sales API with a valid token and is
            // refused only because the user is gone.
            store.TokenLifetime = TimeSpan.FromHours(1);
            ForcedSignOut(app, () => store.Users.RemoveAll(u => u.Email == AppSession.DailyUser)); // the Sales API answers 401
            // After the forced sign-out, a restart lands on the launcher, not Home.
            app.Restart();
            app.WaitForPage("Welcome");
        }

        [Fact]
        public async Task DeepLink_TheInviteOpensTheNewPasswordPagePrefilled()
        {
            // The invite link carries the user and the password in its query, so the app opens
            // Reset Password without a sign-in.
            await using var app = await AppSession.StartAsync(link: $"https://portal-uat.example/invite?u={Starter}&p={StarterPassword}");
            app.WaitForPage("Reset Password");
            var page = app.WaitFor(": " + Starter + "]");
            // The old password comes from the link, so the page has no field for it.
            Assert.DoesNotContain("OldPasswordEntry", page);
            SetNewPassword(app, "Starter22!", "Starter22!");
            app.Tap("Reset Password");
            app.WaitForLine("Successfully updated your password.");
            app.SignIn(Starter, "Starter22!");
            app.WaitFor("Document for consent");
        }

        [Fact]
        public async Task TokenRefresh_AnExpiringAccessTokenIsRenewedBeforeTheCall_AndTheUserStaysSignedIn()
        {
            await using var app = await AppSession.StartAsync();
            app.Server.Store.TokenLifetime = TimeSpan.FromSeconds(11); // a second later within the app's 10 s margin
            HomeJobTests.SignInToHome(app);
            // Counts the server's refresh lines for the daily user; the count is taken after
            // sign-in, so only the refresh caused by the pull is measured.
            int Refreshes() => app.Server.Log.Count(l => l == "Cognito: tokens refreshed for " + AppSession.DailyUser);
            var before = Refreshes();

            Thread.Sleep(1100);
            TextScreen.Refresh();
            app.WaitUntil(() => Refreshes() > before, "a refresh on pull-to-refresh");
            // Home still renders its content after the refresh, so the user was not signed out.
            Assert.Contains("> 9 days", HomeJobTests.WaitForHome(app));
        }

        /// <summary>
        /// Hands TokenVerifier a new HttpClient for every name.
        /// </summary>
        sealed class Clients : IHttpClientFactory
        {
            public HttpClient CreateClient(string name) => new HttpClient();
        }

        [Fact]
        public async Task TokenVerifier_AcceptsThePoolsIdToken_AndRefusesAnotherAudienceASignatureOrAnExpiredOne()
        {
            await using var server = await BackendServer.StartAsync();
            // Points AWS_ENDPOINT_URL at this server, as AppSession does for the app.
            Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", server.Url);
            var verifier = new TokenVerifier(new Clients());
            var user = server.Store.Users.First();
            Task<TokenVerificationResult> Verify(string token) => verifier.VerifyIdToken(token, server.Store.UserPoolId, "cydarex-local", "eu-west-1");

            // The token is issued for client "cydarex-local", the audience Verify checks; the same
            // user with "another-client" fails only on audience.
            var token = server.Auth.IdToken(user, "cydarex-local");
            Assert.Equal(TokenVerificationResult.Verified, await Verify(token));
            Assert.Equal(TokenVerificationResult.InValidAudience, await Verify(server.Auth.IdToken(user, "another-client")));
            var parts = token.Split('.');
            // The payload is decoded, a different email is put in and it is re-encoded, while the
            // header and the original signature are kept, so only the signature check can fail.
            var forged = Base64UrlEncoder.Encode(Base64UrlEncoder.Decode(parts[1]).Replace(user.Email, "mallory@example.test"));
            Assert.Equal(TokenVerificationResult.InvalidSignature, await Verify(parts[0] + "." + forged + "." + parts[2]));
            // A negative lifetime gives a token that has already expired when it is issued.
            server.Store.TokenLifetime = TimeSpan.FromSeconds(-1);
            Assert.Equal(TokenVerificationResult.Expired, await Verify(server.Auth.IdToken(user, "cydarex-local")));
        }
    }
}
