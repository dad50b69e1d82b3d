/*
 * Root object that XmlSerializer reads from the protocol XML: the parameter list.
 */
using System;

namespace AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings
{
    [Serializable]
    public class GeckoGripperProtocolSettings
    {
        public ProtocolParameter[] ProtocolParameters { get; set; }
    }
}
