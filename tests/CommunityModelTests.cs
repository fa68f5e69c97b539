/*
 * Tests CommunityModel against a process that acts as a meter on a port file. StartMeter writes
 * Printout to a temp folder and runs stubs/FlowMeter/flowmeter.sh, found by walking up from the
 * program folder, with the port path and printout path. It waits until the port file appears. The
 * first test opens the port, polls Global.OriginContentString until text arrives, and checks that
 * a new .bin file in the program folder holds the same text. The second test kills the meter and
 * deletes the port while it is open, then checks that the same model opens again. The third test
 * checks that a missing port fails to start and still closes.
 */
using FlowCheckMac_Net4.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using Xunit;

namespace FlowCheckMac_Net4.Tests
{
    public class CommunityModelTests
    {
        /// <summary>
        /// The first test expects the received text to end with this exact text, CR LF pairs and
        /// blank line included.
        /// </summary>
        private const string Printout = "?12:00:01?\r\nFlow  1.234m3/h\r\nNET  +12x1m3\r\n\r\nTODAY: 5.5m3\r\n";

        private static string FlowMeterScript()
        {
            // Searches from the program folder upwards, so the script is found wherever the test
            // binaries are built.
            string script = Path.Combine("stubs", "FlowMeter", "flowmeter.sh");
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, script)))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, script);
        }

        /// <summary>The stand-in meter, printing Printout at the port in dir.</summary>
        private static Process StartMeter(string dir, string port)
        {
            string printout = Path.Combine(dir, "printout.txt");
            Directory.CreateDirectory(dir);
            File.WriteAllText(printout, Printout);
            // The script gets two space-separated arguments: the port path it creates, then the
            // file whose text it prints.
            Process meter = Process.Start(new ProcessStartInfo(FlowMeterScript(), port + " " + printout) { UseShellExecute = false });
            // Waits up to 5 seconds for the script to create the port file, so Start is never
            // called before the port exists.
            Assert.True(WaitFor(() => File.Exists(port), 5), "the stand-in meter made no port");
            return meter;
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Checks every 100 ms until the deadline. For 5 seconds, that is about 50 checks.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(100))
            {
                if (condition())
                    return true;
            }
            // One last check after the deadline counts a condition that became true during the
            // final sleep.
            return condition();
        }

        [Fact]
        public void ReceivesTheMetersPrintoutAndSavesIt()
        {
            // A fresh folder for each test keeps its port and printout apart from every other run.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string port = Path.Combine(dir, "port");
            Process meter = StartMeter(dir, port);
            try
            {
                string[] binsBefore = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.bin");
                lock (Global.LockObj)
                    Global.OriginContentString = "";
                Global.stringBuffer.Clear();

                // As Button_Start opens the port.
                CommunityModel community = new CommunityModel();
                Assert.True(community.Start(port, 9600, Parity.None, 8, StopBits.One));
                string received = "";
                WaitFor(() => { lock (Global.LockObj) received = Global.OriginContentString; return received != ""; }, 10);
                community.Close();

                // EndsWith lets text received before the printout pass.
                Assert.EndsWith(Printout, received);
                string[] newBins = Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.bin").Except(binsBefore).ToArray();
                // At least one newly created .bin file must hold exactly the received text.
                Assert.Contains(received, newBins.Select(File.ReadAllText));
            }
            finally
            {
                // Runs even when an assertion fails, so no meter process or temp folder is left
                // behind.
                meter.Kill();
                meter.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void MeterUnpluggedWhileOpenClosesAndOpensAgain()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string port = Path.Combine(dir, "port");
            Process meter = StartMeter(dir, port);
            try
            {
                CommunityModel community = new CommunityModel();
                Assert.True(community.Start(port, 9600, Parity.None, 8, StopBits.One));
                // The meter has exited before its port is deleted, so the open port loses its
                // other end.
                meter.Kill();
                meter.WaitForExit();
                // Killed, socat leaves its link behind; an unplugged device leaves nothing.
                File.Delete(port);
                // The receive loop ends on the read error within a poll or two.
                Thread.Sleep(1000);
                community.Close();

                // Plugged in again, the same model opens the port once more.
                meter = StartMeter(dir, port);
                // Start on the same instance after Close must succeed again.
                Assert.True(community.Start(port, 9600, Parity.None, 8, StopBits.One));
                community.Close();
            }
            finally
            {
                if (!meter.HasExited)
                    meter.Kill();
                meter.WaitForExit();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void PortThatDoesNotExistFailsToStartAndCloses()
        {
            CommunityModel community = new CommunityModel();

            // A fresh GUID names a path that does not exist, so Start returns false. Close must
            // still work after the failed start.
            Assert.False(community.Start(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), 9600, Parity.None, 8, StopBits.One));
            community.Close();
        }
    }
}
