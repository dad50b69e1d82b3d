/*
 * Lists the four level methods LoggerService implements, letting callers depend on the contract.
 */
namespace AlsaLio.Gecko.Infrastructure.NLog.Interfaces
{
    public interface ILoggerService
    {
        void Fatal(string message);

        void Error(string message);

        void Warn(string message);

        void Info(string message);

    }
}
