/*
 * GeckoGripperEnum: each option list names every value once, with a description that is its name.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using AlsaLio.Gecko.Domain.Models.Enums;
using Xunit;

namespace AlsaLio.Gecko.Tests
{
    public class GeckoGripperEnumTests
    {
        [Theory]
        [InlineData(typeof(GeckoGripperEnum.ActiveState))]
        [InlineData(typeof(GeckoGripperEnum.GripperMode))]
        [InlineData(typeof(GeckoGripperEnum.PadPosition))]
        [InlineData(typeof(GeckoGripperEnum.Units))]
        public void EachOptionHasItsOwnValueAndDescription(Type optionList)
        {
            foreach (string name in Enum.GetNames(optionList))
            {
                object value = Enum.Parse(optionList, name);
                // GetName returns one name per value, so if two names shared a value this check
                // would fail for one of them.
                Assert.Equal(name, Enum.GetName(optionList, value));
                // The Description attribute is read from the enum field. A member without one
                // makes GetCustomAttribute return null, and the test throws.
                Assert.Equal(name, optionList.GetField(name).GetCustomAttribute<DescriptionAttribute>().Description);
            }
            // Equal counts of names and distinct values also rule out two members sharing one
            // value.
            Assert.Equal(Enum.GetNames(optionList).Length, Enum.GetValues(optionList).Cast<object>().Distinct().Count());
        }
    }
}
