/*
 * Groups the option lists for active state, interface mode, pad position and units as enums nested
 * in GeckoGripperEnum. Each member has a Description attribute whose text matches its name.
 */
using System.ComponentModel;

namespace AlsaLio.Gecko.Domain.Models.Enums
{
    /// <summary>
    /// List of Enums defined for Gecko Gripper properties
    /// </summary>
    public class GeckoGripperEnum
    {
        /// <summary>
        /// Gecko Gripper active states.
        /// </summary>
        public enum ActiveState
        {
            /// <summary>
            /// Numbering starts at 1, so 0, the default of an ActiveState variable, has no named
            /// member.
            /// </summary>
            [Description("Baseline")]
            Baseline = 1,

            [Description("In")]
            In = 2,

            [Description("Out")]
            Out = 3,

            [Description("Cleaning")]
            Cleaning = 4,

            /// <summary>
            /// All is 5, one past the last single state.
            /// </summary>
            [Description("All")]
            All = 5
        }

        /// <summary>
        /// Gecko Gripper communication modes.
        /// </summary>
        public enum GripperMode
        {
            /// <summary>
            /// Ethernet is 0, so a fresh GripperMode variable holds Ethernet.
            /// </summary>
            [Description("Ethernet")]
            Ethernet = 0,

            [Description("IO")]
            IO = 1
        }

        /// <summary>
        /// Gecko Gripper pad positions.
        /// </summary>
        public enum PadPosition
        {
            /// <summary>
            /// Disengage is 0 and is the default PadPosition value.
            /// </summary>
            [Description("Disengage")]
            Disengage = 0,

            [Description("Engage")]
            Engage = 1
        }

        /// <summary>
        /// Gecko Gripper units.
        /// </summary>
        public enum Units
        {
            /// <summary>
            /// Metric is 0 and is the default Units value.
            /// </summary>
            [Description("Metric")]
            Metric = 0,

            [Description("Imperial")]
            Imperial = 1,

            [Description("Percentage")]
            Percentage = 2
        }
    }
}
