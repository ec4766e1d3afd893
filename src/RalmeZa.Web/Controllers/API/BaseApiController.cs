namespace RalmeZa.Web.Controllers.API
{
    using System.Web;
    using System.Web.Http;
    using Microsoft.AspNet.Identity;
    using Microsoft.AspNet.Identity.Owin;
    using RalmeZa.Web.Models;

    public class BaseApiController : ApiController
    {

        private ModelFactory _modelFactory;
        private ApplicationUserManager _appUserManager;

        //ApplicationUserManager pour accepter notre Custom User au lieu de l'IdentityUser par défaut
        protected ApplicationUserManager AppUserManager
        {
            get
            {
                // With no stored manager, the one kept in the current request's OWIN context is
                // used, so this only works while HttpContext.Current exists.
                return _appUserManager ?? HttpContext.Current.GetOwinContext().GetUserManager<ApplicationUserManager>();
            }
        }
        //ApplicationUserManager pour accepter notre Custom User au lieu de l'IdentityUser par défaut

        public BaseApiController()
        {
        }

        //ModelFactory pour retourner certaines informations de l'utilisateur et non l'utilisateur en question dans sa globalité
        protected ModelFactory TheModelFactory
        {
            get
            {
                if (_modelFactory == null)
                {
                    // Built on first use and kept for this controller instance, bound to the
                    // current request and user manager.
                    _modelFactory = new ModelFactory(this.Request, this.AppUserManager);
                }
                return _modelFactory;
            }
        }
        //ModelFactory pour retourner certaines informations de l'utilisateur et non l'utilisateur en question dans sa globalité

        protected IHttpActionResult GetErrorResult(IdentityResult result)
        {
            if (result == null)
            {
                return InternalServerError();
            }

            if (!result.Succeeded)
            {
                if (result.Errors != null)
                {
                    foreach (string error in result.Errors)
                    {
                        ModelState.AddModelError("", error);
                    }
                }

                // When Errors is null or empty nothing is added, ModelState stays valid and a bare
                // 400 is sent without a body.
                if (ModelState.IsValid)
                {
                    return BadRequest();
                }
                return BadRequest(ModelState);
            }
            // A null return means success, and callers go on only when they get null.
            return null;
        }
    }
}
