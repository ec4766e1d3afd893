/*
 * Registers the routes. Requests for .axd handlers are skipped, attribute routes are mapped before
 * the conventional route so they match first, and a bare URL goes to Publication's MyFeed.
 */
namespace RalmeZa.Web
{
    using System.Web.Mvc;
    using System.Web.Routing;

    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapMvcAttributeRoutes();

            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { controller = "Publication", action = "MyFeed", id = UrlParameter.Optional });
        }
    }
}
