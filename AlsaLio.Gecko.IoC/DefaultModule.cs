/*
 * Maps each gripper, communication, logging, file and model implementation to the interface its
 * callers resolve. No lifetime is given, so Autofac creates a new instance on every resolve and
 * shares no object between requests.
 */
using Autofac;
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Domain.Models.Contracts;
using AlsaLio.Gecko.Domain.Services;
using AlsaLio.Gecko.Infrastructure.FileSystem;
using AlsaLio.Gecko.Infrastructure.Gripper;
using AlsaLio.Gecko.Infrastructure.Gripper.Communication;
using AlsaLio.Gecko.Infrastructure.NLog;
using AlsaLio.Gecko.Infrastructure.NLog.Interfaces;

namespace AlsaLio.Gecko.IoC
{
    public class DefaultModule : Module
    {
        public bool ObeySpeedLimit { get; set; }

        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<GripperManager>().As<IGripperManager>();
            // Registered as its own type, so it resolves only by the concrete class and not
            // through an interface.
            builder.RegisterType<GripperService>();
            builder.RegisterType<GeckoGripperResponseModel>().As<IGeckoGripperOutParams>();
            builder.RegisterType<GripperSettingsModel>().As<IGeckoGripperSettings>();
            builder.RegisterType<LoggerService>().As<ILoggerService>();
            builder.RegisterType<GripperGeckoFileManager>().As<IFileSystemManager>();
            builder.RegisterType<ClientSocket>().As<IClientSocket>();
            builder.RegisterType<AsynchronousClientSocket>().As<IAsyncClient>();
        }
    }
}
