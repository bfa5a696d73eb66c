/*
 * Smoke tests that run without a window or FortiClient.
 */
using System;
using RdpManager.Services;
using Xunit;

namespace RdpManager.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void WindowsHello_WithoutOwnerWindow_Fails()
        {
            Assert.Equal(HelloResult.Failed, WindowsHello.Request(IntPtr.Zero));
        }

        [Fact]
        public void FortiClientVpn_TunnelIsDownWithoutFortinetAdapter()
        {
            // Assumes the test machine has no up adapter whose Description contains Fortinet.
            Assert.False(FortiClientVpn.IsTunnelUp());
        }
    }
}
