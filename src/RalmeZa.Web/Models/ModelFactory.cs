/*
 * Keeps the HTTP request and the user manager it is built with in read-only fields.
 */
namespace RalmeZa.Web.Models
{
    using System.Net.Http;

    public class ModelFactory
    {
        private readonly HttpRequestMessage _request;
        private readonly ApplicationUserManager _appUserManager;

        public ModelFactory(HttpRequestMessage request, ApplicationUserManager appUserManager)
        {
            _request = request;
            _appUserManager = appUserManager;
        }
    }
}
