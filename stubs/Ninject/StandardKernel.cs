// Stand-in for the Ninject package: a kernel that holds bindings (To, ToSelf, ToMethod, in a scope) and builds
// what is asked of it through the constructor whose parameters it can resolve.
namespace Ninject.Activation
{
    public interface IContext
    {
        IKernel Kernel { get; }
    }
}

namespace Ninject.Syntax
{
    using System;
    using Ninject.Activation;

    public interface IBindingInSyntax<T>
    {
        IBindingInSyntax<T> InScope(Func<IContext, object> scope);
    }

    public interface IBindingToSyntax<T>
    {
        IBindingInSyntax<T> To<TImplementation>() where TImplementation : T;
        IBindingInSyntax<T> ToSelf();
        IBindingInSyntax<T> ToMethod(Func<IContext, T> method);
    }
}

namespace Ninject
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Ninject.Activation;
    using Ninject.Syntax;

    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        object Get(Type service);
        IEnumerable<object> GetAll(Type service);
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly List<Binding> _bindings = new List<Binding>();
        private readonly Dictionary<object, Dictionary<Binding, object>> _scopes = new Dictionary<object, Dictionary<Binding, object>>();

        public IKernel Kernel
        {
            get { return this; }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>(this);
            _bindings.Add(binding);
            return binding;
        }

        public object Get(Type service)
        {
            // With several bindings for one service the last one bound wins here, whereas Ninject
            // throws an ActivationException when more than one binding matches.
            Binding binding = _bindings.LastOrDefault(b => b.Service == service);
            if (binding != null)
            {
                return Resolve(binding);
            }
            if (service.IsClass && !service.IsAbstract)
            {
                return Create(service);
            }
            throw new ActivationException("No binding of " + service + " is registered.");
        }

        public IEnumerable<object> GetAll(Type service)
        {
            return _bindings.Where(b => b.Service == service).Select(Resolve).ToList();
        }

        private object Resolve(Binding binding)
        {
            object scope = binding.Scope == null ? null : binding.Scope(this);
            if (scope == null)
            {
                return binding.Provide(this);
            }
            lock (_scopes)
            {
                Dictionary<Binding, object> instances;
                if (!_scopes.TryGetValue(scope, out instances))
                {
                    _scopes[scope] = instances = new Dictionary<Binding, object>();
                }
                object instance;
                if (!instances.TryGetValue(binding, out instance))
                {
                    instances[binding] = instance = binding.Provide(this);
                }
                return instance;
            }
        }

        internal object Create(Type type)
        {
            // Always takes the constructor with the most parameters, even if some can't be
            // resolved, whereas Ninject scores constructors by Inject attributes and how many of
            // their parameters it can resolve.
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            return constructor.Invoke(constructor.GetParameters().Select(p => Get(p.ParameterType)).ToArray());
        }

        // the scope has ended: its instances are disposed
        internal void Release(object scope)
        {
            Dictionary<Binding, object> instances;
            lock (_scopes)
            {
                if (!_scopes.TryGetValue(scope, out instances))
                {
                    return;
                }
                _scopes.Remove(scope);
            }
            foreach (IDisposable instance in instances.Values.OfType<IDisposable>())
            {
                instance.Dispose();
            }
        }

        public void Dispose()
        {
            foreach (object scope in _scopes.Keys.ToList())
            {
                Release(scope);
            }
            _bindings.Clear();
        }
    }

    internal abstract class Binding
    {
        public Type Service { get; protected set; }
        public Func<IContext, object> Scope { get; protected set; }
        public abstract object Provide(StandardKernel kernel);
    }

    internal class Binding<T> : Binding, IBindingToSyntax<T>, IBindingInSyntax<T>
    {
        private readonly StandardKernel _kernel;
        private Func<IContext, object> _provider;

        public Binding(StandardKernel kernel)
        {
            _kernel = kernel;
            Service = typeof(T);
        }

        public IBindingInSyntax<T> To<TImplementation>() where TImplementation : T
        {
            _provider = context => _kernel.Create(typeof(TImplementation));
            return this;
        }

        public IBindingInSyntax<T> ToSelf()
        {
            return To<T>();
        }

        public IBindingInSyntax<T> ToMethod(Func<IContext, T> method)
        {
            _provider = context => method(context);
            return this;
        }

        public IBindingInSyntax<T> InScope(Func<IContext, object> scope)
        {
            Scope = scope;
            return this;
        }

        public override object Provide(StandardKernel kernel)
        {
            return _provider(kernel);
        }
    }
}
