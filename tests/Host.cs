// Harness for the job tests: runs the built example host in its own process with a command script
// on standard input, and starts the server stand-in on a free loopback port.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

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

    // A profile folder holding the given PlayerPrefs lines ("type key value").
    public static string Profile(params string[] lines)
    {
        string dir = Directory.CreateTempSubdirectory("game-data-").FullName;
        File.WriteAllLines(Path.Combine(dir, "PlayerPrefs.txt"), lines.Select(l => l.Replace(' ', '\t')));
        return dir;
    }

    // A copy of the bundled balance files (Resources/Balance) with a text of one (Settings.xml if
    // not named) replaced.
    public static string ChangedBalance(string from, string to, string changed = "Settings.xml")
    {
        string dir = Directory.CreateTempSubdirectory("balance-").FullName;
        foreach (string file in Directory.GetFiles(Path.Combine(Root, "Resources", "Balance")))
            File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
        string changedPath = Path.Combine(dir, changed), text = File.ReadAllText(changedPath);
        Assert.Contains(from, text);
        File.WriteAllText(changedPath, text.Replace(from, to));
        return dir;
    }

    // A "tap GUICamera/<path>" command for each path.
    public static string Tap(params string[] paths) => string.Concat(paths.Select(p => "tap GUICamera/" + p + "\n"));

    public static string Repeat(string commands, int times) => string.Concat(Enumerable.Repeat(commands, times));

    // What each `show` printed (from the command on, up to the next command), in order.
    public static string[] Shows(HostResult r) =>
        Regex.Split(r.Out, "^> ", RegexOptions.Multiline).Where(b => b.StartsWith("show")).ToArray();

    // The text at GUICamera/<path> in a show, or null if not on screen.
    public static string Text(string show, string path)
    {
        Match m = Regex.Match(show, "^GUICamera/" + Regex.Escape(path) + ": (.*)$", RegexOptions.Multiline);
        return m.Success ? m.Groups[1].Value : null;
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
