using System.Threading.Tasks;
using Xunit;

namespace Cydarex.Tests
{
    /// <summary>The program starts through MainActivity and signs a person in against the backend stand-in.</summary>
    public class StartTests
    {
        [Fact]
        public async Task Start_WithNobodySignedIn_ShowsTheLauncherAndItsSignInPage()
        {
            await using var app = await AppSession.StartAsync(withServer: false);

            app.WaitForPage("Welcome");
            app.Tap("Sign In");
            app.WaitFor("PasswordEntry");
        }

        [Fact]
        public async Task SignIn_DailyRetailer_LandsOnHomeWithTheirTiles_AndAWrongPasswordIsRefused()
        {
            await using var app = await AppSession.StartAsync();

            app.SignIn(password: "Wrong1!");
            app.WaitFor("Incorrect username or password.");
            app.Tap("Retry");

            app.SignIn();
            app.WaitFor("Document for consent");
            app.Tap("Continue");
            var home = app.WaitFor("Daily Sales");
            Assert.Contains("Harbour Coffee", home);
            Assert.Contains("Discounts", home);
        }
    }
}
