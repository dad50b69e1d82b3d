/*
 * Defines a one-shot synchronous request that returns the device's reply text.
 */
using System;

namespace AlsaLio.Gecko.Infrastructure.Gripper.Communication
{
    public interface IClientSocket : IDisposable
    {
        string Send(string IpAddress, string port, string requestString);
    }
}
