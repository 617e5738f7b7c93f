// Harness for the job tests: runs the built example host in its own process with a command script
// on standard input, and starts the server stand-in on a free loopback port.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

public sealed class HostResult
{
    public string Out;
    public string Err;
    public string DataDir;
}

public static class Host
{
    public static readonly string Root = FindRoot();

    // The configuration these tests were built in (bin/<config>/net10.0/).
    static readonly string Config = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));

    static string FindRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.csproj")))
            dir = Path.GetDirectoryName(dir) ?? throw new InvalidOperationException("Game.csproj not found above " + AppContext.BaseDirectory);
        return dir;
    }

    public static string Dll(string project, string name)
    {
        return Path.Combine(Root, project, "bin", Config, "net10.0", name + ".dll");
    }

    internal static ProcessStartInfo Dotnet(string dll, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(dll), UseShellExecute = false };
        info.ArgumentList.Add(dll);
        foreach (string a in args)
            info.ArgumentList.Add(a);
        info.RedirectStandardInput = info.RedirectStandardOutput = info.RedirectStandardError = true;
        return info;
    }

    // Runs the example host on the script (one command a line); dataDir: the profile folder, a
    // fresh one if null; server: where the game's hosts point, unreachable if null.
    public static HostResult Run(string script, GameServer server = null, string dataDir = null, string seed = "1", int timeoutSeconds = 120)
    {
        dataDir ??= Directory.CreateTempSubdirectory("game-data-").FullName;
        ProcessStartInfo info = Dotnet(Dll("example", "Example"));
        info.Environment["GAME_DATA_DIR"] = dataDir;
        info.Environment["GAME_HOSTS"] = server == null ? "" : server.Hosts;
        info.Environment["GAME_SEED"] = seed;
        using Process p = Process.Start(info);
        Task<string> output = p.StandardOutput.ReadToEndAsync();
        Task<string> error = p.StandardError.ReadToEndAsync();
        p.StandardInput.Write(script.Replace("\r\n", "\n"));
        p.StandardInput.Close();
        if (!p.WaitForExit(timeoutSeconds * 1000))
        {
            p.Kill(true);
            throw new TimeoutException("example host still running after " + timeoutSeconds + " s; output:\n" + output.Result);
        }
        return new HostResult { Out = output.Result, Err = error.Result, DataDir = dataDir };
    }
}

// The server stand-in on a free loopback port, serving the files of a folder (the bundled balance
// files unless given); stopped on Dispose.
public sealed class GameServer : IDisposable
{
    readonly Process process;
    public readonly int Port;

    // GAME_HOSTS value mapping the leaderboard and builds hosts of the game's URLs to this server.
    public string Hosts
    {
        get
        {
            string stats = new Uri(LeaderboardsController.LEADERBOARDS_URL).Host;
            string builds = new Uri(new DownloadManager().ftpAndroid).Host;
            return stats + "=127.0.0.1:" + Port + "," + builds + "=127.0.0.1:" + Port;
        }
    }

    public GameServer(string folder = null)
    {
        var listening = new TaskCompletionSource<int>();
        process = new Process { StartInfo = Host.Dotnet(Host.Dll(Path.Combine("stubs", "Server"), "Server"), "0", folder ?? Path.Combine(Host.Root, "Resources", "Balance")) };
        process.OutputDataReceived += (s, e) =>
        {
            if (e.Data == null)
                listening.TrySetException(new InvalidOperationException("server stand-in ended"));
            else if (e.Data.StartsWith("listening on 127.0.0.1:"))
                listening.TrySetResult(int.Parse(e.Data.Substring(e.Data.LastIndexOf(':') + 1)));
        };
        process.ErrorDataReceived += (s, e) => { };
        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!listening.Task.Wait(30000))
        {
            Dispose();
            throw new TimeoutException("server stand-in did not start listening");
        }
        Port = listening.Task.Result;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }
        process.Dispose();
    }
}
