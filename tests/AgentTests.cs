/*
 * Starts a sleeping process as the parent, then launches the assembly holding SYSMACGatewayProxy
 * under mono with that parent's id and an IPC name. It polls the served proxy until it answers,
 * kills the parent, and expects the agent to exit within five seconds.
 */
using Garretor.Comm.SYSMACGateway.EmMemoryProxyLib;
using System;
using System.Diagnostics;
using System.Threading;
using Xunit;

namespace Garretor.Comm.SYSMACGateway.Agent.Tests
{
    public class AgentTests
    {
        [Fact]
        public void ServesProxyWhileParentLivesAndExitsWithIt()
        {
            Process parent = Process.Start("sleep", "60");
            // Putting the parent id in the port name gives each run its own IPC name.
            string name = "agent-test-" + parent.Id;
            string exe = typeof(SYSMACGatewayProxy).Assembly.Location;
            Process agent = Process.Start("mono", $"\"{exe}\" {parent.Id} {name}");
            try
            {
                SYSMACGatewayProxy proxy = (SYSMACGatewayProxy)Activator.GetObject(typeof(SYSMACGatewayProxy), $"ipc://{name}/SYSMACGatewayProxy");
                string served = null;
                // Allows up to 40 tries 250 ms apart, about ten seconds, because calls fail until
                // the agent has registered its channel.
                for (int i = 0; served == null && i < 40; i++)
                {
                    try
                    {
                        served = proxy.ToString();
                    }
                    catch (Exception)
                    {
                        Thread.Sleep(250);
                    }
                }
                Assert.Equal(typeof(SYSMACGatewayProxy).FullName, served);
                parent.Kill();
                Assert.True(agent.WaitForExit(5000));
            }
            finally
            {
                // Kills whichever process is still running, so a failed assertion leaves no stray
                // processes behind.
                if (!agent.HasExited)
                {
                    agent.Kill();
                }
                if (!parent.HasExited)
                {
                    parent.Kill();
                }
            }
        }
    }
}
