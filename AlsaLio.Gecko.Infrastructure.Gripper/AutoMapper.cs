/*
 * Registers the AutoMapper maps between GeckoGripperProtocol and GeckoGripperResponseModel in both
 * directions, once per process; the static flag skips later calls, since every GripperManager
 * constructor calls Initialize.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper
{
    using global::AutoMapper;
    using AlsaLio.Gecko.Domain.Models;
    using AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings;

    public static class AutoMapper
    {
        private static bool _isInitialized;

        public static void Initialize()
        {
            if (!_isInitialized)
            {
                Mapper.Initialize(cfg =>
                {
                    cfg.CreateMap<GeckoGripperProtocol, GeckoGripperResponseModel>();
                    cfg.CreateMap<GeckoGripperResponseModel, GeckoGripperProtocol>();
                });
                _isInitialized = true;
            }
        }
    }
}
