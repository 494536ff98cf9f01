/*
 * Runs the built program under mono as a child process against a local HTTP listener and checks
 * the report it prints. Run picks a free port, serves on it, puts the address into the arguments,
 * sends the closing key press, and returns standard output once the exit code is 0; the tests then
 * match the per-request, total, average and error lines.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace requestwebpage_param.Tests
{
public class ProgramTests
{
    // Serves 127.0.0.1 on a free port, answering each request after the delay, and runs the
    // program against it as a calling script does; "URL" in the arguments stands for the address.
    static string Run(string args, int delay = 0)
    {
        // Port 0 lets the system choose a free port, and the probe is stopped so HttpListener can
        // bind that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        var server = new HttpListener();
        server.Prefixes.Add(url);
        server.Start();
        new Thread(() =>
        {
            // Each request is held for delay milliseconds and then closed with an empty response;
            // the loop ends in the caught exception when the listener is closed.
            try { while (true) { var context = server.GetContext(); Thread.Sleep(delay); context.Response.Close(); } }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
        var start = new ProcessStartInfo("mono", "requestwebpage_param.exe " + args.Replace("URL", url))
        {
            WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using (var program = Process.Start(start))
        {
            // Without this line the program would keep waiting, and ReadToEnd would never return.
            program.StandardInput.WriteLine(); // the key press that it waits for at the end
            var output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            server.Close();
            Assert.Equal(0, program.ExitCode);
            return output;
        }
    }

    [Fact]
    public void TimesEachRequest()
    {
        var output = Run("URL 2 5000");
        Assert.Equal(2, Regex.Matches(output, @"<br>Webpage respond in \d+ milliseconds \(").Count);
        Assert.Contains("<br>Total Request: 2\n", output);
        Assert.Matches(@"<br>Average response time: \d+ milliseconds", output);
    }

    [Fact]
    public void ReportsFailures()
    {
        const string failure = "<br>System Exception\n<br>Details: ";
        Assert.Contains(failure + "Index was outside the bounds of the array.", Run(""));
        Assert.Contains(failure + "Attempted to divide by zero.", Run("URL 0 5000"));
        // The server's 3000 ms delay outlasts the 300 given to the program, so the request is
        // expected to time out.
        Assert.Contains(failure + "The operation has timed out.", Run("URL 1 300", 3000));
    }
}
}
