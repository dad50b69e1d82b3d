/*
 * Example: gets GripperService and IFileSystemManager from ContainerManager and runs each job once
 * against the gripper controller at the given address and port, printing every result.
 * Usage: dotnet run --project example/AlsaLio.Gecko.Example -- <address> <port>
 */
using System;
using System.IO;
using System.Threading.Tasks;
using AlsaLio.Gecko.Domain.Models;
using AlsaLio.Gecko.Domain.Services;
using AlsaLio.Gecko.Infrastructure.FileSystem;
using AlsaLio.Gecko.Infrastructure.FileSystem.Config;
using AlsaLio.Gecko.IoC;

namespace AlsaLio.Gecko.Example
{
    /// <summary>
    /// Runs the jobs in a fixed order against one controller, and every step reuses and changes the
    /// same settings object before the next send.
    /// </summary>
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            // Exactly two arguments are needed; with any other count the usage line is printed and
            // nothing is connected.
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: AlsaLio.Gecko.Example <address> <port>");
                return;
            }
            string address = args[0];
            string port = args[1];
            GripperService service = ContainerManager.Resolve<GripperService>();
            IFileSystemManager fileSystemManager = ContainerManager.Resolve<IFileSystemManager>();

            // CONNECT is sent as plain text, and GeckoGripperDevice answers it with "Gripper
            // ready."
            Print("Connect", await service.ConnectToGripper(address, port, "CONNECT"));

            // FileSystemManagerTests expects these defaults to give PreloadForceSpec 10,
            // UltrasonicRange 50 and PadPosition 0.
            GripperSettingsModel settings = fileSystemManager.LoadDefaultGripperGeckoSettings();
            Console.WriteLine($"Default settings: PreloadForceSpec {settings.PreloadForceSpec}, UltrasonicRange {settings.UltrasonicRange}, PadPosition {settings.PadPosition}");

            // 1 is Engage in GeckoGripperEnum.PadPosition. GeckoGripperDevice adds one to its wear
            // count each time the stored pad position changes to 1.
            settings.PadPosition = 1;
            Print("Engage pads", await service.SendCommandAsync(address, port, settings));
            Print("Baseline", await service.SendBaselineCommandAsync(address, port));
            // CleanDigital 1 turns the next send into the cleaning command, so it is set back to 0
            // before the same settings object is sent again.
            settings.CleanDigital = 1;
            Print("Cleaning", await service.SendCommandAsync(address, port, settings));
            settings.CleanDigital = 0;

            // The handler is attached before the stream starts, so no early reading is missed.
            // GeckoGripperResponseModel can be null when a line does not parse, which is why the
            // property is read with ?. here.
            service.PlottingDataReceived += (sender, model) => Console.WriteLine($"  reading: PreloadForce {model.GeckoGripperResponseModel?.PreloadForce}");
            settings.ContinuousPackets = 1;
            // This is not awaited yet: the task completes only when the stream ends, and ending it
            // needs the stop request below.
            Task<GripperResponseModel> plotting = service.StartPlottingData(address, port, settings);
            await Task.Delay(1000);
            // A line with ContinuousPackets 0 ends a running stream: GeckoGripperDevice increments
            // its stream generation, and its streaming loop stops at the next 100 ms step.
            settings.ContinuousPackets = 0;
            Print("Stop readings", await service.StopPlottingData(address, port, settings));
            Print("Readings ended", await plotting);

            Print("Load error log", await service.LoadError(address, port, "LOAD_ERROR_LOGS"));
            Print("Clear error log", await service.ClearError(address, port, "CLEAR_ERROR_LOGS", "LOAD_ERROR_LOGS"));
            // SET_IP takes address, mask and gateway in that order, and GeckoGripperDevice accepts
            // it only with exactly these three values.
            Print("Change IP settings", await service.ChangeIpConfig(address, port, "SET_IP,127.0.0.2,255.0.0.0,127.0.0.1"));

            string filePath = Path.Combine(Path.GetTempPath(), "GeckoGripperSettings.xml");
            Console.WriteLine($"Save settings to {filePath}: {fileSystemManager.SaveGripperGeckoSettings(settings, filePath)}");
            // LoadGripperGeckoSettings takes no path and reads FilePathsConfig.FilePath, so it is
            // pointed at the file just saved.
            FilePathsConfig.FilePath = filePath;
            GripperSettingsModel loaded = fileSystemManager.LoadGripperGeckoSettings();
            Console.WriteLine($"Loaded settings: PreloadForceSpec {loaded?.PreloadForceSpec}, UltrasonicRange {loaded?.UltrasonicRange}, PadPosition {loaded?.PadPosition}");

            service.Disconnect();
            Console.WriteLine("Disconnected");
        }

        private static void Print(string job, GripperResponseModel response)
        {
            Console.WriteLine($"{job}: connected {response.IsGripperConnected}, reply '{response.ResponseMessage?.Trim()}'{(response.ErrorMessage == null ? string.Empty : ", error: " + response.ErrorMessage)}");
            if (response.GeckoGripperResponseModel != null)
            {
                Console.WriteLine($"  PreloadForce {response.GeckoGripperResponseModel.PreloadForce}, PartPresence {response.GeckoGripperResponseModel.PartPresence}, Wear {response.GeckoGripperResponseModel.Wear}, ErrorDigital {response.GeckoGripperResponseModel.ErrorDigital}");
            }
        }
    }
}
