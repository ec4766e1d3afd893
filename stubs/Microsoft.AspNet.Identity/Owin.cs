// Stand-in for Microsoft.AspNet.Identity.Owin: one object per request and per type, made by the factory that
// the start-up registers, kept in the request's OWIN context and disposed at the request's end.
namespace Microsoft.AspNet.Identity.Owin
{
    using System;
    using Microsoft.Owin;

    /// <summary>
    /// This class is empty here, while the public IdentityFactoryOptions carries Provider and
    /// DataProtectionProvider properties.
    /// </summary>
    public class IdentityFactoryOptions<T> where T : IDisposable
    {
    }

    public static class OwinContextExtensions
    {
        public static T Get<T>(this IOwinContext context)
        {
            return context.Get<T>(KeyOf<T>());
        }

        internal static string KeyOf<T>()
        {
            return "AspNet.Identity.Owin:" + typeof(T).AssemblyQualifiedName;
        }

        public static TManager GetUserManager<TManager>(this IOwinContext context)
        {
            return context.Get<TManager>();
        }
    }

    internal class PerRequestMiddleware<T> : OwinMiddleware where T : class, IDisposable
    {
        private readonly Func<IdentityFactoryOptions<T>, IOwinContext, T> _create;

        public PerRequestMiddleware(Func<IdentityFactoryOptions<T>, IOwinContext, T> create)
        {
            _create = create;
        }

        /// <summary>
        /// Only stores a new instance under the type's key and calls no next middleware, unlike the
        /// public per-context middleware, which runs within a chain.
        /// </summary>
        public override void Invoke(IOwinContext context)
        {
            context.Set(OwinContextExtensions.KeyOf<T>(), _create(new IdentityFactoryOptions<T>(), context));
        }

        public override void EndRequest(IOwinContext context)
        {
            context.Get<T>()?.Dispose();
        }
    }
}

namespace Owin
{
    using System;
    using Microsoft.AspNet.Identity.Owin;
    using Microsoft.Owin;

    public static class AppBuilderExtensions
    {
        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<T> createCallback) where T : class, IDisposable
        {
            return app.CreatePerOwinContext<T>((options, context) => createCallback());
        }

        public static IAppBuilder CreatePerOwinContext<T>(this IAppBuilder app, Func<IdentityFactoryOptions<T>, IOwinContext, T> createCallback)
            where T : class, IDisposable
        {
            return app.Use(new PerRequestMiddleware<T>(createCallback));
        }
    }
}
