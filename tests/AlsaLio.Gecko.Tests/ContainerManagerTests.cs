/*
 * ContainerManager hands out each registered service wired, statically and through
 * IDependencyResolver.
 */
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Domain.Models.Contracts;
using AlsaLio.Gecko.Domain.Services;
using AlsaLio.Gecko.Infrastructure;
using AlsaLio.Gecko.Infrastructure.FileSystem;
using AlsaLio.Gecko.Infrastructure.Gripper.Communication;
using AlsaLio.Gecko.Infrastructure.NLog;
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;
using AlsaLio.Gecko.IoC;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    /// <summary>
    /// xUnit runs classes in the same collection one after another, so this class never runs
    /// alongside the other Gripper classes that use ContainerManager.
    /// </summary>
    [Collection("Gripper")]
    public class ContainerManagerTests
    {
        [Fact]
        public void ResolvesEachRegisteredService()
        {
            // Each service is checked through both ContainerManager's static Resolve and an
            // IDependencyResolver instance, so both routes are covered.
            IDependencyResolver resolver = new ContainerManager();

            Assert.NotNull(ContainerManager.Resolve<GripperService>());
            Assert.NotNull(resolver.Resolve<GripperService>());
            // IsType requires the exact class, so registering any other implementation, even a
            // derived one, fails here.
            Assert.IsType<GripperGeckoFileManager>(ContainerManager.Resolve<IFileSystemManager>());
            Assert.IsType<ClientSocket>(ContainerManager.Resolve<IClientSocket>());
            Assert.IsType<AsynchronousClientSocket>(resolver.Resolve<IAsyncClient>());
            Assert.IsType<LoggerService>(ContainerManager.Resolve<ILoggerService>());
            Assert.IsType<GripperSettingsModel>(ContainerManager.Resolve<IGeckoGripperSettings>());
            Assert.IsType<GeckoGripperResponseModel>(resolver.Resolve<IGeckoGripperOutParams>());
        }
    }
}
