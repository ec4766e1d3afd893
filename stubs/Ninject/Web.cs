// Stand-in for Ninject.Web.Common and Ninject.Web.Common.WebHost: the bootstrapper that keeps the application's
// kernel, the request scope, and the http modules that the application's start registers.
namespace Ninject.Web.Common
{
    using System;
    using System.Web;
    using Ninject.Syntax;

    public class Bootstrapper
    {
        private static IKernel kernelInstance;

        public IKernel Kernel
        {
            get { return kernelInstance; }
        }

        public void Initialize(Func<IKernel> createKernelCallback)
        {
            kernelInstance = createKernelCallback();
        }

        public void ShutDown()
        {
            if (kernelInstance != null)
            {
                kernelInstance.Dispose();
                kernelInstance = null;
            }
        }
    }

    public static class RequestScopeExtensionMethod
    {
        public static IBindingInSyntax<T> InRequestScope<T>(this IBindingInSyntax<T> syntax)
        {
            return syntax.InScope(context => HttpContext.Current);
        }
    }

    // disposes what the kernel made in the scope of a request when that request ends
    public sealed class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            application.EndRequest += (sender, e) =>
            {
                var kernel = new Bootstrapper().Kernel as StandardKernel;
                if (kernel != null)
                {
                    kernel.Release(HttpContext.Current);
                }
            };
        }

        public void Dispose()
        {
        }
    }
}

namespace Ninject.Web.Common.WebHost
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;

    // initializes the http modules that are bound in the kernel
    public sealed class NinjectHttpModule : IHttpModule
    {
        private List<IHttpModule> _modules = new List<IHttpModule>();

        public void Init(HttpApplication application)
        {
            _modules = new Bootstrapper().Kernel.GetAll(typeof(IHttpModule)).Cast<IHttpModule>().ToList();
            _modules.ForEach(m => m.Init(application));
        }

        public void Dispose()
        {
            _modules.ForEach(m => m.Dispose());
        }
    }

    public sealed class HttpApplicationInitializationHttpModule : IHttpModule
    {
        private readonly Func<IKernel> _lazyKernel;

        public HttpApplicationInitializationHttpModule(Func<IKernel> lazyKernel)
        {
            _lazyKernel = lazyKernel;
        }

        // the application class has no member marked for injection: the kernel only has to be there
        public void Init(HttpApplication application)
        {
            if (_lazyKernel() == null)
            {
                throw new InvalidOperationException("The Ninject kernel is not started.");
            }
        }

        public void Dispose()
        {
        }
    }
}
