// Stand-in for Microsoft.Owin.Security and Microsoft.Owin.Security.Cookies: sign-in and sign-out through a
// cookie that System.Web's MachineKey protects, and the redirection of refused requests to the sign-in page.
namespace Microsoft.Owin.Security
{
    using System.Security.Claims;

    public interface IAuthenticationManager
    {
        void SignIn(params ClaimsIdentity[] identities);
        void SignOut(params string[] authenticationTypes);
    }

    internal class AuthenticationManager : IAuthenticationManager
    {
        internal ClaimsIdentity[] Granted { get; private set; }
        internal string[] Revoked { get; private set; }

        public void SignIn(params ClaimsIdentity[] identities)
        {
            Granted = identities;
        }

        public void SignOut(params string[] authenticationTypes)
        {
            Revoked = authenticationTypes;
        }
    }
}

namespace Microsoft.Owin.Security.Cookies
{
    using System;
    using System.Linq;
    using System.Security.Claims;
    using System.Text;
    using System.Web;
    using System.Web.Security;

    public class CookieAuthenticationOptions
    {
        public CookieAuthenticationOptions()
        {
            AuthenticationType = "Cookies";
        }

        public string AuthenticationType { get; set; }
        public PathString LoginPath { get; set; }
    }

    internal class CookieAuthenticationMiddleware : OwinMiddleware
    {
        private readonly CookieAuthenticationOptions _options;

        public CookieAuthenticationMiddleware(CookieAuthenticationOptions options)
        {
            _options = options;
        }

        private string CookieName
        {
            get { return ".AspNet." + _options.AuthenticationType; }
        }

        private string Purpose
        {
            get { return "Microsoft.Owin.Security.Cookies:" + _options.AuthenticationType; }
        }

        public override void Invoke(IOwinContext context)
        {
            HttpContext http = ((OwinContext)context).HttpContext;
            HttpCookie cookie = http.Request.Cookies[CookieName];
            http.User = new ClaimsPrincipal(cookie == null ? new ClaimsIdentity() : Unprotect(cookie.Value));
        }

        public override void EndRequest(IOwinContext context)
        {
            HttpContext http = ((OwinContext)context).HttpContext;
            var authentication = (AuthenticationManager)context.Authentication;
            ClaimsIdentity granted = (authentication.Granted ?? new ClaimsIdentity[0]).FirstOrDefault(i => i.AuthenticationType == _options.AuthenticationType);
            if (granted != null)
            {
                // The cookie holds only the claims, with no issue or expiry time, unlike the
                // public middleware, whose ticket expires after ExpireTimeSpan (fourteen days by
                // default).
                http.Response.Cookies.Set(new HttpCookie(CookieName, Protect(granted)) { Path = "/", HttpOnly = true });
            }
            else if (authentication.Revoked != null && (authentication.Revoked.Length == 0 || authentication.Revoked.Contains(_options.AuthenticationType)))
            {
                http.Response.Cookies.Set(new HttpCookie(CookieName, "") { Path = "/", HttpOnly = true, Expires = DateTime.UtcNow.AddYears(-1) });
            }
            if (http.Response.StatusCode == 401 && _options.LoginPath.Value != null)
            {
                http.Response.Redirect(_options.LoginPath.Value + "?ReturnUrl=" + HttpUtility.UrlEncode(http.Request.RawUrl), false);
            }
        }

        // the identity's claims, one "type\tvalue" a line
        private string Protect(ClaimsIdentity identity)
        {
            string claims = string.Join("\n", identity.Claims.Select(c => c.Type + "\t" + c.Value));
            return HttpServerUtility.UrlTokenEncode(MachineKey.Protect(Encoding.UTF8.GetBytes(claims), Purpose));
        }

        private ClaimsIdentity Unprotect(string value)
        {
            try
            {
                string claims = Encoding.UTF8.GetString(MachineKey.Unprotect(HttpServerUtility.UrlTokenDecode(value), Purpose));
                // Issuer and value type of each claim are lost on this round trip, and every claim
                // is rebuilt from its type and value alone.
                return new ClaimsIdentity(
                    claims.Split('\n').Select(line => line.Split('\t')).Select(c => new Claim(c[0], c[1])),
                    _options.AuthenticationType);
            }
            catch (Exception)
            {
                // a cookie that this application did not protect, or protected with another key
                return new ClaimsIdentity();
            }
        }
    }
}

namespace Owin
{
    using Microsoft.Owin.Security.Cookies;

    public static class CookieAuthenticationExtensions
    {
        public static IAppBuilder UseCookieAuthentication(this IAppBuilder app, CookieAuthenticationOptions options)
        {
            return app.Use(new CookieAuthenticationMiddleware(options));
        }
    }
}
