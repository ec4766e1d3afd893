/*
 * Checks that the resolver returns types registered in a Unity container, and answers null or an
 * empty list rather than failing for a type with no registration.
 */
namespace RalmeZa.Tests
{
    using System.Collections.Generic;
    using RalmeZa.Web.App_Start;
    using Unity;
    using Xunit;

    public class UnityDependencyResolverTests
    {
        public interface IGreeter
        {
        }

        public class Greeter : IGreeter
        {
        }

        [Fact]
        public void ResolvesFromContainerAndAnswersNothingWhereResolvingFails()
        {
            var container = new UnityContainer();
            container.RegisterType<IGreeter, Greeter>();
            container.RegisterType<IGreeter, Greeter>("named");
            var resolver = new UnityDependencyResolver(container);

            Assert.IsType<Greeter>(resolver.GetService(typeof(IGreeter)));
            // Two registrations exist, one default and one named, yet exactly one service is
            // expected.
            Assert.Single(resolver.GetServices(typeof(IGreeter)));
            Assert.Null(resolver.GetService(typeof(IComparer<int>)));
            Assert.Empty(resolver.GetServices(typeof(IComparer<int>)));
        }
    }
}
