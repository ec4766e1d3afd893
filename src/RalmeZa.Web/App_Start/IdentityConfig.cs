/*
 * Builds the Identity user manager for int-keyed users over a user store on the
 * ApplicationDbContext taken from the OWIN context.
 */
namespace RalmeZa.Web
{
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.EntityFramework;
    using Microsoft.AspNet.Identity.Owin;
    using Microsoft.Owin;
    using RalmeZa.Web.Models;

    public class ApplicationUserManager : UserManager<ApplicationUser, int>
    {
        public ApplicationUserManager(IUserStore<ApplicationUser, int> store) : base(store)
        {
        }

        /// <summary>
        /// Has the factory signature that OWIN's per-request registration expects; the OWIN context
        /// must already hold an ApplicationDbContext for this request.
        /// </summary>
        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            return new ApplicationUserManager(new UserStore<ApplicationUser, int>(context.Get<ApplicationDbContext>()));
        }
    }
}
