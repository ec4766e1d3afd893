// Stand-in for the WebActivatorEx package: runs the start methods that the web app's assemblies name before
// the application starts (through System.Web's own PreApplicationStartMethod) and their shutdown methods when
// the application's domain unloads.
[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Web.Compilation;

    public abstract class BaseActivationMethodAttribute : Attribute
    {
        protected BaseActivationMethodAttribute(Type type, string methodName)
        {
            Type = type;
            MethodName = methodName;
        }

        public Type Type { get; private set; }
        public string MethodName { get; private set; }

        public void InvokeMethod()
        {
            Type.GetMethod(MethodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : BaseActivationMethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ApplicationShutdownMethodAttribute : BaseActivationMethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName)
        {
        }
    }

    public static class ActivationManager
    {
        public static void Run()
        {
            Assembly[] assemblies = BuildManager.GetReferencedAssemblies().Cast<Assembly>().ToArray();
            Invoke<PreApplicationStartMethodAttribute>(assemblies);
            AppDomain.CurrentDomain.DomainUnload += (sender, e) => Invoke<ApplicationShutdownMethodAttribute>(assemblies);
        }

        private static void Invoke<T>(Assembly[] assemblies) where T : BaseActivationMethodAttribute
        {
            // Methods run in the order reflection returns the attributes, whereas the public
            // WebActivatorEx attributes have an Order property that sorts them.
            foreach (T attribute in assemblies.SelectMany(a => a.GetCustomAttributes(typeof(T), false)))
            {
                attribute.InvokeMethod();
            }
        }
    }
}
