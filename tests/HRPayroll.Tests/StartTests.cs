/*
 * Starts each built program as its own dotnet process on a free loopback port, with its database
 * path in a new temporary folder, and polls one page until it answers. The process tree is then
 * killed and waited for, and each test checks the returned markup and the files the program wrote
 * into that folder before deleting the folder itself.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace HRPayroll.Tests;

/// <summary>
/// Jobs 27 and 31: each program starts as built, on 127.0.0.1 and a new database, and serves its
/// pages.
/// </summary>
public class StartTests
{
    private static async Task<(string Body, string Folder)> StartAndGetAsync(string program, string address)
    {
        var folder = Directory.CreateTempSubdirectory("hrpayroll-start-").FullName;
        // Port 0 lets the system pick a free port; the listener is stopped at once so the child
        // process can bind that same port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var psi = new ProcessStartInfo("dotnet") { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
        // ArgumentList passes each item as a separate argument, so the temporary path needs no
        // quoting.
        foreach (var arg in new[] { $"{program}.dll", "--urls", $"http://127.0.0.1:{port}", "--DbPath", Path.Combine(folder, "masshr.db") })
            psi.ArgumentList.Add(arg);
        using var process = Process.Start(psi)!;
        // Output and error are redirected and then drained by empty handlers, so a chatty child
        // can never stall on a full pipe.
        process.OutputDataReceived += (_, _) => { };
        process.ErrorDataReceived += (_, _) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        try
        {
            using var http = new HttpClient();
            // Up to 120 tries 500 ms apart, about one minute; a refused connection and a
            // non-success status both raise HttpRequestException and lead to another try.
            for (var attempt = 0; attempt < 120; attempt++)
            {
                try
                {
                    return (await http.GetStringAsync($"http://127.0.0.1:{port}{address}"), folder);
                }
                catch (HttpRequestException)
                {
                    await Task.Delay(500);
                }
            }
            throw new TimeoutException($"{program} did not answer on port {port}.");
        }
        finally
        {
            // Runs on success and on timeout; waiting for exit lets the child release the log and
            // database files before the caller reads and deletes them.
            process.Kill(true);
            process.WaitForExit();
        }
    }

    [Fact]
    public async Task Desktop_program_serves_the_login_page()
    {
        var (body, folder) = await StartAndGetAsync("HRPayroll.Desktop", "/login");
        Assert.Contains("_framework/blazor.web.js", body);
        Assert.True(File.Exists(Path.Combine(folder, "masshr.db")));
        Assert.Contains("Microsoft.Hosting.Lifetime", File.ReadAllText(Path.Combine(folder, "logs", "desktop.log")));
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task Web_program_serves_payroll_history_in_its_layout()
    {
        var (body, folder) = await StartAndGetAsync("HRPayroll.Web", "/payroll/history");
        Assert.Contains("Payroll History", body);
        Assert.Contains("mud-appbar", body);
        Assert.True(File.Exists(Path.Combine(folder, "logs", "web.log")));
        Directory.Delete(folder, true);
    }
}
