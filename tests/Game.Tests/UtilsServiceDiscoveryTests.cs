using System;
using System.Collections.Generic;
using Raltero.Utils.Services;
using Xunit;

namespace Game.Tests
{
    public class UtilsServiceDiscoveryTests
    {
        interface IGreeter
        {
        }

        class Greeter : IGreeter, IServiceExtender
        {
            public readonly List<string> Calls = new List<string>();
            public void OnStart(IServiceDiscovery serviceProvider) { Calls.Add("start"); }
            public void OnStop(IServiceDiscovery serviceProvider) { Calls.Add("stop"); }
        }

        [Fact]
        public void AddGetRemoveRunTheServiceLifecycle()
        {
            var discovery = new ServiceDiscovery();
            var events = new List<string>();
            discovery.ServiceAdded += (s, e) => events.Add("added " + e.ServiceType.Name);
            discovery.ServiceRemoved += (s, e) => events.Add("removed " + e.ServiceType.Name);
            var first = new Greeter();
            var second = new Greeter();

            discovery.Add<IGreeter>(first);
            Assert.Same(first, discovery.GetRequiredService<IGreeter>());
            discovery.Add(typeof(IGreeter), second);   // replaces: the first one is stopped
            Assert.Same(second, discovery.GetService<IGreeter>());
            discovery.RemoveService<IGreeter>();

            Assert.Equal(new[] { "start", "stop" }, first.Calls);
            Assert.Equal(new[] { "start", "stop" }, second.Calls);
            Assert.Equal(new[] { "added IGreeter", "removed IGreeter", "added IGreeter", "removed IGreeter" }, events);
            Assert.False(discovery.HasService(typeof(IGreeter)));
            Assert.Null(discovery.GetService<IGreeter>());
            Assert.Throws<ServiceNotAvailableException>(() => discovery.GetRequiredService<IGreeter>());
        }

        [Fact]
        public void AddRefusesAServiceOfAnotherType()
        {
            var discovery = new ServiceDiscovery();
            Assert.Throws<ArgumentException>(() => discovery.Add(typeof(IGreeter), "not a greeter"));
            Assert.Throws<ArgumentNullException>(() => discovery.Add(typeof(IGreeter), null));
        }

        [Fact]
        public void DependencyCallbackFiresWhenTheServiceComesAndGoes()
        {
            var discovery = new ServiceDiscovery();
            var early = new List<string>();
            var late = new List<string>();
            var greeter = new Greeter();

            discovery.AddDependency<IGreeter>((service, isAdded) => early.Add((isAdded ? "+" : "-") + (service == greeter)));
            Assert.Empty(early);                      // not there yet
            discovery.Add<IGreeter>(greeter);         // met later: the callback fires
            discovery.AddDependency<IGreeter>((service, isAdded) => late.Add((isAdded ? "+" : "-") + (service == greeter)));
            discovery.Remove(typeof(IGreeter));

            Assert.Equal(new[] { "+True", "-True" }, early);
            Assert.Equal(new[] { "+True", "-True" }, late);   // already there: fired at once
        }
    }
}
