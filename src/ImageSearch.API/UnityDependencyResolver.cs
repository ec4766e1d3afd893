/*
 * Adapts a Unity container to ASP.NET MVC's IDependencyResolver. It forwards single and multiple
 * service lookups to the container. Any resolution exception becomes null or an empty sequence, so
 * MVC falls back to its own default services.
 */
namespace RalmeZa.Web.App_Start
{
    using System;
    using System.Collections.Generic;
    using System.Web.Mvc;
    using Unity;

    public class UnityDependencyResolver : IDependencyResolver
    {
        readonly IUnityContainer _container;

        public UnityDependencyResolver(IUnityContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container", "The container cannot be null");
            }
            _container = container;
        }
        public object GetService(Type serviceType)
        {
            try
            {
                return _container.Resolve(serviceType);
            }
            catch
            {
                // Null rather than an exception tells MVC that no registration exists for this
                // type.
                return null;
            }
        }
        public IEnumerable<object> GetServices(Type serviceType)
        {
            try
            {
                return _container.ResolveAll(serviceType);
            }
            catch
            {
                return new object[0];
            }
        }
    }
}
