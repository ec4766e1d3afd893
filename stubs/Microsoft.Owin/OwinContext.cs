// Stand-in for the Owin and Microsoft.Owin packages: the app builder that an OWIN start-up class configures and
// the per-request OWIN context. In this stand-in a middleware runs when System.Web authenticates the request
// and again when the request ends (see Host.SystemWeb.cs).
namespace Owin
{
    using Microsoft.Owin;

    public interface IAppBuilder
    {
        IAppBuilder Use(OwinMiddleware middleware);
    }
}

namespace Microsoft.Owin
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using Microsoft.Owin.Security;

    public abstract class OwinMiddleware
    {
        public abstract void Invoke(IOwinContext context);

        public virtual void EndRequest(IOwinContext context)
        {
        }
    }

    public interface IOwinContext
    {
        IAuthenticationManager Authentication { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public class OwinContext : IOwinContext
    {
        private readonly Dictionary<string, object> _environment = new Dictionary<string, object>();

        internal OwinContext(HttpContext httpContext)
        {
            HttpContext = httpContext;
            Authentication = new AuthenticationManager();
        }

        internal HttpContext HttpContext { get; private set; }

        public IAuthenticationManager Authentication { get; private set; }

        public T Get<T>(string key)
        {
            object value;
            return _environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            _environment[key] = value;
            return this;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class OwinStartupAttribute : Attribute
    {
        public OwinStartupAttribute(Type startupType)
        {
            StartupType = startupType;
        }

        public Type StartupType { get; private set; }
    }

    public struct PathString
    {
        public PathString(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
