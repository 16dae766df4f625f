// Stand-in for the outside library's exit-request watcher (Xmas12.OS): a loopback TCP line "EXIT <appName>".
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xmas12.Log;

namespace Xmas12.OS;

/// <summary>
/// Calls back when another process here asks the app to exit: it connects to 127.0.0.1:<see cref="Port"/>
/// and sends the line "EXIT appName"; the answer line is "OK" (accepted) or "NO".
/// </summary>
public class ApplicationExitWatcher
{
    private readonly string _appName;
    private bool _started;

    public ApplicationExitWatcher(string appName) { _appName = appName ?? ""; }

    /// <summary>Environment variable XMAS12_EXIT_PORT, else 47801.</summary>
    public static int Port => int.TryParse(Environment.GetEnvironmentVariable("XMAS12_EXIT_PORT"), out int p) && p > 0 && p < 65536 ? p : 47801;

    /// <summary>Listens in the background; a taken port is logged and nothing more happens.</summary>
    public void Start(Action onExit)
    {
        if (_started) return;
        var listener = new TcpListener(IPAddress.Loopback, Port);
        try { listener.Start(); }
        catch (Exception ex) { LogHelper.Error($"Exit watcher for {_appName}: cannot listen on port {Port}: {ex.Message}"); return; }
        _started = true;
        new Thread(() =>
        {
            while (true)
            {
                bool exit = false;
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        exit = Exchange(client, null) == "EXIT " + _appName;
                        Send(client.GetStream(), exit ? "OK" : "NO");
                    }
                }
                catch (Exception ex) { if (!(ex.GetBaseException() is ThreadAbortException)) LogHelper.Error(ex); } // Mono aborts it at exit
                if (exit)
                {
                    try { onExit?.Invoke(); } catch (Exception ex) { LogHelper.Error(ex); }
                }
            }
        }) { IsBackground = true, Name = "ExitWatcher" }.Start();
    }

    /// <summary>Asks the app to exit; true when its watcher accepted.</summary>
    public static bool RequestExit(string appName, int port = 0)
    {
        try
        {
            using (var client = new TcpClient(AddressFamily.InterNetwork))
                return client.ConnectAsync(IPAddress.Loopback, port > 0 ? port : Port).Wait(2000) && Exchange(client, "EXIT " + appName) == "OK";
        }
        catch (Exception ex) { LogHelper.Error($"Exit request for {appName} failed: {ex.GetBaseException().Message}"); return false; }
    }

    /// <summary>Sends the line (if any), then returns the line read.</summary>
    private static string Exchange(TcpClient client, string line)
    {
        client.ReceiveTimeout = client.SendTimeout = 2000;
        NetworkStream stream = client.GetStream();
        if (line != null) Send(stream, line);
        return new StreamReader(stream, Encoding.UTF8).ReadLine()?.Trim();
    }

    private static void Send(Stream stream, string line)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
        stream.Write(bytes, 0, bytes.Length);
    }
}
