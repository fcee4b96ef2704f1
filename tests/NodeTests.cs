/*
 * Checks moving nodes up and down within their parent's list for devices, groups and signals, and
 * removing a signal. A move past either end must leave the order as it is, so repeating a move at
 * an end changes nothing.
 */
using COMMON;
using Xunit;

namespace Tests
{
    public class NodeTests
    {
        [Fact]
        public void NodesMoveWithinTheirParentsListAndStopAtItsEnds()
        {
            DriverBase driver = new DriverBase();
            DeviceBase first = new DeviceBase(driver), second = new DeviceBase(driver);
            driver.Devices.Add(first);
            driver.Devices.Add(second);
            second.NodeToUp();
            // second is already first here, so this move leaves the list as it is.
            second.NodeToUp();
            Assert.Equal(new[] { second, first }, driver.Devices);
            second.NodeToDown();
            second.NodeToDown();
            Assert.Equal(new[] { first, second }, driver.Devices);

            GroupBase g1 = new GroupBase(first), g2 = new GroupBase(first);
            first.Groups.Add(g1);
            first.Groups.Add(g2);
            g1.NodeToDown();
            Assert.Equal(new[] { g2, g1 }, first.Groups);
            g1.NodeToUp();
            Assert.Equal(new[] { g1, g2 }, first.Groups);

            SignalBase a = new SignalBase(), b = new SignalBase(), c = new SignalBase();
            g1.AddTag(a);
            g1.AddTag(b);
            g1.AddTag(c);
            // a is already first and c last, so these two moves change nothing.
            a.NodeToUp();
            c.NodeToDown();
            Assert.Equal(new[] { a, b, c }, g1.Signals);
            c.NodeToUp();
            a.NodeToDown();
            // c moves above b, then a moves below c: a, b, c becomes a, c, b and then c, a, b.
            Assert.Equal(new[] { c, a, b }, g1.Signals);
            // RemoveNode takes the signal out of its group's list and keeps the others in order.
            a.RemoveNode();
            Assert.Equal(new[] { c, b }, g1.Signals);
        }
    }
}
