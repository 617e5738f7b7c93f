// Stand-in for the game's servers: its leaderboard server (POST /apkdata/index3.php) and its builds
// server (GET /builds/<folder>/<file>, any folder, from the files folder), both on 127.0.0.1. The
// engine stand-in's WWW maps the host names in the game's URLs here (GAME_HOSTS), keeping the path,
// so requests are routed by path.
// Usage: Server <port> <files folder>   (port 0 picks a free port)
using System.Net;
using System.Net.Sockets;
using System.Text;

int port = int.Parse(args[0]);
string folder = args[1];
LeaderboardService leaderboard = new LeaderboardService();

TcpListener listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine("listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);

while (true)
{
    TcpClient client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => Serve(client));
}

// One request per connection: read it, answer it, close.
async Task Serve(TcpClient client)
{
    using (client)
    {
        NetworkStream stream = client.GetStream();
        List<byte> received = new List<byte>();
        byte[] buffer = new byte[8192];
        int headerEnd;
        while ((headerEnd = IndexOfHeaderEnd(received)) < 0)
        {
            int n = await stream.ReadAsync(buffer);
            if (n == 0) return;
            received.AddRange(buffer.AsSpan(0, n).ToArray());
        }

        string[] lines = Encoding.ASCII.GetString(received.GetRange(0, headerEnd).ToArray()).Split("\r\n");
        string[] requestLine = lines[0].Split(' ');
        string method = requestLine[0];
        string path = requestLine[1].Split('?')[0];
        int contentLength = 0;
        foreach (string line in lines.Skip(1))
        {
            int colon = line.IndexOf(':');
            string name = line.Substring(0, colon).Trim();
            string value = line.Substring(colon + 1).Trim();
            if (name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                contentLength = int.Parse(value);
            else if (name.Equals("Expect", StringComparison.OrdinalIgnoreCase) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                await stream.WriteAsync(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
        }

        List<byte> body = received.GetRange(headerEnd + 4, received.Count - headerEnd - 4);
        while (body.Count < contentLength)
        {
            int n = await stream.ReadAsync(buffer);
            if (n == 0) return;
            body.AddRange(buffer.AsSpan(0, n).ToArray());
        }

        int status = 404;
        string contentType = "text/plain";
        byte[] answer = Encoding.UTF8.GetBytes("not found");
        if (method == "POST" && path == "/apkdata/index3.php")
        {
            status = 200;
            contentType = "application/json";
            answer = Encoding.UTF8.GetBytes(leaderboard.Handle(Encoding.UTF8.GetString(body.ToArray())));
        }
        else if (method == "GET" && path.StartsWith("/builds/"))
        {
            string file = Path.Combine(folder, Path.GetFileName(path));
            if (File.Exists(file))
            {
                status = 200;
                contentType = "application/xml";
                answer = File.ReadAllBytes(file);
            }
        }

        string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n" +
            "Content-Type: " + contentType + "\r\n" +
            "Content-Length: " + answer.Length + "\r\n" +
            "Connection: close\r\n\r\n";
        await stream.WriteAsync(Encoding.ASCII.GetBytes(head));
        await stream.WriteAsync(answer);
    }
}

static int IndexOfHeaderEnd(List<byte> bytes)
{
    for (int i = 0; i + 3 < bytes.Count; i++)
    {
        if (bytes[i] == '\r' && bytes[i + 1] == '\n' && bytes[i + 2] == '\r' && bytes[i + 3] == '\n')
            return i;
    }
    return -1;
}
