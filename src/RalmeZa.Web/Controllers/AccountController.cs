/*
 * Signs users in or registers them with ASP.NET Identity and the OWIN cookie. Both posts end in
 * SignIn, which replaces any current application cookie with one built for the user. It then
 * redirects to the return URL when that is local, or to the feed otherwise. On failure the Login
 * view is shown again with the errors and the return URL kept.
 */
namespace RalmeZa.Web.Controllers
{
    using System.Web;
    using System.Web.Mvc;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.Owin;
    using Microsoft.Owin.Security;
    using RalmeZa.Web.Models;

    public class AccountController : Controller
    {
        private ApplicationUserManager UserManager
        {
            // Read from the current request's OWIN context on each use, so it is the manager
            // registered for this request.
            get { return System.Web.HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>(); }
        }

        private IAuthenticationManager AuthenticationManager
        {
            get { return System.Web.HttpContext.Current.GetOwinContext().Authentication; }
        }

        // GET: /Account/Login
        public ActionResult Login(string returnUrl)
        {
            // Kept for the form, which posts it back.
            ViewBag.ReturnUrl = returnUrl;
            return View();
        }

        // POST: /Account/Login
        [HttpPost]
        public ActionResult Login(string userName, string password, string returnUrl)
        {
            // Find gives null both for an unknown name and for a wrong password, so one message
            // covers both cases.
            ApplicationUser user = UserManager.Find(userName, password);
            if (user == null)
            {
                ModelState.AddModelError("", "Invalid user name or password.");
                ViewBag.ReturnUrl = returnUrl;
                return View();
            }
            return SignIn(user, returnUrl);
        }

        // POST: /Account/Register
        [HttpPost]
        public ActionResult Register(string userName, string password, string returnUrl)
        {
            var user = new ApplicationUser { UserName = userName };
            // Create hashes the password and saves the user; a failure, such as a name already
            // taken, comes back in result.Errors rather than as an exception.
            IdentityResult result = UserManager.Create(user, password);
            if (!result.Succeeded)
            {
                foreach (string error in result.Errors)
                {
                    ModelState.AddModelError("", error);
                }
                ViewBag.ReturnUrl = returnUrl;
                // Registration errors are shown on the Login view, with the return URL kept.
                return View("Login");
            }
            return SignIn(user, returnUrl);
        }

        private ActionResult SignIn(ApplicationUser user, string returnUrl)
        {
            // Signing out first drops any earlier user's cookie before the new identity is issued.
            AuthenticationManager.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
            AuthenticationManager.SignIn(UserManager.CreateIdentity(user, DefaultAuthenticationTypes.ApplicationCookie));
            // IsLocalUrl is false for a null, empty or absolute URL, so only a path within this
            // site is followed; anything else leads to the feed.
            if (Url.IsLocalUrl(returnUrl))
            {
                return Redirect(returnUrl);
            }
            return RedirectToAction("MyFeed", "Publication");
        }
    }
}
