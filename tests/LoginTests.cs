using System;
using dralaNor;
using dralaNor.commonFunctions;
using dralaNor.Properties;
using dralaNor.Views;
using Xunit;

namespace teldeZa.Tests
{
    public class LoginTests : IDisposable
    {
        public void Dispose()
        {
            TestApp.CloseAll();
        }

        [Fact]
        public void SignInWithRightPasswordSavesTheSessionAndOpensTheWizard()
        {
            TestApp.SignIn();

            Stubs.FaxService.Account account = TestApp.Service.FindAccount("demo@example.com");
            Assert.True(Settings.Default.isLogin);
            Assert.Equal(account.UserId, Settings.Default.user_id);
            Assert.Equal(account.AuthKey, Settings.Default.auth_key);
            Assert.Equal(account.AuthKey, Constants.auth_key);
            Assert.Equal("demo@example.com", Settings.Default.Login_Email);
        }

        [Fact]
        public void WrongPasswordShowsTheServiceMessageAndSavesLoggedOut()
        {
            // isLogin starts as true so the test proves a failed login actively writes false
            // rather than leaving the old value.
            Settings.Default.isLogin = true;

            TestApp.SubmitLogin("demo@example.com", "wrong");

            Assert.Equal("The email or password is incorrect.", TestApp.Answer("OK"));
            Assert.False(Settings.Default.isLogin);
            Assert.False(Constants.isLogin);
        }

        /// <summary>
        /// Every row fails before the service is called, so only the message is checked. A valid
        /// address with an empty password still gives the empty-fields message. The last row is
        /// rejected even though it contains a valid address, because the whole text is checked.
        /// </summary>
        [Theory]
        [InlineData("", "secret123", "Please enter Email and Password.")]
        [InlineData("demo@example.com", "", "Please enter Email and Password.")]
        [InlineData("demo-at-example.com", "secret123", "Please enter valid teldeZa Email.")]
        [InlineData("mail demo@example.com", "secret123", "Please enter valid teldeZa Email.")]
        public void FieldsAreCheckedBeforeTheServiceIsAsked(string email, string password, string message)
        {
            TestApp.SubmitLogin(email, password);

            Assert.Equal(message, TestApp.Answer("OK"));
        }

        [Fact]
        public void AddressWithCapitalsSignsIn()
        {
            TestApp.SubmitLogin("Demo@Example.com", "secret123");

            Assert.Equal("You have successfully logged in to your teldeZa account.", TestApp.Answer("OK"));
            TestApp.Find<FaxWizard_new>();
        }

        [Fact]
        public void AutoSignInRefreshesTheSavedAuthKey()
        {
            API_calls.login_api("demo@example.com", "secret123");
            string before = TestApp.Service.FindAccount("demo@example.com").AuthKey;

            API_calls.auto_login().Wait();

            string after = TestApp.Service.FindAccount("demo@example.com").AuthKey;
            Assert.NotEqual(before, after);
            Assert.Equal(after, Settings.Default.auth_key);
            Assert.Equal(after, Constants.auth_key);
        }
    }
}
