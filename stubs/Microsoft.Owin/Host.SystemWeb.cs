// Stand-in for Microsoft.Owin.Host.SystemWeb: a module that System.Web loads before the application starts. It
// runs the start-up class that an OwinStartup attribute names once, then, on each request, makes the request's
// OWIN context and runs the middleware that the start-up added.
[assembly: System.Web.PreApplicationStartMethod(typeof(Microsoft.Owin.Host.SystemWeb.OwinHttpModule), "Register")]

namespace Microsoft.Owin.Host.SystemWeb
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Web;
    using System.Web.Compilation;
    using Microsoft.Web.Infrastructure.DynamicModuleHelper;
    using global::Owin;

    public sealed class OwinHttpModule : IHttpModule
    {
        internal const string ContextKey = "owin.Environment";
        private static readonly object StartLock = new object();
        private static AppBuilder _app;

        public static void Register()
        {
            DynamicModuleUtility.RegisterModule(typeof(OwinHttpModule));
        }

        public void Init(HttpApplication application)
        {
            lock (StartLock)
            {
                if (_app == null)
                {
                    _app = Start();
                }
            }
            application.AuthenticateRequest += (sender, e) =>
            {
                var context = new OwinContext(HttpContext.Current);
                HttpContext.Current.Items[ContextKey] = context;
                // Every middleware here runs in turn at AuthenticateRequest with no
                // next-middleware chain, while Katana by default runs its pipeline as one chain at
                // PreHandlerExecute unless stage markers say otherwise.
                _app.Middleware.ForEach(m => m.Invoke(context));
            };
            application.EndRequest += (sender, e) =>
            {
                var context = HttpContext.Current.Items[ContextKey] as OwinContext;
                if (context != null)
                {
                    _app.Middleware.ForEach(m => m.EndRequest(context));
                }
            };
        }

        private static AppBuilder Start()
        {
            var app = new AppBuilder();
            // Only OwinStartup attributes are searched here, whereas Katana also reads an
            // owin:AppStartup setting and falls back to a class named Startup by convention.
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                foreach (OwinStartupAttribute startup in assembly.GetCustomAttributes(typeof(OwinStartupAttribute), false))
                {
                    startup.StartupType.GetMethod("Configuration").Invoke(Activator.CreateInstance(startup.StartupType), new object[] { app });
                }
            }
            return app;
        }

        public void Dispose()
        {
        }

        private class AppBuilder : IAppBuilder
        {
            public readonly List<OwinMiddleware> Middleware = new List<OwinMiddleware>();

            public IAppBuilder Use(OwinMiddleware middleware)
            {
                Middleware.Add(middleware);
                return this;
            }
        }
    }
}

namespace System.Web
{
    using Microsoft.Owin;
    using Microsoft.Owin.Host.SystemWeb;

    public static class HttpContextExtensions
    {
        public static IOwinContext GetOwinContext(this HttpContext context)
        {
            return (IOwinContext)context.Items[OwinHttpModule.ContextKey];
        }
    }
}
