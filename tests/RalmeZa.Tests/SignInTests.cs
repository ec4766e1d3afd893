namespace RalmeZa.Tests
{
    using System;
    using System.Net;
    using Xunit;

    public class SignInTests
    {
        [Fact]
        public void RegisteredUserSignsInWithPasswordAndWrongOneIsRefused()
        {
            Site registered = Site.SignedIn();
            Assert.Equal(HttpStatusCode.OK, registered.Get("Publication/MyFeed").StatusCode);

            var site = new Site();
            var wrong = site.Form("Account/Login", "userName", registered.UserName, "password", "wrong");
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            Assert.Contains("Invalid user name or password.", Site.Text(wrong));
            Assert.Equal(HttpStatusCode.Found, site.Get("Publication/MyFeed").StatusCode);

            var right = site.Form("Account/Login", "userName", registered.UserName, "password", "secret", "returnUrl", "/Publication/MyFeed");
            Assert.Equal("/Publication/MyFeed", right.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.OK, site.Get("Publication/MyFeed").StatusCode);
        }

        [Fact]
        public void AnonymousFeedGoesToSignInPage()
        {
            var response = new Site().Get("Publication/MyFeed");
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            Assert.Equal("/Account/Login?ReturnUrl=%2fPublication%2fMyFeed", response.Headers.Location.OriginalString);
        }

        [Fact]
        public void RegisterRefusesEmptyPasswordAndTakenName()
        {
            Site taken = Site.SignedIn();
            var site = new Site();
            var empty = site.Form("Account/Register", "userName", "user" + Guid.NewGuid().ToString("N"), "password", "");
            Assert.Contains("Password cannot be null or empty.", Site.Text(empty));
            var twice = site.Form("Account/Register", "userName", taken.UserName, "password", "other");
            Assert.Contains("Name " + taken.UserName + " is already taken.", Site.Text(twice));
            Assert.Equal(HttpStatusCode.Found, site.Get("Publication/MyFeed").StatusCode);
        }
    }
}
