/*
 * Describes one field of the wire format read from XML. Index sets its position in requests and
 * replies, ActiveState says in which mode the model's value is sent, and the per-mode strings
 * supply the header and footer text.
 */
namespace AlsaLio.Gecko.Infrastructure.Gripper.GripperProtocolSettings
{
    using AlsaLio.Gecko.Domain.Models.Enums;
    using System;

    [Serializable]
    public class ProtocolParameter
    {
        public string Name { get; set; }

        public int Index { get; set; }

        public string In { get; set; }

        public string Out { get; set; }

        public string Baseline { get; set; }

        public string Cleaning { get; set; }

        public string DefaultValue { get; set; }

        public GeckoGripperEnum.ActiveState ActiveState { get; set; }

        public string MinValue { get; set; }

        public string MaxValue { get; set; }
    }
}
