/*
 * Runs stubs/avr/run.sh under bash as a child process and writes three input lines to it. It then
 * waits up to 20 seconds for the process to exit and checks the echoed text and the exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

public class PingTests
{
    [Fact]
    public void PingEchoesThroughTheStandInAvr()
    {
        // The repository root is taken as four levels above the test binaries' folder, where the
        // stubs folder lives.
        string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(root, "stubs/avr/run.sh"))
        {
            UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using (Process ping = Process.Start(start))
        {
            ping.StandardInput.Write("300\nabc\n-1\n");
            Assert.True(ping.WaitForExit(20000));
            string output = ping.StandardOutput.ReadToEnd();
            // 300 is shown as 1 44 because 1 * 256 + 44 = 300.
            Assert.Contains("Sending 300 (which is 1 44)", output);
            Assert.Contains("I recieved this: 300 (1 44)", output);
            Assert.Contains("Not a number.", output);
            Assert.Equal(0, ping.ExitCode);
        }
    }
}
