/*
 * Builds one Autofac container from the default module when the class is first used, and sends
 * every resolve call, static or through the interface, to it.
 */
using Autofac;
using AlsaLio.Gecko.Infrastructure;

namespace AlsaLio.Gecko.IoC
{
    public class ContainerManager : IDependencyResolver
    {
        private static readonly IContainer Container;

        static ContainerManager()
        {
            ContainerBuilder builder = new ContainerBuilder();
            builder.RegisterModule<DefaultModule>();

            Container = builder.Build();
        }

        T IDependencyResolver.Resolve<T>()
        {
            return Resolve<T>();
        }

        public static T Resolve<T>()
        {
            // Throws if T has no registration in the container.
            return Container.Resolve<T>();
        }
    }
}
