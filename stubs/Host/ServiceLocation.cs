// Stand-in for the host framework's service location types, written from their callers here.
using System;
using StructureMap;

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope
    {
        Transient,
        Singleton
    }

    /// <summary>Marks a class as the implementation of a service type for the host's container.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; private set; }

        public ServiceInstanceScope Lifecycle { get; set; }
    }

    /// <summary>Handed to a provider's Init so it can register its services in the host's container.</summary>
    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(IContainer container)
        {
            Container = container;
        }

        public IContainer Container { get; private set; }
    }

    public static class ServiceConfigurationContextExtensions
    {
        public static IContainer StructureMap(this ServiceConfigurationContext context)
        {
            return context.Container;
        }
    }
}
